/*
 * Reads INI text into a flat dictionary and cannot write it, since Serialize throws. A "[name]"
 * line sets the current section. A line starting with a letter and holding '=' becomes a key,
 * prefixed "section." once a section has been seen. Other lines are skipped.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Serialization;
sealed class IniSectionFormatter : IniFormatter
{
protected override void Serialize(TextWriter _, IEnumerable<KeyValuePair<string, string>> __)
{
        throw new InvalidOperationException();
}
protected override IDictionary<string, object> Deserialize(TextReader reader)
{
    var result = new Dictionary<string, object>();
        string line;
        string section = null;
        while ((line = reader.ReadLine()) != null)
        {
            var trimmedLine = line.TrimStart();
            // Only leading space is trimmed, so "[db]" yields "db", while "[db] " has trailing
            // space and is skipped.
            if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                section = trimmedLine.Substring(1, trimmedLine.Length - 1 - 1);
            else if (char.IsLetter(trimmedLine.FirstOrDefault()))
            {
                // The first '=' splits the line: "a=b=c" gives name "a" and value "b=c".
                var valueIndex = trimmedLine.IndexOf('=');
                if (valueIndex >= 0)
                {
                    var name = trimmedLine.Substring(0, valueIndex).Trim();
                    var value = trimmedLine.Substring(valueIndex + 1).Trim();
                    if (value == "")
                        value = null;
                    // An empty value reaches Parse as null. A repeated key overwrites the earlier
                    // one.
                    result[(section != null ? section + "." : null) + name] = Parse(value);
                }
            }
        }
        return result;
}
}
