/*
 * Splits a mail entry name of the form "subject <messageID>.ext" into its parts and rebuilds it.
 * The full-name constructor and the EntryName setter parse it; the EntryName getter joins the
 * parts again. Message IDs are wrapped in angle brackets and extensions get a leading dot.
 */
using System;
using System.Text;
using GalrozaOne.Utility;

namespace GalrozaOne.AzureFileSystem.IO.FS9
{
    public class OutlookEntryName
    {
        public const string SubjectMessageIDSeparator = " ";

        private string _subject;
        private string _messageID;
        private string _extension;

        public OutlookEntryName(string subject, string messageID, string extension)
        {
            Subject = subject;
            MessageID = MakeMessageID(messageID);
            Extension = MakeExtension(extension);
        }

        public OutlookEntryName(string fullName)
        {
            EntryName = fullName;
        }

        public string Subject { get => _subject; set => _subject = value; }
        public string MessageID { get => _messageID; set => _messageID = value; }
        public string Extension { get => _extension; set => _extension = value; }

        public string EntryName
        {
            // Round trip: "Hello <abc@x>.eml" parses to "Hello", "<abc@x>" and ".eml", which this
            // rebuilds to the same string.
            get => MakeEntryName(Subject, MessageID, Extension);
            set {
                (var subject, var messageID, var extension) = ParseEntryName(value);
                Subject = subject;
                MessageID = MakeMessageID(messageID);
                Extension = MakeExtension(extension);
            }
        }

        private static string MakeExtension(string? extension)
        {
            // A null or empty extension is returned unchanged, so no lone dot is added.
            if (extension.IsNullOrEmpty())
                return extension!;
            if (!extension.StartsWith("."))
                extension = "." + extension;
            return extension;
        }

        private static string MakeMessageID(string? messageID)
        {
            // Null or empty IDs pass through unchanged; "abc" becomes "<abc>".
            if (messageID.IsNullOrEmpty())
                return messageID!;
            if (!messageID.StartsWith("<"))
                messageID = "<" + messageID;
            if (!messageID.EndsWith(">"))
                messageID = messageID + ">";
            return messageID;
        }

        private static string MakeEntryName(string subject, string? messageID, string? extension)
        {
            var sb = new StringBuilder(subject);
            if (!messageID.IsNullOrEmpty())
                sb.Append(' ')
                    .Append(messageID);
            if (extension != null)
                sb.Append(extension);
            return sb.ToString();
        }

        private static (string subject, string? messageID, string? extension) ParseEntryName(string full)
        {
            // Last occurrences are used, so a '<' inside the subject does not start the ID.
            var idStart = full.LastIndexOf('<');
            var idEnd = full.LastIndexOf('>');
            if (idStart < 0)
            {
                // Without an ID, the last dot splits off the extension: "notes.txt" gives
                // ("notes", "", ".txt").
                var lastDot = full.LastIndexOf('.');
                if (lastDot < 0)
                    return (full, "", "");
                return (full.Substring(0, lastDot), "", full.Substring(lastDot));
            }
            var ext = full.Substring(idEnd + 1);
            // Text after the '>' counts as the extension only if it starts with a dot.
            if (!ext.StartsWith("."))
                ext = "";
            // For an unclosed ID such as "a <b", the ID runs to the end of the string ("<b"), and
            // MakeMessageID then closes it.
            if (idEnd < idStart)
                idEnd = full.Length - 1;
            return (full.Substring(0, idStart).TrimEnd(SubjectMessageIDSeparator, StringComparison.Ordinal), full.Substring(idStart, idEnd + 1 - idStart), ext);
        }
    }
}
