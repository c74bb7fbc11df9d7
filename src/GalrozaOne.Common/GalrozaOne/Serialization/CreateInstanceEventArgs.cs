using System;

namespace GalrozaOne.Serialization
{
    /// <summary>
    /// An event to ask for a specific object creation
    /// </summary>
    public class CreateInstanceEventArgs : EventArgs
    {
        private readonly Type _type;
        private object _instance;
        private bool _instanceSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateInstanceEventArgs"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public CreateInstanceEventArgs(Type type)
        {
            _type = type;
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public Type Type { get { return _type; } }

        /// <summary>
        /// Gets or sets the instance.
        /// </summary>
        public object Instance
        {
            get { return _instance; }
            set
            {
                _instance = value;
                // Setting the instance, even to null, marks it as set, so InstanceSet and not a
                // null check tells whether a handler answered.
                SetInstance(true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether instance has been set.
        /// </summary>
        public bool InstanceSet { get { return _instanceSet; } }

        /// <summary>
        /// Sets the instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        private void SetInstance(bool instance)
        {
            _instanceSet = instance;
        }
    }
}
