/*
 * Resolves paths against a set of component snapshots. A path listed among any component's display
 * or logical files maps to that file's logical path. Paths outside every component pass through
 * unchanged, or are rebased through a drive map in GetUnSafePath. Every lookup goes through
 * GetSnapshot over Components. AddOtherSelectionComponentsSnapshot grows both Components and
 * ComponentsByComponentType from the source file system's IFileComponentSystem9 service.
 * LightDispose runs the cleanup actions given to the constructor.
 */
using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.IO.FS9.Component
{
    using GalrozaOne.Aspect;

    [LightDispose]
    public class ComponentsSnapshot:IDisposable
    {

        /// <summary>
        /// Cleanup actions run by LightDispose. Null entries are skipped.
        /// </summary>
        private readonly IReadOnlyList<Action> _dispose;

        public ComponentsSnapshot(IReadOnlyList<ComponentSnapshot> components, IReadOnlyDictionary<EntryPath, IReadOnlyList<ComponentSnapshot>> componentsByComponentType, IReadOnlyDictionary<EntryPath, EntryPath> drives, IReadOnlyList<Action> dispose)
        {
            Components = components;
            ComponentsByComponentType = componentsByComponentType;
            _drives = drives;
            _dispose = dispose;
        }

        public IReadOnlyList<ComponentSnapshot> Components { get; set; }
        
        public IReadOnlyDictionary<EntryPath, IReadOnlyList<ComponentSnapshot>> ComponentsByComponentType { get; private set; }
        
        /// <summary>
        /// Drive map that GetUnSafePath hands to TryRebase, compared with EntryPathComparer.Local.
        /// </summary>
        private readonly IReadOnlyDictionary<EntryPath, EntryPath> _drives;

        /// <summary>
        /// Gives the logical path and true when some component lists the path. Otherwise it gives
        /// the input path and false.
        /// </summary>
        public (EntryPath safePath,bool isComponent) GetSafePathAndIsComponent(EntryPath path)
        {
            var componentSnapshot = GetSnapshot(path);
            if(componentSnapshot != null)
                return (componentSnapshot.GetComponentSnapshotFile(path).LogicalPath, true);
            return (path, false);
        }

        public EntryPath GetSafePath(EntryPath path)
        {
            var componentSnapshot = GetSnapshot(path);
            if (componentSnapshot != null)
                return componentSnapshot.GetComponentSnapshotFile(path).LogicalPath;
            return path;
        }

        /// <summary>
        /// Only paths outside every component are rebased. A path that belongs to a component
        /// yields null.
        /// </summary>
        public EntryPath GetUnSafePath(EntryPath path)
        {
            var componentSnapshot = GetSnapshot(path);
            if (componentSnapshot == null)
            {
                return path.TryRebase(_drives, EntryPathComparer.Local);
            }
            return null;
        }

         /// <summary>
         /// False when no component lists the path. Otherwise it returns the CreatedDuringBackup
         /// flag of the matching file.
         /// </summary>
         public bool IsCreatedDuringBackup(EntryPath path) => GetSnapshot(path) is { } snapshot && snapshot.GetComponentSnapshotFile(path).CreatedDuringBackup;

        /// <summary>
        /// Linear scan, where the first component listing the path wins. Returns null when none
        /// lists it.
        /// </summary>
        private ComponentSnapshot GetSnapshot(EntryPath path) => Components.FirstOrDefault(component => component.DisplayFiles.Contains(path)||component.LogicalFiles.Contains(path));

        public void LightDispose(bool disposing)
        {
            _dispose.ForEach(a => a?.Invoke());
        }

        public void Dispose() => GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);

        public void AddOtherSelectionComponentsSnapshot(IEnumerable<EntryPath> allSelectionTops,IFileSystem9 sourceFileSystem  )
        {
            var allSelectionTopsList = allSelectionTops.ToList();
            // Tops that pass IsComponent and have Length 3 are treated as component types. Every
            // other top is queried for its own component files.
            var existingList = allSelectionTopsList.Where(a => a.IsComponent() && a.Length == 3).Read();
            var fileComponentSystem9 = sourceFileSystem.AsService<IFileComponentSystem9>();
            // If the source offers no IFileComponentSystem9, ?. yields null for every top and all
            // are filtered out. Equal tops make ToDictionary throw.
            var componentFilesByTop = allSelectionTopsList.Except(existingList).ToDictionary(a => a, a => fileComponentSystem9?.GetComponentFiles(a)).Where(a => a.Value != null).ToDictionary();
           
            // Each remaining top becomes one snapshot whose files use the same path for display
            // and logical.
            var childrenComponents = componentFilesByTop.Select(a =>  new ComponentSnapshot(new ComponentEntry(a.Key),  a.Value.Select(g=>new ComponentSnapshotFile(g,g)),null));
                
            // The map is built as a new dictionary and reassigned, not edited in place.
            var newComponentsByComponentType = ComponentsByComponentType.ToDictionary();
            
            newComponentsByComponentType.AddRange(existingList.ToDictionary(a => a, a => GetComponents(fileComponentSystem9,a).List()));
            ComponentsByComponentType = newComponentsByComponentType;
            // New children go after the existing components, so GetSnapshot still prefers earlier
            // matches.
            Components = Components.Concat(childrenComponents).List();
        }

         /// <summary>
         /// Lazily yields one snapshot per child of top, using the child's component files as both
         /// paths.
         /// </summary>
         private static IEnumerable<ComponentSnapshot> GetComponents(IFileComponentSystem9 fileComponentSystem,EntryPath top)
         {
             foreach (var item in fileComponentSystem.GetChildren(top))
                 yield return new ComponentSnapshot(new ComponentEntry(item),
                     fileComponentSystem.GetComponentFiles(item).Select(g => new ComponentSnapshotFile(g, g)), EntryPathComparer.Local);
         }

        
    }
}
