/*
 * Builds an Excel attachment from a transfer session's log. Log entries are split into assessment
 * entries and session entries, and the session entries are rendered with a log encryption key into
 * the tables of a workbook template chosen by culture. CreateExcel looks for the largest row cap
 * whose saved workbook fits the caller's size limit. It rebuilds the whole package through
 * RenderExcel and CreateExcelPackage on every try. The first title-styled cell names the file, and
 * any failure is returned as a plain-text error attachment instead of a workbook.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using GalrozaOne.Backup.Core.Report.Utility;
using GalrozaOne.Core;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Values;
using GalrozaOne.Information.Platform;
using GalrozaOne.Log;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Utility;
using OfficeOpenXml;

namespace GalrozaOne.Backup.Core.Report.Parts
{
    public partial class SheetAttachmentReportPart : ReportPart
    {
        public SheetAttachmentReportPart()
        {
        }

        /// <summary>
        /// Both requirements are session-scoped; the 500000 given for entries equals the upper
        /// bound of CreateExcel's row search.
        /// </summary>
        readonly IEnumerable<ReportPartRequirement> _requirements = new[]
        {
            new ReportPartRequirement(CoreEvent9.TransferAssessment, ReportPartRequirementType.Session),
            new ReportPartRequirement(CoreEvent9.TransferEntry, ReportPartRequirementType.Session, 500000)
        };

        public override IEnumerable<ReportPartRequirement> Requirements => _requirements;

        public override bool HasAttachment => true;

        public override ReportAttachment GetReportAttachment(PrilanixApi9Client prilanixApiClient, ReportData data, CultureInfo cultureInfo, int maximumSize, string attachmentPassword)
        {
            try
            {
                // A key already present on the report data is used as is; otherwise one is derived
                // from the log entries with the client's private key credential.
                var encryptionKey = data.LogEncryptionKey ?? ProtectedEncryptionKey.GetKey(data.Log9Entries, prilanixApiClient.CredentialsSet.GetPrivateKeyCredential());
                // Information entries feed the header parameters, while Details entries become
                // table rows.
                var assessmentLogEntries = data.Log9Entries.Where(e => e.Kind == Log9Kind.Information).ToArray();
                var sessionLogEntries = data.Log9Entries.Where(e => e.Kind == Log9Kind.Details).ToArray();
                var (excel, buttonNames) = CreateExcel(assessmentLogEntries, sessionLogEntries, encryptionKey, maximumSize, cultureInfo, attachmentPassword, data.BrandingConfiguration);
                // The first title-styled cell found in the template names the file; with none
                // found, the name falls back to Report.
                var fileName = GetSafeReportFileName(buttonNames.FirstOrDefault() ?? "Report") + ".xlsx";
                return new(excel, fileName, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", null);
            }
            catch (Exception ex)
            {
                // Any exception, including one raised while getting the key, still yields an
                // attachment: a UTF-8 text file carrying the exception text so the recipient can
                // forward it.
                var message = $"An exception occurred while generating report. Please forward this attachment to technical support.\r\n--------------------------------------------------------------\r\n{ex.ToDisplayString()}";
                return new(Encoding.UTF8.GetBytes(message), "error.txt", "text/plain", null);
            }
        }

        /// <summary>
        /// Swaps each character that Windows forbids in file names for its fullwidth lookalike, so
        /// "Sales: Q1/Q2" becomes "Sales：Q1／Q2" and stays readable instead of losing characters.
        /// </summary>
        static string GetSafeReportFileName(string name)
            => name
                .Replace('?', '？')
                .Replace('"', '＂')
                .Replace('/', '／')
                .Replace('\\', '＼')
                .Replace('<', '＜')
                .Replace('>', '＞')
                .Replace('*', '＊')
                .Replace('|', '｜')
                .Replace(':', '：');

        (byte[] Content, ICollection<string> ButtonNames) CreateExcel(ICollection<Log9Entry> assessmentLogEntries, ICollection<Log9Entry> sessionLogEntries, LogEncryptionKey logEncryptionKey, int maximumSize, CultureInfo cultureInfo, string? package, BrandingConfiguration brandingConfiguration)
        {
            // The row cap is searched between 20,000 and 500,000 rows, and every probe renders and
            // saves a full workbook, so the search stops as soon as a result is good enough.
            const int minimumEntries = 20_000;
            var minEntries = minimumEntries;
            const int maximumEntries = 500_000;
            var maxEntries = maximumEntries;
            // A result from 90% up to just under 100% of maximumSize is accepted; with a
            // 10,000,000-byte limit, any file from 9,000,000 to 9,999,999 bytes ends the search.
            var thresholdToTestStartMaxRows = (long)(maximumSize * 0.9);
            Log9.WriteDebug($"Report contains {sessionLogEntries.Count} lines to send");
            byte[] excelData;
            int maxRows;
            ICollection<string> buttonNames;
            while (true)
            {
                // binary search for max rows
                maxRows = (minEntries + maxEntries) / 2;
                Log9.WriteDebug($"Testing Excel report with {maxRows} maximum lines");
                (excelData, buttonNames) = RenderExcel(assessmentLogEntries, sessionLogEntries, logEncryptionKey, maxRows, cultureInfo, package, brandingConfiguration);
                // When the session has no more rows than the lower bound, every row already fits
                // under the cap just rendered, so that render is returned whatever its size.
                if (sessionLogEntries.Count <= minEntries)
                {
                    Log9.WriteDebug($"Report can contain all {sessionLogEntries.Count} (lower bound is {minEntries}), exiting Excel report generation");
                    return (excelData, buttonNames);
                }

                if (excelData.Length >= thresholdToTestStartMaxRows && excelData.Length < maximumSize)
                {
                    Log9.WriteDebug($"Size is in expected range, exiting Excel report generation");
                    return (excelData, buttonNames);
                }

                // The bounds only meet after the narrowing step below, so this return follows one
                // last render at the lower bound.
                if (maxEntries == minEntries)
                    return (excelData, buttonNames);

                // Once the gap is under 1,000 rows, the search falls back to the lower bound,
                // which is either the starting 20,000 or a cap an earlier render showed to fit.
                // Otherwise halving continues: a first probe of 260,000 rows that is too large
                // sets the upper bound to 260,000, and the next probe tries 140,000.
                if ((maxEntries - minEntries) < 1_000)
                {
                    Log9.WriteDebug($"Bounds are [{maxEntries},{minEntries}], next turn will exit");
                    maxEntries = minEntries;
                }
                else if (excelData.Length >= maximumSize)
                    maxEntries = maxRows;
                else
                    minEntries = maxRows;
            }
        }

        (byte[] Content, ICollection<string> ButtonNames) RenderExcel(ICollection<Log9Entry> assessmentLogEntries, ICollection<Log9Entry> sessionLogEntries, LogEncryptionKey logEncryptionKey, int maximumLines, CultureInfo cultureInfo, string? package, BrandingConfiguration brandingConfiguration)
        {
            // The package is rebuilt from the template on each call, so every probe of the search
            // starts from an unfilled workbook.
            var (excelPackage, buttonNames) =
                CreateExcelPackage(assessmentLogEntries, sessionLogEntries, logEncryptionKey, maximumLines, cultureInfo, package, brandingConfiguration);
            using var ms = new MemoryStream();
            // Saving applies the compression and any password encryption set on the package, so
            // the byte count CreateExcel measures is the size of the attachment as sent.
            excelPackage.SaveAs(ms);
            ms.SeekToBegin();
            return (ms.ToArray(), buttonNames);
        }

        (ExcelPackage ExcelPackage, ICollection<string> ButtonNames) CreateExcelPackage(ICollection<Log9Entry> assessmentLogEntries, ICollection<Log9Entry> sessionLogEntries, LogEncryptionKey logEncryptionKey, int maximumLines, CultureInfo cultureInfo, string? package, BrandingConfiguration brandingConfiguration)
        {
            var buttonNames = new List<string>();
            var excelPackage = ExcelUtility.CreateExcelPackage();
            // Loads the .xlsx template resource chosen for the culture into the new package.
            using (var excelResource = OpenBinaryRelativeResource(".xlsx", cultureInfo))
                excelPackage.Load(excelResource);
            excelPackage.Compression = CompressionLevel.BestCompression;
            excelPackage.PrepareAuthor(brandingConfiguration);
            var globalNamedParameters = GetGlobalNamedParameters(maximumLines, assessmentLogEntries, cultureInfo);
            globalNamedParameters["maximumLines"] = maximumLines;
            // The kernel used to render rows comes from the latest client OS value in the
            // assessment log, falling back to PlatformProvider's kernel.
            var kernel = assessmentLogEntries.LatestOrDefault(GalrozaOne.Core.ValueInstance.ClientOS)?.Value.Kernel ?? PlatformProvider.Kernel;
            foreach (var worksheet in excelPackage.Workbook.Worksheets)
            {
                worksheet.PrepareGlobal(globalNamedParameters, cultureInfo);
                // find all button names
                foreach (ExcelRangeBase cell in worksheet.Cells)
                {
                    // Title cells are matched by style name, French or English, ignoring case;
                    // every match on every sheet is kept in order.
                    if (cell.StyleName.NoCaseEquals("Titre") || cell.StyleName.NoCaseEquals("Title"))
                        buttonNames.Add(cell.Text);
                }

                // fill the tables
                foreach (var table in worksheet.Tables.ToArray())
                {
                    // The query is lazy, so it runs again for each table; each entry's zero-based
                    // index is passed along with it.
                    var lines = sessionLogEntries.Select((e, i) => CreateSessionRow(e, i, kernel, cultureInfo, logEncryptionKey));
#pragma warning disable EPPlusObsoleteExcel
                    // maximumLines is passed as the row cap that the size search varies.
                    table.Fill(lines, cultureInfo, maximumLines);
#pragma warning restore EPPlusObsoleteExcel
                }
            }

            // A non-null password encrypts the whole workbook with AES-256; null leaves it
            // unencrypted.
            if (package != null)
            {
                excelPackage.Encryption.Password = package;
                excelPackage.Encryption.Algorithm = EncryptionAlgorithm.AES256;
            }

            return (excelPackage, buttonNames);
        }

        /// <summary>
        /// Missing start, end or metrics entries leave the matching parameters null instead of
        /// failing, and the event description comes from the start entry.
        /// </summary>
        static Dictionary<string, object?> GetGlobalNamedParameters(int maximumLines, ICollection<Log9Entry> assessmentLogEntries, CultureInfo cultureInfo)
        {
            var startLogEntry = assessmentLogEntries.FirstOrDefault(CoreEvent9.TransferAssessmentStart);
            var endLogEntry = assessmentLogEntries.FirstOrDefault(CoreEvent9.TransferAssessmentEnds);
            var metricsLogEntry = assessmentLogEntries.FirstOrDefault(CoreEvent9.TransferAssessmentMetrics);
            var metrics = TransferSessionMetrics.TryCreate(metricsLogEntry);
            var account = assessmentLogEntries.LatestOrDefault(GalrozaOne.Core.ValueInstance.Account)?.Value;
            return new()
            {
                ["account"] = account,
                ["startDate"] = startLogEntry?.Time.ToFormattable(),
                ["endDate"] = endLogEntry?.Time.ToFormattable(),
                ["analyzedEntries"] = metrics?.AnalyzedEntriesCount,
                ["maximumLines"] = maximumLines,
                ["event"] = startLogEntry?.Event.GetDescription(cultureInfo, Log9EventDescriptionKind.Tiny),
            };
        }
    }
}
