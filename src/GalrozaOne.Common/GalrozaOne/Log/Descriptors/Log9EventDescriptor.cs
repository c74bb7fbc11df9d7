using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Drawing;

namespace GalrozaOne.Log.Descriptors
{
    /// <summary>
    /// A declared event: a <see cref="Log9Event"/> that also carries the level and kind its entries are written with.
    /// Level, kind and colour not given at declaration are taken from the parent.
    /// </summary>
    [DataContract(Name = nameof(Log9EventDescriptor))]
    public abstract class Log9EventDescriptor : Log9Event
    {
        private readonly Log9Level _level = Log9Level.Default;
        private readonly Log9Kind _kind = Log9Kind.Default;

        protected Log9EventDescriptor(IEnumerable<int> id, string friendlyName, RgbColor color) : base(id, friendlyName, color)
        {
        }

        protected Log9EventDescriptor(Log9Event parent, int id, string friendlyName, RgbColor? color, Log9Level? level, Log9Kind? kind)
            : base(parent, id, friendlyName ?? string.Empty, color)
        {
            var parentDescriptor = parent as Log9EventDescriptor;
            _level = level ?? parentDescriptor?.Level ?? Log9Level.Default;
            _kind = kind ?? parentDescriptor?.Kind ?? Log9Kind.Default;
        }

        protected Log9EventDescriptor()
        {
        }

        /// <summary>
        /// The level entries of this event are written with.
        /// </summary>
        public Log9Level Level => _level;

        /// <summary>
        /// The kind entries of this event are written with.
        /// </summary>
        public Log9Kind Kind => _kind;

        /// <summary>
        /// The full ID of the child numbered <paramref name="id"/>.
        /// </summary>
        protected IEnumerable<int> GetSubEventID(int id) => ID.Concat(new[] { id });

        /// <summary>
        /// A new entry of this event, in the current group.
        /// </summary>
        protected Log9Entry CreateLog9Entry(AnyValue? value) => new Log9Entry(this, Level, Kind, Log9Group.Current, value);
    }
}
