using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Strategy;
using GalrozaOne.Core.Resources;
using GalrozaOne.Utility;
using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace GalrozaOne.Server.Strategy;

/// <summary>
/// A configuration accessor for strategies; only writes to parameters for the provided account.
/// </summary>
public abstract class StrategiesConfigurationAccessor : StrategiesConfigurationSource
{
    /// <summary>
    /// The writer
    /// </summary>
    private IConfigurationWriter? _writer;

    /// <inheritdoc />
    public override IConfigurationWriter Writer
    {
        // GetReaders runs CreateReaders, which always assigns _writer, so the null-forgiving
        // access below relies on this call coming first.
        get
        {
            // Creating the readers also creates the writer
            GetReaders();
            return _writer!;
        }
    }

    /// <inheritdoc />
    protected override IReadOnlyCollection<IConfigurationReader> CreateReaders(AccountName accountName)
    {
        // Cleared first, so that after the base call a non-null value shows that CreateReader
        // found this account's own parameters strategy.
        _writer = null;
        var readers = base.CreateReaders(accountName);
        // IMPORTANT: the callback has been changed from CreateReader to this method, so Reader is NOT actually created
        // so it should be done here
        if (_writer == null)
        {
            // The account has no parameters strategy yet, so an empty one is created as a writable
            // layer backed by the account's strategy file.
            var writer = new StrategyAccessor(new StrategyConfigurationReader(new StrategyData(StrategyID.Parameters(accountName)), false),
                    new StrategyFileConfigurationAccessorSource(CoreAccountConfiguration, accountName,
                        PrilanixClientParameters));
            _writer = writer;
            // The writer goes last in the reader list, on top of the inherited strategies, and the
            // array is wrapped without another copy.
            readers = ImmutableCollectionsMarshal.AsImmutableArray(readers.ConcatSingle<IConfigurationReader>(writer).ToArray());
        }
        return readers;
    }

    /// <summary>
    /// Creates a configuration reader from a strategy assignment.
    /// </summary>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="strategyAssignment">The strategy assignment.</param>
    /// <returns></returns>
    protected override IConfigurationReader CreateReader(AccountName accountName,
        StrategyAssignment strategyAssignment)
    {
        var reader = base.CreateReader(accountName, strategyAssignment);
        // Only the account's own parameters strategy becomes writable; inherited strategies and
        // other assignees stay read-only.
        if (strategyAssignment.Assignee == accountName &&
            strategyAssignment.StrategyID.IsParameters)
        {
            var writer = new StrategyAccessor(reader,new StrategyFileConfigurationAccessorSource(CoreAccountConfiguration, accountName,
                    PrilanixClientParameters));
            _writer = writer;
            return writer;
        }
        return reader;
    }
}
