/*
 * Holds a fixed preferences name and builds an update folder path under the machine-wide common
 * application data folder, recomputed on each read.
 */
using System;
using System.IO;

namespace GalrozaOne.Configuration
{
    public static class File
    {
        public const string PreferencesName = "GalrozaOne.Preferences";

        /// <summary>
        ///     Gets the update path.
        /// </summary>
        /// <value>
        ///     The update path.
        /// </value>
        public static string UpdatePath
        {
            get
            {
                // Only builds the path string; the folder is not created here.
                var updatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GalrozaOne", "Update");
                return updatePath;
            }
        }
    }
}
