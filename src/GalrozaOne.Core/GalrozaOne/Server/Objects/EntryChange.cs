/*
 * Records one change to a file-system entry (its date, operation, path, optional new path,
 * namespace and quota delta) and turns it into one space-separated text line and back. ToLiteral
 * builds the line and Write appends it to a stream. Read and the string constructor both parse
 * lines through ParseEntryChange. The string constructor then copies the parsed values in through
 * the private copy constructor. The fields are readonly, but the init accessors can still set
 * them, and the DataMember attributes expose them for serialization.
 */
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;
using static GalrozaOne.Utility.StringEscaping;
using Sprache;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Objects
{
    [DataContract(Name = "EntryChange")]
    public partial class EntryChange : ILiteralParameter
    {
        private readonly DateTime _date;
        private readonly EntryChangeOperation _operation;
        private readonly EntryPath _entryPath;
        private readonly EntryPath _newEntryPath;
        private readonly string _namespace;
        private readonly long _quotaDelta;

        protected EntryChange()
        {
        }

        public EntryChange(DateTime date, EntryChangeOperation operation, EntryPath entryPath, EntryPath newEntryPath, string ns, long quotaDelta)
        {
            _date = date;
            _operation = operation;
            _entryPath = entryPath;
            _newEntryPath = newEntryPath;
            _namespace = ns;
            _quotaDelta = quotaDelta;
        }

        /// <summary>
        /// Parses a change from its literal (see <see cref="ToLiteral"/>).
        /// </summary>
        /// <exception cref="FormatException">The literal is no change</exception>
        public EntryChange(string literal)
            : this(ParseEntryChange(literal) ?? throw new FormatException($"Not an entry change: “{literal}”"))
        {
        }

        /// <summary>
        /// Lets the string constructor chain to a parsed instance's values, since a constructor
        /// cannot assign this.
        /// </summary>
        private EntryChange(EntryChange original)
            : this(original._date, original._operation, original._entryPath, original._newEntryPath, original._namespace, original._quotaDelta)
        {
        }

        [DataMember(Name = "Date")]
        public virtual DateTime Date { get => _date; init => _date = value; }
        [DataMember(Name = "Operation")]
        public virtual EntryChangeOperation Operation { get => _operation; init => _operation = value; }
        [DataMember(Name = "Path")]
        public virtual EntryPath EntryPath { get => _entryPath; init => _entryPath = value; }
        [DataMember(Name = "NewPath", EmitDefaultValue = false)]
        public virtual EntryPath NewEntryPath { get => _newEntryPath; init => _newEntryPath = value; }
        /// <summary>
        /// A move with a new path resolves to where the entry ends up. A move without one, and
        /// every other operation, resolves to EntryPath.
        /// </summary>
        public EntryPath TargetEntryPath
        {
            get
            {
                if (Operation == EntryChangeOperation.Move && NewEntryPath != null)
                    return NewEntryPath;
                return EntryPath;
            }
        }

        [DataMember(Name = "Namespace")]
        public virtual string Namespace { get => _namespace; init => _namespace = value; }
        [DataMember(Name = "QuotaDelta")]
        public virtual long QuotaDelta { get => _quotaDelta; init => _quotaDelta = value; }

        public string ToLiteralParameter() => this.ToLiteral();

        public void Write(StreamWriter writer) => writer.WriteLine(ToLiteral());

        /// <summary>
        /// Date is written in UTC with seven fraction digits, then a literal 00 and Z. A null
        /// NewEntryPath becomes an empty string, which leaves the line ending in a space.
        /// </summary>
        public virtual string ToLiteral() => $"{Date.ToUniversalTime():yyyyMMddTHHmmss.fffffff00Z} {GetOperationString(Operation)} {GetEntryString(EntryPath)} {QuotaDelta} {GetEntryString(NewEntryPath)}";

        /// <summary>
        /// Reads lazily until ReadLine returns null, and silently skips lines that ParseEntryChange
        /// rejects.
        /// </summary>
        public static IEnumerable<EntryChange> Read(TextReader streamReader)
        {
            while (true)
            {
                var line = streamReader.ReadLine();
                if (line == null)
                    yield break;
                var entryChange = ParseEntryChange(line);
                if (entryChange == null)
                    continue;
                yield return entryChange;
            }
        }

        private static EntryChange ParseEntryChange(string value)
        {
            EntryPath entryPath;
            // Removing empty entries drops the empty token left by a null new path, so a
            // four-token line means there is no new path.
            var tokens = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length < 4)
                return null;
            // The parse result is ignored, so a malformed date leaves the default DateTime and the
            // line is still accepted.
            DateTime.TryParseExact(tokens[0], "yyyyMMddTHHmmss.fffffff00Z", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var date);
            var operation = ParseOperation(tokens[1]);
            if (operation == null)
                return null;
            var parsedPath = ParseEntryPath(tokens[2]);
            entryPath = parsedPath.entryPath;
            string entryNamespace = parsedPath.ns;
            if (!long.TryParse(tokens[3], out var quotaDelta))
                return null;
            // Only the path part of the new path is kept, and its namespace is discarded in favour
            // of the one from tokens[2].
            EntryPath newEntryPath = tokens.Length > 4 ? ParseNewEntryPath(tokens[4]).entryPath : null;
            return new EntryChange(date, operation.Value, entryPath, newEntryPath, entryNamespace, quotaDelta);
        }

        private static (EntryPath entryPath, string ns) ParseEntryPath(string value)
        {
            // This is the form GetEntryString writes. For example, "./ns/a/b" splits into ".",
            // "ns", "a", "b", giving namespace "ns" and the path a/b.
            if (value.StartsWith("./"))
                return ParseNewEntryPath(value);
            // old
            var path = value.Split('/');
            // The first segment is the namespace and the second is skipped, without unescaping.
            // For example, "ns/x/a/b" gives namespace "ns" and the path a/b.
            return (EntryPath.Relative(path.Skip(2)), path[0]);
        }

        /// <summary>
        /// An unrecognised token returns null, which makes ParseEntryChange reject the whole line.
        /// </summary>
        private static EntryChangeOperation? ParseOperation(string op)
        {
            switch (op)
            {
                case "+f":
                    return EntryChangeOperation.CreateFile;
                case "+d":
                    return EntryChangeOperation.CreateDirectory;
                case "-":
                    return EntryChangeOperation.Delete;
                case "/":
                    return EntryChangeOperation.Move;
            }
            return null;
        }

        private static (EntryPath entryPath, string ns) ParseNewEntryPath(string path)
        {
            var tokens = path.Split('/');
            // Skip(2) drops the leading "." and the namespace. The namespace is returned as it
            // appears in the token, while the path segments are unescaped.
            return (EntryPath.Relative(tokens.Select(Url.Unescape).Skip(2)), tokens[1]);
        }

        private string GetEntryString(EntryPath entryPath)
        {
            if (entryPath == null)
                return "";
            const string prefix = "./";
            // Both paths are written with this instance's Namespace, so the entry and its new path
            // always share one namespace in the literal.
            return prefix + Namespace + entryPath.LiteralUri;
        }

        private static string GetOperationString(EntryChangeOperation operation)
        {
            switch (operation)
            {
                case EntryChangeOperation.CreateFile:
                    return "+f";
                case EntryChangeOperation.CreateDirectory:
                    return "+d";
                case EntryChangeOperation.Delete:
                    return "-";
                case EntryChangeOperation.Move:
                    return "/";
            }
            // Any value outside the four handled operations makes ToLiteral, and therefore Write,
            // throw.
            throw new ArgumentOutOfRangeException(nameof(operation));
        }
    }
}
