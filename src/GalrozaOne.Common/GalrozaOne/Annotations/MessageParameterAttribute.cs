using System;

namespace GalrozaOne.Annotations
{
    /// <summary>
    /// Marks a parameter that is presented in the message body.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    public sealed class MessageParameterAttribute : Attribute
    {
        /// <summary>
        /// The element property name.
        /// </summary>
        public string Name { get; set; }
    }
}
