/*
 * Turns lowercase protocol keys into display names for four services, which are also exposed as
 * read-only static properties.
 */
using System;

namespace GalrozaOne.AzureFileSystem.Models.Enums
{
    public static class AzureProtocolName
    {
        private static readonly String onedriveName = "OneDrive";
        private static readonly String sharepointName = "SharePoint";
        private static readonly String outlookName = "Outlook";
        private static readonly String officeName = "Office";

        public static String OneDrive
        {
            get { return onedriveName; }
        }

        public static String Sharepoint
        {
            get { return sharepointName; }
        }

        public static String Outlook
        {
            get { return outlookName; }
        }

        public static String Office
        {
            get { return officeName; }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so a key like "OneDrive" gets an empty string
        /// rather than a name.
        /// </summary>
        public static String GetProtocolName(String protocol)
        {
            switch (protocol)
            {
                case "onedrive":
                    return OneDrive;
                case "sharepoint":
                    return Sharepoint;
                case "outlook":
                    return Outlook;
                case "office":
                    return Office;
                // A null protocol also lands here, because a null string matches no case label.
                default:
                    return "";
            }
        }
    }
}
