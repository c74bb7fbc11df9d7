using System.Security;

namespace GalrozaOne.Security.Password;

/// <summary>
///     Provides password checking/rating
/// </summary>
public interface IPasswordRater
{
    /// <summary>
    ///     Gets a value indicating whether to <see cref="GetRating" /> should always return <see cref="PasswordRating.Accept" />.
    /// </summary>
    /// <value><c>true</c> if always accept; otherwise, <c>false</c>.</value>
    bool AlwaysAccept { get; }

    /// <summary>
    ///     Gets a value indicating whether password bits are provided.
    /// </summary>
    /// <value><c>true</c> if this instance provides bits; otherwise, <c>false</c>.</value>
    bool ProvidesBits { get; }

    /// <summary>
    ///     Gets the supported flags.
    /// </summary>
    /// <value>The flags.</value>
    PasswordRatingFlags SupportedFlags { get; }

    /// <summary>
    ///     Gets the requested categories.
    /// </summary>
    /// <value>The requested categories.</value>
    PasswordCharCategory[] RequestedCategories { get; }

    /// <summary>
    ///     Gets the minimum length.
    /// </summary>
    /// <value>The minimum length.</value>
    int? MinimumLength { get; }

    /// <summary>
    ///     Gets the rating.
    /// </summary>
    /// <param name="password">The password.</param>
    /// <returns></returns>
    PasswordRating GetRating(SecureString password);
}
