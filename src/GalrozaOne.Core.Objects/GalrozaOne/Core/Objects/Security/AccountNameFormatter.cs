using System;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Core.Objects.Security
{
    /// <summary>
    /// A way to write account names for users, and to read back what they type. The raw form of an account name is
    /// its qualified name ('-' between hierarchy levels, ',' before a delegate); a formatter shows it with its own
    /// markers. Given as format provider, it formats the account names (<see cref="AccountName.ToString(string, IFormatProvider)"/>).
    /// </summary>
    public abstract class AccountNameFormatter : IFormatProvider, ICustomFormatter
    {
        /// <summary>
        /// The formatters tried, in order, on a name typed by a user.
        /// </summary>
        public static IReadOnlyList<AccountNameFormatter> AllFormatters { get; } = new AccountNameFormatter[] { new SlashAccountNameFormatter() };

        /// <summary>
        /// The formatter account names are shown with where no setting chooses one: the first of <see cref="AllFormatters"/>.
        /// </summary>
        public static AccountNameFormatter Default => AllFormatters[0];

        /// <summary>
        /// The formatters able to read a typed name: those whose allowed characters hold each of its characters, in
        /// the order of <see cref="AllFormatters"/>.
        /// </summary>
        public static IEnumerable<AccountNameFormatter> FindParsers(string? value)
        {
            if (string.IsNullOrEmpty(value))
                return Array.Empty<AccountNameFormatter>();
            var prepared = AccountName.Prepare(value)!;
            return AllFormatters.Where(f => prepared.All(f.AllowedCharacters.Contains));
        }

        public abstract string ID { get; }

        /// <summary>
        /// The characters a typed name may hold.
        /// </summary>
        public abstract string AllowedCharacters { get; }

        public abstract char HierarchyMarker { get; }

        public abstract char DelegateMarker { get; }

        /// <summary>
        /// The displayed form of a raw (qualified) account name.
        /// </summary>
        public abstract string ToDisplay(string? raw);

        public string ToDisplay(AccountName accountName) => ToDisplay(accountName?.QualifiedName);

        /// <summary>
        /// The account name that a typed name stands for, or null when this formatter can't read it.
        /// </summary>
        public abstract AccountName TryParse(string? value);

        object? IFormatProvider.GetFormat(Type? formatType) => formatType != null && formatType.IsInstanceOfType(this) ? this : null;

        /// <summary>
        /// Formats an account name in its displayed form (default and "s" formats); other values and formats are
        /// left to the next formatter (null).
        /// </summary>
        public string? Format(string? format, object? arg, IFormatProvider? formatProvider)
            => arg is AccountName accountName && (string.IsNullOrEmpty(format) || format == "s") ? ToDisplay(accountName) : null;
    }
}
