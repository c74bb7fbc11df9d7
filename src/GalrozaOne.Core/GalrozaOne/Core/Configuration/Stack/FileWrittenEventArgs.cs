/*
 * Immutable event data for a file write. It holds the text before and after the write and whether
 * the write was local. Only the old content is declared nullable.
 */
using System;

namespace GalrozaOne.Core.Configuration.Stack
{
    public class FileWrittenEventArgs : EventArgs
    {
        private readonly string? _oldContent;
        private readonly string _newContent;
        private readonly bool _fromLocal;

        public FileWrittenEventArgs(string? oldContent, string newContent, bool fromLocal)
        {
            _oldContent = oldContent;
            _newContent = newContent;
            _fromLocal = fromLocal;
        }

        public string? OldContent => _oldContent;
        public string NewContent => _newContent;
        public bool FromLocal => _fromLocal;
    }
}
