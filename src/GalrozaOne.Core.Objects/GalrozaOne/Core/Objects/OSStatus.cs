/*
 * Captures a machine's system information together with its upgrade state, and converts it to and
 * from Log9Entry values. Both constructors fill the same four read-only fields. ToLog9Entry writes
 * them under the same ValueInstance keys that the Log9Entry constructor reads them from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Information;
using GalrozaOne.Log;
using GalrozaOne.Values;
using System.Runtime.Serialization;
using GalrozaOne.Dimensional;

namespace GalrozaOne.Core.Objects
{
    [DataContract(Name = "OSStatus")]
    public class OSStatus
    {
        [DataMember(Name = "SystemInformation")]
        public readonly SystemInformation SystemInformation;

        [DataMember(Name = "LastUpgrade")]
        public readonly DateTimeOffset? LastUpgrade;

        [DataMember(Name = "LastUpgradeCheck")]
        public readonly DateTimeOffset? LastUpgradeCheck;

        [DataMember(Name = "PendingUpgradesCount")]
        public readonly int? PendingUpgradesCount;

        public OSStatus(SystemInformation systemInformation, UpgradesStatus upgradesStatus)
        {
            SystemInformation = systemInformation;
            // A null upgradesStatus leaves all three upgrade fields null instead of failing.
            LastUpgrade = upgradesStatus?.LastUpgrade;
            LastUpgradeCheck = upgradesStatus?.LastUpgradeCheck;
            // Counts only security upgrades, and a null IsSecurity counts as false. For example,
            // upgrades flagged true, null and false give a count of 1.
            PendingUpgradesCount = upgradesStatus?.AvailableUpgrades.Count(_ => _.IsSecurity ?? default);
        }

        /// <summary>
        /// Constructor from log9 entry.
        /// </summary>
        /// <param name="statusEntry">The status entry.</param>
        public OSStatus(Log9Entry statusEntry)
        {
            // Any value missing from the entry leaves its field null.
            SystemInformation = ValueInstance.ClientOS.TryGet(statusEntry)?.Value;
            LastUpgrade = ValueInstance.LastUpgrade.TryGet(statusEntry)?.Value;
            LastUpgradeCheck = ValueInstance.LastUpgradeCheck.TryGet(statusEntry)?.Value;
            PendingUpgradesCount = ValueInstance.PendingUpgradesCount.TryGet(statusEntry)?.Value;
        }

        private IDictionary<string, AnyValue> ToDictionary()
        {
            var entryValues = new Dictionary<string, AnyValue>();
            ValueInstance.ClientOS.SafeAdd(entryValues, SystemInformation);
            ValueInstance.LastUpgrade.SafeAdd(entryValues, LastUpgrade);
            ValueInstance.LastUpgradeCheck.SafeAdd(entryValues, LastUpgradeCheck);
            ValueInstance.PendingUpgradesCount.SafeAdd(entryValues, PendingUpgradesCount);
            return entryValues;
        }

        /// <summary>
        /// Returns whatever WithValues builds from the given entry; the result is not stored on
        /// this object.
        /// </summary>
        public Log9Entry ToLog9Entry(Log9Entry entry) => entry.WithValues(ToDictionary());

        /// <summary>
        /// A null entry maps to null instead of an OSStatus with empty fields.
        /// </summary>
        public static OSStatus FromLog9Entry(Log9Entry log9Entry) => log9Entry == null ? null : new OSStatus(log9Entry);
    }
}
