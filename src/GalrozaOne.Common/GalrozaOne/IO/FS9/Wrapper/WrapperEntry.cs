/*
 * Stores an outer entry path together with the inner path it maps to and the group of the wrapper
 * that created it. A wrapper accepts the entry only if its own group equals that group.
 */
using System;
using System.Runtime.Serialization;

namespace GalrozaOne.IO.FS9.Wrapper;

[DataContract]
[Serializable]
public class WrapperEntry(EntryPath innerEntryPath, EntryPath path, WrapperFileSystem9 ownerInstance) : EntryPath(path)
{
    [DataMember]
    public EntryPath InnerEntryPath { get; init; } = innerEntryPath;

    [DataMember]
    public string Group { get; init; } = ownerInstance?.WrapperEntryGroup;

    public virtual bool IsAllowed(WrapperFileSystem9 instance)
    {
        return instance.WrapperEntryGroup == Group;
    }

    public override bool IsSerializable
    {
        get
        {
            if (!base.IsSerializable)
                return false;
            // The entry counts as serializable only when both the outer path and the inner path
            // are.
            return InnerEntryPath.IsSerializable;
        }
    }
}
