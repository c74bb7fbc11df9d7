namespace GalrozaOne.MetaAssembly
{
    /// <summary>
    /// An instance the factory starts once it and all its dependencies are built.
    /// </summary>
    public interface IStartable
    {
        /// <summary>
        /// Starts the instance.
        /// </summary>
        void Start();
    }
}
