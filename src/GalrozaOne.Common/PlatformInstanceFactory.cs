/*
 * Sub-factory that asks the platform provider for an implementation entry of the requested type
 * and hands back its payload.
 */
using System;
using GalrozaOne.Information.Platform;
using JetBrains.Annotations;
using GalrozaOne.MetaAssembly.One;

/// <summary>
/// Creates instances from the implementations provided by the platform provider
/// </summary>
[UsedImplicitly]
sealed class PlatformInstanceFactory : IOneSubFactory
{
    int IOneSubFactory.Priority => 100;

    bool IOneSubFactory.TryCreateInstance(Type type, out object instance, ref bool exclude)
    {
        try
        {
            var serverPlatform = PlatformProvider.GetImplementationEntry(type);
            instance = serverPlatform.GetPayload();
            // Once an entry is obtained, exclude is set and the payload is returned even when the
            // status is not Found; only the return value reports success.
            exclude = true;
            return serverPlatform.GetMetadata() == ImplementationStatus.Found;
        }
        catch (NotImplementedException)
        { }
        catch (MissingMethodException)
        { }

        // After NotImplementedException or MissingMethodException, exclude keeps the caller's
        // value.
        instance = null;
        return false;
    }
}
