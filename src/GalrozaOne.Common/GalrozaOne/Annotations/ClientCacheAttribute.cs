using System;
using GalrozaOne.MrAdvice.Advice;

namespace GalrozaOne.Annotations
{
    /// <summary>
    /// Cache value on client side (service will not be called multiple times)
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Interface)]
    public class ClientCacheAttribute : Attribute, IMethodAdvice
    {
        private bool _isInitialized;
        private object _value;
        /// <summary>
        /// The cached value lives on the attribute instance, so the first result, even null, is
        /// returned for every later call.
        /// </summary>
        public void Advise(MethodAdviceContext context)
        {
            if (_isInitialized)
            {
                context.ReturnValue = _value;
                return;
            }
            context.Proceed();
            _value = context.ReturnValue;
            _isInitialized = true;
        }
    }
}
