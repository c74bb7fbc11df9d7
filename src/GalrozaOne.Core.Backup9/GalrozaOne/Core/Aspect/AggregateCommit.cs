/*
 * Method advice that runs each advised call inside a new Aggregate and commits only after the call
 * returns. If the call throws, Commit is skipped, and the using block still disposes the
 * aggregate.
 */
using System;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.Transactions;

namespace GalrozaOne.Core.Aspect
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class AggregateCommit : Attribute, IMethodAdvice
    {
        public void Advise(MethodAdviceContext context)
        {
            using (var aggregate = Aggregate.New())
            {
                context.Proceed();
                aggregate.Commit();
            }
        }
    }
}
