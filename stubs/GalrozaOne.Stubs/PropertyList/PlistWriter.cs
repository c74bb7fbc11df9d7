// Stand-in for the PropertyList library's PlistWriter (Apple property lists, not served by a package
// registry): writes an object graph as an XML property list, handing the format on to plist-cil.
// Dictionaries, lists, strings, numbers, booleans, dates and byte arrays map to their plist types;
// any other object is written as a dictionary of its public readable properties.
using System.Collections;
using System.Reflection;
using Claunia.PropertyList;

namespace PropertyList;

public class PlistWriter
{
    /// <summary>Writes the graph to the stream as an XML property list.</summary>
    public void Write(object graph, Stream stream)
    {
        ArgumentNullException.ThrowIfNull(graph);
        PropertyListParser.SaveAsXml(ToPlist(graph), stream);
    }

    private static NSObject ToPlist(object? value)
    {
        switch (value)
        {
            case null:
                throw new ArgumentException("Property lists have no null value");
            case NSObject plist:
                return plist;
            case string or bool or byte or sbyte or short or ushort or int or uint or long or ulong or float or double or DateTime or byte[]:
                return NSObject.Wrap(value);
            case decimal d:
                return new NSNumber((double)d);
            case DateTimeOffset dateTimeOffset:
                return new NSDate(dateTimeOffset.UtcDateTime);
            case Enum e:
                return new NSString(e.ToString());
            case Guid or Uri or Version or TimeSpan:
                return new NSString(value.ToString()!);
            case IDictionary dictionary:
            {
                var result = new NSDictionary();
                foreach (DictionaryEntry entry in dictionary)
                    if (entry.Value != null)
                        result.Add(Convert.ToString(entry.Key, System.Globalization.CultureInfo.InvariantCulture)!, ToPlist(entry.Value));
                return result;
            }
            case IEnumerable enumerable:
                return new NSArray(enumerable.Cast<object?>().Where(v => v != null).Select(ToPlist).ToArray());
            default:
            {
                var result = new NSDictionary();
                foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (property.CanRead && property.GetIndexParameters().Length == 0 && property.GetValue(value) is { } propertyValue)
                        result.Add(property.Name, ToPlist(propertyValue));
                return result;
            }
        }
    }
}
