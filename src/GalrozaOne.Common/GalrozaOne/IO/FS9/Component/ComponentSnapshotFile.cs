/*
 * Holds one component file as a display path and a logical path, plus a flag for files created
 * during backup.
 */
using System.Runtime.CompilerServices;

namespace GalrozaOne.IO.FS9.Component
{
    public class ComponentSnapshotFile
    {
        public ComponentSnapshotFile(EntryPath displayPath, EntryPath logicalPath, bool createdDuringBackup=false)
        {
            DisplayPath = displayPath;
            LogicalPath=logicalPath;
            CreatedDuringBackup = createdDuringBackup;
        }
        public EntryPath DisplayPath { get; set; }

        public EntryPath LogicalPath { get; set; }

        public bool CreatedDuringBackup { get; set; }
    }
}
