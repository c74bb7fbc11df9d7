using System;

namespace GalrozaOne.Core.Information
{
    /// <summary>
    /// Parameters keys
    /// </summary>
    /// <remarks>* keys are not really persisted, they are only here to share informaiton between the plug-ins and the setup</remarks>
    public static class ParametersKeys
    {
        /// <summary>
        /// The application key
        /// </summary>
        public const string ApplicationKey = "GalrozaOne";

        /// <summary>
        /// The display account name property, only used for registry
        /// </summary>
        public const string DisplayAccountName = "*Account";

        /// <summary>
        /// The account name format
        /// </summary>
        public const string AccountNameFormatter = "*AccountFormat";

        /// <summary>
        /// Starts with "*" like the other shared keys, so it only passes information between the
        /// plug-ins and the setup and is not persisted.
        /// </summary>
        public const string AccountPassword = "*Password";

        /// <summary>
        /// Gets the default value
        /// </summary>
        public static string Default(string value) => "*" + value + "Default";

        /// <summary>
        /// Base install folder
        /// </summary>
        public const string InstallBaseFolder = "InstallFolder";

        /// <summary>
        /// Version-based install folder
        /// </summary>
        public const string InstallVersionFolder = "InstallVersionFolder";

        /// <remarks>Not used, misleading, unsupported legacy key</remarks>
        public const string InstallSideBySideFolder = "*InstallFolder";

        /// <summary>
        /// The "*" prefix marks this as a shared-only key; keys without it, such as the install
        /// folders and "Type", are read back from stored setup data.
        /// </summary>
        public const string StartMenuFolder = "*StartMenuFolder";

        /// <summary>
        /// The icon path for uninstall
        /// </summary>
        public const string UninstallIconPath = "*UninstallIconPath";

        /// <summary>
        /// Servers
        /// </summary>
        public const string Servers = "*Servers";

        /// <summary>
        /// Update flag
        /// </summary>
        public const string Updating = "*Updating";

        /// <summary>
        /// The install type
        /// </summary>
        public const string InstallType = "Type";
    }
}
