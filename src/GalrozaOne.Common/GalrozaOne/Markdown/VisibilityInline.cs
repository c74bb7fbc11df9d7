using GalrozaOne.Markdown.MarkdigWorkarounds;

namespace GalrozaOne.Markdown;

/// <summary>
/// A span opened by "#!level" and closed by "!#"; its level is given as a class.
/// </summary>
public class VariableSeverityInline : PairInline
{
}

/// <summary>
/// A span opened by "#?bool" and closed by "?#"; its content is dropped when <see cref="PairInline.Keep"/> is false.
/// </summary>
public class VisibilityInline : PairInline
{
}
