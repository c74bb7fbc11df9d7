using GalrozaOne.Markdown.MarkdigWorkarounds;

namespace GalrozaOne.Markdown;

/// <summary>
/// Severity spans ("!!warning!!", "!!!error!!!", "!!!!failure!!!!"), rendered as spans of the severity class
/// </summary>
public class SeverityInlineMarkdownExtension : MarkdownExtension<SeverityInlineParser, SpanTagRenderer<SeverityInline>>
{
}

/// <summary>
/// Priority spans ("''vigilance''", "'''important'''", "''''urgent''''"), rendered as spans of the priority class
/// </summary>
public class PriorityInlineMarkdownExtension : MarkdownExtension<PriorityInlineParser, SpanTagRenderer<PriorityInline>>
{
}

/// <summary>
/// Severity spans whose level a variable gives ("#!warning … !#")
/// </summary>
public class VariableSeverityMarkdownExtension : MarkdownExtension<VariableSeverityInlineParser, SpanTagRenderer<VariableSeverityInline>>
{
}

/// <summary>
/// Priority spans whose level a variable gives ("#'urgent … '#")
/// </summary>
public class VariablePriorityMarkdownExtension : MarkdownExtension<VariablePriorityInlineParser, SpanTagRenderer<VariablePriorityInline>>
{
}

/// <summary>
/// Text shown or left out by a variable ("#?true … ?#"); what is kept renders as its content only
/// </summary>
public class VisibilityMarkdownExtension : MarkdownExtension<VisibilityInlineParser, ContainerRenderer<VisibilityInline>>
{
}

/// <summary>
/// Commands on tables ("{? hide-row-if true ?}", "{? style-rows even-odd ?}" …)
/// </summary>
public class CommandMarkdownExtension : MarkdownExtension<CommandInlineParser>
{
}

/// <summary>
/// Controls ("{! selection-set … !}")
/// </summary>
public class ControlMarkdownExtension : MarkdownExtension<ControlInlineParser, ControlInlineRenderer>
{
}

/// <summary>
/// Renders a pair inline as an HTML span (with the classes its parser gave it)
/// </summary>
public class SpanTagRenderer<TPairInline> : HtmlTagRenderer<TPairInline>
    where TPairInline : PairInline
{
    public SpanTagRenderer()
    {
        Tag = "span";
    }
}
