/*
 * Contract for configurations that raise a weak-event notification when their configuration stack
 * changes.
 */
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Events;

namespace GalrozaOne.Core.Configuration
{
    public interface IChangeNotificationConfiguration
    {
	    WeakEvent<ConfigurationStackChangeEventArgs> ChangeNotification { get; }
    }
}
