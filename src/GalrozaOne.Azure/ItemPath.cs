/// <summary>
/// Locates a drive item by its path segments and an optional item ID. ResolvePath uses the
/// "items/{id}" form when an ID is present and the "root" path form otherwise. GetParent shortens
/// the segments and drops the ID, so parents always resolve by path.
/// </summary>
[System.Serializable]
internal sealed class ItemPath : System.Runtime.Serialization.ISerializable
{
    private readonly string[] pathSegments;
    private readonly string itemId;
    public ItemPath(System.Collections.Generic.IEnumerable<string> pathSegments, string itemId)
    {
        // ToArray copies the sequence, so later changes to the source do not affect this path.
        this.pathSegments = System.Linq.Enumerable.ToArray<string>(pathSegments);
        this.itemId = itemId;
    }

    private ItemPath(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        pathSegments = GalrozaOne.Serialization.SerializationInfoExtensions.GetValue<string[]>(info, "Path");
        itemId = GalrozaOne.Serialization.SerializationInfoExtensions.GetValue<string>(info, "ID");
    }

    public string[] GetPathSegments()
    {
        // Returns the stored array itself; changing it changes this path.
        return pathSegments;
    }

    public string GetItemId()
    {
        return itemId;
    }

    public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        GalrozaOne.Serialization.SerializationInfoExtensions.AddValue2<string[]>(info, "Path", GetPathSegments());
        GalrozaOne.Serialization.SerializationInfoExtensions.AddValue2<string>(info, "ID", GetItemId());
    }

    public ItemPath GetParent()
    {
        if (GetPathSegments().Length == 0)
        {
            return null;
        }
        // Segments ["a","b"] give a parent ["a"] with no ID.
        return new ItemPath(System.Linq.Enumerable.Take<string>(GetPathSegments(), GetPathSegments().Length - 1), null);
    }

    private static string AppendIfAny(string basePath, string separator, string subPath)
    {
        // A null or empty sub-path leaves the base path unchanged.
        if (GalrozaOne.Utility.StringExtensions.IsNullOrEmpty(subPath))
        {
            return basePath;
        }
        return basePath + separator + subPath;
    }

    public string GetRootedPath(string subPath)
    {
        if (GetPathSegments().Length == 0)
        {
            // With no segments, sub-path "a.txt" gives "root/a.txt"; with segments ["Docs"] it
            // gives "root:/Docs:/a.txt".
            return AppendIfAny("root", "/", subPath);
        }
        return AppendIfAny("root:/" + string.Join("/", GetPathSegments()), ":/", subPath);
    }

    public string GetItemsPath(string subPath)
    {
        // ID "42" with sub-path "children" gives "items/42/children".
        return AppendIfAny("items/" + GetItemId(), "/", subPath);
    }

    public string ResolvePath(string subPath)
    {
        // An item ID takes precedence over the segments.
        if (GetItemId() == null)
        {
            return GetRootedPath(subPath);
        }
        return GetItemsPath(subPath);
    }
}
