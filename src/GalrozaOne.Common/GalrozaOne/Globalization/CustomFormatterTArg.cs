/*
 * Base for formatters of one argument type. HandledTypes reports only TArg, and the object
 * overload passes an argument to the typed Format only when it is a TArg, returning null for null
 * or other types.
 */
namespace GalrozaOne.Globalization;

public abstract class CustomFormatter<TArg> : CustomFormatter
{
    private readonly Type[] handledTypes = [typeof(TArg)];

    protected CustomFormatter()
    {
    }

    public override Type[] HandledTypes => handledTypes;

    public abstract string? Format(string? format, TArg arg, IFormatProvider? formatProvider);

    public override string? Format(string? format, object? arg, IFormatProvider? formatProvider)
    {
        if (arg is null)
            return default;
        if (arg is TArg typedArg)
            return Format(format, typedArg, formatProvider);
        return default;
    }
}
