#region using

using System.Collections.ObjectModel;
using System.Security;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Security;

#endregion

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// The report settings of the agent: who gets the session (transfer) reports and the supervision reports, when the
/// supervision reports go out, and the password of the attached detailed reports.
/// </summary>
public class ReportConfiguration
{
    protected readonly ConfigurationStack ConfigurationStack;

    public ReportConfiguration(ConfigurationStack configurationStack)
    {
        ConfigurationStack = configurationStack;
    }

    /// <summary>
    /// Whether the session reports are e-mailed.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetEmailTransferReports(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("Report.EmailTransferReports", false, flags);

    /// <inheritdoc cref="GetEmailTransferReports" />
    public bool EmailTransferReports { get => GetEmailTransferReports().Value; set => ConfigurationStack.Set("Report.EmailTransferReports", value); }

    /// <summary>
    /// Whether the session reports are e-mailed only when the session has errors.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetEmailOnlyOnError(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("Report.EmailOnlyOnError", false, flags);

    /// <inheritdoc cref="GetEmailOnlyOnError" />
    public bool EmailOnlyOnError { get => GetEmailOnlyOnError().Value; set => ConfigurationStack.Set("Report.EmailOnlyOnError", value); }

    /// <summary>
    /// Whether the detailed backup report is joined (attached) to the session report.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetJoinBackupDetailsReport(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("Report.JoinBackupDetailsReport", false, flags);

    /// <inheritdoc cref="GetJoinBackupDetailsReport" />
    public bool JoinBackupDetailsReport { get => GetJoinBackupDetailsReport().Value; set => ConfigurationStack.Set("Report.JoinBackupDetailsReport", value); }

    /// <summary>
    /// The addresses the session reports go to.
    /// </summary>
    public ConfigurationSourcedValue<IList<string>> GetEmailTransferReportsTo(ConfigurationGetFlags flags = default) => GetList<string>("Report.EmailTransferReportsTo", flags);

    /// <inheritdoc cref="GetEmailTransferReportsTo" />
    public IList<string> EmailTransferReportsTo => GetEmailTransferReportsTo().Value;

    /// <summary>
    /// Whether the supervision (administrative) reports are e-mailed.
    /// </summary>
    public ConfigurationSourcedValue<bool> GetEmailSupervisionReports(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("Report.EmailSupervisionReports", false, flags);

    /// <inheritdoc cref="GetEmailSupervisionReports" />
    public bool EmailSupervisionReports { get => GetEmailSupervisionReports().Value; set => ConfigurationStack.Set("Report.EmailSupervisionReports", value); }

    /// <summary>
    /// The addresses the supervision reports go to.
    /// </summary>
    public ConfigurationSourcedValue<IList<string>> GetEmailSupervisionReportsTo(ConfigurationGetFlags flags = default) => GetList<string>("Report.EmailSupervisionReportsTo", flags);

    /// <inheritdoc cref="GetEmailSupervisionReportsTo" />
    public IList<string> EmailSupervisionReportsTo => GetEmailSupervisionReportsTo().Value;

    /// <summary>
    /// The days the supervision reports go out.
    /// </summary>
    public ConfigurationSourcedValue<IList<DayOfWeek>> GetSupervisionReportsDays(ConfigurationGetFlags flags = default) => GetList<DayOfWeek>("Report.SupervisionReportsDays", flags);

    /// <inheritdoc cref="GetSupervisionReportsDays" />
    public IList<DayOfWeek> SupervisionReportsDays => GetSupervisionReportsDays().Value;

    /// <summary>
    /// The hour of the day the supervision reports go out (the daily report task runs at 8:00).
    /// </summary>
    public ConfigurationSourcedValue<TimeSpan> GetSupervisionReportsHourOfDay(ConfigurationGetFlags flags = default) => ConfigurationStack.Get("Report.SupervisionReportsHourOfDay", TimeSpan.FromHours(8), flags);

    /// <inheritdoc cref="GetSupervisionReportsHourOfDay" />
    public TimeSpan SupervisionReportsHourOfDay { get => GetSupervisionReportsHourOfDay().Value; set => ConfigurationStack.Set("Report.SupervisionReportsHourOfDay", value); }

    /// <summary>
    /// The password of the attached detailed reports of the account (null: the attachments are not protected).
    /// </summary>
    public ConfigurationSourcedValue<SecureString?> GetAttachmentsPassword(CoreAccount? coreAccount, ConfigurationGetFlags flags = default) => ConfigurationStack.Get<SecureString?>(GetAttachmentsPasswordKey(coreAccount), null, flags);

    /// <inheritdoc cref="GetAttachmentsPassword" />
    public void SetAttachmentsPassword(SecureString? password, CoreAccount? coreAccount) => ConfigurationStack.Set(GetAttachmentsPasswordKey(coreAccount), password);

    /// <summary>
    /// Each account keeps its own attachments password.
    /// </summary>
    private static string GetAttachmentsPasswordKey(CoreAccount? coreAccount)
        => coreAccount?.AccountName == null ? "Report.AttachmentsPassword" : $"Report.AttachmentsPassword.{coreAccount.AccountName}";

    /// <summary>
    /// A list setting; the list returned writes itself back when changed.
    /// </summary>
    private ConfigurationSourcedValue<IList<TItem>> GetList<TItem>(string key, ConfigurationGetFlags flags)
    {
        var (value, source) = ConfigurationStack.Get<IList<TItem>?>(key, null, flags);
        return new(new ConfigurationList<TItem>(ConfigurationStack, key, value ?? Array.Empty<TItem>()), source);
    }

    /// <summary>
    /// A list setting that is written back to the configuration at each change.
    /// </summary>
    private sealed class ConfigurationList<TItem> : Collection<TItem>
    {
        private readonly ConfigurationStack _configurationStack;
        private readonly string _key;

        public ConfigurationList(ConfigurationStack configurationStack, string key, IEnumerable<TItem> items)
            : base(items.ToList())
        {
            _configurationStack = configurationStack;
            _key = key;
        }

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
            Save();
        }

        protected override void SetItem(int index, TItem item)
        {
            base.SetItem(index, item);
            Save();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Save();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Save();
        }

        private void Save() => _configurationStack.Set<IList<TItem>>(_key, this.ToList());
    }
}
