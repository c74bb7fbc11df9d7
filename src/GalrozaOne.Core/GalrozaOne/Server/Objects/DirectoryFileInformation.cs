/*
 * Extends a file information entry with a parent path and two flags, NotFound and IsEmpty, and
 * converts it to and from a space-separated literal. ToLiteralParameter adds the quoted parent and
 * a one-character flag after the base literal. The static FromLiteral reverses this by passing the
 * first six tokens to the base parser and reading the rest itself. The remaining members keep
 * record equality, hashing and printing in step with the three added fields.
 */
using System.Collections.Immutable;
using System.Runtime.Serialization;
using System.Text;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;
using System.Collections.Generic;
using System;
using System.Linq;


namespace GalrozaOne.Server.Objects
{
    [DataContract(Name = "DirectoryFileInformation")]
    public partial record DirectoryFileInformation : FileInformation, ILiteralParameterFactory
    {
        /// <summary>
        /// The backing field.
        /// </summary>
        private readonly EntryPath parent;

        /// <summary>
        /// The backing field.
        /// </summary>
        private readonly bool notFound;

        /// <summary>
        /// The backing field.
        /// </summary>
        private readonly bool isEmpty;

        /// <summary>
        /// Copy constructor for with-expressions; the base part is copied by the base constructor
        /// first.
        /// </summary>
        /// <summary>
        /// A directory entry built from the file information of its entry.
        /// </summary>
        public DirectoryFileInformation(FileInformation fileInformation) : base(fileInformation)
        {
        }

        /// <summary>
        /// Runs the base copy first and then copies the three added fields, so a with-expression
        /// keeps them.
        /// </summary>
        protected DirectoryFileInformation(DirectoryFileInformation original) : base(original)
        {
            this.parent = original.parent;
            this.notFound = original.notFound;
            this.isEmpty = original.isEmpty;
        }

        protected override Type EqualityContract
        {
            get
            {
                // Because the contract type differs, a plain FileInformation with equal base
                // fields never equals an instance of this type.
                return typeof(DirectoryFileInformation);
            }
        }

        [DataMember(Name = "Parent", EmitDefaultValue = false)]
        public EntryPath Parent { get => parent; init => parent = value; }

        [DataMember(Name = "NotFound", EmitDefaultValue = false)]
        public bool NotFound { get => notFound; init => notFound = value; }

        [DataMember(Name = "IsEmpty", EmitDefaultValue = false)]
        public bool IsEmpty { get => isEmpty; init => isEmpty = value; }

        public override string ToLiteralParameter()
        {
            var literal = base.ToLiteralParameter();
            // With no parent nothing is appended, so NotFound and IsEmpty are left out of the
            // literal and read back as false.
            if (Parent is not null)
            {
                // The URI is quoted only when it contains a space, so the quote-aware split in
                // FromLiteral keeps it as one token.
                literal += " " + Parent.LiteralUri.EnquoteIfNecessary(" ");
                // NotFound wins: when both flags are set only ? is written, and IsEmpty is lost on
                // reparsing.
                if (NotFound)
                    literal += " ?";
                else if (IsEmpty)
                    literal += " 0";
            }
            return literal;
        }

        /// <summary>
        /// Implements the static interface factory; the result is null when the literal has the
        /// wrong token count.
        /// </summary>
        static ILiteralParameter ILiteralParameterFactory.FromLiteral(string literal)
        {
            return FromLiteral(literal);
        }

        private new static DirectoryFileInformation? FromLiteral(string? literal)
        {
            bool notFound = false;
            bool isEmpty = false;
            EntryPath? parent = null;
            var split = literal!.SplitQuotes(" ", "\"").ToImmutableArray();
            // Six tokens mean no parent, seven add the parent, and eight add the flag; any other
            // count returns null.
            if (split.Length < 6 || split.Length > 8)
                return null;
            var fileInformation = FileInformation.FromLiteral(split.Slice(0, 6))!;
            if (split.Length >= 7)
            {
                // Strips the quotes added by EnquoteIfNecessary before building the relative URI.
                parent = EntryPath.FromUri(new Uri(split[6].TrimQuotes(), UriKind.Relative));
                if (split.Length >= 8)
                {
                    // Any eighth token other than ? or 0 leaves both flags false; for example, "?"
                    // gives NotFound true and IsEmpty false.
                    notFound = split[7] == "?";
                    isEmpty = split[7] == "0";
                }
            }
            return new DirectoryFileInformation(fileInformation)
            {
                Parent = parent,
                NotFound = notFound,
                IsEmpty = isEmpty,
            };
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder("DirectoryFileInformation");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
                stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
                builder.Append(", ");
            builder.Append("Parent = ");
            builder.Append(Parent);
            builder.Append(", NotFound = ");
            builder.Append(NotFound);
            builder.Append(", IsEmpty = ");
            builder.Append(IsEmpty);
            return true;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Folds each added field into the base hash with the same multiplier, covering the
                // same fields that Equals compares.
                return ((base.GetHashCode() * -1521134295 +
                    EqualityComparer<EntryPath?>.Default.GetHashCode(parent)) * -1521134295 +
                    EqualityComparer<bool>.Default.GetHashCode(notFound)) * -1521134295 +
                    EqualityComparer<bool>.Default.GetHashCode(isEmpty);
            }
        }

        public virtual bool Equals(DirectoryFileInformation? other)
        {
            if ((object)this == other)
                return true;
            if ((object)(other) == null)
                return false;
            // base.Equals checks EqualityContract and the inherited fields before the three added
            // fields are compared.
            if (base.Equals(other)
                && EqualityComparer<EntryPath?>.Default.Equals(parent, other.parent)
                && EqualityComparer<bool>.Default.Equals(notFound, other.notFound)
                && EqualityComparer<bool>.Default.Equals(isEmpty, other.isEmpty))
                return true;
            return false;
        }
    }
}
