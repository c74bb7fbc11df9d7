using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Drawing;

namespace GalrozaOne.Log.Descriptors
{
    /// <summary>
    /// An event that carries a <typeparamref name="TValue"/>.
    /// </summary>
    [DataContract(Name = "ValueLog9EventDescriptor")]
    public class ValueLog9EventDescriptor<TValue> : Log9EventDescriptor
        where TValue : AnyValue
    {
        public ValueLog9EventDescriptor(Log9Event parent, int id, string friendlyName = null, RgbColor? color = null, Log9Level? level = null, Log9Kind? kind = null)
            : base(parent, id, friendlyName, color, level, kind)
        {
        }

        protected ValueLog9EventDescriptor()
        {
        }

        /// <summary>
        /// Declares and registers a child event carrying the same value type.
        /// </summary>
        public ValueLog9EventDescriptor<TValue> SubEvent(int id, string friendlyName = null, RgbColor? color = null, Log9Level? level = null, Log9Kind? kind = null)
            => Register(new ValueLog9EventDescriptor<TValue>(this, id, friendlyName, color, level, kind));

        /// <summary>
        /// A new entry of this event, holding <paramref name="value"/>.
        /// </summary>
        public Log9Entry GetLog9Entry(TValue value) => CreateLog9Entry(value);

        /// <summary>
        /// Writes this event with <paramref name="value"/>.
        /// </summary>
        public void Write(TValue value) => Log9.Write(GetLog9Entry(value));
    }
}
