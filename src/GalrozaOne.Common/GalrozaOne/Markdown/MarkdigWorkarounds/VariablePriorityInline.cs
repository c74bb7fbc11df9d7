namespace GalrozaOne.Markdown.MarkdigWorkarounds;

/// <summary>
/// A span opened by "#'level" and closed by "'#"; its level is given as a class.
/// </summary>
public class VariablePriorityInline : PairInline
{
}
