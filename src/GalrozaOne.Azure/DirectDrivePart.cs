/// <summary>
/// A drive part that names a drive directly by its ID, giving the path "drives/{id}". It serializes
/// the ID alone under the key "ID". It cannot build resource paths.
/// </summary>
[System.Serializable]
internal sealed class DirectDrivePart : GalrozaOne.Azure.Services.AzurePathDrivePart, System.Runtime.Serialization.ISerializable
{
    private readonly string driveId;
    public DirectDrivePart(string driveId)
    {
        this.driveId = driveId;
    }

    private DirectDrivePart(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        driveId = GalrozaOne.Serialization.SerializationInfoExtensions.GetValue<string>(info, "ID");
    }

    public string GetDriveId()
    {
        return driveId;
    }

    public override string DrivePath
    {
        get
        {
            // An ID of "abc" gives "drives/abc", which AzureItemPath then joins with the item
            // path.
            return "drives/" + GetDriveId();
        }
    }

    public override string GetPath(string subPath)
    {
        // Always throws, so AzureItemPath.GetResourcePath fails for this kind of drive part.
        throw new System.InvalidOperationException();
    }

    public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        GalrozaOne.Serialization.SerializationInfoExtensions.AddValue2<string>(info, "ID", GetDriveId());
    }
}
