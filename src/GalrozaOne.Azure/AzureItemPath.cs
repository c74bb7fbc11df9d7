/// <summary>
/// Describes an Azure location as host, protocol, drive part and item path, and builds request
/// paths by joining the drive part's path with the item path's resolved form. Parent navigation
/// keeps host, protocol and drive part and shortens only the item path. Custom serialization writes
/// the drive part under one of two keys chosen by its runtime type, and the deserializing
/// constructor reads them back in the same order.
/// </summary>
[System.Serializable]
internal sealed class AzureItemPath : GalrozaOne.Azure.Services.IAzurePath, System.Runtime.Serialization.ISerializable
{
    private readonly GalrozaOne.Azure.Services.AzurePathDrivePart drivePart;
    private readonly ItemPath itemPath;
    private readonly string host;
    private readonly string protocol;
    /// <summary>
    /// Sets only host and protocol; drivePart and itemPath stay null.
    /// </summary>
    protected AzureItemPath(string host, string protocol)
    {
        this.host = host;
        this.protocol = protocol;
    }

    public AzureItemPath(string host, string protocol, GalrozaOne.Azure.Services.AzurePathDrivePart drivePart, ItemPath itemPath)
    {
        this.host = host;
        this.protocol = protocol;
        this.drivePart = drivePart;
        this.itemPath = itemPath;
    }

    protected AzureItemPath(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        host = GalrozaOne.Serialization.SerializationInfoExtensions.GetValue<string>(info, "Host");
        protocol = GalrozaOne.Serialization.SerializationInfoExtensions.GetValue<string>(info, "Protocol");
        DrivePart resourceDrivePart;
        // The resource key is checked first, then the direct key; if neither is present drivePart
        // stays null.
        if (GalrozaOne.Serialization.SerializationInfoExtensions.TryGetValue<DrivePart>(info, "AzurePathResourceDrivePart", out resourceDrivePart))
        {
            drivePart = resourceDrivePart;
        }
        else
        {
            DirectDrivePart directDrivePart;
            if (GalrozaOne.Serialization.SerializationInfoExtensions.TryGetValue<DirectDrivePart>(info, "AzurePathDirectDrivePart", out directDrivePart))
            {
                drivePart = directDrivePart;
            }
        }

        itemPath = GalrozaOne.Serialization.SerializationInfoExtensions.GetValue<ItemPath>(info, "AzurePathDriveItemPart");
    }

    public GalrozaOne.Azure.Services.AzurePathDrivePart DrivePart
    {
        get
        {
            return drivePart;
        }
    }

    public string Host
    {
        get
        {
            return host;
        }
    }

    public string Protocol
    {
        get
        {
            return protocol;
        }
    }

    public string Name
    {
        get
        {
            // The last path segment, or null for an empty segment list (the root); segments
            // ["Docs","a.txt"] give "a.txt".
            return System.Linq.Enumerable.LastOrDefault<string>(itemPath.GetPathSegments());
        }
    }

    private string GetDefaultDriveItemPath()
    {
        return GetDriveItemPath(null);
    }

    public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        GalrozaOne.Serialization.SerializationInfoExtensions.AddValue2<string>(info, "Host", Host);
        GalrozaOne.Serialization.SerializationInfoExtensions.AddValue2<string>(info, "Protocol", Protocol);
        // A drive part of any other runtime type matches neither check and is not written, so it
        // comes back null after deserialization.
        DrivePart resourceDrivePart = drivePart as DrivePart;
        if (resourceDrivePart != null)
        {
            GalrozaOne.Serialization.SerializationInfoExtensions.AddValue2<DrivePart>(info, "AzurePathResourceDrivePart", resourceDrivePart);
        }

        DirectDrivePart directDrivePart = drivePart as DirectDrivePart;
        if (directDrivePart != null)
        {
            GalrozaOne.Serialization.SerializationInfoExtensions.AddValue2<DirectDrivePart>(info, "AzurePathDirectDrivePart", directDrivePart);
        }

        GalrozaOne.Serialization.SerializationInfoExtensions.AddValue2<ItemPath>(info, "AzurePathDriveItemPart", itemPath);
    }

    public GalrozaOne.Azure.Services.IAzurePath GetParentItemOrDrive()
    {
        // At the root, with no segments, there is no parent and null is returned; otherwise the
        // parent drops the last segment and loses the item ID.
        ItemPath parent = itemPath.GetParent();
        if (parent == null)
        {
            return null;
        }
        return new AzureItemPath(Host, Protocol, DrivePart, parent);
    }

    public string GetResourcePath(string subPath = null)
    {
        // Fully delegated to the drive part; with a DirectDrivePart this throws
        // InvalidOperationException.
        return DrivePart.GetPath(subPath);
    }

    public string GetDriveItemPath(string subPath = null)
    {
        // With DrivePath "drives/abc" and segments ["Docs"] with no ID, a sub-path of "a.txt"
        // gives "drives/abc/root:/Docs:/a.txt".
        return DrivePart.DrivePath + "/" + itemPath.ResolvePath(subPath);
    }
}
