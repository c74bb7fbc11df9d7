/*
 * Contract for a configuration exposing the core account and its server nodes, with change
 * notifications.
 */
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;

namespace GalrozaOne.Core.Configuration
{
	public interface ICoreAccountConfiguration : IChangeNotificationConfiguration
	{
		CoreAccount CoreAccount { get; }
		ServerNodes CoreAccountServerNodes { get; }
	}
}
