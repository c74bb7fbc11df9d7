namespace GalrozaOne.Core.External
{
    using Resources;
    using Extension;
    using GalrozaOne.IO.FS9;
    using GalrozaOne.IO.FS9.Component;
    using GalrozaOne.IO.FS9.Security;
    using MrAdvice.Advice;
    using System.Collections.Immutable;
    using System.Globalization;
    using GalrozaOne.Utility;
    using GalrozaOne.Cache;
    using GalrozaOne.IO.FS9.Exceptions;
    using Reflection;
    using GalrozaOne.Security.Credentials.Universal;

    /// <summary>
    /// External component type, uses a script extension to manage backup
    /// </summary>
    public class ExternalComponentType : ComponentType
    {
        /// <summary>
        /// Component file lists are cached per component name for one minute, so listing components
        /// and copying them shortly after reuse one call to the external tool.
        /// </summary>
        private readonly ICache<string, IEnumerable<EntryPath>> _externalComponentFilesCache = new MemoryCache<string, IEnumerable<EntryPath>>(1.mn(), true);

        /// <summary>
        /// The component name
        /// </summary>
        private readonly string _componentName;

        private readonly EntryPath _componentSourcePath;

        /// <summary>
        /// Gets or sets the extension.
        /// </summary>
        /// <value>
        /// The extension.
        /// </value>
        public Extension Extension { get; set; }

        private PasswordCredential _credential;
        private bool _hasAuthentication;

        /// <summary>
        /// The icon contanis a cache with the name and the icon byte byte array
        /// </summary>
        private static readonly IDictionary<string, (byte[], string)> EmbeddedResourceIconCache = new Dictionary<string, (byte[], string)>();

        /// <summary>
        /// The extended file type dictionary contains a mapping file extension type with the icon/mime type
        /// </summary>
        private static readonly IDictionary<string, (byte[], string)> ContentTypeCache = new Dictionary<string, (byte[], string)> {
            { "*hfsql*", (typeof(ExternalComponentTypeResource).GetSiblingResourceBytes("database.png"), "image/png") }
        };

        /// <summary>
        /// Gets the local file system
        /// </summary>
        /// <returns></returns>
        private static IFileSystem9 GetLocalFileSystem() => UnifiedFileSystem9.Local;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalComponentType"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="extension">The extension.</param>
        /// <param name="credential">The credential.</param>
        public ExternalComponentType(string name, Extension extension, ExternalComponentSourceInformation information, EntryPath componentSourcePath = null, PasswordCredential credential = null)
            : base($"{extension.Name}({name})")
        {
            _componentName = name;
            _componentSourcePath = componentSourcePath;
            Extension = extension;
            Credential = credential;
            // The source is built once with the credential held at construction time; a Credential
            // assigned later is not passed to this adapter.
            ExternalComponentSource = new ExternalComponentSourceAdapter(Credential, extension.ExecutablePath, extension.CodePage).Handle<IExternalComponentSource>(null, null);
            ExternalComponentSourceInformation = information;
            // Authentication is needed when the tool asks for either a token or a login, and this
            // flag decides whether LoginIfRequires does anything.
            HasAuthentication = ExternalComponentSourceInformation.RequiresToken || ExternalComponentSourceInformation.RequiresLogin;
        }

        private IExternalComponentSource ExternalComponentSource
        {
            get
            {
                // Every read of this property attempts a login when authentication is needed, so
                // each call to the external tool is preceded by a login and may throw instead of
                // returning.
                LoginIfRequires();
                return _externalComponentSource;
            }
            set => _externalComponentSource = value;
        }

        private IExternalComponentSource _externalComponentSource;

        private ExternalComponentSourceInformation ExternalComponentSourceInformation
        {
            get => _externalComponentSourceInformation;
            set => _externalComponentSourceInformation = value;
        }

        private ExternalComponentSourceInformation _externalComponentSourceInformation;
        public sealed override PasswordCredential Credential { get => _credential; set => _credential = value; }
        public sealed override bool HasAuthentication { get => _hasAuthentication; set => _hasAuthentication = value; }

        /// <summary>
        /// Login succeeds only with a credential and a valid TryLogin result; a null credential or
        /// a failed login both end in a FileSystem9SecurityException naming the source path.
        /// </summary>
        private void LoginIfRequires()
        {
            if (!HasAuthentication)
                return;
            if (Credential != null)
                if (_externalComponentSource.TryLogin(_componentName).Valid)
                    return;
            throw new FileSystem9SecurityException($"Can't access to {Name} component", _componentSourcePath);
        }

        /// <inheritdoc />
        public override IEnumerable<GalrozaOne.IO.FS9.Component.Component> EnumerateComponents(EntryPath path)
        {
            return ExternalComponentSource.GetComponents(_componentName).Components.Select(ToComponent);
        }

        /// <summary>
        /// Gets the external component files (not Galroza9 component).
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private IEnumerable<EntryPath> GetExternalComponentFiles(string name) =>
            _externalComponentFilesCache.Get(name, GetComponentFiles);

        private IEnumerable<EntryPath> GetComponentFiles(string name) => ExternalComponentSource.GetComponentFiles(name, _componentName).GetFiles(GetLocalFileSystem());

        /// <summary>
        /// Snapshots the specified components.
        /// If it fails, it will generate an exception
        /// </summary>
        /// <param name="components">The components.</param>
        /// <returns>Snapshot map</returns>
        public (IDictionary<ComponentKey, ImmutableArray<SnapshotFile>> snapshot, EntryPath snapshotPath) Snapshot(IEnumerable<GalrozaOne.IO.FS9.Component.Component> components)
        {
            // Without copy support no folder is created and the returned path is null; the map
            // comes from the tool's own snapshot, or is empty when neither is supported.
            if (!ExternalComponentSourceInformation.CanCopy)
                return (ExternalComponentSourceInformation.CanSnapshot ? TrySnapshot(components) : new Dictionary<ComponentKey, ImmutableArray<SnapshotFile>>(), null);

            var snapshotsDirectory = GetLocalFileSystem().AsService<ISpecialDirectoriesFileSystem9>().GetTempDirectory() / "Snapshots";
            // Children of the shared snapshots folder older than seven days are removed before a
            // new run folder is added, so the folder does not keep growing.
            if (GetLocalFileSystem().Exists(snapshotsDirectory))
                GetLocalFileSystem().RemoveOldChildren(snapshotsDirectory, 7.days());
            // The run folder is named by the UTC time to the second in a form with no colons, such
            // as "yyyy-MM-ddTHH-mm-ssZ", and is passed through GetCreatablePath before use.
            var snapshotPath = GetLocalFileSystem().GetCreatablePath(snapshotsDirectory / Time.Now.DateTimeUtc.ToString("yyyy-MM-ddTHH-mm-ssZ"));
            return (TryCopy(components, snapshotPath), snapshotPath);
        }

        /// <summary>
        /// ToDictionary throws if two components give the same key.
        /// </summary>
        private IDictionary<ComponentKey, ImmutableArray<SnapshotFile>> TryCopy(IEnumerable<GalrozaOne.IO.FS9.Component.Component> components, EntryPath snapshotPath) => components.ToDictionary(s => s.ToComponentKey(), s => TryCopy(snapshotPath, s));

        private ImmutableArray<SnapshotFile> TryCopy(EntryPath snapshotPath, GalrozaOne.IO.FS9.Component.Component c)
        {
            // Colons in the component type name are replaced by dashes because a colon is not
            // valid in a Windows folder name.
            var destinationPath = GetLocalFileSystem().GetCreatablePath(snapshotPath / _componentName.Replace(':', '-') / c.Name);
            if (!GetLocalFileSystem().Exists(destinationPath))
                GetLocalFileSystem().CreateDirectory(destinationPath);
            // The original file list is taken before the copy, so the copy can be matched back
            // against it.
            var componentFiles = GetExternalComponentFiles(c.Name).ToImmutableArray();
            var filesInformation = ExternalComponentSource.Copy(c.Name, destinationPath.ToPlatform(), _componentName);
            // A structural match of copied files to originals is tried first; only when none is
            // found are the files reported by the tool paired by name.
            return TryMatchSnapshotFilesFrom(componentFiles, destinationPath, GetLocalFileSystem()) ?? DefaultEnumerateSnapshotFiles(filesInformation, componentFiles);
        }

        private static ImmutableArray<SnapshotFile> DefaultEnumerateSnapshotFiles(ExternalComponentBackupFiles information, ImmutableArray<EntryPath> componentFiles)
        {
            var filesInformation = information.GetFiles(GetLocalFileSystem());
            // A null file list from the tool gives an empty result rather than null.
            return filesInformation?
                .Select(x => new SnapshotFile(GetClosest(x.Name, componentFiles), x)).ToArray().ToImmutableArray() ??
                   ImmutableArray<SnapshotFile>.Empty;
        }

        /// <summary>
        /// Try to match component files with snapshot files, if they are a copy of the component files.
        /// </summary>
        /// <param name="componentFiles">The component files.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="fileSystem"></param>
        /// <returns></returns>
        public static ImmutableArray<SnapshotFile>? TryMatchSnapshotFilesFrom(IReadOnlyCollection<EntryPath> componentFiles, EntryPath targetPath, IFileSystem9 fileSystem)
        {
            // trivial empty case
            if (componentFiles.Count == 0)
                return ImmutableArray<SnapshotFile>.Empty;

            // candidates are the target path and all of its subdirectories
            var snapshotFiles = new[] { targetPath }.Concat(fileSystem.GetChildrenRecursive(targetPath)
                        .Select(x => (x, fileSystem.GetLatestVersions(x)?.FirstOrDefault()))
                        .Where(x => x.Item2?.IsDirectory == true)
                        .Select(x => x.x));
            // The comparer follows the file system's own rules, such as case sensitivity, for the
            // descendant checks below.
            var pathComparer = EntryPathComparer.Create(fileSystem);
            // The target folder is tried before its subfolders, and the first folder that matches
            // every component file wins; null means no folder matched.
            return snapshotFiles.Select(x => TryMatchSnapshotFilesFrom(componentFiles, x, fileSystem, pathComparer)).FirstOrDefault(x => x != null)?.ToImmutableArray();
        }

        private static List<SnapshotFile> TryMatchSnapshotFilesFrom(IReadOnlyCollection<EntryPath> componentFiles, EntryPath targetPath, IFileSystem9 fileSystem, EntryPathComparer pathComparer)
        {
            if (!fileSystem.Exists(targetPath))
                return null;

            // try up to four ancestors of the first component file as common root
            foreach (var rootPath in componentFiles.First().GetAncestors().Take(4))
            {
                // A root is accepted only if every component file lies under it and has a copy at
                // the same relative place; any one miss rejects that root and the next ancestor is
                // tried.
                var snapshotFiles = TryMatchSnapshotFilesFrom(componentFiles, rootPath, targetPath, fileSystem, pathComparer);
                if (snapshotFiles != null)
                    return snapshotFiles.ToList();
            }

            return null;
        }

        private static IEnumerable<SnapshotFile> TryMatchSnapshotFilesFrom(IEnumerable<EntryPath> componentFiles, EntryPath root, EntryPath targetPath, IFileSystem9 fileSystem, EntryPathComparer pathComparer)
        {
            List<SnapshotFile> snapshotFiles = new List<SnapshotFile>();
            foreach (var componentFile in componentFiles)
            {
                // The root must be a strict ancestor, so the relative part is never empty.
                if (componentFile.Length <= root.Length)
                    return null;
                if (!pathComparer.IsDescendantOf(componentFile, root))
                    return null;
                // The relative part below the root is placed under the target; for example, with
                // root /data the file /data/db/x.fic maps to targetPath/db/x.fic.
                var destinationPath = targetPath / componentFile[root.Length..];
                if (!fileSystem.Exists(destinationPath))
                    return null;
                var snapshotFile = new SnapshotFile(componentFile, destinationPath);
                snapshotFiles.Add(snapshotFile);
            }

            return snapshotFiles;
        }

        /// <summary>
        /// Try snapshot the specified components.
        /// </summary>
        /// <param name="components">The components.</param>
        /// <returns>Snapshot map</returns>
        private IDictionary<ComponentKey, ImmutableArray<SnapshotFile>> TrySnapshot(IEnumerable<GalrozaOne.IO.FS9.Component.Component> components)
        {
            // Each component is snapshotted in place by the tool, so its SnapshotFile entries
            // carry only the reported paths, with no original to pair them with.
            return components.ToDictionary(t => t.ToComponentKey(), Snapshot);

            ImmutableArray<SnapshotFile> Snapshot(GalrozaOne.IO.FS9.Component.Component component)
                => ExternalComponentSource.Snapshot(component.Name, _componentName).GetFiles(GetLocalFileSystem()).Select(s => new SnapshotFile(s, s)).ToImmutableArray();
        }

        /// <summary>
        /// Gets the display information.
        /// </summary>
        /// <param name="cultureInfos"></param>
        /// <returns></returns>
        public override EntryDisplayInformation GetDisplayInformation(IEnumerable<CultureInfo> cultureInfos = null)
        {
            var iconTypeInformation = GetIconMimeType(Extension.Name);
            // A missing mime type becomes an empty string, since the display information is given
            // a non-null string.
            return new EntryDisplayInformation(Name, iconTypeInformation.Item1, iconTypeInformation.Item2 ?? string.Empty);
        }

        /// <summary>
        /// if the extension identifier matches any of the icon keys, returns the byte array and mime type tuple for the key
        /// otherwise returns a default tuple
        /// </summary>
        /// <param name="extensionIdentifier"></param>
        /// <returns>Octet, mime tuple</returns>
        private static (byte[] OctetSequence, string MimeType) GetIconMimeType(string extensionIdentifier)
        {
            return EmbeddedResourceIconCache.FirstOrDefault(x => extensionIdentifier.WildcardMatches(x.Key, true)).Value;
        }

        /// <summary>
        /// if the entry name matches any of the content type keys, returns the byte array and mime type tuple for the key
        /// otherwise returns a default tuple
        /// </summary>
        /// <param name="entryName"></param>
        /// <returns>Octet, mime tuple</returns>
        private static
            (byte[] OctetSequence, string MimeType) GetImageMimeType(string entryName)
        {
            // Keys are wildcard patterns matched ignoring case, and the first match wins; with no
            // match the default tuple, holding nulls, is returned.
            return ContentTypeCache.FirstOrDefault(x => entryName.WildcardMatches(x.Key, true)).Value;
        }

        /// <summary>
        /// Gets the first path whose name is contained in the given name.
        /// </summary>
        /// <returns>Closest</returns>
        private static EntryPath GetClosest(string name, ImmutableArray<EntryPath> paths) => paths.FirstOrDefault(path => name.Contains(path.Name));

        /// <summary>
        /// To component.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private GalrozaOne.IO.FS9.Component.Component ToComponent(string name)
        {
            // The file list comes through the one-minute cache, so components listed together do
            // not each start a new call to the tool.
            return new GalrozaOne.IO.FS9.Component.Component(name, null, this, GetExternalComponentFiles(name).Read(), GetImageMimeType(this.Extension.Name), null);
        }
    }
}
