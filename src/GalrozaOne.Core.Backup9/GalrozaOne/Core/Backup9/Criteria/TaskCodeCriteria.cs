using System;

namespace GalrozaOne.Core.Backup9.Criteria
{
    /// <summary>
    /// Options to force task decision amongst different types
    /// </summary>
    [Flags]
    public enum TaskCodeCriteria
    {
        /// <summary>
        /// Ensure that Archive bit is set or unset
        /// <para>Used when mounting a database for example</para>
        /// </summary>
        CheckArchiveBit = 0x01,
        /// <summary>
        /// Ensure that write time is the same
        /// </summary>
        CheckLastWriteTime = 0x02,
        /// <summary>
        /// Default behaves like choose: LW|AB
        /// </summary>
        Default = CheckArchiveBit | CheckLastWriteTime,
    }
}
