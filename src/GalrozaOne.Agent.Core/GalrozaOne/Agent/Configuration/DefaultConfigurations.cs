namespace GalrozaOne.Agent.Configuration;

/// <summary>
/// Marks where the embedded default configuration files («kernel».«distribution».«id».conf, «kernel».«id».conf,
/// «id».conf) that <see cref="EmbeddedConfigurationSource"/> reads stand: beside this type
/// </summary>
internal static class DefaultConfigurations
{
}
