/*
 * Reduces a sequence of configuration node paths to their common ancestor by combining them one
 * pair at a time.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Core.Configuration
{
    public static class ConfigurationNodePathExtensions
    {
        /// <summary>
        /// The null seed makes the first path the starting ancestor, and an empty sequence returns
        /// null.
        /// </summary>
        public static ConfigurationNodePath GetCommonAncestor(this IEnumerable<ConfigurationNodePath> paths) => paths.Aggregate((ConfigurationNodePath)null, ConfigurationNodePath.GetCommonAncestor);
    }
}
