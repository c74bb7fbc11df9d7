/*
 * Extension methods for walking a Markdig syntax tree: flat walks over inline ancestors and
 * following siblings, depth-first pre-order enumeration of nodes, and a parallel walk that wraps
 * each node in an AncestorLink holding its parent's link. The wrapped walk also descends into a
 * leaf block's inline content, which DescendantsAndSelf does not. FindTableRow uses the wrapped
 * walk to locate a node, then climbs its ancestors to the enclosing table row.
 */
using System.Collections.Generic;
using System.Linq;
using Markdig.Extensions.Tables;
using Markdig.Syntax;

internal static class MarkdownTreeExtensions
{
    /// <summary>
    /// Shared empty results, so nodes without children need no new array.
    /// </summary>
    private static readonly MarkdownObject[] Empty = [];
    private static readonly AncestorLink[] EmptyLinks = [];

    public static IEnumerable<Markdig.Syntax.Inlines.Inline> AncestorInlines(this Markdig.Syntax.Inlines.Inline inline)
    {
        for (var i = inline; i != null; i = i.Parent)
            yield return i;
    }

    public static IEnumerable<MarkdownObject> Children(this MarkdownObject md) =>
        md is Markdig.Syntax.Inlines.ContainerInline ci ? ci : md is ContainerBlock cb ? cb : Empty;

    public static IEnumerable<MarkdownObject> DescendantsAndSelf(this MarkdownObject md) =>
        new MarkdownObject[] { md }.Concat(md.Children().SelectMany(DescendantsAndSelf));

    public static IEnumerable<AncestorLink> ChildNodes(this AncestorLink link)
    {
        if (link.Node() is Markdig.Syntax.Inlines.ContainerInline inline)
            return inline.Select(i => new AncestorLink(i, link));
        if (link.Node() is ContainerBlock container)
            return container.Select(b => new AncestorLink(b, link));
        if (link.Node() is LeafBlock { Inline: not null } leaf)
            return leaf.Inline.Select(i => new AncestorLink(i, link));

        return EmptyLinks;
    }

    public static IEnumerable<AncestorLink> WrapTree(this MarkdownObject md)
    {
        var start = new AncestorLink(md, null);
        return start.WrapTree();
    }

    private static IEnumerable<AncestorLink> WrapTree(this AncestorLink link) =>
        new[] { link }.Concat(link.ChildNodes().SelectMany(WrapTree));

    public static IEnumerable<Markdig.Syntax.Inlines.Inline> FollowingSiblingInlines(this Markdig.Syntax.Inlines.Inline inline)
    {
        for (var i = inline.NextSibling; i != null; i = i.NextSibling)
            yield return i;
    }

    /// <summary>
    /// Walks the whole tree from md on every call and matches by reference; a node not under md
    /// gives (null, null).
    /// </summary>
    public static (Table Table, TableRow Row) FindTableRow(this MarkdownDocument md, MarkdownObject mdo) =>
        md.WrapTree().FirstOrDefault(l => l.Node() == mdo) is AncestorLink link
            ? link.GetTableRow()
            : (null, null);

    public static (Table Table, TableRow Row) GetTableRow(this AncestorLink link)
    {
        var row = link.Ancestors().FirstOrDefault(l => l.Node() is TableRow)?.Node() as TableRow;
        // The row's parent is cast to Table, so a row under any other parent throws
        // InvalidCastException.
        return row == null ? (null, null) : ((Table)row.Parent, row);
    }
}
