#region using

using System;
using System.Globalization;
using System.Linq;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Security;

#endregion

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// How the agent presents things to its users and in its reports: language, time zone, units, what is shown.
/// </summary>
public class PresentationConfiguration
{
    protected readonly ConfigurationStack ConfigurationStack;

    public PresentationConfiguration(ConfigurationStack configurationStack)
        => ConfigurationStack = configurationStack;

    /// <summary>
    /// The culture name of the language (null: the system's).
    /// </summary>
    public ConfigurationSourcedValue<string?> GetLanguage(ConfigurationGetFlags flags = default) => ConfigurationStack.Get<string?>("Presentation.Language", null, flags);
    public string? Language { get => GetLanguage().Value; set => ConfigurationStack.Set("Presentation.Language", value); }

    /// <summary>
    /// The culture of <see cref="Language"/>.
    /// </summary>
    public CultureInfo CultureInfo => string.IsNullOrEmpty(Language) ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo(Language);

    /// <summary>
    /// The time zone dates are shown in (the local one when none is set).
    /// </summary>
    public IanaTimeZoneInfo TimeZoneInfo
    {
        get
        {
            var ianaName = ConfigurationStack.Get<string?>("Presentation.TimeZone", null).Value;
            return string.IsNullOrEmpty(ianaName) ? IanaTimeZoneInfo.Local : IanaTimeZoneInfo.Find(ianaName) ?? IanaTimeZoneInfo.Local;
        }
        set => ConfigurationStack.Set("Presentation.TimeZone", value?.IanaName);
    }

    /// <summary>
    /// Whether sizes are shown with binary prefixes (KiB, MiB…).
    /// </summary>
    public ConfigurationSourcedValue<bool> GetDisplayBinaryPrefixes(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("Presentation.DisplayBinaryPrefixes", false, flags);
    public bool DisplayBinaryPrefixes { get => GetDisplayBinaryPrefixes().Value; set => ConfigurationStack.Set("Presentation.DisplayBinaryPrefixes", value); }

    /// <summary>
    /// Whether times are shown in UTC.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetDisplayUtcTimes(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("Presentation.DisplayUtcTimes", false, flags);
    public bool DisplayUtcTimes { get => GetDisplayUtcTimes().Value; set => ConfigurationStack.Set("Presentation.DisplayUtcTimes", value); }

    /// <summary>
    /// Whether the support contact is hidden.
    /// </summary>
    public bool HideContact { get => ConfigurationStack.Get("Presentation.HideContact", false).Value; set => ConfigurationStack.Set("Presentation.HideContact", value); }

    /// <summary>
    /// Whether the quota is hidden.
    /// </summary>
    public bool HideQuota { get => ConfigurationStack.Get("Presentation.HideQuota", false).Value; set => ConfigurationStack.Set("Presentation.HideQuota", value); }

    /// <summary>
    /// Whether the v9 accounts are shown.
    /// </summary>
    public bool ShowV9Accounts { get => ConfigurationStack.Get("Presentation.ShowV9Accounts", true).Value; set => ConfigurationStack.Set("Presentation.ShowV9Accounts", value); }

    /// <summary>
    /// The form account names are shown in, by its ID (the first known form when none is set).
    /// </summary>
    public AccountNameFormatter AccountNameFormatter
    {
        get
        {
            var id = ConfigurationStack.Get<string?>("Presentation.AccountNameFormatter", null).Value;
            return AccountNameFormatter.AllFormatters.FirstOrDefault(f => f.ID == id) ?? AccountNameFormatter.AllFormatters[0];
        }
    }
}
