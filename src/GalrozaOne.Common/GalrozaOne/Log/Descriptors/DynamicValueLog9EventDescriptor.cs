/*
 * Logs values under sub-events of one parent event, each keyed by an enum-like ID converted to
 * int. SubEvent registers a child descriptor for an ID. Write, Get and RawSubEvent later find that
 * child through the same ID array from GetSubEventID, so SubEvent must run for an ID before Write
 * or Get use it.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using GalrozaOne.Drawing;
using GalrozaOne.Dimensional;

namespace GalrozaOne.Log.Descriptors
{
    [DataContract(Name = nameof(DynamicValueLog9EventDescriptor<,>))]
    public class DynamicValueLog9EventDescriptor<TValue, TSubEventID> : ValueLog9EventDescriptor<TValue>
        where TValue : AnyValue
        where TSubEventID : struct, IConvertible
    {
        public DynamicValueLog9EventDescriptor(Log9Event parent, int id, string friendlyName = null, RgbColor? color = null, Log9Level? level = null, Log9Kind? kind = null)
            : base(parent, id, friendlyName, color, level, kind)
        {
        }

        public ValueLog9EventDescriptor<TValue> SubEvent(TSubEventID id, string friendlyName = null, RgbColor? color = null, Log9Level? level = null, Log9Kind? kind = null) => Log9Event.Register(new ValueLog9EventDescriptor<TValue>(this, id.ToInt32(null), friendlyName, color, level, kind));

        public void Write(TSubEventID id, TValue value) => TryGet(id).Write(value);

        /// <summary>
        /// Throws InvalidOperationException, where TryGet returns null, when no descriptor is
        /// registered for the ID.
        /// </summary>
        public ValueLog9EventDescriptor<TValue> Get(TSubEventID id) => TryGet(id) ?? throw new InvalidOperationException();

        /// <summary>
        /// The event of the sub-event ID: the registered one, or a temporary one when none is, to match entries by ID.
        /// </summary>
        public Log9Event RawSubEvent(TSubEventID id)
        {
            var subEventID = GetSubEventID(id.ToInt32(null)).ToArray();
            return Log9Event.TryGet<Log9Event>(subEventID) ?? Log9Event.CreateTemporary(subEventID);
        }

        /// <summary>
        /// Returns null when the ID was never registered; Get turns that into an exception.
        /// </summary>
        private ValueLog9EventDescriptor<TValue> TryGet(TSubEventID id) => Log9Event.TryGet<ValueLog9EventDescriptor<TValue>>(GetSubEventID(id.ToInt32(null)).ToArray());
    }
}
