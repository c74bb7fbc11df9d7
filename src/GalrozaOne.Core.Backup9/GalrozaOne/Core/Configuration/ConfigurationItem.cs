/*
 * Quotes literal text when needed; null or empty text becomes two double quotes.
 */
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Configuration;

public abstract class ConfigurationItem
{
    public static string EnquoteIfNecessary(string s)
    {
        if (s.IsNullOrEmpty())
            return @"""""";
        return s.EnquoteIfNecessary(@" ", @"""", true);
    }
}
