#region using

using GalrozaOne.Core.Configuration.Stack;

#endregion

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// Configuration of access controls.
/// </summary>
public class AccessControlConfiguration
{
    /// <summary>
    /// The configuration stack.
    /// </summary>
    protected readonly ConfigurationStack ConfigurationStack;

    /// <summary>
    /// The default value for <see cref="ShowLocalhost"/>.
    /// </summary>
    public const bool ShowLocalhostDefault = true;

    /// <summary>
    /// The default value for <see cref="CanAccessAdministration"/>.
    /// </summary>
    public const bool CanAccessAdministrationDefault = true;

    /// <summary>
    /// The default value for <see cref="CanAccessBackup"/>.
    /// </summary>
    public const bool CanAccessBackupDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessBackupNow"/>.
    /// </summary>
    public const bool CanAccessBackupNowDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessConfiguration"/>.
    /// </summary>
    public const bool CanAccessConfigurationDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessConfigurationBandwidthLimit"/>.
    /// </summary>
    public const bool CanAccessConfigurationBandwidthLimitDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessConfigurationCdp"/>.
    /// </summary>
    public const bool CanAccessConfigurationCdpDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessConfigurationEmail"/>.
    /// </summary>
    public const bool CanAccessConfigurationEmailDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessConfigurationNetwork"/>.
    /// </summary>
    public const bool CanAccessConfigurationNetworkDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessConfigurationReports"/>.
    /// </summary>
    public const bool CanAccessConfigurationReportsDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessConfigurationRotation"/>.
    /// </summary>
    public const bool CanAccessConfigurationRotationDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessConfigurationSchedule"/>.
    /// </summary>
    public const bool CanAccessConfigurationScheduleDefault = true;

    /// <summary>
    /// Key names for CanChangePassword. GetCanChangePassword and the CanChangePassword setter both
    /// pass this same array to the configuration stack, so reads and writes always address the same
    /// pair of names. How the stack combines the two entries is decided by its string[] overloads
    /// of Get and Set, not here. The order of the elements is passed through unchanged, so swapping
    /// them, renaming one or removing one changes which stored entries this setting consults and
    /// writes. Both names already exist in stored configurations and must stay as they are. Any
    /// other key added here is also read and written as part of CanChangePassword.
    /// CanChangePasswordDefault, which is true, applies through the Get call whenever the stack
    /// supplies no value for these names.
    /// </summary>
    private static readonly string[] CanChangePasswordKeyNames = new string[] { "AccessControl.CanChangePassword", "AccessControl.CanAccessConfigurationSecurity" };
    /// <summary>
    /// The default value for <see cref="CanChangePassword"/>.
    /// </summary>
    public const bool CanChangePasswordDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessConfigurationFilters"/>.
    /// </summary>
    public const bool CanAccessConfigurationFiltersDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessConfigurationAuthentication"/>.
    /// </summary>
    public const bool CanAccessConfigurationAuthenticationDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessConfigurationSelection"/>.
    /// </summary>
    public const bool CanAccessConfigurationSelectionDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessConfigurationSrc"/>.
    /// </summary>
    public const bool CanAccessConfigurationSrcDefault = true;

    /// <summary>
    /// Key names for CanAccessSupervision. Both GetCanAccessSupervision and its setter use this
    /// array, so the supervision setting is bound to both names at once. A value stored under the
    /// reports name therefore takes part in the supervision setting, and setting
    /// CanAccessSupervision writes through the same pair. These names must not be reused by a
    /// separate setting, or the two settings would share storage. The default of true from
    /// CanAccessSupervisionDefault applies whenever the stack returns no value for this pair. The
    /// order is preserved as written, and the string[] overloads of the stack decide what that
    /// order means.
    /// </summary>
    private static readonly string[] CanAccessSupervisionKeyNames = new string[] { "AccessControl.CanAccessSupervision", "AccessControl.CanAccessReports" };
    /// <summary>
    /// The default value for <see cref="CanAccessSupervision"/>.
    /// </summary>
    public const bool CanAccessSupervisionDefault = true;
    /// <summary>
    /// The default value for <see cref="CanAccessRestore"/>.
    /// </summary>
    public const bool CanAccessRestoreDefault = true;

    /// <summary>
    /// Key names for CanAccessUI. GetCanAccessUI and the CanAccessUI setter both pass this array,
    /// so the general UI setting and the web UI name are read and written together as one value.
    /// Because the same static readonly instance is shared by the getter and the setter, editing it
    /// here changes both paths at once. Keep the two names in step with any stored configuration
    /// that sets either of them. The default of true from CanAccessUIDefault is used through the
    /// Get call whenever neither name yields a value from the stack.
    /// </summary>
    private static readonly string[] CanAccessUIKeyNames = new string[] { "AccessControl.CanAccessUI", "AccessControl.CanAccessWebUI" };
    /// <summary>
    /// The default value for <see cref="CanAccessUI"/>.
    /// </summary>
    public const bool CanAccessUIDefault = true;

    /// <summary>
    /// The default value for <see cref="CanSelectStorageServer"/>.
    /// </summary>
    public const bool CanSelectStorageServerDefault = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="AccessControlConfiguration"/> class.
    /// </summary>
    /// <param name="configurationStack">The configuration stack.</param>
    public AccessControlConfiguration(ConfigurationStack configurationStack)
        => ConfigurationStack = configurationStack;

    /// <summary>
    /// The default value for <see cref="CanIgnoreSupervisionEvents"/>.
    /// </summary>
    public const bool CanIgnoreSupervisionEventsDefault = true;
    /// <summary>
    /// The default value for <see cref="CanUnconfigureAccount"/>.
    /// </summary>
    public const bool CanUnconfigureAccountDefault = true;

    /// <summary>
    /// Indicates whether 'localhost' is displayed by the UI.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetShowLocalhost(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("Configuration.Node.ShowLocalhost", ShowLocalhostDefault, flags);

    /// <summary>
    /// Indicates whether 'localhost' is displayed by the UI.
    /// </summary>
    public bool ShowLocalhost { get => GetShowLocalhost().Value; set => ConfigurationStack.Set("Configuration.Node.ShowLocalhost", value); }

    /// <summary>
    /// Default value for <see cref="CanShutdown"/>.
    /// </summary>
    public bool CanShutdownDefault => ShowLocalhost;

    /// <summary>
    /// Indicates whether server can be shut down.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanShutdown(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanShutdown", CanShutdownDefault, flags);

    /// <summary>
    /// Indicates whether server can be shut down.
    /// </summary>
    public bool CanShutdown { get => GetCanShutdown().Value; set => ConfigurationStack.Set("AccessControl.CanShutdown", value); }

    /// <summary>
    /// Default value for <see cref="CanRunScripts"/>.
    /// </summary>
    public bool CanRunScriptsDefault => ShowLocalhost;

    /// <summary>
    /// Indicates whether scripts can be run.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanRunScripts(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanRunScripts", CanRunScriptsDefault, flags);

    /// <summary>
    /// Indicates whether scripts can be run.
    /// </summary>
    public bool CanRunScripts { get => GetCanRunScripts().Value; set => ConfigurationStack.Set("AccessControl.CanRunScripts", value); }

    /// <summary>
    /// Indicates whether computer Administration (not GalrozaOne.Backup) is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessAdministration(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessAdministration", CanAccessAdministrationDefault, flags);

    /// <summary>
    /// Indicates whether computer Administration (not GalrozaOne.Backup) is accessible.
    /// </summary>
    public bool CanAccessAdministration { get => GetCanAccessAdministration().Value; set => ConfigurationStack.Set("AccessControl.CanAccessAdministration", value); }


    /// <summary>
    /// Indicates whether backup is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessBackup(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessBackup", CanAccessBackupDefault, flags);

    /// <summary>
    /// Indicates whether backup is accessible.
    /// </summary>
    public bool CanAccessBackup { get => GetCanAccessBackup().Value; set => ConfigurationStack.Set("AccessControl.CanAccessBackup", value); }

    /// <summary>
    /// Indicates whether 'Backup Now' is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessBackupNow(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessBackupNow", CanAccessBackupNowDefault, flags);

    /// <summary>
    /// Indicates whether 'Backup Now' is accessible.
    /// </summary>
    public bool CanAccessBackupNow { get => GetCanAccessBackupNow().Value; set => ConfigurationStack.Set("AccessControl.CanAccessBackupNow", value); }

    /// <summary>
    /// Indicates whether account configuration is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessConfiguration(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessConfiguration", CanAccessConfigurationDefault, flags);

    /// <summary>
    /// Indicates whether account configuration is accessible.
    /// </summary>
    public bool CanAccessConfiguration { get => GetCanAccessConfiguration().Value; set => ConfigurationStack.Set("AccessControl.CanAccessConfiguration", value); }

    /// <summary>
    /// Indicates whether bandwidth limit is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessConfigurationBandwidthLimit(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessConfigurationBandwidthLimit", CanAccessConfigurationBandwidthLimitDefault, flags);

    /// <summary>
    /// Indicates whether bandwidth limit is accessible.
    /// </summary>
    public bool CanAccessConfigurationBandwidthLimit { get => GetCanAccessConfigurationBandwidthLimit().Value; set => ConfigurationStack.Set("AccessControl.CanAccessConfigurationBandwidthLimit", value); }

    /// <summary>
    /// Indicates whether Change Data Protection (CDP) configuration is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessConfigurationCdp(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessConfigurationCdp", CanAccessConfigurationCdpDefault, flags);

    /// <summary>
    /// Indicates whether Change Data Protection (CDP) configuration is accessible.
    /// </summary>
    public bool CanAccessConfigurationCdp { get => GetCanAccessConfigurationCdp().Value; set => ConfigurationStack.Set("AccessControl.CanAccessConfigurationCdp", value); }

    /// <summary>
    /// Indicates whether Email configuration is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessConfigurationEmail(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessConfigurationEmail", CanAccessConfigurationEmailDefault, flags);

    /// <summary>
    /// Indicates whether Email configuration is accessible.
    /// </summary>
    public bool CanAccessConfigurationEmail { get => GetCanAccessConfigurationEmail().Value; set => ConfigurationStack.Set("AccessControl.CanAccessConfigurationEmail", value); }

    /// <summary>
    /// Indicates whether Network configuration is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessConfigurationNetwork(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessConfigurationNetwork", CanAccessConfigurationNetworkDefault, flags);

    /// <summary>
    /// Indicates whether Network configuration is accessible.
    /// </summary>
    public bool CanAccessConfigurationNetwork { get => GetCanAccessConfigurationNetwork().Value; set => ConfigurationStack.Set("AccessControl.CanAccessConfigurationNetwork", value); }

    /// <summary>
    /// Indicates whether Reports configuration is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessConfigurationReports(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessConfigurationReports", CanAccessConfigurationReportsDefault, flags);

    /// <summary>
    /// Indicates whether Reports configuration is accessible.
    /// </summary>
    public bool CanAccessConfigurationReports { get => GetCanAccessConfigurationReports().Value; set => ConfigurationStack.Set("AccessControl.CanAccessConfigurationReports", value); }

    /// <summary>
    /// Indicates whether Rotation configuration is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessConfigurationRotation(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessConfigurationRotation", CanAccessConfigurationRotationDefault, flags);

    /// <summary>
    /// Indicates whether Rotation configuration is accessible.
    /// </summary>
    public bool CanAccessConfigurationRotation { get => GetCanAccessConfigurationRotation().Value; set => ConfigurationStack.Set("AccessControl.CanAccessConfigurationRotation", value); }

    /// <summary>
    /// Indicates whether Schedule configuration is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessConfigurationSchedule(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessConfigurationSchedule", CanAccessConfigurationScheduleDefault, flags);

    /// <summary>
    /// Indicates whether Schedule configuration is accessible.
    /// </summary>
    public bool CanAccessConfigurationSchedule { get => GetCanAccessConfigurationSchedule().Value; set => ConfigurationStack.Set("AccessControl.CanAccessConfigurationSchedule", value); }

    /// <summary>
    /// Default value for <see cref="CanAccessConfigurationScripts"/>.
    /// </summary>
    public bool CanAccessConfigurationScriptsDefault => CanRunScripts;

    /// <summary>
    /// Indicates whether Scripts configuration is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessConfigurationScripts(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessConfigurationScripts", CanAccessConfigurationScriptsDefault, flags);

    /// <summary>
    /// Indicates whether Scripts configuration is accessible.
    /// </summary>
    public bool CanAccessConfigurationScripts { get => GetCanAccessConfigurationScripts().Value; set => ConfigurationStack.Set("AccessControl.CanAccessConfigurationScripts", value); }

    /// <summary>
    /// Indicates whether account password can be changed.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanChangePassword(ConfigurationGetFlags flags = default) => ConfigurationStack.Get(CanChangePasswordKeyNames, CanChangePasswordDefault, flags);

    /// <summary>
    /// Indicates whether account password can be changed.
    /// </summary>
    public bool CanChangePassword { get => GetCanChangePassword().Value; set => ConfigurationStack.Set(CanChangePasswordKeyNames, value); }

    /// <summary>
    /// Indicates whether Filters configuration is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessConfigurationFilters(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessConfigurationFilters", CanAccessConfigurationFiltersDefault, flags);

    /// <summary>
    /// Indicates whether Filters configuration is accessible.
    /// </summary>
    public bool CanAccessConfigurationFilters { get => GetCanAccessConfigurationFilters().Value; set => ConfigurationStack.Set("AccessControl.CanAccessConfigurationFilters", value); }

    /// <summary>
    /// Indicates whether Authentication configuration is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessConfigurationAuthentication(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessConfigurationAuthentication", CanAccessConfigurationAuthenticationDefault, flags);

    /// <summary>
    /// Indicates whether Authentication configuration is accessible.
    /// </summary>
    public bool CanAccessConfigurationAuthentication { get => GetCanAccessConfigurationAuthentication().Value; set => ConfigurationStack.Set("AccessControl.CanAccessConfigurationAuthentication", value); }

    /// <summary>
    /// Indicates whether Selection configuration is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessConfigurationSelection(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessConfigurationSelection", CanAccessConfigurationSelectionDefault, flags);

    /// <summary>
    /// Indicates whether Selection configuration is accessible.
    /// </summary>
    public bool CanAccessConfigurationSelection { get => GetCanAccessConfigurationSelection().Value; set => ConfigurationStack.Set("AccessControl.CanAccessConfigurationSelection", value); }

    /// <summary>
    /// Indicates whether Src configuration is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessConfigurationSrc(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessConfigurationSrc", CanAccessConfigurationSrcDefault, flags);

    /// <summary>
    /// Indicates whether Src configuration is accessible.
    /// </summary>
    public bool CanAccessConfigurationSrc { get => GetCanAccessConfigurationSrc().Value; set => ConfigurationStack.Set("AccessControl.CanAccessConfigurationSrc", value); }

    /// <summary>
    /// Indicates whether supervision is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessSupervision(ConfigurationGetFlags flags = default) => ConfigurationStack.Get(CanAccessSupervisionKeyNames, CanAccessSupervisionDefault, flags);

    /// <summary>
    /// Indicates whether supervision is accessible.
    /// </summary>
    public bool CanAccessSupervision { get => GetCanAccessSupervision().Value; set => ConfigurationStack.Set(CanAccessSupervisionKeyNames, value); }

    /// <summary>
    /// Indicates whether restore is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessRestore(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanAccessRestore", CanAccessRestoreDefault, flags);

    /// <summary>
    /// Indicates whether restore is accessible.
    /// </summary>
    public bool CanAccessRestore { get => GetCanAccessRestore().Value; set => ConfigurationStack.Set("AccessControl.CanAccessRestore", value); }

    /// <summary>
    /// Indicates whether UI is accessible.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanAccessUI(ConfigurationGetFlags flags = default) => ConfigurationStack.Get(CanAccessUIKeyNames, CanAccessUIDefault, flags);

    /// <summary>
    /// Indicates whether UI is accessible.
    /// </summary>
    public bool CanAccessUI { get => GetCanAccessUI().Value; set => ConfigurationStack.Set(CanAccessUIKeyNames, value); }

    /// <summary>
    /// Indicates whether storage server can be selected.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanSelectStorageServer(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanSelectStorageServer", CanSelectStorageServerDefault, flags);

    /// <summary>
    /// Indicates whether storage server can be selected.
    /// </summary>
    public bool CanSelectStorageServer { get => GetCanSelectStorageServer().Value; set => ConfigurationStack.Set("AccessControl.CanSelectStorageServer", value); }

    /// <summary>
    /// Indicates whether supervision events can be ignored.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanIgnoreSupervisionEvents(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanIgnoreSupervisionEvents", CanIgnoreSupervisionEventsDefault, flags);

    /// <summary>
    /// Indicates whether supervision events can be ignored.
    /// </summary>
    public bool CanIgnoreSupervisionEvents { get => GetCanIgnoreSupervisionEvents().Value; set => ConfigurationStack.Set("AccessControl.CanIgnoreSupervisionEvents", value); }

    /// <summary>
    /// Indicates whether account can be unconfigured.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetCanUnconfigureAccount(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("AccessControl.CanUnconfigureAccount", CanUnconfigureAccountDefault, flags);

    /// <summary>
    /// Indicates whether account can be unconfigured.
    /// </summary>
    public bool CanUnconfigureAccount { get => GetCanUnconfigureAccount().Value; set => ConfigurationStack.Set("AccessControl.CanUnconfigureAccount", value); }

}
