// Stand-in for the PropertyList library's PlistReader (Apple property lists, not served by a package
// registry): reads an XML, binary or ASCII property list, handing the format on to plist-cil, into plain
// objects: Dictionary<string, object> for dictionaries, object[] for arrays, and string, bool, long,
// double, DateTime or byte[] for values.
using Claunia.PropertyList;

namespace PropertyList;

public class PlistReader
{
    /// <summary>Reads a property list; its root comes back as a plain object.</summary>
    public object Read(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        return ToObject(PropertyListParser.Parse(stream));
    }

    private static object ToObject(NSObject plist) => plist switch
    {
        NSDictionary dictionary => dictionary.ToDictionary(e => e.Key, e => ToObject(e.Value)),
        NSArray array => array.Select(ToObject).ToArray(),
        NSSet set => set.AllObjects().Select(ToObject).ToArray(),
        _ => plist.ToObject()
    };
}
