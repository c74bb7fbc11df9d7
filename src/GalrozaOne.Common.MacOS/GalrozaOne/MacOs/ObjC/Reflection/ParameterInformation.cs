using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GalrozaOne.MacOs.ObjC;
using int32_t = System.Int32;
using int64_t = System.Int64;
using uint32_t = System.UInt32;
using uint64_t = System.UInt64;

namespace GalrozaOne.MacOs.ObjC.Reflection
{
    /// <summary>
    /// Describes one type from a runtime type-encoding string. Each instance holds exactly one
    /// kind: a plain CLR type, a struct, an array or a bit field. Pointer, const and in/out are
    /// flags set on top of it.
    /// </summary>
    public record ParameterInformation
    {
        /// <summary>
        /// Used from the character after '['. For "12^f]" it captures size "12" and element "^f".
        /// The element group keeps nested brackets balanced and ends at the matching ']'.
        /// </summary>
        private static readonly Regex ArrayEx = new("(?<arraySize>\\d*)(?<elementType>(?:[^\\[\\]]|(?<open>\\[)|(?<-open>\\]))*(?(open)(?!)))\\]", RegexOptions.None, TimeSpan.FromSeconds(10));
        /// <summary>
        /// Used from the character after '{'. For "CGPoint=dd}" it captures name "CGPoint" and
        /// definition "dd". The name group runs to the first '='; the definition keeps nested
        /// braces balanced and ends at the matching closing brace.
        /// </summary>
        private static readonly Regex StructEx = new("(?<structName>[^=]*)\\=(?<structDefinition>(?:[^{}]|(?<open>\\{)|(?<-open>\\}))*(?(open)(?!)))\\}", RegexOptions.None, TimeSpan.FromSeconds(10));
        /// <summary>
        /// Used from the character after 'b'. For "b5" it captures "5".
        /// </summary>
        private static readonly Regex DigitsEx = new("(?<bits>\\d+)", RegexOptions.None, TimeSpan.FromSeconds(10));

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        public string? ParameterName { get; private set; }

        /// <summary>
        /// Gets the type of the parameter.
        /// </summary>
        /// <remarks>This type is how a parameter appears from the C# side of things</remarks>
        public Type? ActualParameterType { get; }

        /// <summary>
        /// Type for signature
        /// </summary>
        public Type? SignatureParameterType
            => IsPointer ? typeof(nint) : ActualParameterType;
        
        /// <summary>
        /// Gets a value indicating whether this parameter is used as input only.
        /// </summary>
        public bool IsIn { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this parameter is used as output.
        /// </summary>
        public bool IsOut { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this parameter is a pointer.
        /// </summary>
        /// <value><c>true</c> if this instance is pointer; otherwise, <c>false</c>.</value>
        public bool IsPointer { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is constant.
        /// </summary>
        /// <value><c>true</c> if this instance is constant; otherwise, <c>false</c>.</value>
        public bool IsConst { get; private set; }

        /// <summary>
        /// Gets the name of the struct, when this parameter is a struct.
        /// </summary>
        public string? StructName { get; }

        /// <summary>
        /// Gets the struct members.
        /// </summary>
        /// <value>The struct members.</value>
        public ParameterInformation[] StructMembers { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is struct.
        /// </summary>
        public bool IsStruct => StructName != null;

        /// <summary>
        /// Gets the size of the array, when this parameter is an array.
        /// </summary>
        /// <value>The size of the array.null is unknown, zero is a zero-length array.</value>
        public int? ArraySize { get; }

        /// <summary>
        /// Gets type of the array element, when this parameter is an array.
        /// </summary>
        /// <value>The type of the array element.</value>
        public ParameterInformation? ArrayElementType { get; }

        /// <summary>
        /// Gets the size in bits of the field, when this parameter is packed bitfield.
        /// </summary>
        /// <value>The size of the bits.</value>
        public int? BitsSize { get; }

        /// <summary>
        /// Plain-type state. GetLiteralType checks this state first.
        /// </summary>
        private ParameterInformation(Type type)
            => ActualParameterType = type;

        private ParameterInformation(string structName, IEnumerable<ParameterInformation> structMembers)
        {
            StructName = structName;
            // Materializes the lazy member sequence. Member decoding and its exceptions happen
            // here, not when StructMembers is read.
            StructMembers = structMembers.ToArray();
        }

        private ParameterInformation(int? arraySize, ParameterInformation arrayElementType)
        {
            ArraySize = arraySize;
            ArrayElementType = arrayElementType;
        }

        private ParameterInformation(int bitsSize)
            => BitsSize = bitsSize;

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            if (IsOut)
                stringBuilder.Append(IsIn ? "[InOut]" : "[Out]");
            // Produces text like "(Int32* (exported as IntPtr))count", with no space before the
            // name.
            stringBuilder.AppendFormat("({0}{1})", GetLiteralType(), IsPointer ? "* (exported as IntPtr)" : "");
            if (ParameterName != null)
                stringBuilder.Append(ParameterName);
            return stringBuilder.ToString();
        }

        private string GetLiteralType()
        {
            // The branch order follows the constructors: only one of these four fields is set per
            // instance.
            if (ActualParameterType != null)
                return ActualParameterType.Name;
            
            if (StructName != null)
                return StructName + " { " + string.Join(", ", StructMembers.Select(m => m.ToString())) + " }";
            
            if (ArrayElementType != null)
                return $"{ArrayElementType.GetLiteralType()}[{(ArraySize.HasValue ? (object?)ArraySize : "")}]";

            if (BitsSize != null)
                return $"int:{BitsSize}";

            // Reached only by an instance that no constructor has set.
            throw new InvalidOperationException("Unknown object state");
        }
        
        /// <summary>
        /// Decodes the specified objective-c-encoded type.
        /// </summary>
        /// <param name="objcEncodedType">Type of the objc parameter encoded.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        public static ParameterInformation? Decode(string objcEncodedType, string? parameterName)
        {
            // The name is attached to the outermost result only, after all modifiers have been
            // applied.
            var result = Decode(objcEncodedType);
            if (result != null)
                result.ParameterName = parameterName;
            return result;
        }
        
        /// <summary>
        /// Decodes the specified objective-c-encoded type.
        /// </summary>
        /// <param name="objcEncodedType">Type of the objc parameter encoded.</param>
        /// <returns></returns>
        public static ParameterInformation? Decode(string objcEncodedType)
        {
            var i = 0;
            return Decode(objcEncodedType, ref i);
        }

        private static ParameterInformation? Decode(string objcEncodedType, ref int index)
        {
            try
            {
                return InnerDecode(objcEncodedType, ref index);
            }
            catch (Exception ex)
            {
                // Every failure, including the not-implemented codes, is wrapped with the whole
                // encoded string as context.
                throw new FormatException("Unknown encoding '" + objcEncodedType + "'", ex);
            }
        }

        private static IEnumerable<ParameterInformation> DecodeSequence(string objcEncodedType)
        {
            var i = 0;
            // Each call consumes at least the type code character, so the loop always ends.
            while (i < objcEncodedType.Length)
                yield return Decode(objcEncodedType, ref i);
        }

        private static ParameterInformation? InnerDecode(string objcEncodedType, ref int index)
        {
            // An empty string gives null before any character is read.
            if (string.IsNullOrEmpty(objcEncodedType))
                return null;
            ParameterInformation result;
            // Moves past the type code first, so the helpers below start at the character after
            // it.
            var next = objcEncodedType[index++];
            switch (next)
            {
                case 'c':
                    result = new ParameterInformation(typeof(sbyte));
                    break;
                case 'i':
                    result = new ParameterInformation(typeof(Int32));
                    break;
                case 's':
                    result = new ParameterInformation(typeof(Int16));
                    break;
                // 'l' maps to a 32-bit integer, like 'i'. 'L' below does the same for the unsigned
                // form.
                case 'l':
                    result = new ParameterInformation(typeof(Int32));
                    break;
                case 'q':
                    result = new ParameterInformation(typeof(Int64));
                    break;
                case 'C':
                    result = new ParameterInformation(typeof(Byte));
                    break;
                case 'I':
                    result = new ParameterInformation(typeof(UInt32));
                    break;
                case 'S':
                    result = new ParameterInformation(typeof(UInt16));
                    break;
                case 'L':
                    result = new ParameterInformation(typeof(UInt32));
                    break;
                case 'Q':
                    result = new ParameterInformation(typeof(UInt64));
                    break;
                case 'f':
                    result = new ParameterInformation(typeof(Single));
                    break;
                case 'd':
                    result = new ParameterInformation(typeof(Double));
                    break;
                case 'B':
                    result = new ParameterInformation(typeof(Boolean));
                    break;
                case 'v':
                    result = new ParameterInformation(typeof(void));
                    break;
                // A char pointer is described as string.
                case '*':
                    result = new ParameterInformation(typeof(string));
                    break;
                case '@':
                    result = new ParameterInformation(typeof(id));
                    break;
                case '#':
                    result = new ParameterInformation(typeof(Class));
                    break;
                // Selectors and the unknown type '?' both come out as a raw IntPtr.
                case ':':
                    result = new ParameterInformation(typeof(IntPtr));
                    break;
                case '[':
                    result = InnerDecodeArray(objcEncodedType, ref index);
                    break;
                case '{':
                    result = InnerDecodeStruct(objcEncodedType, ref index);
                    break;
                case '(':
                    result = InnerDecodeUnion(objcEncodedType, ref index);
                    break;
                case 'b':
                    result = InnerDecodeBits(objcEncodedType, ref index);
                    break;
                case '^':
                    result = InnerDecodePointer(objcEncodedType, ref index);
                    break;
                case '?':
                    result = new ParameterInformation(typeof(IntPtr));
                    break;
                // Modifier prefixes ('r', 'N', 'o', 'V') decode the type that follows them and
                // then adjust its flags.
                case 'r':
                    result = InnerDecodeConst(objcEncodedType, ref index);
                    break;
                case 'N':
                    result = InnerDecodeInOut(objcEncodedType, ref index);
                    break;
                case 'n':
                    throw new NotImplementedException("n");
                case 'o':
                    result = InnerDecodeOut(objcEncodedType, ref index);
                    break;
                case 'O':
                    throw new NotImplementedException("O");
                case 'R':
                    throw new NotImplementedException("O");
                // The oneway prefix changes no flag; the following type is returned as is.
                case 'V':
                    result = InnerDecodeOneWay(objcEncodedType, ref index);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(objcEncodedType);
            }
            return result;
        }
        
        private static ParameterInformation? InnerDecodeOneWay(string objcEncodedType,  ref int index)
            => InnerDecode(objcEncodedType, ref index);
        
        private static ParameterInformation? InnerDecodeConst(string objcEncodedType, ref int index)
        {
            var result = InnerDecode(objcEncodedType,  ref index);
            result.IsConst = true;
            return result;
        }

        private static ParameterInformation InnerDecodePointer(string objcEncodedType, ref int index)
        {
            // "^i" gives Int32* with IsPointer set, so SignatureParameterType becomes nint.
            var result = InnerDecode(objcEncodedType, ref index);
            
            // C pointer is pointer to target's pointer
            if (result.ActualParameterType != null)
                result = new ParameterInformation(result.ActualParameterType.MakePointerType());
            
            // Struct, array and bit-field targets keep their own description and only gain the
            // pointer flag.
            result.IsPointer = true;
            return result;
        }

        private static ParameterInformation InnerDecodeOut(string objcEncodedType, ref int index)
        {
            var result = InnerDecode(objcEncodedType, ref index);
            // Marks an output-only value.
            result.IsIn = false;
            result.IsOut = true;
            return result;
        }

        private static ParameterInformation InnerDecodeInOut(string objcEncodedType, ref int index)
        {
            var result = InnerDecode(objcEncodedType, ref index);
            // Sets IsOut only; IsIn is left as decoded.
            result.IsOut = true;
            return result;
        }

        private static ParameterInformation InnerDecodeUnion(string objcEncodedType, ref int index)
        {
            throw new NotImplementedException(objcEncodedType);
        }

        private static ParameterInformation InnerDecodeArray(string objcEncodedType, ref int index)
        {
            var match = ArrayEx.Match(objcEncodedType, index);
            var arraySizeString = match.Groups["arraySize"].Value;
            var arraySize = arraySizeString.Length <= 0 ? (int?)null : int.Parse(arraySizeString);
            var elementIndex = 0;
            // The element text is decoded as its own string, with a fresh index starting at 0.
            var arrayElementType = InnerDecode(match.Groups["elementType"].Value, ref elementIndex);
            // Advances past the size, the element and the closing ']'.
            index += match.Length;
            return new ParameterInformation(arraySize, arrayElementType);
        }

        private static ParameterInformation InnerDecodeStruct(string objcEncodedType, ref int index)
        {
            var match = StructEx.Match(objcEncodedType, index);
            // Advances past the name, '=', the members and the closing '}'.
            index += match.Length;
            return InnerDecodeStructContent(match.Groups["structName"].Value, match.Groups["structDefinition"].Value);
        }

        private static ParameterInformation InnerDecodeStructContent(string? name, string? value)
        {
            // Members are decoded from the definition text alone, e.g. "dd" gives two Double
            // members.
            var result = DecodeSequence(value);
            return new ParameterInformation(name, result);
        }

        private static ParameterInformation InnerDecodeBits(string objcEncodedType, ref int index)
        {
            var match = DigitsEx.Match(objcEncodedType, index);
            index += match.Length;
            // Invariant culture keeps the digit parsing independent of the current locale.
            return new ParameterInformation(int.Parse(match.Groups["bits"].Value, CultureInfo.InvariantCulture));
        }
    }
}
