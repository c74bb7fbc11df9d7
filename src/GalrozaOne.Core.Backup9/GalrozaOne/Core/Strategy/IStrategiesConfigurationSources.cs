using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Server;
using GalrozaOne.Server.Objects;

namespace GalrozaOne.Core.Strategy
{
    /// <summary>
    /// List of configurations, based on credentials
    /// </summary>
    public interface IStrategiesConfigurationSources
    {
        /// <summary>
        /// Gets the configuration source
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="accountState">State of the account.</param>
        /// <returns></returns>
        IConfigurationSource GetSource(AccountName accountName, AccountState accountState = null);
    }
}
