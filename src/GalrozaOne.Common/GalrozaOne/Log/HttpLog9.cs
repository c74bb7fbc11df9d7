/*
 * Forwards messages from the HTTP layer into Log9, picking the Log9 write method that matches each
 * HTTP level and prefixing the message with the current UTC time, so 14:03:07.250 UTC appears as
 * "14:03:07:250".
 */
using System;
using GalrozaOne.Http;
using JetBrains.Annotations;

// for warning
#pragma warning disable 618

namespace GalrozaOne.Log;

/// <summary>
/// HTTP logging.
/// </summary>
[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
public static class HttpLog9
{
    /// <summary>
    /// Logger for GalrozaOne.Http
    /// </summary>
    /// <param name="logLevel"></param>
    /// <param name="s"></param>
    public static void Logger(HttpLogLevel logLevel, FormattableString s)
    {
        switch (logLevel)
        {
            case HttpLogLevel.Info:
                Log9.Write("{0:HH:mm:ss:fff} {1}", Time.Now.DateTimeUtc, s);
                break;
            case HttpLogLevel.Warning:
                Log9.WriteWarning("{0:HH:mm:ss:fff} {1}", Time.Now.DateTimeUtc, s);
                break;
            case HttpLogLevel.Error:
                Log9.WriteError("{0:HH:mm:ss:fff} {1}", Time.Now.DateTimeUtc, s);
                break;
            case HttpLogLevel.Failure:
                Log9.WriteFailure("{0:HH:mm:ss:fff} {1}", Time.Now.DateTimeUtc, s);
                break;
            // Debug messages are dropped here, since no Log9 call is made for them.
            case HttpLogLevel.Debug:
                break;
            // Any level value outside the named cases throws, and the exception carries that
            // value.
            default:
                throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null);
        }
    }
}
