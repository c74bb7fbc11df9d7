using System;
using System.Collections.Generic;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Scheduler;
using GalrozaOne.Values;

namespace GalrozaOne.Agent.Configuration;

public partial class AgentConfiguration : AgentBootConfiguration, IContinuousDataProtectionConfiguration, ICoreAccountConfiguration, IChangeNotificationConfiguration, IBackupScheduleConfiguration
{
    /// <summary>
    /// Gets the disk queue size.
    /// </summary>
    public ConfigurationSourcedValue<int> GetDiskQueueSize(ConfigurationGetFlags flags = default)
        => ConfigurationStack.Get("Configuration.DiskQueueSize", DiskQueueSizeDefault, flags);
    /// <summary>
    /// Gets or sets the disk queue size.
    /// </summary>
    public int DiskQueueSize { get => GetDiskQueueSize().Value; set => ConfigurationStack.Set("Configuration.DiskQueueSize", value); }
    /// <summary>
    /// Gets whether or not Continuous Data Protection is enabled.
    /// </summary>
    public ConfigurationSourcedValue<IDictionary<string, ConfigurationSelectionSetBool>?> GetContinuousDataProtectionEnabled(ConfigurationGetFlags flags = default)
        => ConfigurationStack.Get("Configuration.Selection.ContinuousDataProtectionEnabled", (IDictionary<string, ConfigurationSelectionSetBool>?)null, flags);
    /// <summary>
    /// Gets or sets whether or not Continuous Data Protection is enabled.
    /// </summary>
    public IDictionary<string, ConfigurationSelectionSetBool>? ContinuousDataProtectionEnabled { get => GetContinuousDataProtectionEnabled().Value; set => ConfigurationStack.Set("Configuration.Selection.ContinuousDataProtectionEnabled", value); }
    /// <summary>
    /// Gets whether to force write on shares, when Continuous Data Protection is enabled.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetContinuousDataProtectionShareWrite(ConfigurationGetFlags flags = default)
        => ConfigurationStack.Get("Configuration.Selection.ContinuousDataProtectionShareWrite", false, flags);
    /// <summary>
    /// Gets or sets whether to force write on shares, when Continuous Data Protection is enabled.
    /// </summary>
    public bool ContinuousDataProtectionShareWrite { get => GetContinuousDataProtectionShareWrite().Value; set => ConfigurationStack.Set("Configuration.Selection.ContinuousDataProtectionShareWrite", value); }
    /// <summary>
    /// Gets the Continuous Data Protection type.
    /// </summary>
    public ConfigurationSourcedValue<ContinuousDataProtectionType> GetContinuousDataProtectionType(ConfigurationGetFlags flags = default)
        => ConfigurationStack.Get("Configuration.ContinuousDataProtectionType", ContinuousDataProtectionTypeDefault, flags);
    /// <summary>
    /// Gets or sets the Continuous Data Protection type.
    /// </summary>
    public ContinuousDataProtectionType ContinuousDataProtectionType { get => GetContinuousDataProtectionType().Value; set => ConfigurationStack.Set("Configuration.ContinuousDataProtectionType", value); }
    /// <summary>
    /// Gets the Continuous Data Protection delay before save.
    /// </summary>
    public ConfigurationSourcedValue<TimeSpan> GetContinuousDataProtectionDelayBeforeSave(ConfigurationGetFlags flags = default)
        => ConfigurationStack.Get("Configuration.ContinuousDataProtectionDelayBeforeSave", ContinuousDataProtectionDelayBeforeSaveDefault, flags);
    /// <summary>
    /// Gets or sets the Continuous Data Protection delay before save.
    /// </summary>
    public TimeSpan ContinuousDataProtectionDelayBeforeSave { get => GetContinuousDataProtectionDelayBeforeSave().Value; set => ConfigurationStack.Set("Configuration.ContinuousDataProtectionDelayBeforeSave", value); }
    /// <summary>
    /// Gets the Continuous Data Protection save interval.
    /// </summary>
    public ConfigurationSourcedValue<TimeSpan> GetContinuousDataProtectionSaveInterval(ConfigurationGetFlags flags = default)
        => ConfigurationStack.Get("Configuration.ContinuousDataProtectionSaveInterval", ContinuousDataProtectionSaveIntervalDefault, flags);
    /// <summary>
    /// Gets or sets the Continuous Data Protection save interval.
    /// </summary>
    public TimeSpan ContinuousDataProtectionSaveInterval { get => GetContinuousDataProtectionSaveInterval().Value; set => ConfigurationStack.Set("Configuration.ContinuousDataProtectionSaveInterval", value); }
    /// <summary>
    /// Gets the Continuous Data Protection maximum save size.
    /// </summary>
    public ConfigurationSourcedValue<SizeValue> GetContinuousDataProtectionMaximumSaveSize(ConfigurationGetFlags flags = default)
        => ConfigurationStack.Get((IEnumerable<string>)MaximumSaveSizePath, ContinuousDataProtectionMaximumSaveSizeDefault, flags);
    /// <summary>
    /// Gets or sets the Continuous Data Protection maximum save size.
    /// </summary>
    public SizeValue ContinuousDataProtectionMaximumSaveSize { get => GetContinuousDataProtectionMaximumSaveSize().Value; set => ConfigurationStack.Set((IEnumerable<string>)MaximumSaveSizePath, value); }
    /// <summary>
    /// Gets the selection.
    /// </summary>
    private ConfigurationSourcedValue<IDictionary<string, ConfigurationSelectionSetDefinition>?> FetchSelectionSetDefinitions(ConfigurationGetFlags flags)
        => ConfigurationStack.Get("Configuration.Selection.Set", (IDictionary<string, ConfigurationSelectionSetDefinition>?)null, flags);
    /// <summary>
    /// Gets the selection.
    /// </summary>
    private IDictionary<string, ConfigurationSelectionSetDefinition>? GetSelectionSetDefinitions()
        => FetchSelectionSetDefinitions(default).Value;
    /// <summary>
    /// Sets the selection.
    /// </summary>
    private void SetSelectionSetDefinitions(IDictionary<string, ConfigurationSelectionSetDefinition>? value)
        => ConfigurationStack.Set("Configuration.Selection.Set", value);
    /// <summary>
    /// Gets or sets the selection sets, by identifier.
    /// </summary>
    public IDictionary<string, ConfigurationSelectionSetDefinition>? SelectionSets { get => GetSelectionSetDefinitions(); set => SetSelectionSetDefinitions(value); }
    /// <summary>
    /// Gets whether or not Smart Restore Check is enabled.
    /// </summary>
    public ConfigurationSourcedValue<IDictionary<string, ConfigurationSelectionSetBool>?> GetSmartRestoreCheckEnabled(ConfigurationGetFlags flags = default)
        => ConfigurationStack.Get((IEnumerable<string>)SmartRestoreCheckEnabledPath, (IDictionary<string, ConfigurationSelectionSetBool>?)null, flags);
    /// <summary>
    /// Gets or sets whether or not Smart Restore Check is enabled.
    /// </summary>
    public IDictionary<string, ConfigurationSelectionSetBool>? SmartRestoreCheckEnabled { get => GetSmartRestoreCheckEnabled().Value; set => ConfigurationStack.Set((IEnumerable<string>)SmartRestoreCheckEnabledPath, value); }
    /// <summary>
    /// Gets the start Command.
    /// </summary>
    public ConfigurationSourcedValue<IDictionary<string, ConfigurationSelectionSetCommand>?> GetBackupStartCommand(ConfigurationGetFlags flags = default)
        => ConfigurationStack.Get("Configuration.Selection.BackupStartCommand", (IDictionary<string, ConfigurationSelectionSetCommand>?)null, flags);
    /// <summary>
    /// Gets or sets the start Command.
    /// </summary>
    public IDictionary<string, ConfigurationSelectionSetCommand>? BackupStartCommand { get => GetBackupStartCommand().Value; set => ConfigurationStack.Set("Configuration.Selection.BackupStartCommand", value); }
    /// <summary>
    /// Gets the end Command.
    /// </summary>
    public ConfigurationSourcedValue<IDictionary<string, ConfigurationSelectionSetCommand>?> GetBackupEndCommand(ConfigurationGetFlags flags = default)
        => ConfigurationStack.Get("Configuration.Selection.BackupEndCommand", (IDictionary<string, ConfigurationSelectionSetCommand>?)null, flags);
    /// <summary>
    /// Gets or sets the end Command.
    /// </summary>
    public IDictionary<string, ConfigurationSelectionSetCommand>? BackupEndCommand { get => GetBackupEndCommand().Value; set => ConfigurationStack.Set("Configuration.Selection.BackupEndCommand", value); }
    /// <summary>
    /// Gets the command that is triggered when while backing up a file, an error occurs.
    /// </summary>
    public ConfigurationSourcedValue<IDictionary<string, ConfigurationSelectionSetCommand>?> GetBackupFileErrorCommand(ConfigurationGetFlags flags = default)
        => ConfigurationStack.Get("Configuration.Selection.BackupFileErrorCommand", (IDictionary<string, ConfigurationSelectionSetCommand>?)null, flags);
    /// <summary>
    /// Gets or sets the command that is triggered when while backing up a file, an error occurs.
    /// </summary>
    public IDictionary<string, ConfigurationSelectionSetCommand>? BackupFileErrorCommand { get => GetBackupFileErrorCommand().Value; set => ConfigurationStack.Set("Configuration.Selection.BackupFileErrorCommand", value); }
    /// <summary>
    /// Gets if local user configuration should be merged with the system one.
    /// </summary>
    private ConfigurationSourcedValue<bool?> FetchMergeUser(ConfigurationGetFlags flags)
        => ConfigurationStack.Get("Configuration.Node.Selection.MergeUser", MergeUserDefault, flags);
    /// <summary>
    /// Gets if local user configuration should be merged with the system one.
    /// </summary>
    private bool? GetMergeUser()
        => FetchMergeUser(default).Value;
    /// <summary>
    /// Sets if local user configuration should be merged with the system one.
    /// </summary>
    private void SetMergeUser(bool? value)
        => ConfigurationStack.Set("Configuration.Node.Selection.MergeUser", value);
}
