/*
 * Configuration writer supporting keyed multi-value sets and raw literal appends. A default method
 * routes single values through the sequence overload.
 */
using System.Collections.Generic;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Configuration.Stack
{
    public interface IConfigurationWriter
    {
        void Set(string key, IEnumerable<string> value);
        void Append(string literal);

        public void Set(string key, string value)
        {
            Set(key, value.ToReadOnlySingleton());
        }
    }
}
