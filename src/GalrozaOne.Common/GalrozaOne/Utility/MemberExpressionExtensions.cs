using System;
using System.Linq.Expressions;
using System.Reflection;

namespace GalrozaOne.Utility;

/// <summary>
/// Members named by lambda expressions.
/// </summary>
public static class MemberExpressionExtensions
{
    /// <summary>
    /// The member that a lambda such as <c>() =&gt; Resources.Title</c> reads, through a conversion if any.
    /// </summary>
    public static MemberInfo GetMemberInfo(this LambdaExpression expression)
    {
        var body = expression.Body is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } unary ? unary.Operand : expression.Body;
        return (body as MemberExpression)?.Member ?? throw new ArgumentException("Expression does not read a member", nameof(expression));
    }
}
