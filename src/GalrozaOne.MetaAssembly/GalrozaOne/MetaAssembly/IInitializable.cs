namespace GalrozaOne.MetaAssembly
{
    /// <summary>
    /// An instance the factory initializes after injecting its dependencies.
    /// </summary>
    public interface IInitializable
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        void Initialize();
    }
}
