using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using System.Collections.Immutable;

namespace GalrozaOne.Core.Configuration.Stack;

/// <summary>
/// A local configuration file mirrored with a remote one (the account's file on the backup server): the remote
/// file's values are read, writes go to the local file and, when asked, are copied to the remote one. Every write
/// of the local file raises <see cref="FileWritten"/> with its old and new content.
/// </summary>
public class MirrorFileConfigurationAccessorSource : IConfigurationSource, IConfigurationWriter
{
    private readonly TextConfigurationAccessorSource _local;
    private readonly TextConfigurationAccessorSource _remote;
    private readonly bool _createBackup;
    private readonly bool _copyOnWrite;

    /// <summary>
    /// Initializes a new instance of the <see cref="MirrorFileConfigurationAccessorSource"/> class.
    /// </summary>
    /// <param name="local">The local file (it must be an <see cref="IFileConfigurationAccessorSource"/>).</param>
    /// <param name="remote">The remote file.</param>
    /// <param name="createBackup">If set to <c>true</c>, the local file's previous content is kept beside it
    /// (same name, ".bak" appended) before each write.</param>
    /// <param name="copyOnWrite">If set to <c>true</c>, each write is also made to the remote file.</param>
    public MirrorFileConfigurationAccessorSource(TextConfigurationAccessorSource local, TextConfigurationAccessorSource remote,
        bool createBackup = false, bool copyOnWrite = false)
    {
        _local = local;
        _remote = remote;
        _createBackup = createBackup;
        _copyOnWrite = copyOnWrite;
        Readers = [new RemoteReader(remote)];
        _local.ExternalChange += (_, _) => ExternalChange?.Invoke(this, EventArgs.Empty);
        _remote.ExternalChange += (_, _) => ExternalChange?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raised after each write of the local file
    /// </summary>
    public event EventHandler<FileWrittenEventArgs>? FileWritten;

    /// <inheritdoc />
    public event EventHandler? ExternalChange;

    /// <inheritdoc />
    public IEnumerable<IConfigurationReader> Readers { get; }

    /// <inheritdoc />
    public IConfigurationWriter Writer => this;

    /// <inheritdoc />
    public void Reload() => _remote.Reload();

    /// <inheritdoc />
    public void Set(string key, IEnumerable<string> value)
    {
        var values = value?.ToList();
        WriteLocal(writer => writer.Set(key, values!));
        if (_copyOnWrite)
            WriteRemote(writer => writer.Set(key, values!));
    }

    /// <inheritdoc />
    public void Append(string literal)
    {
        WriteLocal(writer => writer.Append(literal));
        if (_copyOnWrite)
            WriteRemote(writer => writer.Append(literal));
    }

    private void WriteLocal(Action<IConfigurationWriter> write)
    {
        var file = _local as IFileConfigurationAccessorSource;
        var oldContent = file == null ? null : ReadFile(file);
        if (_createBackup && file != null && oldContent != null)
            file.FileSystem.Write(file.ConfigurationPath.GetParent()! / (file.ConfigurationPath.Name + ".bak"), oldContent);
        write(_local.Writer);
        var newContent = file == null ? "" : ReadFile(file) ?? "";
        FileWritten?.Invoke(this, new FileWrittenEventArgs(oldContent, newContent, true));
    }

    private void WriteRemote(Action<IConfigurationWriter> write)
    {
        try
        {
            write(_remote.Writer);
        }
        catch (Exception e)
        {
            // the remote file is a copy: the local write stands, the copy is made at the next write
            Log9.WriteDebug($"Configuration not copied to {_remote.ID}: {e.Message}");
        }
    }

    private static string? ReadFile(IFileConfigurationAccessorSource file)
        => file.FileSystem.Exists(file.ConfigurationPath) ? file.FileSystem.ReadText(file.ConfigurationPath) : null;

    /// <summary>
    /// Reads the remote file; while it can't be reached (no account yet, server away), it holds no value
    /// </summary>
    private sealed class RemoteReader(TextConfigurationAccessorSource remote) : IConfigurationReader
    {
        public string ID => remote.ID;

        public bool IsInherited => remote.IsInherited;

        public bool TryGet(string key, out ImmutableArray<string>? value)
        {
            try
            {
                return remote.TryGet(key, out value);
            }
            catch (Exception e)
            {
                Log9.WriteDebug($"Configuration {remote.ID} not read: {e.Message}");
                value = null;
                return false;
            }
        }
    }
}
