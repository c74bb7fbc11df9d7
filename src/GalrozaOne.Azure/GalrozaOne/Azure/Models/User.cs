using System.Diagnostics.CodeAnalysis;
using GalrozaOne.MrAdvice.Annotation;

namespace GalrozaOne.Azure.Models
{
    /// <summary>
    /// A Microsoft 365 user account.
    /// </summary>
    public class User : MappedObject
    {
        /// <summary>
        /// The name displayed in the address book for the user. This is usually the combination of the user's first name, middle initial and last name.
        /// This property is required when a user is created and it cannot be cleared during updates.Supports $filter (eq, ne, not,  ge, le, ... and eq on null values) and $orderby.
        /// </summary>
        [MappedProperty("displayName")]
        public string DisplayName { get; set; } = null!;

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        [MappedProperty("id")]
        public string? Id { get; set; }

        /// <summary>
        /// The user principal name (UPN) of the user.The UPN is an Internet - style login name for the user based on the Internet standard RFC 822.
        /// By convention, this should map to the user's email name.The general format is alias@domain, where domain must be present in the tenant's
        /// verified domain collection. This property is required when a user is created. The verified domains for the tenant can be accessed from
        /// the verifiedDomains property of organization. NOTE: This property can't contain accent characters. Only the following characters
        /// are allowed A - Z, a - z, 0 - 9, ' .-_!#^~. For the complete list of allowed characters, see username policies.Supports $filter
        /// (eq, ne,  not,  ge,  le,  endsWith)  and $orderby.
        /// </summary>
        [MappedProperty("userPrincipalName")]
        public string? PrincipalName { get; set; }

        /// <summary>
        /// Gets the name of the entry.
        /// </summary>
        public string EntryName => PrincipalName!;
    }
}
