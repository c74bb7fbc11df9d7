/*
 * Maps lowercase protocol keys to display names for four services, each exposed as a static
 * property backed by a readonly field.
 */
using Newtonsoft.Json;

namespace GalrozaOne.Azure.Models.Enums
{
    public static class AzureProtocolName
    {
        private static readonly string _onedrive = "OneDrive";
        private static readonly string _sharepoint = "SharePoint";
        private static readonly string _outlook = "Outlook";
        private static readonly string _office = "Office";

        public static string OneDrive => _onedrive;

        public static string Sharepoint => _sharepoint;

        public static string Outlook => _outlook;

        public static string Office => _office;


        public static string GetProtocolName(string protocol)
        {
            // Matching is exact and case-sensitive, so "OneDrive" or null matches no case and
            // falls through to the empty-string return instead of giving null.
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
            }

            return "";
        }
    }
}
