/*
 * Extends the strategy configuration source so that one reader for an account is wrapped in a
 * StrategyAccessor, which the Writer property returns for writes. CreateReaders clears the
 * accessor and lets the base build the readers, during which the CreateReader override may set it.
 * If nothing set it, CreateReaders appends an accessor over an empty parameters strategy, so
 * Writer has a target.
 */
using System.Collections.Generic;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Strategy;
using GalrozaOne.Server.Configuration;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.Strategy;

public abstract class StrategiesConfigurationAccessor : StrategiesConfigurationSource
{
    private StrategyAccessor? _strategyAccessor;

    public override IConfigurationWriter Writer
    {
        get
        {
            // Called for its side effect: building the readers assigns _strategyAccessor before it
            // is returned.
            GetReaders();
            return _strategyAccessor;
        }
    }

    protected override IReadOnlyCollection<IConfigurationReader> CreateReaders(AccountName accountName)
    {
        // Cleared so that an accessor left from an earlier build or account cannot survive this
        // build.
        _strategyAccessor = null;
        var readers = base.CreateReaders(accountName);
        if (_strategyAccessor == null)
        {
            // The fallback uses the account's parameters strategy ID with empty text, and this
            // reader is added last to the stack.
            var strategyData = new StrategyData(StrategyID.Parameters(accountName), default(StrategyDefinitionSource), "");
            var strategyReader = new StrategyDataConfigurationReader(strategyData, false);
            var tempConfigurationReader = new StrategyAccessor(strategyReader, new StrategyFileConfigurationAccessorSource(CoreAccountConfiguration, accountName, PrilanixClientParameters));
            _strategyAccessor = tempConfigurationReader;
            readers = readers
                .ConcatSingle<IConfigurationReader>(tempConfigurationReader)
                .Read();
        }
        return readers;
    }

    protected override IConfigurationReader CreateReader(AccountName accountName, StrategyAssignment strategyAssignment)
    {
        var configurationReader = base.CreateReader(accountName, strategyAssignment);
        // Only the account's own parameters strategy is wrapped; if several assignments match, the
        // last one wins.
        if (strategyAssignment.Assignee == accountName && strategyAssignment.StrategyID.IsParameters)
        {
            var accessor = new StrategyAccessor(configurationReader, new StrategyFileConfigurationAccessorSource(CoreAccountConfiguration, accountName, PrilanixClientParameters));
            _strategyAccessor = accessor;
            return accessor;
        }

        return configurationReader;
    }
}
