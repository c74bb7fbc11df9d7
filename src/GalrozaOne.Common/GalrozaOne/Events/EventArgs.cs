/*
 * Carries one read-only value of any type as event data.
 */
using System;

namespace GalrozaOne.Events
{
    public class EventArgs<TValue> : EventArgs
    {
        private readonly TValue _value;

        public EventArgs(TValue value)
        {
            _value = value;
        }

        public TValue Value => _value;
    }
}
