namespace GalrozaOne.MetaAssembly
{
    /// <summary>
    /// A shared instance the factory terminates before disposing the shared instances.
    /// </summary>
    public interface ITerminable
    {
        /// <summary>
        /// Terminates the instance.
        /// </summary>
        void Terminate();
    }
}
