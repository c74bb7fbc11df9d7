using System.CodeDom.Compiler;
using System.Diagnostics;
using GalrozaOne.Core.Objects.Report;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Information;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Objects.Supervision;

/// <summary>
/// ID for a supervision event
/// </summary>
[DataContract(Name = nameof(SupervisionEventID))]
public record SupervisionEventID([property: DataMember(Name = nameof(AccountName))] AccountName AccountName, [property: DataMember(Name = "ID")] string ID);

/// <summary>
/// Localization file
/// </summary>
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
public class SupervisionEventLocale
{
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if (ReferenceEquals(resourceMan, null))
            {
                global::System.Resources.ResourceManager temp = new("GalrozaOne.Core.Objects.Supervision.SupervisionEventLocale", typeof(SupervisionEventLocale).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Globalization.CultureInfo Culture
    {
        get
        {
            return resourceCulture;
        }
        set
        {
            resourceCulture = value;
        }
    }

    public static string AccountInstalledOnMultipleHosts => ResourceManager.GetString("AccountInstalledOnMultipleHosts", resourceCulture);

    public static string AccountNotInstalled => ResourceManager.GetString("AccountNotInstalled", resourceCulture);

    public static string BackupEndFailure => ResourceManager.GetString("BackupEndFailure", resourceCulture);

    public static string BackupEndFailureMessage => ResourceManager.GetString("BackupEndFailureMessage", resourceCulture);

    public static string BackupManualSpecifier => ResourceManager.GetString("BackupManualSpecifier", resourceCulture);

    public static string BackupScheduledSpecifier => ResourceManager.GetString("BackupScheduledSpecifier", resourceCulture);

    public static string ConnectionErrors => ResourceManager.GetString("ConnectionErrors", resourceCulture);

    public static string EntriesCounterFormat1 => ResourceManager.GetString("EntriesCounterFormat1", resourceCulture);

    public static string EntriesCounterFormatN => ResourceManager.GetString("EntriesCounterFormatN", resourceCulture);

    public static string InactiveAccount => ResourceManager.GetString("InactiveAccount", resourceCulture);

    public static string LastBackupEndDateFormat => ResourceManager.GetString("LastBackupEndDateFormat", resourceCulture);

    public static string LastBackupStartDateFormat => ResourceManager.GetString("LastBackupStartDateFormat", resourceCulture);

    public static string NoBackup => ResourceManager.GetString("NoBackup", resourceCulture);

    public static string NoBackupAgentDown => ResourceManager.GetString("NoBackupAgentDown", resourceCulture);

    public static string NoBackupEndDate => ResourceManager.GetString("NoBackupEndDate", resourceCulture);

    public static string NoBackupSchedule => ResourceManager.GetString("NoBackupSchedule", resourceCulture);

    public static string NoBackupSince7Days => ResourceManager.GetString("NoBackupSince7Days", resourceCulture);

    public static string NoBackupSince7DaysAgentDown => ResourceManager.GetString("NoBackupSince7DaysAgentDown", resourceCulture);

    public static string NoEntryProcessed => ResourceManager.GetString("NoEntryProcessed", resourceCulture);

    public static string NoNextDotNetSupport => ResourceManager.GetString("NoNextDotNetSupport", resourceCulture);

    public static string NoRecentUpgrade => ResourceManager.GetString("NoRecentUpgrade", resourceCulture);

    public static string NoSelection => ResourceManager.GetString("NoSelection", resourceCulture);

    public static string NoSessionEnd => ResourceManager.GetString("NoSessionEnd", resourceCulture);

    public static string OSEndOfExtendedSupport => ResourceManager.GetString("OSEndOfExtendedSupport", resourceCulture);

    public static string OSEndOfLife => ResourceManager.GetString("OSEndOfLife", resourceCulture);

    public static string OSEndOfLongTimeSupport => ResourceManager.GetString("OSEndOfLongTimeSupport", resourceCulture);

    public static string OSEndOfSupport => ResourceManager.GetString("OSEndOfSupport", resourceCulture);

    public static string OSExtendedSupport => ResourceManager.GetString("OSExtendedSupport", resourceCulture);

    public static string OutdatedBackupAgent => ResourceManager.GetString("OutdatedBackupAgent", resourceCulture);

    public static string OverQuota => ResourceManager.GetString("OverQuota", resourceCulture);

    public static string PendingUpgrades => ResourceManager.GetString("PendingUpgrades", resourceCulture);

    public static string ShutdownDuringBackup => ResourceManager.GetString("ShutdownDuringBackup", resourceCulture);

    public static string SupportEOL => ResourceManager.GetString("SupportEOL", resourceCulture);

    public static string SupportLTS => ResourceManager.GetString("SupportLTS", resourceCulture);

    public static string SupportSeparator => ResourceManager.GetString("SupportSeparator", resourceCulture);

    public static string SupportTemplate => ResourceManager.GetString("SupportTemplate", resourceCulture);

    public static string SuspiciousProcessAmount => ResourceManager.GetString("SuspiciousProcessAmount", resourceCulture);
}
