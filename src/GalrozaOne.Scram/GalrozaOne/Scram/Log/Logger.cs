using System;

namespace GalrozaOne.Scram.Log;

/// <summary>
/// Logger class
/// </summary>
public record Logger(Action<FormattableString> Debug, Action<FormattableString> Warning, Action<FormattableString> Error)
{
    /// <summary>
    /// Default logger that doesn't output anything
    /// </summary>
    public static readonly Logger Default = new(_ => { }, _ => { }, _ => { });
}
