// The constructors of the core value classes: each value stands in the dimension named by its [DimensionProperties]
// attribute (as Common's Values.Constructors.cs does for its values).
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Core.Objects.Strategy;

namespace GalrozaOne.Core.Values;

public partial class AccountNameValue
{
    public AccountNameValue() : base("account") { }

    public AccountNameValue(AccountName value) : base("account", value) { }
}

public partial class SelectionSetsValue
{
    public SelectionSetsValue() : base("selection-sets") { }

    public SelectionSetsValue(SelectionSets value) : base("selection-sets", value) { }
}

public partial class StorageValue
{
    public StorageValue() : base("storage") { }

    public StorageValue(StorageDescriptor9 value) : base("storage", value) { }
}

public partial class StrategyIDValue
{
    public StrategyIDValue() : base("strategy") { }

    public StrategyIDValue(StrategyID value) : base("strategy", value) { }
}

public partial class TargetUnitValue
{
    public TargetUnitValue() : base("target-unit") { }

    public TargetUnitValue(TargetUnitSummary value) : base("target-unit", value) { }
}
