#nullable enable

namespace GalrozaOne.IO.FS9
{
    public partial class UnifiedFileSystem9
    {
        /// <summary>
        /// Pairs a component file system with an entry's version information and a flag for whether
        /// it was found inside a nested container (a virtual entry).
        /// </summary>
        private sealed class ComponentHolder : VersionComponent
        {
            private readonly bool isVirtual;

            public ComponentHolder(IComponentSystem9 componentSystem, bool isVirtual, EntryVersionInformation versionInformation)
            {
                ComponentSystem = componentSystem;
                this.isVirtual = isVirtual;
                VersionInformation = versionInformation;
            }

            /// <summary>
            /// The date of the version this component holds; null for a component that is not a version.
            /// </summary>
            public DateTime? ComponentDate => VersionInformation?.Version;

            public bool IsVirtual() => isVirtual;

            public void Deconstruct(out IComponentSystem9 componentSystem, out bool isVirtual, out EntryVersionInformation componentVersion)
            {
                componentSystem = ComponentSystem;
                isVirtual = IsVirtual();
                componentVersion = VersionInformation;
            }
        }
    }
}
