using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;

// ReSharper disable RedundantNameQualifier
#pragma warning disable IDE0079 // Do not "complain" suppression seems unnecessary (unstable compiler)
#pragma warning disable IDE0034 // Simplify default expression
#pragma warning disable IDE0032 // Use auto property

/// <summary>
/// Strongly typed Prilanix path
/// </summary>
[DataContract(Name = "PrilanixEntryPath")]
internal sealed class PrilanixEntryPath : EntryPath
{
    // inner path, from the 6th segment on
    private EntryPath _innerPath;

    public PrilanixEntryPath(EntryPath entryPath)
        : base(entryPath)
    {
    }

    /// <summary>
    /// Account name is extracted from path (4th segment)
    /// </summary>
    public AccountName GetAccountName() => AccountName.FromLocalFullName(this[3]);

    /// <summary>
    /// Gets the 5th segment of the path
    /// </summary>
    public string GetDomainPart() => this[4];

    /// <summary>
    /// Gets host, 4th and 5th segments
    /// </summary>
    public (string, string, string) GetIdentityParts() =>
        (FullHost, this[3], GetDomainPart());

    /// <summary>
    /// Get path from the 6th segment on
    /// </summary>
    public EntryPath GetSubPath() => _innerPath ?? (_innerPath = this[5..]);
}
