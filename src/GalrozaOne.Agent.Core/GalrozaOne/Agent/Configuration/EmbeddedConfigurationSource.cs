using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.Utility;

namespace GalrozaOne.Agent.Configuration;

/// <summary>
/// A configuration source made of embedded configuration  files
/// </summary>
/// <seealso cref="GalrozaOne.Core.Configuration.Stack.IConfigurationSource" />
public class EmbeddedConfigurationSource : IConfigurationSource
{
    /// <summary>
    /// The identifier
    /// </summary>
    private readonly string _id;

    /// <summary>
    /// The readers cache
    /// </summary>
    private ImmutableArray<IConfigurationReader>? _readers;

    /// <summary>
    /// Initializes a new instance of the <see cref="EmbeddedConfigurationSource"/> class.
    /// </summary>
    /// <param name="id">The identifier.</param>
    public EmbeddedConfigurationSource(string id)
    {
        _id = id;
    }

    /// <summary>
    /// Gets the readers.
    /// </summary>
    IEnumerable<IConfigurationReader> IConfigurationSource.Readers => _readers ??= EnumerateReaders();

    /// <summary>
    /// Enumerates the readers.
    /// </summary>
    /// <returns></returns>
    private ImmutableArray<IConfigurationReader> EnumerateReaders()
    {
        // Each source's stream is opened here once, and the readers built from it are cached by
        // the Readers property for the life of this source.
        var contentStreams = EnumerateNamedStreams();
        // The readers keep the order of EnumerateConfigurationFiles: kernel and distribution
        // first, then kernel only, then the generic file.
        return contentStreams
            .Select(r => new KeyValueConfigurationReader(r.name, r.stream!))
            .ToImmutableArray<IConfigurationReader>();
    }

    /// <summary>
    /// Enumerates the configuration files.
    /// </summary>
    /// <returns>The name parts of <c>x.conf</c>, from the most specific (kernel and distribution), then the kernel only, to none</returns>
    private static IEnumerable<string[]> EnumerateConfigurationFiles()
    {
        // The most specific file comes first. For parts ["Linux", "Debian"] the resource looked up
        // is "Linux.Debian.<id>.conf".
        yield return new[] { PlatformProvider.Kernel.ToString(), PlatformProvider.Distribution.ToString() };
        yield return new[] { PlatformProvider.Kernel.ToString() };
        // No parts gives the generic "<id>.conf", which is tried last.
        yield return Array.Empty<string>();
    }

    /// <summary>
    /// Enumerates the named streams.
    /// </summary>
    /// <returns>Embedded files</returns>
    private IEnumerable<(string name, Stream? stream)> EnumerateNamedStreams()
    {
        // Files missing for this platform come back with a null stream and are dropped here, so
        // any of the three may be absent.
        return EnumerateConfigurationFiles()
            .Select(OpenNamedStream)
            .Where(r => r.stream != null);
    }

    /// <summary>
    /// Opens the embedded file matching the given name parts.
    /// </summary>
    /// <param name="parts">The name parts.</param>
    /// <returns>The name and the embedded file, if any</returns>
    private (string name, Stream? stream) OpenNamedStream(string[] parts)
    {
        // Each part gets a trailing dot, so ["Linux", "Debian"] gives "Linux.Debian." and an empty
        // array gives "".
        var name = String.Join("", (from p in parts select p + ".").ToArray());
        // The reader name is "<id>/" plus the dotted parts. The resource is looked up next to
        // DefaultConfigurations.
        return (_id + "/" + name, ReflectionExtensions.OpenSiblingResource(typeof(DefaultConfigurations), name + _id + ".conf"));
    }

    /// <summary>
    /// Gets the writer.
    /// </summary>
    IConfigurationWriter? IConfigurationSource.Writer => null;

    /// <summary>
    /// Occurs when configuration is changed by an external source.
    /// </summary>
    public event EventHandler? ExternalChange;

    /// <summary>
    /// Reloads this instance.
    /// </summary>
    void IConfigurationSource.Reload()
    {
    }
}
