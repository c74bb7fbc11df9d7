namespace GalrozaOne.Net.Http.Rest
{
    /// <summary>
    /// Argument description (index/type)
    /// </summary>
    public class RestArgument
    {
        #region fields

        /// <summary>
        /// The literal value
        /// </summary>
        private readonly string _literalValue;
        /// <summary>
        /// Whether the argument follows a slash
        /// </summary>
        private readonly bool _followsSlash;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RestArgument"/> class.
        /// </summary>
        /// <param name="literalValue">The literal value.</param>
        /// <param name="followsSlash">if set to <c>true</c> [follows slash].</param>
        public RestArgument(string literalValue, bool followsSlash = false)
        {
            // Both values are fixed at construction; the class offers no way to change them
            // afterwards.
            _literalValue = literalValue;
            _followsSlash = followsSlash;
        }

        /// <summary>
        /// Gets the literal value.
        /// </summary>
        /// <value>
        /// The literal value.
        /// </value>
        public string LiteralValue => _literalValue;

        /// <summary>
        /// Gets a value indicating whether this <see cref="RestArgument"/> follows slash.
        /// </summary>
        /// <value>
        ///   <c>true</c> if follows slash; otherwise, <c>false</c>.
        /// </value>
        public bool FollowsSlash => _followsSlash;
    }
}
