using System;

namespace GalrozaOne.IO.Terminal
{
    /// <summary>
    /// Context arguments for terminal events
    /// </summary>
    public class TerminalEventArgs : EventArgs
    {
        /// <summary>
        /// Type of event
        /// </summary>
        public TerminalEventType Type { get; set; }

        /// <summary>
        /// True to notify Windows that event is already handled (prevent default processing).
        /// </summary>
        public bool IgnoreEvent { get; set; }
    }
}
