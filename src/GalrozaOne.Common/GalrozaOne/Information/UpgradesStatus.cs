namespace GalrozaOne.Information;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

/// <summary>
/// Upgrades status
/// </summary>
[DataContract(Name = "UpgradesStatus")]
public class UpgradesStatus
{
    /// <summary>
    /// An "empty" status for cases where it does not apply
    /// </summary>
    public static readonly UpgradesStatus None = new([]);

    /// <summary>
    /// Date of last upgrade
    /// </summary>
    [DataMember(Name = "LastUpgrade", EmitDefaultValue = false)]
    public DateTimeOffset? LastUpgrade;

    /// <summary>
    /// Date of last upgrade check
    /// </summary>
    [DataMember(Name = "LastUpgradeCheck", EmitDefaultValue = false)]
    public DateTimeOffset? LastUpgradeCheck;

    /// <summary>
    /// List of upgrades
    /// </summary>
    [DataMember(Name = "AvailableUpgrades", EmitDefaultValue = false)]
    public ImmutableArray<AvailableUpgrade> AvailableUpgrades;

    /// <summary>
    /// Initializes a new instance of the <see cref="UpgradesStatus"/> class.
    /// </summary>
    /// <param name="availableUpgrades">The available upgrades.</param>
    /// <param name="lastUpgrade">The last upgrade.</param>
    /// <param name="lastUpgradeCheck">The last upgrade check.</param>
    public UpgradesStatus(IEnumerable<AvailableUpgrade> availableUpgrades, DateTimeOffset? lastUpgrade = null, DateTimeOffset? lastUpgradeCheck = null)
    {
        // Null dates are omitted from the serialized output because EmitDefaultValue is false.
        LastUpgrade = lastUpgrade;
        LastUpgradeCheck = lastUpgradeCheck;
        // ToArray makes a fresh copy, so wrapping it without another copy is fine: nothing else
        // holds the array to mutate it later.
        AvailableUpgrades = ImmutableCollectionsMarshal.AsImmutableArray(availableUpgrades.ToArray());
    }
}
