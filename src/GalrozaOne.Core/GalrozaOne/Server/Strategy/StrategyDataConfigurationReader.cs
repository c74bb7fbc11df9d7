using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Strategy;
using System.Collections.Immutable;

namespace GalrozaOne.Server.Strategy;

/// <summary>
/// Reads the configuration values of one strategy's data, as one layer of the configuration stack.
/// </summary>
public class StrategyDataConfigurationReader : IConfigurationContentReader
{
    private readonly StrategyData _strategyData;

    public StrategyDataConfigurationReader(StrategyData strategyData, bool isInherited)
    {
        _strategyData = strategyData;
        IsInherited = isInherited;
    }

    /// <inheritdoc />
    public string ID => _strategyData.ToLiteralParameter();

    /// <inheritdoc />
    public bool IsInherited { get; }

    /// <inheritdoc />
    public bool TryGet(string key, out ImmutableArray<string>? value) => _strategyData.TryGet(key, out value);

    /// <inheritdoc />
    public bool TryGetContent(string fileName, out byte[] value) => _strategyData.TryGetContent(fileName, out value);
}
