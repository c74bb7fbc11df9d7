/*
 * Wraps Regex construction and the static Regex match, replace and split calls so that each passes
 * the timeout UnitsUtility.Seconds(10); a match that runs longer throws RegexMatchTimeoutException
 * instead of blocking. All methods are stateless and forward their arguments unchanged.
 */
using System.Text.RegularExpressions;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.Text;

public static class RegexFactory
{
    public static readonly TimeSpan DefaultTimeout = UnitsUtility.Seconds(10);

    [MustUseReturnValue]
    public static Regex Create([RegexPattern] string pattern, RegexOptions options = RegexOptions.None)
    {
        // The timeout is stored in the returned Regex, so every later match on that instance is
        // bounded too; an invalid pattern throws ArgumentException here.
        return new Regex(pattern, options, UnitsUtility.Seconds(10));
    }

    [MustUseReturnValue]
    public static Match Match(string input, [RegexPattern] string pattern, RegexOptions options = RegexOptions.None)
    {
        return System.Text.RegularExpressions.Regex.Match(input, pattern, options, UnitsUtility.Seconds(10));
    }

    [MustUseReturnValue]
    public static bool IsMatch(string input, [RegexPattern] string pattern, RegexOptions options = RegexOptions.None)
    {
        return System.Text.RegularExpressions.Regex.IsMatch(input, pattern, options, UnitsUtility.Seconds(10));
    }

    [MustUseReturnValue]
    public static string Replace(string input, string pattern, MatchEvaluator evaluator, RegexOptions options = RegexOptions.None)
    {
        return System.Text.RegularExpressions.Regex.Replace(input, pattern, evaluator, options, UnitsUtility.Seconds(10));
    }

    [MustUseReturnValue]
    public static string Replace(string input, string pattern, string replacement, RegexOptions options = RegexOptions.None)
    {
        return System.Text.RegularExpressions.Regex.Replace(input, pattern, replacement, options, UnitsUtility.Seconds(10));
    }

    [MustUseReturnValue]
    public static string[] Split(string input, string pattern, RegexOptions options = RegexOptions.None)
    {
        // If the pattern has capturing groups, the captured text is also placed in the returned
        // array between the split pieces.
        return System.Text.RegularExpressions.Regex.Split(input, pattern, options, UnitsUtility.Seconds(10));
    }
}
