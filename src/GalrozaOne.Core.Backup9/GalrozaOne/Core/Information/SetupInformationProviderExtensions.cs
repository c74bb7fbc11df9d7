using GalrozaOne.Information;

namespace GalrozaOne.Core.Information
{
    /// <summary>
    /// Setup information is always looked up under the "GalrozaOne" application key.
    /// </summary>
    public static class SetupInformationProviderExtensions
    {
        /// <summary>
        /// Gets the setup information.
        /// </summary>
        public static SetupInformation GetSetupInformation(this ISetupInformationProvider setupInformationProvider) =>
            setupInformationProvider.GetSetupInformation(ParametersKeys.ApplicationKey);
    }
}
