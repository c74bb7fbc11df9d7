using System;
using System.Security;
using GalrozaOne.Utility;
using Newtonsoft.Json;
using TimeZoneConverter;

namespace GalrozaOne.Serialization;

/// <summary>
///     Options for Json formatter
/// </summary>
[Flags]
public enum JsonFormatterOptions
{
    /// <summary>
    /// The default
    /// </summary>
    None = 0,
    /// <summary>
    /// No space
    /// </summary>
    NoSpace = 0x0001,
    /// <summary>
    /// No new line
    /// </summary>
    NoNewLine = 0x0002,
    /// <summary>
    /// Try to avoid quotes whenever possible
    /// </summary>
    MinimalQuotes = 0x0004,
    /// <summary>
    /// Single quotes rather than double-quotes for strings
    /// </summary>
    SingleQuotes = 0x0008,
    /// <summary>
    /// Keep dictionaries in order
    /// </summary>
    OrderDictionaries = 0x0010,
    /// <summary>
    /// ASCII only: characters above 0x7E in strings are written as \uXXXX
    /// </summary>
    ASCII = 0x0020,
    /// <summary>
    /// Default: Same as None
    /// </summary>
    Default = None
}
