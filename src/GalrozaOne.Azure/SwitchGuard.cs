/// <summary>
/// Throws SwitchExpressionException carrying the value no arm matched.
/// </summary>
internal sealed class SwitchGuard
{
    internal static void ThrowUnmatched(object value)
    {
        throw new System.Runtime.CompilerServices.SwitchExpressionException(value);
    }
}
