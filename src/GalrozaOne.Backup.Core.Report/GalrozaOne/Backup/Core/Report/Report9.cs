/*
 * Builds backup session, interval, supervision and configuration reports from API data and turns
 * them into branded HTML emails. A Load overload gathers one ReportData by merging partial results
 * from several API queries, most of them skipped or narrowed by the requirements of the chosen
 * report parts, and pairs it with those parts in a Report9. ToHtml renders every part to Markdown
 * in order, converts it with a Markdig pipeline, fills a localized HTML template through
 * {{name:format}} placeholders and adds attachments. It retries with a lower percent whenever
 * rendering throws an ArgumentException. SendEmail either renders and sends the email itself or
 * hands the request to the server's report API, depending on the culture and container.
 */
namespace GalrozaOne.Backup.Core.Report
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using GalrozaOne.Backup.Core.Report.Parts;
    using GalrozaOne.Core;
    using GalrozaOne.Core.Configuration;
    using GalrozaOne.Core.Objects;
    using GalrozaOne.Core.Objects.Report;
    using GalrozaOne.Core.Objects.Security;
    using GalrozaOne.Core.Utility;
    using GalrozaOne.Core.Values;
    using GalrozaOne.Html;
    using GalrozaOne.Information;
    using GalrozaOne.Information.Platform;
    using GalrozaOne.Localization;
    using GalrozaOne.Log;
    using GalrozaOne.Markdown;
    using GalrozaOne.Markdown.MarkdigWorkarounds;
    using GalrozaOne.Net.Http;
    using GalrozaOne.Reflection;
    using GalrozaOne.Security.Certificates;
    using GalrozaOne.Security.Credentials.Universal;
    using GalrozaOne.Security.Cryptography.Asymmetric;
    using GalrozaOne.Security.Secret;
    using GalrozaOne.Server;
    using GalrozaOne.Server.Client;
    using GalrozaOne.Server.Client.Unified;
    using GalrozaOne.Server.Objects;
    using GalrozaOne.Text;
    using GalrozaOne.Threading;
    using GalrozaOne.Utility;
    using Markdig;

    #endregion

    /// <summary>
    /// Report 9
    /// </summary>
    public class Report9
    {
        /// <summary>
        /// Account the report is built for; used for the display name in titles and placeholders,
        /// and its root account locates a custom logo.
        /// </summary>
        private readonly AccountName accountName;
        /// <summary>
        /// Merged data from every loader, shared by all parts during Markdown rendering, validation
        /// and attachment creation.
        /// </summary>
        private readonly ReportData reportData;
        /// <summary>
        /// Parts in rendering order; GetMarkdown appends their Markdown in this order, so
        /// reordering a set reorders the report.
        /// </summary>
        private readonly ImmutableArray<ReportPart> reportParts;
        /// <summary>
        /// The variable regular expression
        /// </summary>
        private readonly Regex variableRegex = RegexFactory.Create(@"\{\{(?<variable>[\w]+)(\:(?<format>.*?))?\}\}", RegexOptions.None);

        /// <inheritdoc />
        protected Report9(AccountName accountName, IEnumerable<ReportPart> parts, ReportData data)
        {
            // The parts are copied into a fresh array before being wrapped, so later changes to
            // the caller's collection do not reach this report.
            this.accountName = accountName;
            reportData = data;
            // AsImmutableArray wraps the array without copying it, which is sound here only
            // because nothing else holds the new array.
            reportParts = ImmutableCollectionsMarshal.AsImmutableArray(parts.ToArray());
        }

        /// <summary>
        /// Gets the default transfer report.
        /// </summary>
        /// <value>
        /// The default transfer report.
        /// </value>
        public static readonly ImmutableArray<ReportPart> DefaultTransferReport = ImmutableCollectionsMarshal.AsImmutableArray(new ReportPart[]
        {
            new SessionHeaderReportPart(),
            new SessionDurationReportPart(),
            new SessionSelectionSetsReportPart(),
            new SessionMetricsReportPart(),
            new SessionConsoleLinkReportPart(),
            new QuotaReportPart(),
        });

        /// <summary>
        /// The attachment transfer report
        /// </summary>
        public static readonly ImmutableArray<ReportPart> AttachmentTransferReport = ImmutableCollectionsMarshal.AsImmutableArray(new ReportPart[]
        {
            new SessionHeaderReportPart(),
            new SessionDurationReportPart(),
            new SessionSelectionSetsReportPart(),
            new SessionMetricsReportPart(),
            new SessionConsoleLinkReportPart(),
            new QuotaReportPart(),
            new SheetAttachmentReportPart(),
        });

        /// <summary>
        /// Gets the default restore report.
        /// </summary>
        /// <value>
        /// The default restore report.
        /// </value>
        public static readonly ImmutableArray<ReportPart> DefaultRestoreReport = ImmutableCollectionsMarshal.AsImmutableArray(new ReportPart[]
        {
            new SessionHeaderReportPart(),
            new SessionDurationReportPart(),
            new SessionRestoreMetricsReportPart(),
            new SessionConsoleLinkReportPart(),
        });

        /// <summary>
        /// The attachment restore report
        /// </summary>
        public static readonly ImmutableArray<ReportPart> AttachmentRestoreReport = ImmutableCollectionsMarshal.AsImmutableArray(new ReportPart[]
        {
            new SessionHeaderReportPart(),
            new SessionDurationReportPart(),
            new SessionRestoreMetricsReportPart(),
            new SessionConsoleLinkReportPart(),
            new SheetAttachmentReportPart()
        });

        /// <summary>
        /// The supervision2021 report
        /// </summary>
        public static readonly ImmutableArray<ReportPart> Supervision2021Report = ImmutableCollectionsMarshal.AsImmutableArray(new ReportPart[]
        {
            new SupervisionHeaderReportPart(),
            new SupervisionSummaryReportPart(),
            new SupervisionSessionsReportPart(),
            new SupervisionQuotasReportPart(),
        });

        /// <summary>
        /// The supervision report
        /// </summary>
        public static readonly ImmutableArray<ReportPart> SupervisionReport = ImmutableCollectionsMarshal.AsImmutableArray(new ReportPart[]
        {
            new SupervisionEventsHeaderReportPart(),
            new SupervisionEventsReportPart(),
            new SupervisionQuotasReportPart(),
        });

        /// <summary>
        /// The backup upgrade failure report
        /// </summary>
        public static readonly ImmutableArray<ReportPart> UpgradeFailureReport = ImmutableCollectionsMarshal.AsImmutableArray(new ReportPart[]
        {
            new UpgradeFailureReportPart(),
        });

        /// <summary>
        /// The configuration report
        /// </summary>
        public static readonly ImmutableArray<ReportPart> ConfigurationReport = ImmutableCollectionsMarshal.AsImmutableArray(new ReportPart[]
        {
            new ConfigurationHeaderReportPart(),
            new ConfigurationSelectionReportPart(),
            new ConfigurationScheduleReportPart(),
        });

        /// <summary>
        /// Looked up by FormatEvaluator when a template placeholder names no known variable, so
        /// template text can come straight from ReportLocales.
        /// </summary>
        private static readonly LocalizedResource reportLocales = CultureScope.LocalizedResource<ReportLocales>();

        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <param name="percent">The percent.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <returns></returns>
        public (string Content, IEnumerable<string> TitleLines, IDictionary<Log9Level, long> Errors) GetMarkdown(double percent, CultureInfo cultureInfo = null)
        {
            // Each part gets the same ReportErrors instance, so the counts returned at the end are
            // the totals across every part.
            var markdownBuilder = new StringBuilder();
            var validationErrors = new List<string>();
            var reportErrors = new ReportErrors();
            foreach (var reportPart in reportParts)
            {
                // With no culture given, the current fiber culture is used for every part.
                var (markdown, validation) = reportPart.GetMarkdown(reportData, percent, cultureInfo ?? Fiber.CurrentCulture, reportErrors);
                // A part may yield no Markdown; it is then skipped, but its second value is still
                // collected.
                if (markdown != null)
                    markdownBuilder.AppendLine(markdown);
                // The non-null second values are returned as TitleLines, and ToTryHtml uses the
                // first of them as the report title, so the earliest part that yields one decides
                // the title.
                if (validation != null)
                    validationErrors.Add(validation);
            }
            return (markdownBuilder.ToString(), validationErrors, reportErrors.Errors);
        }

        /// <summary>
        /// Session-report entry point: it narrows the parts when no session group is given, loads
        /// their data, and returns null when any remaining part rejects that data. SendDirectEmail
        /// reports that null as false, which lets SendEmail fall back to the server.
        /// </summary>
        public static Report9 Load(AccountName accountName, PrilanixApi9Client prilanixApiClient, ReportReference reportReference, IReadOnlyCollection<ReportPart> parts, PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration, LogEncryptionKey logEncryptionKey)
        {
            // without a session group, keep only the parts that do not rely solely on session data
            if (reportReference?.Group == null)
                parts = parts.Where(p => !p.Requirements.Any() || p.Requirements.Any(r => r.Type != ReportPartRequirementType.Session)).Read();

            // No interval and no raw data are passed, so only the session-driven loaders can add
            // data here.
            var reportData = Load(accountName, prilanixApiClient, reportReference, null, parts, presentationConfiguration, brandingConfiguration, null, logEncryptionKey);

            // do not return a report if any part has no valid data
            if (parts.Any(p => !p.IsValidData(reportData)))
                return null;

            // Only parts that passed the group filter above become part of the report.
            return new Report9(accountName, parts, reportData);
        }

        /// <summary>
        /// Loads the specified account.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="prilanixApiClient">The account API.</param>
        /// <param name="reportInterval">The report interval.</param>
        /// <param name="parts">The parts.</param>
        /// <param name="presentationConfiguration">The presentation configuration.</param>
        /// <param name="brandingConfiguration">The branding configuration.</param>
        /// <param name="logEncryptionKey">A log encryption key.</param>
        /// <returns></returns>
        public static Report9 Load(AccountName accountName, PrilanixApi9Client prilanixApiClient, ReportInterval reportInterval, IReadOnlyCollection<ReportPart> parts, PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration, LogEncryptionKey logEncryptionKey = null)
        {
            // This overload skips the validity check, so it always returns a report, even when the
            // interval yields no entries.
            var reportData = Load(accountName, prilanixApiClient, null, reportInterval, parts, presentationConfiguration, brandingConfiguration, null, logEncryptionKey);

            return new Report9(accountName, parts, reportData);
        }

        public static Report9 Load(AccountName accountName, PrilanixApi9Client prilanixApiClient, IDictionary<string, object> rawData, IReadOnlyCollection<ReportPart> parts, PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration, LogEncryptionKey logEncryptionKey = null)
        {
            // Neither a session reference nor an interval is given, so the report relies on the
            // supplied raw data plus the selection, latest and supervision loaders.
            var reportData = Load(accountName, prilanixApiClient, null, null, parts, presentationConfiguration, brandingConfiguration, rawData, logEncryptionKey);

            return new Report9(accountName, parts, reportData);
        }

        private static ReportData Load(AccountName accountName, PrilanixApi9Client prilanixApiClient, ReportReference reportReference, ReportInterval reportInterval, IReadOnlyCollection<ReportPart> parts, PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration, IDictionary<string, object> rawData, LogEncryptionKey logEncryptionKey)
        {
            // The first ReportData carries branding, the configured time zone, raw data and the
            // log encryption key. Each loader adds a partial ReportData that is merged with the +
            // operator defined on ReportData.
            var reportData =
                // session data
                new ReportData(brandingConfiguration, null, null, null, null, presentationConfiguration.TimeZoneInfo, null, rawData, logEncryptionKey, null)
                // selection data
                + LoadSelectionData(prilanixApiClient, accountName, parts)
                // session log data
                + LoadLogData(prilanixApiClient, reportReference, parts, brandingConfiguration)
                // latest data
                + LoadLatestData(prilanixApiClient, accountName, parts, brandingConfiguration)
                // session detailed data
                + LoadReportData(prilanixApiClient, reportReference, parts, brandingConfiguration)
                // supervision data
                + LoadSupervisionSelectionData(prilanixApiClient, accountName, parts);

            // Interval entries are fetched only for interval reports; the other Load overloads
            // always pass null here.
            if (reportInterval != null)
                reportData += LoadIntervalLogData(prilanixApiClient, reportInterval, parts, brandingConfiguration);
            return reportData;
        }

        private static ReportData LoadSupervisionSelectionData(PrilanixApi9Client accountApi9Client, AccountName accountName, IEnumerable<ReportPart> parts)
        {
            // No request is made unless some part declares a SupervisionEvents requirement;
            // otherwise an all-null ReportData is merged in.
            if (parts.All(p => p.Requirements.All(r => r.Type != ReportPartRequirementType.SupervisionEvents)))
                return new ReportData(null, null, null, null, null, null, null, null, null, null);

            // Events are always requested for the account and all its descendants, whatever the
            // parts' account requirements say.
            var supervisionEvents = accountApi9Client.AsService<ISupervisionPrilanixApi9>().GetEvents(RequestedAccountRelation.SelfAndDescendants, accountName, null);
            return new ReportData(null, null, null, null, null, null, null, null, null, supervisionEvents);
        }

        /// <summary>
        /// Unlike the other loaders, this one always queries the API, whatever the parts require.
        /// </summary>
        private static ReportData LoadSelectionData(PrilanixApi9Client accountApi9Client, AccountName accountName, IReadOnlyCollection<ReportPart> parts)
        {
            // Status and active accounts cover descendants only if some part asks for
            // AccountAndDescendants.
            var filteredAccountStates = GetAccountStatus(accountApi9Client, accountName, parts);

            var activeAccountNames =
                accountApi9Client.GetActiveAccounts(accountName, IncludesDescendants(parts), null, null);
            // Account states go into the third position of ReportData and active account names
            // into the seventh; every other position stays null for the merge.
            return new ReportData(null, null, filteredAccountStates, null, null, null, activeAccountNames, null, null, null);
        }

        /// <summary>
        /// Picks Self or SelfAndDescendants from the parts' requirements and asks the
        /// administration API for the matching account states.
        /// </summary>
        private static ImmutableArray<AccountState> GetAccountStatus(IServiceProvider accountApi9Client, AccountName accountName, IEnumerable<ReportPart> parts)
        {
            var relation = IncludesDescendants(parts) ? RequestedAccountRelation.SelfAndDescendants : RequestedAccountRelation.Self;
            return accountApi9Client.GetService<IAdministrationPrilanixApi9>().GetStatus(relation, accountName, false);
        }

        /// <summary>
        /// True as soon as one requirement of any part is AccountAndDescendants; an empty parts
        /// list yields false.
        /// </summary>
        private static bool IncludesDescendants(IEnumerable<ReportPart> parts) =>
          parts.Where(p => p.Requirements.Any(r => r.Type == ReportPartRequirementType.AccountAndDescendants)).Any();

        private static ReportData LoadLatestData(PrilanixApi9Client prilanixApi9Client, AccountName accountName, IEnumerable<ReportPart> parts, BrandingConfiguration brandingConfiguration)
        {
            // Latest requirements from all parts are pooled; entries without an event are dropped
            // and duplicates removed, so each event is queried once.
            var latestEvents = parts.SelectMany(p => p.Requirements.Where(r => r.Type == ReportPartRequirementType.Latest)).Read()
                .Select(r => r.Log9Event).WhereNonNull().Distinct();

            var dataApi = prilanixApi9Client.GetService<IDataPrilanixApi9>();
            // One GetLatestData call per distinct event; with no Latest requirements no call is
            // made and the entries are empty.
            var log9Entries = latestEvents
                .SelectMany(log9Event => dataApi.GetLatestData(log9Event, 0, null, accountName, true, true))
                .Read();
            return new ReportData(brandingConfiguration, log9Entries, null, null, null, null, null, null, null, null);
        }

        private static ReportData LoadLogData(PrilanixApi9Client prilanixApi9Client, ReportReference reportReference, IEnumerable<ReportPart> parts, BrandingConfiguration brandingConfiguration)
        {
            // Without a session group there is nothing to query, so an empty entry array is
            // returned instead of null.
            if (reportReference?.Group == null)
                return new ReportData(brandingConfiguration, Array.Empty<Log9Entry>(), null, null, null, null, null, null, null, null);

            // Only Session requirements whose event is of Information kind count here; detail-kind
            // events are loaded separately by LoadReportData.
            var log9Entries = parts.SelectMany(p => p.Requirements
                    .Where(r => r.Type == ReportPartRequirementType.Session && r.Log9Event.Kind == Log9Kind.Information)
                    .Select(r => r.Log9Event))
                .GetCommonAncestors(2)
                .SelectMany(log9Event =>
                    prilanixApi9Client.GetService<IDataPrilanixApi9>()
                        .GetData(log9Event, null, null, Log9Kind.Information, reportReference.Group, 0, null, reportReference.AccountName, false))
                .ToArray();

            return new ReportData(brandingConfiguration, log9Entries, null, null, null, null, null, null, null, null);
        }

        private static ReportData LoadIntervalLogData(PrilanixApi9Client prilanixApiClient, ReportInterval reportInterval, IEnumerable<ReportPart> parts, BrandingConfiguration brandingConfiguration)
        {
            // Interval requirements of all parts are pooled and reduced the same way as for
            // session logs, then queried between the interval's bounds.
            var log9Events = parts.SelectMany(p => p.Requirements.Where(r => r.Type == ReportPartRequirementType.Interval)).Read()
                .Select(r => r.Log9Event).GetCommonAncestors(2)
                .SelectMany(log9Event =>
                     prilanixApiClient.GetService<IDataPrilanixApi9>().GetData(log9Event, reportInterval.From.UtcDateTime, reportInterval.To.UtcDateTime, Log9Kind.Information, null, 0, null, reportInterval.AccountName, true))
                .ToArray();
            return new ReportData(brandingConfiguration, log9Events, null, reportInterval.From, reportInterval.To, null, null, null, null, null);
        }

        private static ReportData LoadReportData(PrilanixApi9Client prilanixApi9Client, ReportReference reportReference, IEnumerable<ReportPart> parts, BrandingConfiguration brandingConfiguration)
        {
            // Same early exit as LoadLogData: no session group yields an empty entry array.
            if (reportReference?.Group == null)
                return new ReportData(brandingConfiguration, Array.Empty<Log9Entry>(), null, null, null, null, null, null, null, null);

            // Only Session requirements of Details kind; the list is materialized because it is
            // read twice, for events and for limits.
            var log9Requirements = parts.SelectMany(p => p.Requirements.Where(r => r.Type == ReportPartRequirementType.Session && r.Log9Event.Kind == Log9Kind.Details)).Read();
            var log9Events = log9Requirements.Select(r => r.Log9Event).GetCommonAncestors(2).Read();
            int? rawDetailsLimit = null;
            // Keeps the largest non-null DetailsLimit and yields null only when every limit is
            // null. Example: limits null, 50, 200 give 50 after the second requirement and 200
            // after the third.
            rawDetailsLimit = log9Requirements.Aggregate(rawDetailsLimit, (limit, r) =>
            {
                var detailsLimit = r.DetailsLimit;
                if (!limit.HasValue)
                    return detailsLimit;
                if (!detailsLimit.HasValue)
                    return limit;
                return limit.Value < detailsLimit.Value ? detailsLimit.Value : limit;
            });

            // Each event is fetched in pages; a null result counts as no entries, so one empty
            // event does not break the flattening.
            var log9Entries = log9Events
                .SelectMany(log9Event =>
                 prilanixApi9Client.GetService<IDataPrilanixApi9>()
                    .GetPagedData(log9Event, null, null, Log9Kind.Details, reportReference.Group, 0, rawDetailsLimit, reportReference.AccountName, false, 10000, null, false)
                    ?? Array.Empty<Log9Entry>()).ToArray()
                .Select(l => l.WithValue(ValueInstance.Account, (AccountNameValue)reportReference.AccountName))
                .Read();

            return new ReportData(brandingConfiguration, log9Entries, null, null, null, null, null, null, null, null);
        }

        public GalrozaOne.Net.Email.Email ToEmail(PrilanixApi9Client prilanixApiClient, PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration, string[] targetEmails, CultureInfo cultureInfo
                 , string attachmentPassword = null)
        {
            // The logo is requested as an attachment, so the HTML refers to it by content id
            // instead of embedding it as a data URI.
            var htmlReport = ToHtml(prilanixApiClient, presentationConfiguration, brandingConfiguration, cultureInfo, attachmentPassword, true);
            // ToHtml returns null when no part provided a title line, and then no email is built.
            if (htmlReport == null)
                return null;
            // Priority is High when the report's top level is above Information, meaning any
            // warning, error or failure; otherwise Normal.
            return new GalrozaOne.Net.Email.Email(brandingConfiguration.ReportEmail, null, brandingConfiguration.GetSupportEmail(), targetEmails, htmlReport.Subject, true, htmlReport.Body, htmlReport.TopLevel > Log9Level.Information ? System.Net.Mail.MailPriority.High : System.Net.Mail.MailPriority.Normal, htmlReport.Attachments.Select(a => a.EmailAttachment).ToArray());
        }

        /// <summary>
        /// Maps each supported session report kind to its static part set; any other kind throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static IReadOnlyList<ReportPart> GetReportParts(SessionReportKind kind)
        {
            switch (kind)
            {
                case SessionReportKind.AttachmentRestoreReport:
                    return AttachmentRestoreReport;
                case SessionReportKind.DefaultRestoreReport:
                    return DefaultRestoreReport;
                case SessionReportKind.AttachmentTransferReport:
                    return AttachmentTransferReport;
                case SessionReportKind.DefaultTransferReport:
                    return DefaultTransferReport;
                default:
                    throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
            }
        }

        /// <summary>
        /// Chooses who renders the session report: the server's report API when localization must
        /// happen there, otherwise this process. The server is also the fallback when local
        /// rendering finds invalid data.
        /// </summary>
        public static void SendEmail(AccountName accountName, PrilanixApi9Client prilanixApiClient, PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration, string[] targetEmails, SessionReportKind kind, CultureInfo cultureInfo, ReportReference reportReference = null, string attachmentPassword = null)
        {
            // When API localization is needed and a reference exists, a successful worker request
            // ends the call; if the report API is unavailable, the direct path is tried.
            if (NeedApiLocalization())
            {
                // this must be executed as a worker
                if (reportReference != null && TrySendWorkerEmail(prilanixApiClient, targetEmails, kind, reportReference, attachmentPassword))
                    return;
            }

            // SendDirectEmail returns false only when Load returned null because some part
            // rejected the data; a null email or a sent email both return true.
            if (SendDirectEmail(accountName, prilanixApiClient, presentationConfiguration, brandingConfiguration, targetEmails, kind, cultureInfo, reportReference, attachmentPassword, null))
                return;
            // if not sent directly, then let the server send it
            if (reportReference != null)
                TrySendWorkerEmail(prilanixApiClient, targetEmails, kind, reportReference, attachmentPassword);
        }

        /// <summary>
        /// Tries to send worker email.
        /// </summary>
        /// <param name="prilanixApi9Client">The prilanix API client.</param>
        /// <param name="targetEmails">The target emails.</param>
        /// <param name="sessionReportKind">The session report kind.</param>
        /// <param name="reportReference">The report relation.</param>
        /// <param name="attachmentPassword">The attachment password.</param>
        /// <returns></returns>
        private static bool TrySendWorkerEmail(PrilanixApi9Client prilanixApi9Client, string[] targetEmails, SessionReportKind sessionReportKind, ReportReference reportReference, string attachmentPassword)
        {
            // AsService yields null when the client does not offer the report API; the caller then
            // takes this as not sent.
            var reportApi = prilanixApi9Client.AsService<IReportPrilanixApi9>();
            if (reportApi == null)
                return false;

            var dataApi = prilanixApi9Client.AsService<IDataPrilanixApi9>();
            // The session's stored encryption key is read for the reference's group and opened
            // with the client's private key credential.
            var logEncryptionKey = ProtectedEncryptionKey.GetKey(dataApi.GetData(GalrozaOne.Core.Log.CoreEvent9.TransferAssessmentEncryptionKey, null, null, null, reportReference.Group, 0, null, null, false), prilanixApi9Client.CredentialsSet.GetPrivateKeyCredential());

            // The key is sealed again in an InSecret built from the certificate the security API
            // returns, so the request carries the key in that sealed form.
            var publicKeyParameter = X509CertificateSerializer.FromCert(prilanixApi9Client.AsService<ISecurityPrilanixApi9>().GetCertificate());
            reportApi.SendSessionReport(new SessionReport
            {
                Kind = sessionReportKind,
                ReportReference = reportReference,
                TargetEmails = targetEmails,
                LogEncryptionKeySecret = new InSecret<LogEncryptionKey>(logEncryptionKey, (PublicKeyAlgorithm)publicKeyParameter),
                AttachmentPassword = attachmentPassword,
            });
            // True means only that the request was handed to the report API, not that an email
            // went out.
            return true;
        }

        /// <summary>
        /// Returns true IF AND ONLY IF the API MUST localize data in place of service. If not, data should be rendered.
        /// </summary>
        /// <returns></returns>
        private static bool NeedApiLocalization()
        {
            // if no current culture is set, the API must localize
            if (CultureInfo.CurrentCulture.Name.IsNullOrEmpty())
                return true;
            // Any non-empty current culture outside a Docker container lets this process localize
            // and render the report itself.
            return PlatformProvider.ContainerType == ContainerType.Docker;
        }

        /// <summary>
        /// Forces API localization.
        /// </summary>
        /// <param name="localize">if set to <c>true</c> [localize].</param>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void NeedApiLocalization(ref bool localize)
        {
            localize = true;
        }

        /// <summary>
        /// Looks up the part set for the session report kind and delegates to the part-based
        /// overload.
        /// </summary>
        public static bool SendDirectEmail(AccountName accountName, PrilanixApi9Client prilanixApiClient, PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration, string[] targetEmails, SessionReportKind kind, CultureInfo cultureInfo, ReportReference reportReference = null
               , string attachmentPassword = null,
               LogEncryptionKey logEncryptionKey = null)
        {
            return SendDirectEmail(accountName, prilanixApiClient, presentationConfiguration, brandingConfiguration, targetEmails, GetReportParts(kind), cultureInfo, reportReference
               , attachmentPassword, logEncryptionKey);
        }

        /// <summary>
        /// Sends the direct email.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="prilanixApiClient">The resources set.</param>
        /// <param name="presentationConfiguration">The presentation configuration.</param>
        /// <param name="brandingConfiguration">The branding configuration.</param>
        /// <param name="targetEmails">The target emails.</param>
        /// <param name="parts">The parts.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <param name="reportReference">The report relation.</param>
        /// <param name="attachmentPassword">The attachment password.</param>
        /// <returns></returns>
        public static bool SendDirectEmail(AccountName accountName, PrilanixApi9Client prilanixApiClient, PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration, string[] targetEmails, IReadOnlyList<ReportPart> parts, CultureInfo cultureInfo, ReportReference reportReference = null
            , string attachmentPassword = null,
            LogEncryptionKey logEncryptionKey = null)
        {
            Log9.WriteDebug("Loading report data");
            // Returns null when any part has no valid data; the caller then treats the email as
            // not sent.
            var report = Load(accountName, prilanixApiClient, reportReference, parts, presentationConfiguration, brandingConfiguration, logEncryptionKey);
            if (report == null)
                return false;
            Log9.WriteDebug("Converting report to HTML");
            var email = report.ToEmail(prilanixApiClient, presentationConfiguration, brandingConfiguration, targetEmails, cultureInfo, attachmentPassword);
            if (email == null)
            {
                Log9.WriteWarning($"No report generated for {reportReference}");
                // A missing email means the report had no title line; true stops SendEmail from
                // passing the same report to the server.
                return true; // do not retry
            }
            Log9.WriteDebug("Sending email report (using server)");
            // The finished email is still delivered through the server's email API, not sent from
            // this process.
            prilanixApiClient.GetService<IEmailPrilanixApi9>().Send(email);
            return true;
        }

        /// <summary>
        /// Converts to HTML.
        /// </summary>
        /// <param name="prilanixApiClient">The prilanix API client.</param>
        /// <param name="presentationConfiguration">The presentation configuration.</param>
        /// <param name="brandingConfiguration">The branding configuration.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <param name="attachmentPassword">The attachment password.</param>
        /// <param name="addLogoToAttachment">if set to <c>true</c> [add logo to attachment].</param>
        /// <returns></returns>
        public HtmlReport ToHtml(PrilanixApi9Client prilanixApiClient, PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration, CultureInfo cultureInfo = null, string attachmentPassword = null, bool addLogoToAttachment = false)
        {
            // Binary search for the largest percent in 0..1 at which rendering succeeds, within
            // 1/64. A success raises the lower bound, an ArgumentException (or a subclass such as
            // ArgumentNullException) lowers the upper bound, and the next try uses the midpoint.
            cultureInfo ??= Fiber.CurrentCulture;
            double percent = 1.0;
            int iter;
            const double epsilon = 1.0 / (1 << 6);
            var topPercent = 1d;
            var bottomPercent = 0d;
            // Seven tries at most. Example: fail at 1, then pass at 0.5, fail at 0.75, pass at
            // 0.625, 0.6875, 0.71875 and 0.734375; the last gap 0.75 - 0.734375 equals 1/64, so
            // that result is returned.
            for (iter = 0; iter <= 6; iter++)
            {
                try
                {
                    var htmlReport = ToTryHtml(prilanixApiClient, presentationConfiguration, brandingConfiguration, cultureInfo, attachmentPassword, addLogoToAttachment
                               , percent);
                    // A success is returned only once the gap to the failing bound is within
                    // epsilon; the first try at 1.0 has no gap, so it returns at once when it
                    // succeeds.
                    if (topPercent - percent <= epsilon)
                        return htmlReport;
                    bottomPercent = percent;
                }
                catch (ArgumentException)
                {
                    topPercent = percent;
                }
                // middle
                percent = (bottomPercent + topPercent) / 2;
            }
            // After seven tries without a close enough success, rendering runs once more at 0.0,
            // and any exception from that call reaches the caller.
            return ToTryHtml(prilanixApiClient, presentationConfiguration, brandingConfiguration, cultureInfo, attachmentPassword, addLogoToAttachment
                       , 0.0);
        }

        /// <summary>
        /// Tries to HTML.
        /// </summary>
        /// <param name="prilanixApiClient">The prilanix API client.</param>
        /// <param name="presentationConfiguration">The presentation configuration.</param>
        /// <param name="brandingConfiguration">The branding configuration.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <param name="attachmentPassword">The attachment password.</param>
        /// <param name="addLogoToAttachment">if set to <c>true</c> [add logo to attachment].</param>
        /// <param name="percent">The percent.</param>
        /// <returns></returns>
        private HtmlReport ToTryHtml(PrilanixApi9Client prilanixApiClient, PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration, CultureInfo cultureInfo
                   , string attachmentPassword, bool addLogoToAttachment, double percent)
        {
            // Renders all parts at the given percent; the error counts feed the title wording, the
            // level, the subject and the email priority.
            var (commonContent, titleLines, errors) = GetMarkdown(percent, cultureInfo);
            // The HTML template is a localized resource named after the runtime type, so a
            // subclass would use its own template.
            var template = LocalizedResource.GetTextResource(GetType().Name + ".html", GetType(), cultureInfo);
            // Strips the template sections enclosed by marker comments before any placeholder is
            // replaced.
            template = FilterContent(template);
            var markdownPipeline = GetMarkdownPipeline();
            // A marker is appended to the Markdown before conversion and removed from the
            // resulting HTML, so it never shows in the body.
            var bodyHtml = Markdig.Markdown.ToHtml(commonContent + "℈℈℈", markdownPipeline, null).Replace(@"℈℈℈", "");
            var titleLine = titleLines.FirstOrDefault();
            // No title line means no report: the caller gets null, and ToEmail then returns null
            // as well.
            if (titleLine == null)
                return null;
            var title = GetReportTitle(titleLine, errors, cultureInfo);

            var titleHtml = Markdig.Markdown.ToHtml(title, markdownPipeline, null).Replace("\n", "<br/>");
            // The plain-text title is flattened to one line for the subject, while the HTML title
            // keeps line breaks as <br/>.
            var titleText = Markdig.Markdown.ToPlainText(title, markdownPipeline, null).Trim().Replace('\n', ' ').Replace("\r", "");
            var level = GetTopLevel(errors);
            // Case-insensitive keys, so template placeholders such as {{Body}} and {{body}} both
            // resolve.
            var variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                ["body"] = bodyHtml,
                ["title"] = titleHtml
            };
            GetBrandPlaceholders(variables, presentationConfiguration, brandingConfiguration, cultureInfo, prilanixApiClient, addLogoToAttachment);
            // Placeholders are replaced first, then elements hidden by display:none are removed
            // and table cells collapsed, so a {{x:htmlDisplay}} that yields "none" drops its
            // element from the output.
            var body = HtmlFormatter.CollapseTablesCells(
                HtmlFormatter.RemoveDisplayNoneHtmlElements(variableRegex
                              .Replace(template, match => FormatEvaluator(match, variables, cultureInfo)))
                   );
            var subject = GetSubject(titleText, level, presentationConfiguration, brandingConfiguration, cultureInfo);

            var attachments = new List<ReportAttachment>();
            // Only parts that declare an attachment count toward the 5 MiB budget.
            var attachmentCount = reportParts.Count(p => p.HasAttachment);
            // showLogo was set by GetBrandPlaceholders and is true only when a logo string was
            // found, so the logo bytes below are never null.
            if (addLogoToAttachment && (bool)variables["showLogo"])
            {
                // +1 for logo attachment
                if (attachmentCount > 0)
                    attachmentCount++;
                // The "logo" content id matches the cid:logo source set by GetBrandPlaceholders
                // when the logo is attached.
                var logoAttachment = new ReportAttachment(GetLogoBytes((string)variables["logoData"]), (string)variables["logoFileName"], (string)variables["logoMimeType"], "logo");
                attachments.Add(logoAttachment);
            }
            if (attachmentCount > 0)
            {
                // Example: two attaching parts plus the logo give a count of 3, so each part may
                // produce at most 5 MiB / 3, about 1.67 MiB.
                var maxAttachmentSize = UnitsUtility.MiB(5) / attachmentCount;

                // Parts may return null, for instance when they have no attachment; those entries
                // are dropped.
                attachments.AddRange(reportParts.Select(p => p.GetReportAttachment(prilanixApiClient, reportData, cultureInfo, maxAttachmentSize, attachmentPassword)).Where(a => a != null).ToList());
            }
            return new HtmlReport(body, subject, level, attachments.ToArray());
        }

        /// <summary>
        /// Gets the logo bytes.
        /// </summary>
        /// <param name="base64Logo">The base64 encoded logo.</param>
        /// <returns></returns>
        private static byte[] GetLogoBytes(string base64Logo)
        {
            // Throws FormatException when the stored logo is not valid Base64.
            return Convert.FromBase64String(base64Logo);
        }

        /// <summary>
        /// Gets the top level.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <returns></returns>
        private static Log9Level GetTopLevel(IDictionary<Log9Level, long> errors)
        {
            // Returns the most severe level with a positive count. Example: {Warning: 3, Error: 1}
            // gives Error; an empty map gives Information.
            if (errors.TryGetOrDefault(Log9Level.Failure) > 0)
                return Log9Level.Failure;
            if (errors.TryGetOrDefault(Log9Level.Error) > 0)
                return Log9Level.Error;
            if (errors.TryGetOrDefault(Log9Level.Warning) > 0)
                return Log9Level.Warning;
            return Log9Level.Information;
        }

        /// <summary>
        /// Gets the markdown pipeline.
        /// </summary>
        /// <returns></returns>
        private static MarkdownPipeline GetMarkdownPipeline() =>
          new MarkdownPipelineBuilder()
              .UseAbbreviations().UseAutoIdentifiers(Markdig.Extensions.AutoIdentifiers.AutoIdentifierOptions.Default)
              .UseCitations().UseCustomContainers()
              .UseDefinitionLists().UseEmphasisExtras(Markdig.Extensions.EmphasisExtras.EmphasisExtraOptions.Default)
              .UseFigures().UseFooters().UseFootnotes()
              // override config for table
              .Use(new GridTableExtension())
              .UseMathematics().UseMediaLinks()
              // override config for table
              .Use(new PipeTableExtension(null))
              .UseListExtras().UseGenericAttributes()
              .Use<SeverityInlineMarkdownExtension>()
              .Use<PriorityInlineMarkdownExtension>()
              .Use<CommandMarkdownExtension>()
              .Use<ControlMarkdownExtension>()
              .Use<VariableSeverityMarkdownExtension>()
              .Use<VariablePriorityMarkdownExtension>()
              .Use<VisibilityMarkdownExtension>()
              .Build();

        /// <summary>
        /// Gets the report title.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="counts">The counts.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <returns></returns>
        private string GetReportTitle(string title, IDictionary<Log9Level, long> counts, CultureInfo cultureInfo)
        {
            // Missing levels count as zero through TryGetOrDefault.
            var warnings = counts.TryGetOrDefault(Log9Level.Warning);
            var errors = counts.TryGetOrDefault(Log9Level.Error);
            var failures = counts.TryGetOrDefault(Log9Level.Failure);
            var variables = new Dictionary<string, object>
            {
                ["title"] = title,
                ["warnings"] = warnings,
                ["errors"] = errors,
                ["failures"] = failures,
                ["accountName"] = ReportPart.GetDisplayAccountName(accountName, reportData, cultureInfo),
            };
            string template;
            // The most severe non-zero level picks the template, with a singular form for exactly
            // one and a plural form for more. Example: 0 failures, 1 error and 4 warnings select
            // ErrorFormat1.
            if (failures > 1L)
                template = LocalizedResource.GetLocalizedString(() => ReportLocales.FailureFormatN, cultureInfo);
            else if (failures == 1L)
                template = LocalizedResource.GetLocalizedString(() => ReportLocales.FailureFormat1, cultureInfo);
            else if (errors > 1L)
                template = LocalizedResource.GetLocalizedString(() => ReportLocales.ErrorFormatN, cultureInfo);
            else if (errors == 1L)
                template = LocalizedResource.GetLocalizedString(() => ReportLocales.ErrorFormat1, cultureInfo);
            else if (warnings > 1L)
                template = LocalizedResource.GetLocalizedString(() => ReportLocales.WarningFormatN, cultureInfo);
            else if (warnings == 1L)
                template = LocalizedResource.GetLocalizedString(() => ReportLocales.WarningFormat1, cultureInfo);
            else
                template = LocalizedResource.GetLocalizedString(() => ReportLocales.Format, cultureInfo);
            // The chosen template can use title, the three counts and accountName as named values.
            return String2.Format(template, variables, cultureInfo);
        }

        /// <summary>
        /// Gets the subject.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="level">The level.</param>
        /// <param name="presentationConfiguration">The presentation configuration.</param>
        /// <param name="brandingConfiguration">The branding configuration.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <returns></returns>
        private string GetSubject(string title, Log9Level level, PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration, CultureInfo cultureInfo)
        {
            // Subject values: the title as a standalone sentence, a level icon and every brand
            // placeholder.
            IDictionary<string, object> variables = new Dictionary<string, object>();
            // The title is shaped into a standalone sentence before
            // it goes into the localized subject.
            variables["title"] = title.ToStandaloneSentence(SentenceFlags.Default);
            variables["levelIcon"] = GetLevelIcon(level);
            // No API client is passed, so a custom brand gets no logo here; only the text values
            // matter for the subject.
            variables = GetBrandPlaceholders(variables, presentationConfiguration, brandingConfiguration, cultureInfo, null, false);
            return String2.Format(LocalizedResource.GetLocalizedString(() => ReportLocales.EmailSubjectFormat, cultureInfo), variables, cultureInfo);
        }

        /// <summary>
        /// Gets the level icon.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        private static string GetLevelIcon(Log9Level level)
        {
            // Warning, Error and Failure get a colored circle followed by a space, ready to prefix
            // the subject; every other level gets nothing.
            switch (level)
            {
                case Log9Level.Trace:
                    return @"";
                case Log9Level.Debug:
                    return @"";
                case Log9Level.Information:
                    return @"";
                case Log9Level.Warning:
                    return @"🟡 ";
                case Log9Level.Error:
                    return @"🔴 ";
                case Log9Level.Failure:
                    return @"🟣 ";
            }
            return @"";
        }

        /// <summary>
        /// Filters the content.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns></returns>
        private static string FilterContent(string content)
        {
            // Keeps the segments at even positions between markers. Example:
            // "A<!--dummy-->B<!--dummy-->C" becomes "AC", so markers must come in pairs around the
            // text to drop.
            var present = true;
            var result = new StringBuilder();
            foreach (var c in content.Split(@"<!--dummy-->"))
            {
                if (present)
                    result.Append(c);
                present = !present;
            }
            return result.ToString();
        }

        /// <summary>
        /// Formats the evaluator.
        /// </summary>
        /// <param name="match">The match.</param>
        /// <param name="variables">The named parameters.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <returns></returns>
        private static string FormatEvaluator(Match match, IDictionary<string, object> variables, IFormatProvider formatProvider)
        {
            // Format is empty when the placeholder has no ":format" part, and then
            // String2.FormatValue receives an empty format.
            var variableName = match.Groups[@"variable"].Value;
            var format = match.Groups[@"format"].Value;
            if (!variables.TryGetValue(variableName, out var value))
            {
                // Unknown names fall back to a localized ReportLocales string of the same name; if
                // none exists, "(null)" appears in the output.
                value = reportLocales.GetString(variableName, formatProvider.AsService<CultureInfo>());
                if (value == null)
                    return @"(null)";
            }

            // let's be bold and special-interpret a given format
            if (format.NoCaseEquals(@"htmlDisplay"))
            {
                // Convert.ToBoolean decides visibility; false gives a CSS display value that also
                // hides the element in Outlook through mso-hide:all, and
                // RemoveDisplayNoneHtmlElements later removes it.
                if (!Convert.ToBoolean(value)) return @"none;mso-hide:all";
                return @"inline";
            }
            // Removes every space from the value's text, for instance to fit a phone number into a
            // link.
            if (format.NoCaseEquals(@"compact"))
                return Convert.ToString(value).Replace(@" ", @"");

            return String2.FormatValue(format, value, formatProvider);
        }

        /// <summary>
        /// Gets the brand placeholders.
        /// </summary>
        /// <param name="variables">The named parameters.</param>
        /// <param name="presentationConfiguration">The presentation configuration.</param>
        /// <param name="brandingConfiguration">The branding configuration.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <param name="prilanixApiClient">The prilanix API client.</param>
        /// <param name="forceAttachFile">if set to <c>true</c> [force attach file].</param>
        /// <returns></returns>
        private IDictionary<string, object> GetBrandPlaceholders(IDictionary<string, object> variables, PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration, CultureInfo cultureInfo, PrilanixApi9Client prilanixApiClient, bool forceAttachFile)
        {
            // Fills the shared brand, logo, date, support and color placeholders into the given
            // dictionary and returns that same instance.
            var markdownPipeline = GetMarkdownPipeline();

            (string Logo, string Extension) logo;
            // A custom brand reads its logo from the root account's keyring file system; the
            // built-in brand uses the default logo.
            if (brandingConfiguration.BrandName != @"Galroza One")
                logo = GetBase64Logo(prilanixApiClient, brandingConfiguration);
            else
                // get the base64 string from the default logo
                logo = brandingConfiguration.GetGetBase64DefaultLogo();
            var mimeType = MimeType.FromFileName(logo.Extension);
            // A null logo string hides the logo and shows the brand name instead, since showBrand
            // is the inverse of showLogo.
            var showLogo = logo.Logo != null;
            var accountNameMarkdown = ReportPart.GetDisplayAccountName(accountName, reportData, cultureInfo);
            // The send date comes from the current time and is shown with the localized date
            // format inside the localized "on date" phrase.
            var sendDate = DateTimeOffsetUtility.ToFormattable(GalrozaOne.Time.Now.DateTimeOffset);
            var formattedSendDate = String2.Format(LocalizedResource.GetLocalizedString(() => ReportLocales.OnDate, cultureInfo), new Dictionary<string, object>
            {
                ["date"] = sendDate.ToString(LocalizedResource.GetLocalizedString(() => ReportLocales.DateFormat, cultureInfo), cultureInfo),
            });

            variables[@"logoData"] = logo.Logo; // not displayed in HTML, but added manually as attachment
            // When the logo is attached, the image points at the attachment's content id;
            // otherwise the Base64 data is embedded as a data URI.
            variables[@"logo"] = forceAttachFile ? @"cid:logo" : $@"data:{mimeType};base64," + logo.Logo;
            variables[@"logoMimeType"] = mimeType;
            variables[@"logoFileName"] = @"logo" + logo.Extension;
            variables[@"showLogo"] = showLogo;
            variables[@"showBrand"] = !showLogo;
            variables[@"sendDate"] = sendDate;
            variables[@"formattedSendDate"] = formattedSendDate;
            variables[@"productName"] = brandingConfiguration.ProductName;
            variables[@"brandName"] = brandingConfiguration.BrandName;
            // A showSupport or showEmailReport value in the report's named parameters overrides
            // the defaults: support shows unless contact details are hidden, and the email report
            // link shows by default.
            variables[@"showSupport"] = reportData.NamedParameters.TryGetOrDefault(@"showSupport") as bool? ?? !presentationConfiguration.HideContact;
            variables[@"showEmailReport"] = reportData.NamedParameters.TryGetOrDefault(@"showEmailReport") as bool? ?? true;
            variables[@"supportEmail"] = brandingConfiguration.GetSupportEmail();
            variables[@"supportPhone"] = brandingConfiguration.SupportPhone;
            variables[@"accountNameText"] = Markdig.Markdown.ToPlainText(accountNameMarkdown).Trim();
            variables[@"accountNameHtml"] = accountNameMarkdown.ToHtmlInline(markdownPipeline);
            // Colors are written as hex strings, with the argument false passed to ToHexString,
            // for use in the template's styles.
            variables[@"primaryHueDarkColor"] = brandingConfiguration.PrimaryHueDarkColor.ToHexString(false);
            variables[@"primaryHueMidColor"] = brandingConfiguration.PrimaryHueMidColor.ToHexString(false);
            variables[@"primaryHueLightColor"] = brandingConfiguration.PrimaryHueLightColor.ToHexString(false);
            variables[@"failureColor"] = brandingConfiguration.FailureSeverityColor.ToHexString(false);
            variables[@"errorColor"] = brandingConfiguration.ErrorSeverityColor.ToHexString(false);
            variables[@"warningColor"] = brandingConfiguration.WarningSeverityColor.ToHexString(false);
            variables[@"okColor"] = brandingConfiguration.OKSeverityColor.ToHexString(false);
            variables[@"criticalColor"] = brandingConfiguration.CriticalPriorityColor.ToHexString(false);
            variables[@"majorColor"] = brandingConfiguration.MajorPriorityColor.ToHexString(false);
            variables[@"minorColor"] = brandingConfiguration.MinorPriorityColor.ToHexString(false);
            variables[@"noColor"] = brandingConfiguration.NoPriorityColor.ToHexString(false);
            return variables;
        }

        private (string Logo, string Extension) GetBase64Logo(PrilanixApi9Client prilanixApiClient, BrandingConfiguration brandingConfiguration)
        {
            // Without an API client (as in GetSubject) no logo is loaded, so showLogo becomes
            // false for a custom brand.
            if (prilanixApiClient == null)
                return (null, null);
            var rootAccount = accountName.GetRoot();
            // The file system is opened for the root account and disposed once the logo has been
            // read.
            using (var fileSystem = prilanixApiClient.TryOpenFileSystem<IKeyringsPrilanixApi9>(rootAccount))
            {
                return brandingConfiguration.GetBase64Logo(fileSystem);
            }
        }
    }
}
