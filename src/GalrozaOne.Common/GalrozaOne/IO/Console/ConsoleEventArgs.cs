using System;

namespace GalrozaOne.IO.Console
{
    /// <summary>
    /// Type of event received
    /// </summary>
    public class ConsoleEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the type of the event.
        /// </summary>
        /// <value>
        /// The type of the event.
        /// </value>
        public ConsoleEventType Type { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether control event is a control event.
        /// To ignore events like Ctrl-C/Ctrl-Break
        /// </summary>
        /// <value>
        ///   <c>true</c> if ignore event; otherwise, <c>false</c>.
        /// </value>
        public bool IgnoreEvent { get; set; }
    }
}
