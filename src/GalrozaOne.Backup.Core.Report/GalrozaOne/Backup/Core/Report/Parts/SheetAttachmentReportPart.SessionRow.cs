using System.Globalization;
using GalrozaOne.Backup.Core.Report.Utility;
using GalrozaOne.Information.Platform;
using GalrozaOne.Information;
using GalrozaOne.Log;
using GalrozaOne.Values;

namespace GalrozaOne.Backup.Core.Report.Parts;

public partial class SheetAttachmentReportPart
{
    /// <summary>
    /// The row of a session log entry in the spreadsheet: number, time, level, path (decrypted with the log key) and description.
    /// </summary>
    private static IReadOnlyList<object?> CreateSessionRow(Log9Entry entry, int index, OSKernelType kernel, CultureInfo cultureInfo, LogEncryptionKey logEncryptionKey)
    {
        var path = entry.Values.Values.OfType<ProtectedPathValue>().FirstOrDefault()?.GetValue(logEncryptionKey, kernel);
        return new object?[]
        {
            index + 1,
            entry.Time,
            entry.Level.ToString(),
            path?.ToPlatformOrPureDisplay(kernel),
            entry.GetDescription(cultureInfo, Log9EventDescriptionKind.Default),
        };
    }
}
