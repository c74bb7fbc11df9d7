using System;
using System.Globalization;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Information;
using GalrozaOne.Localization;

namespace GalrozaOne.Backup.Core.Report.Utility;

/// <summary>
/// Storage descriptor9 extensions
/// </summary>
public static class StorageDescriptor9Formatter
{
    /// <summary>
    /// Gets the description.
    /// <para>Gets the part of the description</para>
    /// <para>Gets the value of the description</para>
    /// </summary>
    /// <param name="storageDescriptor">The storage descriptor.</param>
    /// <param name="osKernelType"></param>
    /// <param name="cultureInfo"></param>
    public static (string?, string?) GetDescription(this StorageDescriptor9 storageDescriptor, OSKernelType? osKernelType, CultureInfo cultureInfo = null)
    {
        var storageType = storageDescriptor?.Type;
        switch (storageType)
        {
            // A null descriptor and a null type both give (null, null), so the caller adds no
            // storage details.
            case null:
                return (null, null);
            // StorageType.Online is the online target, which has no path or volume value.
            case StorageType.Online:
                return (LocalizedResource.GetLocalizedString(() => StorageTargetLocales.Online, cultureInfo), null);
            case StorageType.DiskFirstBackup:
                return (LocalizedResource.GetLocalizedString(() => StorageTargetLocales.DiskFirstBackup, cultureInfo),
                    storageDescriptor.PhysicalStoragePath?.ToPlatform(osKernelType));
            case StorageType.LocalReplication:
                // A volume that has a physical path is reported as a first-backup disk with that
                // path. A volume without a path is reported by its VolumeID.
                return storageDescriptor.PhysicalStoragePath == null
                    ? (LocalizedResource.GetLocalizedString(() => StorageTargetLocales.Volume, cultureInfo), storageDescriptor.VolumeID)
                    : (LocalizedResource.GetLocalizedString(() => StorageTargetLocales.DiskFirstBackup, cultureInfo),
                        storageDescriptor.PhysicalStoragePath?.ToPlatform(osKernelType));
            case StorageType.ServerExtraction:
                return (LocalizedResource.GetLocalizedString(() => StorageTargetLocales.DiskExtraction, cultureInfo),
                    storageDescriptor.PhysicalStoragePath?.ToPlatform(osKernelType));
        }
        // Any other storage type gets a placeholder label. Its value is the VolumeID if one
        // exists, otherwise the platform-formatted path.
        const string unknown = "?"; // unknown, but not worth adding sentences to the localization
        return (unknown, storageDescriptor.VolumeID ?? storageDescriptor.PhysicalStoragePath?.ToPlatform(osKernelType));
    }
}
