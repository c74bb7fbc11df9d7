#nullable enable

namespace GalrozaOne.IO.FS9
{
    public partial class UnifiedFileSystem9
    {
        /// <summary>
        /// Pairs a component file system with an entry's version information and a flag for whether
        /// the entry's sub-path is empty.
        /// </summary>
        private sealed class ComponentHolder : VersionComponent
        {
            private readonly bool isEmpty;

            public ComponentHolder(IComponentSystem9 componentSystem, bool isVirtual, EntryVersionInformation versionInformation)
            {
                ComponentSystem = componentSystem;
                // The isVirtual argument is stored as the empty flag, and Deconstruct hands it
                // back under the same name.
                isEmpty = isVirtual;
                VersionInformation = versionInformation;
            }

            /// <summary>
            /// The date of the version this component holds; null for a component that is not a version.
            /// </summary>
            public DateTime? ComponentDate => VersionInformation?.Version;

            public bool ReadIsEmpty() => isEmpty;

            public void Deconstruct(out IComponentSystem9 componentSystem, out bool isVirtual, out EntryVersionInformation componentVersion)
            {
                componentSystem = ComponentSystem;
                isVirtual = ReadIsEmpty();
                componentVersion = VersionInformation;
            }
        }
    }
}
