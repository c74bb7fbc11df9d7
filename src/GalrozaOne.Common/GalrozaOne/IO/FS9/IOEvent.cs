using GalrozaOne.Threading;

namespace GalrozaOne.IO.FS9
{
    /// <summary>
    /// I/O event
    /// </summary>
    public readonly struct IOEvent
    {
        /// <summary>
        /// Gets the none.
        /// </summary>
        /// <value>
        /// IO event with 0 and 0
        /// </value>
        public static readonly IOEvent None;

        /// <summary>
        /// Logical length read/written after the operation
        /// </summary>
        public readonly long Logical { get; }
        /// <summary>
        /// Physical length read/written after the operation
        /// </summary>
        public readonly long Physical { get; }

        /// <summary>
        /// Private so instances come only from the factory methods; default(IOEvent) and None are
        /// both 0 logical and 0 physical.
        /// </summary>
        private IOEvent(long logical, long physical) { Logical = logical; Physical = physical; }
        /// <summary>
        /// Created I/O event with logical and 0 physical
        /// </summary>
        /// <param name="logical">The logical.</param>
        public static IOEvent FromLogical(long logical) => new(logical, 0);
        /// <summary>
        /// Created I/O event with 0 logical and physical
        /// </summary>
        /// <param name="physical">The physical.</param>
        public static IOEvent FromPhysical(long physical) => new(0, physical);
        /// <summary>
        /// Creates the I/O event.
        /// Same as ctor
        /// </summary>
        /// <param name="logical">The logical.</param>
        /// <param name="physical">The physical.</param>
        /// <returns></returns>
        public static IOEvent From(long logical, long physical) => new(logical, physical);
        /// <summary>
        /// Creates the I/O event, using same logical and physical
        /// </summary>
        /// <param name="logicalAndPhysical">The logical and physical.</param>
        /// <returns></returns>
        public static IOEvent From(long logicalAndPhysical) => new(logicalAndPhysical, logicalAndPhysical);
        /// <summary>
        /// Adds two IOEvents
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns></returns>
        public static IOEvent operator +(IOEvent a, IOEvent b) => new(a.Logical + b.Logical, a.Physical + b.Physical);
    }

    /// <summary>
    /// <see cref="IOEvent"/> as EventArgs
    /// </summary>
    /// <seealso cref="EventArgs" />
    public class IOEventArgs : EventArgs
    {
        /// <summary>
        /// Logical and Physical below just forward to this value, so they always match it.
        /// </summary>
        public IOEvent IOEvent { get; }
        public long Logical => IOEvent.Logical;
        public long Physical => IOEvent.Physical;
        /// <summary>
        /// Identifies the fiber the I/O happened on, so handlers can attribute accounting to a task
        /// even when raised elsewhere.
        /// </summary>
        public int FiberID { get; }

        private IOEventArgs(IOEvent ioEvent, int? fiberID = null)
        {
            IOEvent = ioEvent;
            // Without an explicit ID, the fiber current at construction is used; creating the args
            // on another fiber records that fiber instead.
            FiberID = fiberID ?? Fiber.Current.ID;
        }

        public static IOEventArgs From(IOEvent ioEvent, int? fiberID = null)
        {
            return new(ioEvent, fiberID);
        }

        /// <summary>
        /// An implicit conversion always takes the current fiber, so an IOEvent can be passed
        /// wherever IOEventArgs is expected.
        /// </summary>
        public static implicit operator IOEventArgs(IOEvent ioEvent)
        {
            return new(ioEvent);
        }
    }
}
