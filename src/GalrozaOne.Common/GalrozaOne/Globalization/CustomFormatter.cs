/*
 * Abstract ICustomFormatter base that also declares HandledTypes, the argument types a subclass
 * lists as formatted.
 */
namespace GalrozaOne.Globalization;

public abstract class CustomFormatter : ICustomFormatter
{
    public abstract Type[] HandledTypes { get; }
    public abstract string Format(string format, object? arg, IFormatProvider? formatProvider);
}
