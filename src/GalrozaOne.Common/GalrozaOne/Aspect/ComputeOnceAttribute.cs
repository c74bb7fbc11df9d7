/*
 * Stores each advised method's first result in a dictionary kept in an introduced field and keyed
 * by target method, and returns it on later calls without running the method. Arguments are not
 * part of the key, so one result serves every call to that method.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.MrAdvice.Introduction;

namespace GalrozaOne.Aspect
{
    /// <summary>
    /// Marks a method that should be computed once.
    /// </summary>
    public class ComputeOnceAttribute : Attribute, IMethodAdvice
    {
        public IntroducedField<IDictionary<MethodBase, object>> Values;
        [DebuggerStepThrough]
        public void Advise(MethodAdviceContext context)
        {
            var methodValues = Values[context];
            // The dictionary is created on the first advised call that finds the field empty.
            if (methodValues == null)
                Values[context] = methodValues = new ConcurrentDictionary<MethodBase, object>();
            if (methodValues.TryGetValue(context.TargetMethod, out var value))
            {
                context.ReturnValue = value;
                return;
            }

            // If Proceed throws, nothing is stored and the next call runs the method again.
            context.Proceed();
            methodValues[context.TargetMethod] = context.ReturnValue;
        }
    }
}
