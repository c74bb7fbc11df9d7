using System;
using System.Linq;
using GalrozaOne.Dimensional;
using GalrozaOne.Drawing;

namespace GalrozaOne.Log.Descriptors
{
    /// <summary>
    /// A value event whose sub-events are chosen by a <typeparamref name="TSubEventID1"/>, each of them choosing its own
    /// sub-events by a <typeparamref name="TSubEventID2"/>.
    /// </summary>
    public class DynamicValueLog9EventDescriptor<TValue, TSubEventID1, TSubEventID2> : ValueLog9EventDescriptor<TValue>
        where TValue : AnyValue
        where TSubEventID1 : struct, IConvertible
        where TSubEventID2 : struct, IConvertible
    {
        public DynamicValueLog9EventDescriptor(Log9Event parent, int id, string friendlyName = null, RgbColor? color = null, Log9Level? level = null, Log9Kind? kind = null)
            : base(parent, id, friendlyName, color, level, kind)
        {
        }

        /// <summary>
        /// The registered sub-event for <paramref name="id"/>; throws InvalidOperationException when there is none.
        /// </summary>
        public DynamicValueLog9EventDescriptor<TValue, TSubEventID2> Get(TSubEventID1 id)
            => Log9Event.TryGet<DynamicValueLog9EventDescriptor<TValue, TSubEventID2>>(GetSubEventID(id.ToInt32(null)).ToArray()) ?? throw new InvalidOperationException();

        /// <summary>
        /// The registered leaf for <paramref name="id1"/> then <paramref name="id2"/>.
        /// </summary>
        public ValueLog9EventDescriptor<TValue> Get(TSubEventID1 id1, TSubEventID2 id2) => Get(id1).Get(id2);

        /// <summary>
        /// Writes the sub-event for <paramref name="id"/> with <paramref name="value"/>.
        /// </summary>
        public void Write(TSubEventID1 id, TValue value) => Get(id).Write(value);

        /// <summary>
        /// The event of the sub-event ID: the registered one, or a temporary one when none is, to match entries by ID.
        /// </summary>
        public Log9Event RawSubEvent(TSubEventID1 id)
        {
            var subEventID = GetSubEventID(id.ToInt32(null)).ToArray();
            return Log9Event.TryGet<Log9Event>(subEventID) ?? Log9Event.CreateTemporary(subEventID);
        }
    }

    /// <summary>
    /// A value event whose sub-events are chosen by a <typeparamref name="TSubEventID1"/>, then a
    /// <typeparamref name="TSubEventID2"/>, then a <typeparamref name="TSubEventID3"/>.
    /// </summary>
    public class DynamicValueLog9EventDescriptor<TValue, TSubEventID1, TSubEventID2, TSubEventID3> : ValueLog9EventDescriptor<TValue>
        where TValue : AnyValue
        where TSubEventID1 : struct, IConvertible
        where TSubEventID2 : struct, IConvertible
        where TSubEventID3 : struct, IConvertible
    {
        public DynamicValueLog9EventDescriptor(Log9Event parent, int id, string friendlyName = null, RgbColor? color = null, Log9Level? level = null, Log9Kind? kind = null)
            : base(parent, id, friendlyName, color, level, kind)
        {
        }

        /// <summary>
        /// The registered sub-event for <paramref name="id"/>; throws InvalidOperationException when there is none.
        /// </summary>
        public DynamicValueLog9EventDescriptor<TValue, TSubEventID2, TSubEventID3> Get(TSubEventID1 id)
            => Log9Event.TryGet<DynamicValueLog9EventDescriptor<TValue, TSubEventID2, TSubEventID3>>(GetSubEventID(id.ToInt32(null)).ToArray()) ?? throw new InvalidOperationException();

        /// <summary>
        /// The registered leaf for the three IDs.
        /// </summary>
        public ValueLog9EventDescriptor<TValue> Get(TSubEventID1 id1, TSubEventID2 id2, TSubEventID3 id3) => Get(id1).Get(id2, id3);

        /// <summary>
        /// Writes the sub-event for <paramref name="id"/> with <paramref name="value"/>.
        /// </summary>
        public void Write(TSubEventID1 id, TValue value) => Get(id).Write(value);

        /// <summary>
        /// The event of the sub-event ID: the registered one, or a temporary one when none is, to match entries by ID.
        /// </summary>
        public Log9Event RawSubEvent(TSubEventID1 id)
        {
            var subEventID = GetSubEventID(id.ToInt32(null)).ToArray();
            return Log9Event.TryGet<Log9Event>(subEventID) ?? Log9Event.CreateTemporary(subEventID);
        }
    }
}
