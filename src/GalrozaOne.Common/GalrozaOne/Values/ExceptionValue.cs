using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Utility;

namespace GalrozaOne.Values;

/// <summary>
/// Information about an exception
/// </summary>
[DataContract(Name = "ExceptionValue")]
[DimensionProperties("exception")]
public class ExceptionValue : AnyValue<Exception>
{
    private readonly string rawException;

    /// <summary>
    /// Built from text only, so the wrapped exception is null and the text is shown unchanged.
    /// </summary>
    public ExceptionValue(string rawException) : base("exception", null)
    {
        this.rawException = rawException;
    }

    public ExceptionValue(Exception e)
        : base("exception", e)
    {
        // The display text is captured once, at construction, and not rebuilt from the exception
        // later.
        rawException = e.ToDisplayString();
    }

    public override string StringValue
    {
        get { return rawException; }
    }

    /// <summary>
    /// Defines an implicit conversion of a <see cref="Exception"/> to a <see cref="ExceptionValue"/>
    /// </summary>
    public static implicit operator ExceptionValue(Exception e)
    {
        return new(e);
    }
}
