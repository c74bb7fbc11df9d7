/*
 * Reads one named value from an object, trying three sources in turn: a dictionary's entries, then
 * public instance properties that take no index, then public instance fields. A miss gives false
 * with a null value, so the caller can tell an absent member from a null one.
 */
using System.Collections;
using System.Reflection;

namespace GalrozaOne.Utility
{
    public static partial class MemberWalker
    {
        /// <summary>
        /// Reads one member (property, field, or dictionary entry) of an object.
        /// </summary>
        /// <returns><c>false</c> when the object has no such member.</returns>
        public static bool TryGetMemberValue(object o, string name, out object? value, bool ignoreCase = true)
        {
            if (o is IDictionary dictionary)
            {
                // Non-string keys are skipped. The first key that matches in enumeration order
                // wins, so with ignoreCase "Title" and "title" cannot both be reached.
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (entry.Key is string key && string.Compare(key, name, ignoreCase) == 0)
                    {
                        value = entry.Value;
                        return true;
                    }
                }
                value = null;
                return false;
            }
            var flags = BindingFlags.Instance | BindingFlags.Public | (ignoreCase ? BindingFlags.IgnoreCase : 0);
            var type = o.GetType();
            // A property wins over a field of the same name. An indexer is passed over because it
            // cannot be read without arguments.
            if (type.GetProperty(name, flags) is { } property && property.GetIndexParameters().Length == 0)
            {
                value = property.GetValue(o);
                return true;
            }
            if (type.GetField(name, flags) is { } field)
            {
                value = field.GetValue(o);
                return true;
            }
            value = null;
            return false;
        }
    }
}
