/*
 * Immutable event data recording the origin of a configuration stack change and, when the caller
 * supplies one, the affected key; the key defaults to null.
 */
using System;

namespace GalrozaOne.Core.Configuration.Stack
{
    public class ConfigurationStackChangeEventArgs : EventArgs
    {
        private readonly ConfigurationStackChangeOrigin _origin;
        private readonly string? _key;

        public ConfigurationStackChangeEventArgs(ConfigurationStackChangeOrigin origin, string? key = null)
        {
            _origin = origin;
            _key = key;
        }

        public ConfigurationStackChangeOrigin Origin => _origin;

        public string? Key => _key;
    }
}
