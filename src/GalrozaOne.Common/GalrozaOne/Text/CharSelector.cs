namespace GalrozaOne.Text;

/// <summary>
/// Selects characters
/// </summary>
public abstract class CharSelector
{
    /// <summary>
    /// Host selectors accept only lowercase letters, so host names must be lowercased before they
    /// are tested.
    /// </summary>
    public static readonly CharSelector Host = new CategoryCharSelector(includeChars: "abcdefghijklmnopqrstuvwxyz0123456789-.");
    public static readonly CharSelector HostWithUserInfo = new CategoryCharSelector(includeChars: "abcdefghijklmnopqrstuvwxyz0123456789-.@");
    public static readonly CharSelector Uri = new CategoryCharSelector(includeChars: "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._~:/#[]@!$'()*+,;=&?");
    /// <summary>
    /// The query part set is the Uri set without '=', '&amp;' and '?', which separate query
    /// parameters.
    /// </summary>
    public static readonly CharSelector UriQueryPart = new CategoryCharSelector(includeChars: "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._~:/#[]@!$'()*+,;");

    /// <summary>
    /// Selects the specified character.
    /// </summary>
    /// <param name="c">The character.</param>
    /// <returns></returns>
    public virtual bool Select(char c)
    {
        return Select(new UnicodeChar(c));
    }

    /// <summary>
    /// Selects the specified character.
    /// </summary>
    /// <param name="c">The character.</param>
    /// <returns></returns>
    public abstract bool Select(UnicodeChar c);
}
