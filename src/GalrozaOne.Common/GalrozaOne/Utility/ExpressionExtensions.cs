namespace GalrozaOne.Utility
{
    using System.Linq.Expressions;

    /// <summary>
    ///     Expression extensions
    /// </summary>
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Evaluate the expression (once!)
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>Value of expression</returns>
        public static object Evaluate(this Expression expression)
        {
            // The expression is compiled on every call, so the cost repeats each time it is
            // evaluated.
            return Expression.Lambda(expression).Compile().DynamicInvoke();
        }
    }
}
