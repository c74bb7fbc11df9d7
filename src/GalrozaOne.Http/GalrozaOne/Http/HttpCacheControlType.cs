using System.Globalization;

namespace GalrozaOne.Http;

/// <summary>
/// Value of the Cache-Control header: directives, with max-age and no-cache read out.
/// </summary>
public class HttpCacheControlType
{
    private readonly List<string> _otherValues = new();

    public TimeSpan? MaxAge { get; set; }

    public bool NoCache { get; set; }

    public bool NoStore { get; set; }

    /// <summary>
    /// The directives, one per header value.
    /// </summary>
    public IEnumerable<string> RawValues
    {
        get
        {
            if (NoCache)
                yield return "no-cache";
            if (NoStore)
                yield return "no-store";
            if (MaxAge.HasValue)
                yield return "max-age=" + ((long)MaxAge.Value.TotalSeconds).ToString(CultureInfo.InvariantCulture);
            foreach (var value in _otherValues)
                yield return value;
        }
    }

    public static HttpCacheControlType FromValues(IEnumerable<string> values)
    {
        var cacheControl = new HttpCacheControlType();
        // Directives can span several header values and commas, e.g. "no-cache, max-age=60" sets
        // NoCache and a MaxAge of 60 s. Empty items are dropped.
        foreach (var directive in values.SelectMany(v => v.Split(',')).Select(v => v.Trim()).Where(v => v.Length > 0))
        {
            var nameValue = directive.Split('=', 2);
            switch (nameValue[0].ToLowerInvariant())
            {
                case "no-cache":
                    cacheControl.NoCache = true;
                    break;
                case "no-store":
                    cacheControl.NoStore = true;
                    break;
                // Quotes around the number are accepted. A max-age without a valid integer is kept
                // as an unparsed directive, and a repeated one overwrites the earlier value.
                case "max-age" when nameValue.Length == 2 && long.TryParse(nameValue[1].Trim('"'), NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds):
                    cacheControl.MaxAge = TimeSpan.FromSeconds(seconds);
                    break;
                default:
                    cacheControl._otherValues.Add(directive);
                    break;
            }
        }
        return cacheControl;
    }
}
