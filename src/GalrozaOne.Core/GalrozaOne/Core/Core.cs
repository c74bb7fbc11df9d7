/*
 * Declares the API version and the minimum version that enables each feature, plus an extension
 * that checks a version against such a minimum.
 */
using System;

namespace GalrozaOne.Core
{
    public static class Core
    {
        public static readonly Version ApiVersion = new(10, 2);
        public static readonly Version GetFileFlagsComponentFeature = new(10, 0);
        public static readonly Version RemoveNodeFeature = new(10,1);
        public static readonly Version UseRctFeature = new(10, 2);

        /// <summary>
        /// Compares with Version's &gt;= operator, so 10.2 supports the 10.1 feature while 10.0
        /// does not.
        /// </summary>
        public static bool Supports(this Version version, Version supportVersion) => version >= supportVersion;
    }
}
