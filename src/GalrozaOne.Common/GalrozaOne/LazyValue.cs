namespace GalrozaOne
{
    /// <summary>
    /// Lazy value, for when you have to build them into your own structure
    /// </summary>
    public struct LazyValue<TValue> where TValue : class, new()
    {
        /// <summary>
        /// Null means not yet created; a default-constructed struct starts in that state.
        /// </summary>
        private TValue _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="LazyValue{TValue}"/> struct.
        /// </summary>
        /// <param name="value">The value.</param>
        public LazyValue(TValue value)
        {
            _value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public TValue Value => _value ?? (_value = new TValue());

        /// <summary>
        /// Performs an implicit conversion from <see cref="LazyValue{TValue}"/> to <see cref="TValue"/>.
        /// </summary>
        /// <param name="lazyValue">The lazy value.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator TValue(LazyValue<TValue> lazyValue)
        {
            // Takes the struct by value, so a value created here is not stored back into the
            // caller's variable.
            return lazyValue.Value;
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="TValue"/> to <see cref="LazyValue{TValue}"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator LazyValue<TValue>(TValue value)
        {
            // A null value yields an empty LazyValue that will create a new instance on first
            // access.
            return new LazyValue<TValue>(value);
        }
    }
}
