/*
 * Turns a SupervisionEvent into one localized sentence. GetDescription gathers the event's dates,
 * counts, space figures, host list and client OS support dates into a case-insensitive dictionary.
 * It then takes a sequence of text patterns from GetRawDescriptions and formats each against that
 * dictionary in turn. GetRawDescriptions yields status text from GetStatusDescriptions first, then
 * an entries counter, then a last-backup pattern. Status text comes from a backup-failure check or
 * else from GetRawDescription, which prefers the attached log entry, then the registered event for
 * the ID, then the localized text for the event type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Supervision;
using GalrozaOne.Core.Utility;
using GalrozaOne.Information;
using GalrozaOne.Localization;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Supervision
{
    /// <summary>
    /// Holds only extension methods and no state, so each result depends only on the event, the
    /// flag and the culture passed in.
    /// </summary>
    public static class SupervisionEventExtensions
    {
        /// <summary>
        /// Returns the formatted result of the last pattern only; earlier results reach it through
        /// the "description" key.
        /// </summary>
        public static string GetDescription(this SupervisionEvent supervisionEvent, bool specifyRelatedSession = true,
            CultureInfo cultureInfo = default)
        {
            // Resolved once here and passed to every lookup and formatting call below, so all
            // parts of the sentence use the same culture.
            cultureInfo ??= CultureInfo.CurrentUICulture;
            // Null when the event has no client OS or the OS has no support data; the
            // null-conditional reads below then store null values in the dictionary.
            var osSupportInformation = supervisionEvent.ClientOS?.SupportInformation;

            // Lookups by key ignore case. For backupSpecifier, true gives the manual text, false
            // the scheduled text, and null an empty string.
            var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                ["version"] = supervisionEvent.Version,
                ["entries"] = supervisionEvent.Entries,
                ["lastBackupStartDate"] = supervisionEvent.PreviousBackupStartDate,
                ["backupSpecifier"] = supervisionEvent.PreviousBackupManual == true
                ? LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.BackupManualSpecifier, cultureInfo)
                : supervisionEvent.PreviousBackupManual != null ? LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.BackupScheduledSpecifier, cultureInfo) : "",
                ["lastBackupEndDate"] = supervisionEvent.PreviousBackupEndDate,
                ["lastActivityDate"] = supervisionEvent.LastActivityDate,
                ["lastSessionEndDate"] = supervisionEvent.LastSessionEndDate,
                ["clientOS"] = supervisionEvent.ClientOS?.DisplayName,
                ["clientOSEOL"] = osSupportInformation?.EndOfLife,
                ["clientOSLTS"] = osSupportInformation?.LongTermSupport,
                ["allowedSpace"] = supervisionEvent.AllowedSpace,
                ["usedSpace"] = supervisionEvent.UsedSpace,
                ["multipleHosts"] = supervisionEvent.MultipleHosts != null ? string.Join(", ", supervisionEvent.MultipleHosts) : null,
            };

            // The two support keys are added only when at least one OS support date is known;
            // otherwise they are absent from the dictionary.
            if (osSupportInformation?.EndOfLife != null || osSupportInformation?.LongTermSupport != null)
            {
                var descriptions = new List<string>();
                // Each support sentence is formatted against d, so it can draw on the clientOSEOL
                // and clientOSLTS values set above.
                if (osSupportInformation?.EndOfLife is DateTime endOfLife)
                    descriptions.Add(
                        LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.SupportEOL, cultureInfo)
                            .Format(d));

                if (osSupportInformation?.LongTermSupport is DateTime lts)
                    descriptions.Add(LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.SupportLTS, cultureInfo)
                        .Format(d));

                var template = LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.SupportTemplate, cultureInfo);
                // clientOSSupport joins every available support sentence with the localized
                // separator and wraps the joined text in the template.
                d["clientOSSupport"] = string.Format(template,
                    string.Join(LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.SupportSeparator, cultureInfo),
                        descriptions));
                // clientOSLatestSupport keeps only the last sentence. With both dates known it is
                // the LTS one, because that sentence is added second; with only one date it is
                // that single sentence.
                d["clientOSLatestSupport"] = string.Format(template, descriptions[^1]);
            }

            string? description = null;
            // Order matters here: each pattern is formatted with d["description"] holding the
            // previous pattern's result. For example, with three patterns the second sees the
            // first's text, the third sees the second's, and only the third's text is returned.
            foreach (var pattern in supervisionEvent.GetRawDescriptions(specifyRelatedSession, cultureInfo).Read())
            {
                description = pattern.Format(d, cultureInfo);
                d["description"] = description;
            }

            return description.ToStandaloneSentence();
        }
        
        /// <summary>
        /// Yields patterns in a fixed order that GetDescription relies on, since the last one
        /// yielded becomes the returned text.
        /// </summary>
        private static IEnumerable<string> GetRawDescriptions(this SupervisionEvent e, bool specifyRelatedSession, CultureInfo cultureInfo)
        {
            foreach (var statusDescription in e.GetStatusDescriptions(cultureInfo))
                yield return statusDescription;

            // Added whenever an entry count exists, even when specifyRelatedSession is false; the
            // counted lookup lets the wording vary with the count value.
            if (e.Entries != null)
                yield return LocalizedResource.GetLocalizedCountedString(
                    () => SupervisionEventLocale.EntriesCounterFormatN, e.Entries.Value, cultureInfo);

            // Without the related-session flag the sequence ends here and leaves out the
            // last-backup pattern.
            if (!specifyRelatedSession)
                yield break;

            // At most one backup date pattern is yielded. The start date wins when both dates are
            // known, and the end date is used only when there is no start date.
            if (e.PreviousBackupStartDate != null)
                yield return LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.LastBackupStartDateFormat, cultureInfo);
            else if (e.PreviousBackupEndDate != null)
                yield return LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.LastBackupEndDateFormat, cultureInfo);
        }

        private static IEnumerable<string> GetStatusDescriptions(this SupervisionEvent e, CultureInfo cultureInfo)
        {
            // A finished-backup event, or any event descending from it, at Error severity or above
            // is described as a backup failure and skips the generic lookup below.
            if (e.EventID != null)
                if (e.EventID.IsSameOrDescendantOf(CoreEvent9.TransferAssessmentEndBackupFinished) &&
                    e.Severity >= Log9Level.Error)
                {
                    yield return LocalizedResource.GetLocalizedString(
                        () => SupervisionEventLocale.BackupEndFailure,
                        cultureInfo);

                    // The exception message is read from the event's log entry; when it is absent,
                    // only the generic failure text is yielded.
                    var exceptionMessage = GalrozaOne.ValueInstance.ExceptionMessage.TryGet(e.Entry)?.Value;
                    if (exceptionMessage != null)
                    {
                        // Replace swaps in the message at the literal {0} token only, so braces
                        // inside the message are not parsed as composite format items at this
                        // step.
                        yield return LocalizedResource
                            .GetLocalizedString(() => SupervisionEventLocale.BackupEndFailureMessage, cultureInfo)
                            .Replace("{0}", exceptionMessage);
                    }
                    // Ends the sequence so the raw description below is not also yielded for a
                    // failure.
                    yield break;
                }

            // Fallback chain: the raw description first, then the registered event's friendly
            // name, then the literal ID text.
            var rawDescription = e.GetRawDescription(cultureInfo);
            if (rawDescription != null)
                yield return rawDescription;
            else
            {
                var friendlyName = Log9Event.TryGet<Log9Event>(e.EventID.ID)?.FriendlyName;
                
                if (friendlyName != null) 
                    yield return friendlyName;
                else
                {
                    yield return e.EventID.LiteralID;
                }
            }
        }

        /// <summary>
        /// Picks one source in order: a log entry wins, then the event ID, then the event type.
        /// When an ID's event is not registered, the result is null and the type is not consulted;
        /// GetStatusDescriptions covers that null with its own fallbacks.
        /// </summary>
        public static string GetRawDescription(this SupervisionEvent supervisionEvent,
            CultureInfo cultureInfo = default)
        {
            cultureInfo ??= CultureInfo.CurrentUICulture;

            var log9Entry = supervisionEvent.Entry;
            if (log9Entry != null)
                return Log9EntryFormatter.GetDescription(log9Entry, new Log9EntryFormat { CultureInfo = cultureInfo });
            if (supervisionEvent.EventID != null)
            {
                // A failed lookup gives a null event, and the null-conditional call then makes the
                // whole result null.
                var evnt = Log9Event.TryGet<Log9Event>(supervisionEvent.EventID.ID);
                return evnt?.GetDescription(cultureInfo);
            }
            return supervisionEvent.Type.GetRawDescription(cultureInfo);
        }

        /// <summary>
        /// Maps each listed type to its localized text. InactiveAccountWarning and
        /// InactiveAccountCritical share one message, and a value without a case falls back to its
        /// enum name from ToString.
        /// </summary>
        public static string GetRawDescription(this SupervisionEventType type, CultureInfo cultureInfo = default)
        {
            cultureInfo ??= CultureInfo.CurrentUICulture;
            return type switch
            {
                SupervisionEventType.OutdatedBackupAgent =>
                    LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.OutdatedBackupAgent, cultureInfo),
                SupervisionEventType.OSEndOfLife =>
                    LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.OSEndOfLife, cultureInfo),
                SupervisionEventType.OSEndOfLongTimeSupport =>
                    LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.OSEndOfLongTimeSupport,
                        cultureInfo),
                SupervisionEventType.OSExtendedSupport =>
                    LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.OSExtendedSupport,
                        cultureInfo),
                SupervisionEventType.OSEndOfSupport =>
                    LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.OSEndOfSupport, cultureInfo),
                SupervisionEventType.OSEndOfExtendedSupport =>
                    LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.OSEndOfExtendedSupport, cultureInfo),
                SupervisionEventType.NoDotNetSupport =>
                    LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.NoNextDotNetSupport, cultureInfo),
                SupervisionEventType.PendingUpgrades => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.PendingUpgrades, cultureInfo),
                SupervisionEventType.NoRecentUpgrade => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.NoRecentUpgrade,
                    cultureInfo),
                SupervisionEventType.AccountNotInstalled => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.AccountNotInstalled, cultureInfo),
                SupervisionEventType.AccountInstalledOnMultipleHosts => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.AccountInstalledOnMultipleHosts, cultureInfo),
                SupervisionEventType.InactiveAccountWarning or SupervisionEventType.InactiveAccountCritical => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.InactiveAccount,
                    cultureInfo),
                SupervisionEventType.NoBackupSchedule => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.NoBackupSchedule, cultureInfo),
                SupervisionEventType.NoBackupAgentDown => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.NoBackupAgentDown, cultureInfo),
                SupervisionEventType.NoBackup => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.NoBackup, cultureInfo),
                SupervisionEventType.NoBackupSince7Days => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.NoBackupSince7Days, cultureInfo),
                SupervisionEventType.NoBackupSince7DaysAgentDown =>
                    LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.NoBackupSince7DaysAgentDown,
                        cultureInfo),
                SupervisionEventType.NoBackupEndDate =>
                    LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.NoBackupEndDate, cultureInfo),
                SupervisionEventType.ShutdownDuringBackup => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.ShutdownDuringBackup, cultureInfo),
                SupervisionEventType.NoSelection =>
                    LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.NoSelection, cultureInfo),
                SupervisionEventType.NoSessionEnd =>
                    LocalizedResource.GetLocalizedString(() => SupervisionEventLocale.NoSessionEnd, cultureInfo),
                SupervisionEventType.SuspiciousProcessAmount => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.SuspiciousProcessAmount, cultureInfo),
                SupervisionEventType.NoEntryProcessed => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.NoEntryProcessed, cultureInfo),
                SupervisionEventType.ConnectionErrors => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.ConnectionErrors, cultureInfo),
                SupervisionEventType.OverQuota => LocalizedResource.GetLocalizedString(
                    () => SupervisionEventLocale.OverQuota, cultureInfo),
                _ => type.ToString(),
            };
        }
    }
}
