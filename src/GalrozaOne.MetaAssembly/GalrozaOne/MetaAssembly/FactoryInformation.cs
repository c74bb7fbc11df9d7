using System;

namespace GalrozaOne.MetaAssembly
{
    /// <summary>
    /// Information for factory.
    /// </summary>
    [Serializable]
    public class FactoryInformation
    {
        private readonly string _name;
        private readonly Type _implementationType;
        private readonly Delegate _creator;
        private readonly Delegate _initializer;

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryInformation"/> class.
        /// </summary>
        /// <param name="name">The implementation name.</param>
        /// <param name="implementationType">Type of the implementation.</param>
        /// <param name="creator">The creator.</param>
        /// <param name="initializer">The initializer.</param>
        public FactoryInformation(string name, Type implementationType, Delegate creator, Delegate initializer)
        {
            // No argument is validated, and any of the four values may be null.
            _name = name;
            _implementationType = implementationType;
            _creator = creator;
            _initializer = initializer;
        }

        /// <summary>
        /// Gets the name of the implementation.
        /// </summary>
        /// <value>
        /// The name of the implementation.
        /// </value>
        public string ImplementationName => _name;

        /// <summary>
        /// Gets the type of the implementation.
        /// </summary>
        /// <value>
        /// The type of the implementation.
        /// </value>
        public Type ImplementationType => _implementationType;

        /// <summary>
        /// Gets the creator.
        /// </summary>
        /// <value>
        /// The creator.
        /// </value>
        public Delegate Creator => _creator;

        /// <summary>
        /// Gets the initializer.
        /// </summary>
        /// <value>
        /// The initializer.
        /// </value>
        public Delegate Initializer => _initializer;

        /// <summary>
        /// Determines whether the specified <see cref="object"/>, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var right = obj as FactoryInformation;
            if (right == null)
                return false;
            // Delegates are compared with ==, which for Delegate compares the target and method,
            // not the reference.
            return ImplementationName == right.ImplementationName && ImplementationType == right.ImplementationType && Creator == right.Creator && Initializer == right.Initializer;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Only the name and type feed the hash, so objects that are equal always have equal
            // hashes, and entries that differ only in their delegates collide.
            int result = 0;
            if (ImplementationName != null)
                result ^= ImplementationName.GetHashCode();
            if (ImplementationType != null)
                result ^= ImplementationType.GetHashCode();
            return result;
        }
    }
}
