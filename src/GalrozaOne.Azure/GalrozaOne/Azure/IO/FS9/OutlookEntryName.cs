using System;
using GalrozaOne.Utility;

namespace GalrozaOne.Azure.IO.FS9;

/// <summary>
/// File name contains message ID, subject and so on. It should be identifiable at both Outlook
/// and end user point of view
/// </summary>
public class OutlookEntryName
{
  private string _subject;
  private string _messageID;
  private string _extension;

  /// <summary>
  /// Initializes a new instance of the <see cref="OutlookEntryName"/> class.
  /// </summary>
  /// <param name="subject">The subject.</param>
  /// <param name="messageID">The message identifier.</param>
  /// <param name="extension">The extension.</param>
  public OutlookEntryName(string subject, string messageID, string extension)
  {
    Subject = subject;
    MessageID = NormalizeMessageID(messageID);
    Extension = NormalizeExtension(extension);
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="OutlookEntryName"/> class.
  /// </summary>
  /// <param name="fullName">Full name of the file system entry.</param>
  public OutlookEntryName(string fullName)
  {
    // Parsed through EntryName, so the parts are normalized the same way as in the three-part
    // constructor.
    EntryName = fullName;
  }

  /// <summary>
  /// Gets or sets the subject.
  /// </summary>
  public string Subject
  {
    get
    {
      return _subject;
    }
    set
    {
      _subject = value;
    }
  }

  /// <summary>
  /// Gets or sets the message ID (between &lt;brackets&gt;).
  /// </summary>
  public string MessageID
  {
    get { return _messageID; }
    set { _messageID = value; }
  }

  /// <summary>
  /// Gets or sets the extension.
  /// </summary>
  /// <value>The extension.</value>
  public string Extension
  {
    get { return _extension; }
    set { _extension = value; }
  }

  /// <summary>
  /// Gets or sets the name of this filesystem entry.
  /// </summary>
  public string EntryName
  {
    get
    {
      // Example: "Hi", "<a@b>", ".eml" gives "Hi <a@b>.eml", which ParseFileName splits back into
      // the same parts.
      return GetEntryName(Subject, MessageID, Extension);
    }
    set
    {
      // Each part is normalized here, so a parsed name without brackets or dot is completed. An
      // empty ID stays empty.
      var (subject, messageID, extension) = ParseFileName(value);
      Subject = subject;
      MessageID = NormalizeMessageID(messageID);
      Extension = NormalizeExtension(extension);
    }
  }

  /// <summary>
  /// We add a dot if it's not there
  /// </summary>
  /// <param name="extension">The extension.</param>
  /// <returns></returns>
  private static string NormalizeExtension(string extension)
  {
    // Null or empty is returned unchanged. Example: "eml" becomes ".eml".
    if (extension.IsNullOrEmpty())
      return extension;
    const char dot = '.';
    if (!extension.StartsWith("."))
      extension = dot + extension;
    return extension;
  }

  /// <summary>
  /// We add brackets if they are not there
  /// </summary>
  /// <param name="messageID">The message identifier.</param>
  /// <returns>normalized message ID</returns>
  private static string NormalizeMessageID(string messageID)
  {
    // Null or empty is returned unchanged. Example: "abc" becomes "<abc>", and "<abc" becomes
    // "<abc>".
    if (messageID.IsNullOrEmpty())
      return messageID;
    const char startBracket = '<';
    const char endBracket = '>';
    if (!messageID.StartsWith("<"))
      messageID = startBracket + messageID;
    if (!messageID.EndsWith(">"))
      messageID += endBracket;
    return messageID;
  }

  /// <summary>
  /// Gets the name of this file system entry.
  /// </summary>
  /// <param name="subject">The subject.</param>
  /// <param name="messageID">The message identifier.</param>
  /// <param name="extension">The extension.</param>
  /// <returns></returns>
  private static string GetEntryName(string subject, string messageID, string extension)
  {
    const char separator = ' ';
    // A null subject gives an empty builder, so the name then starts with the separator or ID.
    var builder = new System.Text.StringBuilder(subject);

    // without message ID, we make a nice folder or a simple message
    if (!messageID.IsNullOrEmpty())
      builder.Append(separator).Append(messageID);

    // if an extension is set, we conclude updating file name
    if (extension != null)
      builder.Append(extension);

    return builder.ToString();
  }

  /// <summary>
  /// Parses the name of the file.
  /// </summary>
  /// <param name="fileName">Name of the file.</param>
  /// <returns></returns>
  private static (string Name, string ID, string Extension) ParseFileName(string fileName)
  {
    // The last brackets are used, so a subject that itself contains '<' or '>' does not move the
    // ID.
    var idStart = fileName.LastIndexOf('<');
    var idEnd = fileName.LastIndexOf('>');

    // Example: "Report.txt" gives ("Report", "", ".txt"), and "Report" gives ("Report", "", "").
    if (idStart < 0)
    {
      // no bracket, no message ID...
      var dotIndex = fileName.LastIndexOf('.');
      if (dotIndex < 0)
        // no dot, no extension...
        return (fileName, "", "");
      // assume dot is the extension start, as usual
      return (fileName[..dotIndex], "", fileName[dotIndex..]);
    }

    // Taken before idEnd is adjusted. Text after '>' is kept as the extension only if it starts
    // with a dot; otherwise it is dropped.
    var extension = fileName[(idEnd + 1)..];
    if (!extension.StartsWith("."))
      extension = "";
    // A missing or misplaced closing bracket makes the ID run to the end of the name.
    if (idEnd < idStart)
      idEnd = fileName.Length - 1;

    // the ID is what comes from the opening bracket (excluding extension)
    return (fileName[..idStart].TrimEnd(SubjectMessageIDSeparator, StringComparison.Ordinal), fileName[idStart..(idEnd + 1)], extension);
  }

  /// <summary>
  /// The subject message ID separator
  /// </summary>
  public const string SubjectMessageIDSeparator = " ";
}
