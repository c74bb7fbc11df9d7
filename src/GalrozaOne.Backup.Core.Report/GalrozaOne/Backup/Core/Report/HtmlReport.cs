using GalrozaOne.Log;

namespace GalrozaOne.Backup.Core.Report;

/// <summary>
/// A report rendered as HTML: body, subject, most severe level and attachments.
/// </summary>
public class HtmlReport
{
    public string Body { get; }

    public string Subject { get; }

    public Log9Level TopLevel { get; }

    public ReportAttachment[] Attachments { get; }

    public HtmlReport(string body, string subject, Log9Level topLevel, ReportAttachment[] attachments)
    {
        Body = body;
        Subject = subject;
        TopLevel = topLevel;
        Attachments = attachments;
    }
}
