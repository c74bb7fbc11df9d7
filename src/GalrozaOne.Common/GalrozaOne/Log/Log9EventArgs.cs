/*
 * Event arguments that carry one Log9Entry to event handlers.
 */
using System;

namespace GalrozaOne.Log
{
    public class Log9EventArgs : EventArgs
    {
        public Log9Entry Entry { get; set; }
    }
}
