using System;

namespace GalrozaOne.Http
{
    /// <summary>
    /// HTTP client log
    /// </summary>
    /// <param name="format">The string.</param>
    public delegate void HttpClientLog(FormattableString format);
}
