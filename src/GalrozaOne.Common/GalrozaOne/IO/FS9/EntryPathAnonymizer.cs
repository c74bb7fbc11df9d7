/*
 * Rewrites an entry path so that names below known system folders are replaced by their letter
 * counts, while punctuation, digits, edge letters and short extensions stay readable. The
 * constructor loads the resolved paths of the listed special folders into a trie. GetAnonymized
 * asks the trie how many leading segments match and keeps at least three leading segments. It
 * sends each later segment through AnonymizePart, which may split off an extension and masks the
 * name with AnonymizeEntryName. Each masked run of characters is written as its length in circled
 * numbers.
 */
using System.Collections.Immutable;
using System.Xml;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9;

public class EntryPathAnonymizer
{
    /// <summary>
    /// Special folders whose resolved paths seed the trie of segments that are left untouched.
    /// </summary>
    private static readonly IEnumerable<Environment.SpecialFolder> AnonymizedFolders = new[]
    {
        Environment.SpecialFolder.ApplicationData,
        Environment.SpecialFolder.CommonApplicationData,
        Environment.SpecialFolder.LocalApplicationData,
        Environment.SpecialFolder.LocalApplicationData
    };

    /// <summary>
    /// Compared against the part before any extension; on a match that name is kept, though a long
    /// extension can still be masked.
    /// </summary>
    private static readonly ISet<string> InvariantFolderNames = new HashSet<string>
    {
        XmlConvert.EncodeName("EXCHANGE-VALIDATION-FILE-NAME")
    };

    public static readonly EntryPathAnonymizer Default = new();

    private readonly TrieNode entryRootNode = new();

    /// <summary>
    /// Builds the trie once; Default is the only instance, since the constructor is private.
    /// </summary>
    private EntryPathAnonymizer()
    {
        foreach (var entryPath in GetEntries())
        {
            entryRootNode.GetOrAddPath(entryPath);
        }
    }

    public EntryPath GetAnonymized(EntryPath entryPath, bool? isDirectory = default)
    {
        // The kept prefix is the longer of the known-folder match and three segments, capped at
        // the path length; e.g. a five-segment path matching two known segments keeps segments 0
        // to 2 and anonymizes 3 and 4.
        var begin = Math.Min(Math.Max(GetStandardStart(entryPath), 3), entryPath.Length);
        var anonymized = entryPath[..begin];
        for (var i = begin; i < entryPath.Length; i++)
            anonymized /= AnonymizePart(entryPath[i], isDirectory == null ? null : !isDirectory.Value && i == entryPath.Length - 1);
        return anonymized;
    }

    private string AnonymizePart(string entryName, bool? isChild)
    {
        // entryName can have no extension
        string? extension;
        // Segments known not to be files keep their dots inside the name, so "data.old" is masked
        // whole to "⑦d", whereas splitting it gives "③a.old".
        if (isChild != null && !isChild.Value)
            (entryName, extension) = (entryName, null);
        else
            (entryName, extension) = SplitExtension(entryName);

        if (!InvariantFolderNames.Contains(entryName))
            entryName = AnonymizeEntryName(entryName);
        // Extensions longer than four characters are masked only when the kind is unknown; a known
        // file keeps its extension whatever its length.
        if (isChild == null && extension != null && extension.Length > 4)
            extension = AnonymizeEntryName(extension);
        return JoinExtension(entryName, extension);
    }

    private string AnonymizeEntryName(string entryNameWithoutExtension)
    {
        if (entryNameWithoutExtension.IsNullOrEmpty())
            return entryNameWithoutExtension;

        // Leading non-letters stay as the head: begin is the index of the first letter, or the
        // length if there is none.
        var extendedRoot = GetBeginIndex(entryNameWithoutExtension, IsStandardLaterChar);

        var begin = extendedRoot;
        var end = GetWithExtensionEndIndex(entryNameWithoutExtension, begin, IsStandardLaterChar);
        // A final letter is kept as the tail; e.g. "Documents" gives begin 0 and end 8, so
        // "Document" becomes "⑧" and the result is "⑧s", while "_report2" becomes "_⑥2". A
        // one-letter name stays as it is.
        if (end > begin && end == entryNameWithoutExtension.Length)
            end--;
        var head = entryNameWithoutExtension[..begin];
        var anonymized = entryNameWithoutExtension[begin..end];
        var tail = entryNameWithoutExtension[end..];
        anonymized = AnonymizeSegment(anonymized); // encode anonymized part length
        return head + anonymized + tail;
    }

    private string AnonymizeSegment(string segment)
    {
        if (segment.IsNullOrEmpty())
            return segment;
        return Encode(segment.Length);
    }

    private static string Encode(int length)
    {
        if (length == 0)
            return "⓪";
        // Lengths 1 to 20 map onto the contiguous circled numbers starting at ①.
        if (length <= 20)
            return ((char)('①' + length - 1)).ToString();
        // Longer lengths are spelled digit by digit, e.g. 25 becomes "②⑤" and 30 becomes "③⓪".
        var head = "";
        while (length > 0)
        {
            head = Encode(length % 10) + head;
            length /= 10;
        }
        return head;
    }

    private int GetBeginIndex(string entryNameWithoutExtension, Func<char, bool> testAfterIndex)
    {
        for (var i = 0; i < entryNameWithoutExtension.Length; i++)
        {
            if (!testAfterIndex(entryNameWithoutExtension[i]))
                return i;
        }

        return entryNameWithoutExtension.Length;
    }

    private int GetWithExtensionEndIndex(string entryNameWithoutExtension, int minimumEndIndex,
        Func<char, bool> testLaterIndex)
    {
        // one character backward, otherwise, what's there to anonymize?
        for (var i = entryNameWithoutExtension.Length - 1; i > minimumEndIndex; i--)
        {
            if (!testLaterIndex(entryNameWithoutExtension[i]))
                return i + 1;
        }

        return minimumEndIndex;
    }

    private static bool IsStandardLaterChar(char c)
    {
        return !IsStandardChar(c);
    }

    private static bool IsStandardChar(char c)
    {
        return char.IsLetter(c);
    }

    private string JoinExtension(string entryName, string? extension)
    {
        if (extension == null)
            return entryName;
        return entryName + "." + extension;
    }

    private (string Name, string? Extension) SplitExtension(string entryName)
    {
        var extensionStart = entryName.LastIndexOf('.');
        if (extensionStart < 0)
            return (entryName, null);
        return (entryName[..extensionStart], entryName[(extensionStart + 1)..]);
    }

    private int GetStandardStart(EntryPath entryPath)
    {
        // Number of leading segments that match a known folder path exactly, segment by segment.
        return entryRootNode.CountKnownSegments(entryPath);
    }

    /// <summary>
    /// Trie of path segments keyed with the dictionary's default string comparer, so matching is
    /// case-sensitive.
    /// </summary>
    private sealed class TrieNode
    {
        private readonly IDictionary<string, TrieNode> children = new Dictionary<string, TrieNode>();

        private TrieNode? Get(string? name)
        {
            if (children.TryGetValue(name!, out var node))
                return node;
            return null;
        }

        private TrieNode AddOrGet(string? name)
        {
            return Get(name) ?? Add(name);
        }

        private TrieNode Add(string? name)
        {
            var newNode = new TrieNode();
            children[name!] = newNode;
            return newNode;
        }

        public TrieNode GetOrAddPath(EntryPath entryPath)
        {
            if (entryPath.Length == 0)
                return this;
            var childNode = AddOrGet(entryPath[0]);
            return childNode.GetOrAddPath(entryPath[1..]);
        }

        /// <summary>
        /// Follows existing children from this node and stops at the first segment that has none.
        /// </summary>
        public int CountKnownSegments(EntryPath entryPath)
        {
            if (entryPath.Length == 0)
                return 0;
            var childNode = Get(entryPath[0]);
            if (childNode == null)
                return 0;
            return 1 + childNode.CountKnownSegments(entryPath[1..]);
        }
    }

    private static IEnumerable<EntryPath> GetEntries()
    {
        foreach (var folder in AnonymizedFolders)
        {
            var folderPath = Environment.GetFolderPath(folder);
            // Folders that resolve to nothing or cannot be parsed for this platform are skipped.
            if (folderPath.IsNullOrEmpty())
                continue;
            var entryPath = EntryPath.FromCurrentPlatform(folderPath);
            if (entryPath == null)
                continue;
            yield return entryPath;
        }
    }
}
