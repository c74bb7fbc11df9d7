/*
 * Turns a storage descriptor into a localized kind label and an optional path for log
 * descriptions. Paths are converted for the given kernel type through ToPlatform.
 */
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Information;
using GalrozaOne.Localization;
using System.Globalization;
using System.Linq.Expressions;

namespace GalrozaOne.Core.Utility;

public static class StorageDescriptor9Formatter
{
    public static (string kind, string path) GetDescription(this StorageDescriptor9 storageDescriptor, OSKernelType? osKernelType, CultureInfo cultureInfo = null)
    {
        // A null descriptor or null type falls through to the default (null, null) tuple.
        switch (storageDescriptor?.Type)
        {
            case null:
                break;

            case StorageType.Online:
                return (LocalizedResource.GetLocalizedString(() => StorageTargetLocales.Online, cultureInfo), null);

            case StorageType.OnBox:
                return (LocalizedResource.GetLocalizedString(() => StorageTargetLocales.OnBoxTitle, cultureInfo), null);

            case StorageType.DiskFirstBackup:
                return (LocalizedResource.GetLocalizedString(() => StorageTargetLocales.DiskFirstBackup, cultureInfo),
                    storageDescriptor.PhysicalStoragePath?.ToPlatform(osKernelType));

            // Without a physical path, local replication shows the volume label and volume ID;
            // with one, it shows the same label and path as disk-first backup.
            case StorageType.LocalReplication:
                if (storageDescriptor.PhysicalStoragePath == null)
                    return (LocalizedResource.GetLocalizedString(() => StorageTargetLocales.Volume, cultureInfo),
                        storageDescriptor.VolumeID);
                else
                    return (LocalizedResource.GetLocalizedString(() => StorageTargetLocales.DiskFirstBackup, cultureInfo),
                        storageDescriptor.PhysicalStoragePath?.ToPlatform(osKernelType));

            case StorageType.ServerExtraction:
                return (LocalizedResource.GetLocalizedString(() => StorageTargetLocales.DiskExtraction, cultureInfo),
                    storageDescriptor.PhysicalStoragePath?.ToPlatform(osKernelType));

            // Unknown types get a literal "?" kind and prefer the volume ID over the converted
            // path.
            default:
                return ("?", storageDescriptor.VolumeID ?? storageDescriptor.PhysicalStoragePath?.ToPlatform(osKernelType));
        }

        return default;
    }
}
