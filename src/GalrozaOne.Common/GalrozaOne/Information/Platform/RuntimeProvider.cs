using System.IO;
using System.Net.Sockets;
using GalrozaOne.Tar;
using GalrozaOne.Cache;

namespace GalrozaOne.Information.Platform
{
    /// <summary>
    /// Runtime provider
    /// </summary>
    public abstract class RuntimeProvider : IRuntimeProvider
    {
        /// <summary>
        /// Gets the dot net path.
        /// </summary>
        /// <param name="asSubProcess">if set to <c>true</c> [as sub process].</param>
        /// <returns></returns>
        public abstract string GetDotNetPath(bool asSubProcess = false);

        /// <summary>
        /// Existings the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        protected static string Existing(string path) =>
            File.Exists(path) ? path : null;
    }
}
