/*
 * Holds a file system component part, whether it is selected, and its task code, all set once in
 * the constructor; changing the task code means building a new instance through WithTaskCode.
 */
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Core.Backup9
{
    public class BackupComponent
    {
        private readonly FileSystemComponentPart _part;
        private readonly TaskCode _taskCode;
        private readonly bool _isSelected;

        public BackupComponent(FileSystemComponentPart part, bool isSelected, TaskCode taskCode)
        {
            _part = part;
            _isSelected = isSelected;
            _taskCode = taskCode;
        }

        public FileSystemComponentPart Part => _part;

        public bool IsSelected => _isSelected;

        public TaskCode TaskCode => _taskCode;

        /// <summary>
        /// Part and IsSelected carry over unchanged, and this instance keeps its old task code.
        /// </summary>
        public BackupComponent WithTaskCode(TaskCode taskCode)
        {
            return new BackupComponent(Part, IsSelected, taskCode);
        }
    }
}
