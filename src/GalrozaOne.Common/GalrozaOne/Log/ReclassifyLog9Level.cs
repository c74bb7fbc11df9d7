using GalrozaOne.MrAdvice.Advice;

namespace GalrozaOne.Log;

/// <summary>
/// Automatically reclassify <see cref="Log9Level.Error"/> as <see cref="Log9Level.Warning"/> unless the event was a <see cref="Log9Event.Failure"/>.
/// May be useful on <see cref="Test"/> methods that explicitly test over-level (simple <see cref="Exception"/>) throw.
/// </summary>
/// <remarks>
/// This attribute only handles synchronous methods.
/// </remarks>
[AttributeUsage(AttributeTargets.Method)]
public class ReclassifyLog9Level : Attribute, IMethodAdvice
{
    private bool failureAsError = true;

    /// <summary>
    /// Gets or sets a value indicating whether [failure as error].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [failure as error]; otherwise, <c>false</c>.
    /// </value>
    public bool FailureAsError { get => failureAsError; set => failureAsError = value; }

    /// <summary>
    /// The handler only applies while context.Proceed runs synchronously, so work continuing after
    /// an await escapes it.
    /// </summary>
    void IMethodAdvice.Advise(MethodAdviceContext context)
    {
        using (Log9HandlerScope.Create(ReclassifyErrorAsWarning))
            context.Proceed();
    }

    private Log9Entry ReclassifyErrorAsWarning(Log9Entry entry)
    {
        // Errors become warnings first, so that a failure turned into an error stays one.
        if (entry.Level == Log9Level.Error)
            entry = new Log9Entry(entry.Event, Log9Level.Warning, entry.Kind, entry.Group, entry.Values, entry.Time);
        if (FailureAsError)
            entry = entry.FailureAsError();
        return entry;
    }
}
