using System;
using System.Collections.Specialized;

#pragma warning disable 1591

namespace GalrozaOne.Information
{
    /// <summary>
    /// Lists available information.
    /// </summary>
    public class SetupInformation
    {
        private readonly StringDictionary _values;
        /// <summary>
        /// The dictionary is kept by reference, not copied, so later changes to it show through the
        /// indexer.
        /// </summary>
        public SetupInformation(StringDictionary information)
        {
            _values = information;
        }

        /// <summary>
        /// Gets the <see cref="System.String"/> with the specified key.
        /// </summary>
        /// <value>
        /// The <see cref="System.String"/>.
        /// </value>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public string this[string key] =>
            _values[key] ??
            _values[key.ToLower()];
    }
}
