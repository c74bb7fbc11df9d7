namespace GalrozaOne.Utility;

/// <summary>
///     Copy callback for streams
/// </summary>
/// <param name="stepCopied">The quantity copied at this step.</param>
/// <param name="totalCopied">The total amount of bytes copied, including this step.</param>
/// <returns></returns>
public delegate bool StreamCopyCallback(long stepCopied, long totalCopied);
