namespace GalrozaOne.Http.IO.ContentStream;

/// <summary>
/// Content checker; checks content SHAs
/// </summary>
public interface IContentChecker
{
    /// <summary>
    /// Returns null when no checker applies to this header.
    /// </summary>
    System.IO.Stream? TryCreateChecker(System.IO.Stream sourceStream, HttpHeader httpHeader);
}
