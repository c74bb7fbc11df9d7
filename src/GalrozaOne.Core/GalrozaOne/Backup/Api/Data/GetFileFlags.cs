using System;

namespace GalrozaOne.Backup.Api.Data {
    /// <summary>
    /// File request options.
    /// </summary>
    [Flags]
    public enum GetFileFlags {
        /// <summary>
        /// Only basic file properties should be returned.
        /// </summary>
        None,

        /// <summary>
        /// If set, returns the file versions.
        /// </summary>
        Versions = 1 << 0,

        /// <summary>
        /// If set, returns only file system nodes.
        /// </summary>
        PureNodes = 1 << 1,

        /// <summary>
        /// Always request connectors, independent from provider.
        /// </summary>
        AlwaysNodes = 1 << 2,

        /// <summary>
        /// Returns the 16x16 icon of the file.
        /// </summary>
        Icon16x16 = 1 << 4,

        /// <summary>
        /// Exceptions are returned as ERROR.TXT text documents.
        /// </summary>
        ErrorsAsFile = 1 << 8,

        /// <summary>
        /// If set, returns child components
        /// </summary>
        /// <remarks>
        /// Since v8 there should be no component left in core; notion changed to see them as social networks
        /// However, core may still gets components from Knowledge or elsewhere
        /// </remarks>
        WithComponents = (1 << 12) | (1 << 13),

        /// <summary>
        /// Default file properties
        /// </summary>
        Default = Versions,

        /// <summary>
        /// Flags that are allowed when restoring
        /// </summary>
        CanCreate = (1 << 12) | (1 << 14),

        /// <summary>Children are requested.</summary>
        Children = 1 << 16,

        /// <summary>Only access information is returned, no display information (with Children).</summary>
        AccessOnly = 1 << 17,

        /// <summary>Children are requested together with their parent.</summary>
        ChildrenWithParent = 1 << 18,
        ShowHidden = 1 << 19,
        ShowDirectories = 1 << 20,
        ProbeChildren = 1 << 21,
        ShowMissing = 1 << 22,
        AggregateTargets = 1 << 23,
        Info = 1 << 24,
    }
}
