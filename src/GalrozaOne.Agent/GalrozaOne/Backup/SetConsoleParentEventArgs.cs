using System;
using System.Net.Sockets;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup
{
    /// <summary>
    /// Event arguments holding a process id.
    /// </summary>
    public class SetConsoleParentEventArgs : EventArgs
    {
        /// <summary>
        /// Process id carried by the event; fixed at construction.
        /// </summary>
        private readonly int _pid;

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="pid"></param>
        public SetConsoleParentEventArgs(int pid)
        {
            _pid = pid;
        }

        /// <summary>
        /// Gets pid.
        /// </summary>
        public int Pid => _pid;
    }
}
