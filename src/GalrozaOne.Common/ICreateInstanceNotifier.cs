/*
 * Internal contract raising a CreateInstance event that carries CreateInstanceEventArgs.
 */
using GalrozaOne.Serialization;

internal interface ICreateInstanceNotifier
{
    event EventHandler<CreateInstanceEventArgs> CreateInstance;
}
