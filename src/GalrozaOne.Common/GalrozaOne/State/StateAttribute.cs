namespace GalrozaOne.State
{
    /// <summary>
    /// Marks a property as a state provider
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class StateAttribute : Attribute
    {
        /// <summary>
        /// Default is false.
        /// </summary>
        public bool Sequence { get; set; }
    }
}
