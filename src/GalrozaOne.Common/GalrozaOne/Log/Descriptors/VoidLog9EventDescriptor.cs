using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Drawing;

namespace GalrozaOne.Log.Descriptors
{
    /// <summary>
    /// An event that carries no value.
    /// </summary>
    [DataContract(Name = nameof(VoidLog9EventDescriptor))]
    public class VoidLog9EventDescriptor : Log9EventDescriptor
    {
        /// <summary>
        /// The root of all declared events: an empty ID, with no name and no level of its own.
        /// </summary>
        public static readonly VoidLog9EventDescriptor Root = new VoidLog9EventDescriptor(Array.Empty<int>(), string.Empty, KnownColors.Transparent);

        protected VoidLog9EventDescriptor(IEnumerable<int> id, string friendlyName, RgbColor color) : base(id, friendlyName, color)
        {
        }

        public VoidLog9EventDescriptor(Log9Event parent, int id, string friendlyName = null, RgbColor? color = null, Log9Level? level = null, Log9Kind? kind = null)
            : base(parent, id, friendlyName, color, level, kind)
        {
        }

        protected VoidLog9EventDescriptor()
        {
        }

        /// <summary>
        /// Declares and registers a child event without value.
        /// </summary>
        public VoidLog9EventDescriptor SubEvent(int id, string friendlyName = null, RgbColor? color = null, Log9Level? level = null, Log9Kind? kind = null)
            => Register(new VoidLog9EventDescriptor(this, id, friendlyName, color, level, kind));

        /// <summary>
        /// Declares and registers a child event carrying a <typeparamref name="TValue"/>.
        /// </summary>
        public ValueLog9EventDescriptor<TValue> SubEvent<TValue>(int id, string friendlyName = null, RgbColor? color = null, Log9Level? level = null, Log9Kind? kind = null)
            where TValue : AnyValue
            => Register(new ValueLog9EventDescriptor<TValue>(this, id, friendlyName, color, level, kind));

        /// <summary>
        /// A new entry of this event.
        /// </summary>
        public Log9Entry GetLog9Entry() => CreateLog9Entry(null);

        /// <summary>
        /// Writes this event.
        /// </summary>
        public void Write() => Log9.Write(GetLog9Entry());

        /// <summary>
        /// Writes this event at <paramref name="level"/>, with the exception.
        /// </summary>
        public void Write(Log9Level level, Exception exception)
            => Log9.Write(new Log9Entry(this, level, Kind, Log9Group.Current).WithException(exception));
    }
}
