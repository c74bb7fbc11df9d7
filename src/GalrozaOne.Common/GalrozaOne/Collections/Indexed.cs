namespace GalrozaOne.Collections
{
    /// <summary>
    /// idnexed instance
    /// Even <see cref="Array">array</see> is accepted
    /// </summary>
    public abstract class Indexed
    {
        /// <summary>
        /// Index and value are object, so subclasses must cast and check types themselves.
        /// </summary>
        public abstract object Get(object index);

        public abstract void Set(object index, object value);
    }
}
