using System;

namespace GalrozaOne.MetaAssembly
{
    /// <summary>
    /// Event args for resolve event(s).
    /// </summary>
    public class ResolveEventArgs : EventArgs
    {
        private readonly object _id;
        private readonly Type _type;

        /// <summary>
        /// Setting Dependency to null still marks it as set, which is why this separate flag is
        /// kept.
        /// </summary>
        private object _dependency;
        private bool _dependencySet;

        /// <summary>
        /// Gets the name.
        /// </summary>
        public object ID => _id;

        /// <summary>
        /// Gets or sets the dependency.
        /// </summary>
        public object Dependency
        {
            get => _dependency;
            set
            {
                _dependencySet = true;
                _dependency = value;
            }
        }

        /// <summary>
        /// Gets the a boolean indicating whether the dependency was already set.
        /// </summary>
        public bool DependencySet => _dependencySet;

        /// <summary>
        /// The target is set only in the constructor and is never changed afterwards.
        /// </summary>
        private readonly object _target;

        /// <summary>
        /// Gets the target.
        /// </summary>
        public object Target => _target;

        /// <summary>
        /// Gets the type.
        /// </summary>
        public Type DependencyType => _type;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResolveEventArgs" /> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="target">The target.</param>
        /// <param name="dependencyType">Type of the dependency.</param>
        public ResolveEventArgs(object id, object target, Type dependencyType)
        {
            _id = id;
            _target = target;
            _type = dependencyType;
        }
    }
}
