/*
 * Identifies a report by an account name and a log group, written as the scheme, a colon, the
 * account's user name, a slash and the group ID. The text form comes from ToLiteralParameter and
 * is read back by TryParseInternal, which either the public TryParse or the protected string
 * constructor calls. Equality and hashing use only those two values.
 */
namespace GalrozaOne.Core.Objects.Report
{
    using GalrozaOne.Log;
    using GalrozaOne.Utility;
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    using Security;

    [DataContract(Name = "ReportReference")]
    [DebuggerDisplay("{" + nameof(ReportReference.ToLiteralParameter) + "()}")]
    public class ReportReference : ILiteralParameter, IEquatable<ReportReference>
    {
        public const string Scheme = "backup-report";
        private readonly AccountName accountName;
        private readonly Log9Group group;

        public ReportReference(AccountName accountName, Log9Group group)
        {
            AccountName = accountName;
            Group = group;
        }

        /// <summary>
        /// Builds from the text form; if the text does not parse, both properties are left null
        /// rather than throwing.
        /// </summary>
        protected ReportReference(string reportReference, StreamingContext context)
        {
            var (accountName, group) = TryParseInternal(reportReference);
            AccountName = accountName;
            Group = group;
        }

        [DataMember(Name = "Account")]
        public AccountName AccountName { get => accountName; init => this.accountName = value; }
        [DataMember(Name = nameof(Group))]
        public Log9Group Group { get => group; init => this.group = value; }

        /// <summary>
        /// Example: "backup-report:user1/7" splits on ':' into the scheme and "user1/7", then on
        /// '/' into "user1" and "7". Any extra ':' or '/', or a different scheme, yields (null,
        /// null).
        /// </summary>
        private static (AccountName? AccountName, Log9Group? Group) TryParseInternal(string reportReference)
        {
            var split = reportReference.Split(':');
            if (split.Length != 2 || split[0] != Scheme)
                return (null, null);
            var accountAndGroup = split[1].Split('/');
            if (accountAndGroup.Length != 2)
                return (null, null);
            return (AccountName.FromLocalFullName(accountAndGroup[0]), new Log9Group(accountAndGroup[1]));
        }

        public static ReportReference? TryParse(string reportReference)
        {
            var (accountName, group) = TryParseInternal(reportReference);
            // Both parts are null together or neither is, so checking the account alone is enough.
            if (accountName is null)
                return null;
            return new ReportReference(accountName, group);
        }

        public string ToLiteralParameter()
            => $"{Scheme}:{AccountName.UserName}/{Group.ID}";

        public override string ToString()
            => ToLiteralParameter();

        public bool Equals(ReportReference other)
        {
            if (other is null)
                return false;
            return AccountName == other.AccountName && Group == other.Group;
        }

        public override bool Equals(object obj)
                => Equals(obj as ReportReference);

        public override int GetHashCode()
                => AccountName.GetHashCode() ^ Group.GetSafeHashCode();

        public static bool operator ==(ReportReference a, ReportReference b)
        {
            // Null cases are handled here so that Equals is never called on a null left operand.
            if (a is null && b is null)
                return true;
            if (a is null || b is null)
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(ReportReference a, ReportReference b)
            => !(a == b);
    }
}
