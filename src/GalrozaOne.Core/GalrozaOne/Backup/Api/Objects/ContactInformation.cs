using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
/// Contact information
/// </summary>
[DataContract(Name = "ContactInformation")]
public class ContactInformation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactInformation"/> class.
    /// </summary>
    /// <param name="show">if set to <c>true</c> [show].</param>
    /// <param name="supportEmail">The support email.</param>
    /// <param name="supportPhone">The support phone.</param>
    /// <param name="supportSite">The support site.</param>
    /// <param name="showQuota">if set to <c>true</c> [show quota].</param>
    /// <param name="consoleUrl">The console URL.</param>
    public ContactInformation(bool show, string supportEmail, string supportPhone, string supportSite, bool showQuota, string consoleUrl)
    {
        // Properties are assigned before ShowSupport is computed, because that computation reads
        // SupportPhone back from the property rather than from the parameter.
        SupportEmail = supportEmail;
        SupportPhone = supportPhone;
        SupportSite = supportSite;
        ConsoleUrl = consoleUrl;
        // Support is shown only when the caller asks for it and at least one of e-mail or phone is
        // non-empty; a site or console URL alone does not enable it. Example: show true, empty
        // e-mail, phone set gives true; both empty gives false. The phone half reads the
        // SupportPhone property, so it depends on the assignment above having run first.
        ShowSupport = show && !(supportEmail.IsNullOrEmpty() && SupportPhone.IsNullOrEmpty());
        // ShowQuota is copied as given, with no dependency on the contact fields, unlike
        // ShowSupport.
        ShowQuota = showQuota;
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactInformation"/> class.
    /// </summary>
    protected ContactInformation()
    {
    }

    /// <summary>
    /// Gets a value indicating whether [show support].
    /// </summary>
    /// <value>
    /// <c>true</c> if [show support]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "ShowSupport")]
    public bool ShowSupport { get; init; } = true;

    /// <summary>
    /// Gets the support email.
    /// </summary>
    /// <value>
    /// The support email.
    /// </value>
    [DataMember(Name = "SupportEmail", EmitDefaultValue = false)]
    public string? SupportEmail { get; init; }

    /// <summary>
    /// Gets the support phone.
    /// </summary>
    /// <value>
    /// The support phone.
    /// </value>
    [DataMember(Name = "SupportPhone", EmitDefaultValue = false)]
    public string? SupportPhone { get; init; }

    /// <summary>
    /// Gets the support site.
    /// </summary>
    /// <value>
    /// The support site.
    /// </value>
    [DataMember(Name = "SupportSite", EmitDefaultValue = false)]
    public string? SupportSite { get; init; }

    /// <summary>
    /// Gets the console URL.
    /// </summary>
    /// <value>
    /// The console URL.
    /// </value>
    [DataMember(Name = "ConsoleUrl", EmitDefaultValue = false)]
    public string? ConsoleUrl { get; init; }

    /// <summary>
    /// Gets a value indicating whether [show quota].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show quota]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "ShowQuota")]
    public bool ShowQuota { get; init; } = true;
}
