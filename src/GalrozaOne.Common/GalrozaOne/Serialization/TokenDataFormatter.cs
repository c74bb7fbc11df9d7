/*
 * Converts object graphs to a token-based text format and back, leaving the concrete syntax to
 * subclasses. When writing, each value is sorted into one of six kinds: null, number (every
 * numeric primitive widened to decimal), string, bool, dictionary or enumerable. It then goes
 * through a virtual Serialize* method that writes the key and then the value through the abstract
 * writers. Collections recurse element by element, with a separator after each one. When reading,
 * tokens from the abstract ReadToken are rebuilt into nested SerializationArray and
 * SerializationDictionary values, and a preceding string is paired with the following value as its
 * key.
 */
using System.Collections;
using System.Data;
using System.Globalization;
using GalrozaOne.IO;
using GalrozaOne.Text;
using GalrozaOne.Utility;

namespace GalrozaOne.Serialization
{
    public abstract class TokenDataFormatter : IDataFormatter
    {
        public abstract string MimeType { get; }

        /// <summary>
        /// Called after every collection element, and isFinal is true only after the last one:
        /// three elements give false, false, true, and an empty collection gives no call.
        /// </summary>
        protected abstract void SerializeSeparator(TextWriter outputTextWriter, bool isFinal, int depth);

        #region Serialize value

        /// <summary>
        /// key is null for the root value and for array elements, so implementations must accept
        /// null.
        /// </summary>
        protected abstract void SerializeKey(TextWriter outputTextWriter, string key, int depth);
        protected abstract void SerializeNullValue(TextWriter outputTextWriter, int depth);
        protected abstract void SerializeValue(TextWriter outputTextWriter, bool value, int depth);
        /// <summary>
        /// Every numeric value arrives here as decimal, including ones that started as float or
        /// double.
        /// </summary>
        protected abstract void SerializeValue(TextWriter outputTextWriter, decimal value, int depth);
        protected abstract void SerializeValue(TextWriter outputTextWriter, string value, int depth);
        protected abstract void SerializeValue(TextWriter outputTextWriter, IEnumerable<KeyValuePair<string, object>> value, int depth);
        protected abstract void SerializeValue(TextWriter outputTextWriter, IEnumerable value, int depth);
        #endregion

        #region Deserialize value
        /// <summary>
        /// Token kinds returned by ReadToken. End stops the outermost read, and String is the only
        /// kind that can be held as a pending key.
        /// </summary>
        protected enum TokenType
        {
            End,
            ArrayStart,
            ArrayEnd,
            DictionaryStart,
            DictionaryEnd,
            ValueSeparator,
            KeySeparator,
            String,
            Number,
            Null,
            Bool
        }

        protected class Token
        {
            private readonly TokenType _type;
            private readonly object _value;

            public Token(TokenType type, object value = null)
            {
                _type = type;
                _value = value;
            }

            public TokenType Type => _type;

            public object Value => _value;

            /// <summary>
            /// Lets ReadToken return a bare TokenType for tokens that carry no payload; Value then
            /// stays null.
            /// </summary>
            public static implicit operator Token(TokenType type) => new(type);
        }

        protected abstract Token ReadToken(TextReader inputReader);
        #endregion

        public void Serialize(Stream outputStream, object item, string rootNodeName = null)
        {
            using TextWriter writer = new StreamWriter(outputStream.Retain(), Encodings.UTF8NoBom);
            Serialize(writer, null, item, 0);
        }

        /// <summary>
        /// Depth is passed on unchanged, and each element is a pair whose Key is written before its
        /// Value.
        /// </summary>
        protected void Serialize(TextWriter outputTextWriter, IEnumerable<KeyValuePair<string, object>> value, int depth)
        {
            // SerializeCollection yields an element before writing its separator, so this loop
            // body writes the element first and the separator follows when the loop asks for the
            // next one.
            foreach (var element in SerializeCollection(outputTextWriter, value, depth))
            {
                // can't be null, actually
                var pair = (KeyValuePair<string, object>)element;
                Serialize(outputTextWriter, pair.Key, pair.Value, depth);
            }
        }

        /// <summary>
        /// Array elements are written with a null key.
        /// </summary>
        protected void Serialize(TextWriter outputTextWriter, IEnumerable value, int depth)
        {
            foreach (var element in SerializeCollection(outputTextWriter, value, depth))
                Serialize(outputTextWriter, null, element, depth);
        }

        /// <summary>
        /// Order matters here: strings and dictionaries are also IEnumerable, so the scalar checks
        /// and IsDictionary must run before the IEnumerable test. A non-null value of an unmapped,
        /// non-enumerable type, such as char, DateTime or an enum, writes nothing.
        /// </summary>
        private void Serialize(TextWriter writer, string key, object value, int depth)
        {
            if (value is null)
            {
                SerializeKey(writer, key, depth);
                SerializeNullValue(writer, depth);
                return;
            }

            var valueType = value.GetType();
            var serializableType = GetSerializableType(valueType);
            if (serializableType == typeof(decimal))
            {
                // For example, an int 5 is converted to decimal 5 so that the (decimal) cast in
                // SerializeNumber succeeds.
                SerializeNumber(writer, key, ConversionUtility.ChangeType(value, serializableType), depth);
                return;
            }
            if (serializableType == typeof(string))
            {
                SerializeString(writer, key, ConversionUtility.ChangeType(value, serializableType), depth);
                return;
            }

            if (serializableType == typeof(bool))
            {
                SerializeBool(writer, key, ConversionUtility.ChangeType(value, serializableType), depth);
                return;
            }

            if (IsDictionary(valueType))
            {
                SerializeDictionary(writer, key, value, depth);
                return;
            }

            if (typeof(IEnumerable).IsAssignableFrom(valueType))
            {
                SerializeArray(writer, key, value, depth);
                return;
            }
        }

        public static bool IsDictionary(Type type) => IsDictionary(type, out _, out _);

        /// <summary>
        /// Returns true in three cases. One is SerializationDictionary, with null key and value
        /// types. Another is a one-argument generic whose argument is KeyValuePair&lt;K,V&gt;;
        /// List&lt;KeyValuePair&lt;string,int&gt;&gt; gives string and int. The last is a
        /// two-argument generic that implements IEnumerable&lt;KeyValuePair&lt;K,V&gt;&gt;, such as
        /// Dictionary&lt;string,int&gt;. Any other generic arity returns false.
        /// </summary>
        public static bool IsDictionary(Type type, out Type keyType, out Type valueType)
        {
            if (typeof(SerializationDictionary).IsAssignableFrom(type))
            {
                keyType = null;
                valueType = null;
                return true;
            }
            if (!type.IsGenericType)
            {
                keyType = null;
                valueType = null;
                return false;
            }

            var genericArguments = type.GetGenericArguments();
            switch (genericArguments.Length)
            {
                case 1:
                    return IsKeyValuePair(genericArguments[0], out keyType, out valueType);
                case 2:
                    foreach (var runtimeInterface in TypeUtility.GetAllInterfaces(type))
                        if (runtimeInterface.IsGenericType && runtimeInterface.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                            IsKeyValuePair(runtimeInterface.GenericTypeArguments[0], out keyType, out valueType))
                            return true;
                    break;
            }

            keyType = null;
            valueType = null;
            return false;
        }

        private static bool IsKeyValuePair(Type type, out Type keyType, out Type valueType)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
            {
                var keyValuePairArguments = type.GenericTypeArguments;
                keyType = keyValuePairArguments[0];
                valueType = keyValuePairArguments[1];
                return true;
            }
            valueType = null;
            keyType = null;
            return false;
        }

        /// <summary>
        /// Materializes the collection first so the last index is known for isFinal. Because this
        /// is an iterator, the separator after element i is written only when the caller resumes
        /// the loop, after it has serialized element i, and nothing runs until enumeration starts.
        /// </summary>
        protected IEnumerable<object> SerializeCollection(TextWriter outputTextWriter, IEnumerable collection, int depth)
        {
            var values = collection.Cast<object>().ToList();
            for (var index = 0; index < values.Count; index++)
            {
                yield return values[index];
                SerializeSeparator(outputTextWriter, index == values.Count - 1, depth);
            }
        }

        protected virtual void SerializeBool(TextWriter outputTextWriter, string key, object value, int depth)
        {
            SerializeKey(outputTextWriter, key, depth);
            SerializeValue(outputTextWriter, (bool)value, depth);
        }

        protected virtual void SerializeNumber(TextWriter outputTextWriter, string key, object value, int depth)
        {
            SerializeKey(outputTextWriter, key, depth);
            SerializeValue(outputTextWriter, (decimal)value, depth);
        }

        protected virtual void SerializeString(TextWriter outputTextWriter, string key, object value, int depth)
        {
            SerializeKey(outputTextWriter, key, depth);
            SerializeValue(outputTextWriter, (string)value, depth);
        }

        protected virtual void SerializeDictionary(TextWriter outputTextWriter, string key, object value, int depth)
        {
            SerializeKey(outputTextWriter, key, depth);
            // A collection that already enumerates KeyValuePair<string, object>, such as
            // Dictionary<string, object>, passes straight through. Dictionary<string, int> does
            // not match, because KeyValuePair is a struct and IEnumerable<T> variance does not
            // apply to it, so it goes through ToPairs.
            SerializeValue(outputTextWriter, value as IEnumerable<KeyValuePair<string, object>> ?? ToPairs((IEnumerable)value), depth);
        }

        /// <summary>
        /// Reads the Key and Value properties by reflection, so any element type exposing them
        /// works. Keys become strings using the invariant culture, so a double key 1.5 becomes
        /// "1.5" whatever the current culture is.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, object>> ToPairs(IEnumerable items)
        {
            var pairs = new List<KeyValuePair<string, object>>();
            foreach (var item in items)
            {
                var itemType = item.GetType();
                var itemKey = itemType.GetProperty("Key").GetValue(item);
                pairs.Add(new KeyValuePair<string, object>(System.Convert.ToString(itemKey, CultureInfo.InvariantCulture), itemType.GetProperty("Value").GetValue(item)));
            }
            return pairs;
        }

        protected virtual void SerializeArray(TextWriter outputTextWriter, string key, object value, int depth)
        {
            SerializeKey(outputTextWriter, key, depth);
            SerializeValue(outputTextWriter, (IEnumerable)value, depth);
        }

        /// <summary>
        /// Maps every integral and floating primitive to decimal and maps string and bool to
        /// themselves. Anything else (char, DateTime, enums, collections) maps to null, which sends
        /// the value on to the dictionary and enumerable checks.
        /// </summary>
        public static Type GetSerializableType(Type originalType)
        {
            if (originalType == typeof(int) || originalType == typeof(uint))
                return typeof(decimal);
            if (originalType == typeof(short) || originalType == typeof(ushort))
                return typeof(decimal);
            if (originalType == typeof(long) || originalType == typeof(ulong))
                return typeof(decimal);
            if (originalType == typeof(float) || originalType == typeof(double) || originalType == typeof(decimal))
                return typeof(decimal);
            if (originalType == typeof(byte) || originalType == typeof(sbyte))
                return typeof(decimal);
            if (originalType == typeof(string))
                return typeof(string);
            if (originalType == typeof(bool))
                return typeof(bool);
            return null;
        }

        /// <summary>
        /// The stream may hold at most one top-level value, and the tuple returns the value first
        /// and its key second. An empty token stream yields (null, null) because SingleOrDefault
        /// returns a default pair, while two or more top-level values throw.
        /// </summary>
        public (object, string) Deserialize(Stream inputStream)
        {
            using var reader = new StreamReader(inputStream.Retain());
            var keyValuePair = (KeyValuePair<string, object>)DeserializeValues(reader);
            return (keyValuePair.Value, keyValuePair.Key);
        }

        /// <summary>
        /// Recursive reader for one nesting level: ArrayStart and DictionaryStart recurse, and the
        /// matching end token returns this level's list of pairs. valueBuffer holds at most a
        /// pending key string plus one value. NormalizeValues turns one buffered item into a
        /// keyless pair and two into a keyed pair.
        /// </summary>
        protected virtual object DeserializeValues(TextReader inputTextReader)
        {
            var values = new List<KeyValuePair<string, object>>();
            var valueBuffer = new List<object>();
            do
            {
                var token = ReadToken(inputTextReader);
                switch (token.Type)
                {
                    case TokenType.ArrayStart:
                        // Array elements keep only their values and drop any keys.
                        valueBuffer.Add(new SerializationArray(AsPairs(DeserializeValues(inputTextReader)).Select(p => p.Value)));
                        NormalizeValues();
                        break;

                    case TokenType.DictionaryStart:
                        // Trace: the tokens "a", KeySeparator, Number 1, ValueSeparator, "b",
                        // KeySeparator, "x", DictionaryEnd produce the pairs ("a",1) and
                        // ("b","x"). ToDictionary throws on a duplicate key or on a value that has
                        // no key.
                        valueBuffer.Add(new SerializationDictionary(AsPairs(DeserializeValues(inputTextReader)).ToDictionary(p => p.Key, p => p.Value)));
                        NormalizeValues();
                        break;

                    case TokenType.ArrayEnd:
                    case TokenType.DictionaryEnd:
                        NormalizeValues();
                        return values;

                    case TokenType.End:
                        NormalizeValues();
                        // A nested call that reaches End instead of a closing token also returns
                        // here, with a single pair that AsPairs wraps into a one-element sequence.
                        return values.SingleOrDefault();

                    case TokenType.ValueSeparator:
                        NormalizeValues();
                        break;

                    case TokenType.KeySeparator:
                        // A key is recognised by its position as the first of two buffered items,
                        // not by this token, so nothing happens here.
                        break;

                    // A string may turn out to be a key, so it stays buffered until a second item
                    // arrives or a separator or end token flushes it as a keyless value.
                    case TokenType.String:
                        valueBuffer.Add(token.Value);
                        if (valueBuffer.Count == 2)
                            NormalizeValues();
                        break;

                    // Number, Null and Bool can only be values, so they flush at once, paired with
                    // any buffered key string.
                    default:
                        valueBuffer.Add(token.Value);
                        NormalizeValues();
                        break;

                }
            } while (true);

            IEnumerable<KeyValuePair<string, object>> AsPairs(object item) => item as IEnumerable<KeyValuePair<string, object>> ??
                                                                              new[] { (KeyValuePair<string, object>)item };

            void NormalizeValues()
            {
                switch (valueBuffer.Count)
                {
                    case 1:
                        values.Add(new KeyValuePair<string, object>(null, valueBuffer[0]));
                        break;
                    case 2:
                        // Index 0 is always a string here, because every non-string token flushes
                        // immediately and never leaves a second item in the buffer.
                        values.Add(new KeyValuePair<string, object>((string)valueBuffer[0], valueBuffer[1]));
                        break;
                }
                valueBuffer.Clear();
            }
        }
    }
}
