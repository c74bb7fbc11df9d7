/*
 * Wraps an AccountName as a dimensional value whose string form is the account's qualified name;
 * the string constructor reads that same form back through AccountName.FromQualified. The
 * DataContract name is set explicitly, so renaming the class leaves it unchanged.
 */
using System;
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Dimensional;
using GalrozaOne.Serialization;

namespace GalrozaOne.Core.Values;

[DataContract(Name = "AccountNameValue")]
[DimensionProperties("account")]
public partial class AccountNameValue : AnyValue<AccountName>
{
    /// <inheritdoc/>
    public override string StringValue => Value.QualifiedName;

    /// <summary>
    /// Reads the value back from its string (<see cref="StringValue"/>), as a log entry holds it.
    /// </summary>
    public AccountNameValue(string qualifiedName) : this(AccountName.FromQualified(qualifiedName)!) { }

    /// <inheritdoc/>
    public override string ToString(string format, IFormatProvider formatProvider, Func<string, string> unitLocalizer) =>
        Value.ToString(null, formatProvider) + GetLiteralUnitSuffix(formatProvider, null, null, unitLocalizer);

    /// <summary>
    /// A null AccountName converts to a null AccountNameValue, not to a wrapper around null, unlike
    /// the storage and selection-set conversions.
    /// </summary>
    public static implicit operator AccountNameValue(AccountName accountName) => accountName == null ? null : new AccountNameValue(accountName);
}
