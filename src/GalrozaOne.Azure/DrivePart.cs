/*
 * Holds a drive's type, id and name and builds request paths of the form type/id/sub, or
 * type/name/sub when the id is null. GetObjectData writes the three values under the keys Type, ID
 * and Name, and the protected constructor reads them back under the same keys, so the two must
 * stay in step.
 */
using System;
using System.Runtime.Serialization;
using GalrozaOne.Azure.Services;
using GalrozaOne.Serialization;

[Serializable]
sealed class DrivePart : AzurePathDrivePart, ISerializable
{
    private readonly string _type;
    private readonly string _id;
    private readonly string _name;

    public DrivePart(string type, string id, string name)
    {
        _type = type;
        _id = id;
        _name = name;
    }

    protected DrivePart(SerializationInfo info, StreamingContext context)
    {
        _type = info.GetValue<string>("Type");
        _id = info.GetValue<string>("ID");
        _name = info.GetValue<string>("Name");
    }

    public string GetTypeName() => _type;

    public string GetId() => _id;

    public string GetName() => _name;

    /// <summary>
    /// For type users and id 42 this gives users/42/drive.
    /// </summary>
    public override string DrivePath => GetPath("drive");

    private static string Combine(string path, string subPath)
    {
        // A null subPath returns the base path unchanged, so GetPath(null) yields only type/id.
        if (subPath == null)
            return path;
        return path + "/" + subPath;
    }

    public override string GetPath(string subPath)
    {
        // The name stands in for the id only when the id is null.
        if (GetId() == null)
            return Combine(GetTypeName() + "/" + GetName(), subPath);
        return Combine(GetTypeName() + "/" + GetId(), subPath);
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue2("Type", GetTypeName());
        info.AddValue2("ID", GetId());
        info.AddValue2("Name", GetName());
    }
}
