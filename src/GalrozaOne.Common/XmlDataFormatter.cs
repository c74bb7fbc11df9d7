/*
 * Maps object graphs to XML and back in a JSON-like shape. Serializing walks the value
 * recursively: string-keyed dictionaries become an element with one child per key, collections
 * become repeated sibling elements sharing a name, null becomes an empty element, and other values
 * become text via MultiConverter. Deserializing does the reverse, turning leaf elements into their
 * text and parent elements into a SerializationDictionary, with repeated child names gathered into
 * a SerializationArray.
 */
using System.Xml.Linq;
using GalrozaOne.Convert;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// XML format, handled in a JSON way
/// </summary>
internal sealed class XmlDataFormatter : IDataFormatter
{
    /// <summary>
    /// When set, this is used as the XML namespace of every element name built by GetXName, not as
    /// the root element's name.
    /// </summary>
    private readonly string? _RootName;

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlDataFormatter"/> class.
    /// </summary>
    /// <param name="RootName">Name of the root.</param>
    public XmlDataFormatter(string? RootName = null)
    {
        _RootName = RootName;
    }

    public string MimeType => "application/xml";

    /// <summary>
    /// Gets the name of the root.
    /// </summary>
    /// <returns>
    /// The name of the root.
    /// </returns>
    public string? GetRootName() => _RootName;

    public void Serialize(Stream Stream, Object Value, string? Name = null)
    {
        ToXDocument(Value, Name).Save(Stream);
    }

    public XDocument ToXDocument(Object? Value, string? Name)
    {
        // With no name given, the root element is called Document.
        if (Name == null)
            Name = "Document";
        // Single requires the value to yield exactly one element, so a top-level collection with
        // zero or several items throws here.
        var content = SerializeElement(Name, Value).Single();
        return new XDocument(content);
    }

    private XName GetXName(string Name)
    {
        if (GetRootName() != null)
            return XName.Get(Name, GetRootName());

        return XName.Get(Name);
    }

    private IEnumerable<XElement> SerializeElement(string ElementName, Object? Value)
    {
        return SerializeElement(GetXName(ElementName), Value);
    }

    private IEnumerable<XElement> SerializeElement(XName Name, Object? Value)
    {
        // A key/value pair takes its key as the element name, replacing Name.
        KeyValuePair<string, object?>? kv = GetKeyValuePair(Value);
        if (kv != null)
        {
            return SerializeElement(kv.Value.Key, kv.Value.Value);
        }

        var dictionary = GetDictionary(Value);
        if (dictionary != null)
        {
            return SerializeElement(Name, dictionary);
        }

        var collection = GetCollection(Value);
        if (collection != null)
        {
            return SerializeElement(Name, collection);
        }

        // Null yields an element with empty text.
        if (Value == null)
            return (new XElement(Name, "")).ToSingleton();
        return (new XElement(Name, MultiConverter.Default.Convert(Value, Value.GetType(), typeof(string)))).ToSingleton();
    }

    private IEnumerable<XElement> SerializeElement(KeyValuePair<string, object?> Value)
    {
        XName name = (XName)Value.Key;
        return new XElement(name, SerializeElement(Value.Key, Value.Value)).ToSingleton();
    }

    private IEnumerable<XElement> SerializeElement(XName Name, IDictionary<string, object?> Dictionary)
    {
        return new XElement(Name, Dictionary.SelectMany(kv => SerializeElement(kv.Key, kv.Value)).Cast<object>().ToArray()).ToSingleton();
    }

    private IEnumerable<XElement> SerializeElement(XName Name, ICollection<object?> Collection)
    {
        // Each item is written under the same name, so the list [1, 2] under Items gives two
        // sibling Items elements.
        return Collection.SelectMany(Value => SerializeElement(Name, Value));
    }

    private static KeyValuePair<string, object?>? GetKeyValuePair(object? Value)
    {
        KeyValuePair<string, object?> kv;
        if (Value is KeyValuePair<string, object?> pair)
            kv = pair;
        else
            return null;
        return kv;
    }

    private static IDictionary<string, object?>? GetDictionary(Object? Value)
    {
        return (Value as IDictionary<string, object?>);
    }

    private static ICollection<object?>? GetCollection(object? Value)
    {
        return (Value as ICollection<object?>);
    }

    public (object? Object, string RootNodeName) Deserialize(Stream Stream)
    {
        var doc = System.Xml.Linq.XDocument.Load(Stream);
        var contents = DeserializeElement(doc.Root);
        return (contents.Value, contents.Key);
    }

    private KeyValuePair<string, object?> DeserializeElement(XElement element)
    {
        // Elements with children recurse into a dictionary, while leaf elements keep their text as
        // a string.
        if (element.HasElements)
            return new KeyValuePair<string, object?>(element.Name.LocalName, DeserializeElement(element.Elements()));
        // Only the local name is kept, so namespaces are dropped on reading.
        return new KeyValuePair<string, object?>(element.Name.LocalName, element.Value);
    }

    private Object? DeserializeElement(IEnumerable<XElement> element)
    {
        var deserializedElements = element.Select(DeserializeElement).ToArray();
        var dictionary = new SerializationDictionary();
        // Children that share a name are grouped: <a><b>1</b><b>2</b><c>3</c></a> gives b as a
        // SerializationArray of "1" and "2", and c as "3".
        foreach (var deserializedElement in deserializedElements.GroupBy(kv => kv.Key))
        {
            var values = deserializedElement.Select(kv => kv.Value).ToArray();
            if (values.Length == 1)
                dictionary[deserializedElement.Key] = values[0];
            else
                dictionary[deserializedElement.Key] = new SerializationArray(values);
        }
        // With exactly one distinct child name, that single entry is returned instead of the
        // dictionary.
        if (dictionary.Count == 1)
        {
            return dictionary.Single();
        }
        return dictionary;
    }
}
