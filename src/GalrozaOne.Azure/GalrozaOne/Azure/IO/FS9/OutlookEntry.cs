using System;
using System.IO;
using System.Runtime.Serialization;
using GalrozaOne.IO.FS9;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Azure.IO.FS9;

/// <summary>
/// Outlook entry, as implemented by Outlook
/// </summary>
/// <seealso cref="GalrozaOne.IO.FS9.ParentedEntryPath" />
[Serializable]
[DataContract(Name = "OutlookEntry", Namespace = "GalrozaOne.Common.Azure")]
public class OutlookEntry : ParentedEntryPath
{
  private readonly string _messageID;
  private readonly string _folderID;
  /// <summary>
  /// Cached parse of Name, built on first read of MessageName; not serialized, so it is rebuilt
  /// after deserialization.
  /// </summary>
  private OutlookEntryName _messageName;
  private readonly DateTime _version;
  private readonly long? _size;

  /// <summary>
  /// Initializes a new instance of the <see cref="OutlookEntry"/> class.
  /// </summary>
  /// <param name="parent">The parent.</param>
  /// <param name="name">The name.</param>
  /// <param name="version">The version.</param>
  /// <param name="size">The size.</param>
  /// <param name="folderID">The folder identifier.</param>
  /// <param name="messageID">The message identifier.</param>
  public OutlookEntry(EntryPath parent, string name, DateTime version, long? size, string folderID, string messageID)
      : base(parent, name)
  {
    _version = version;
    _size = size;
    _folderID = folderID;
    _messageID = messageID;
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="OutlookEntry"/> class.
  /// </summary>
  /// <param name="info">The serialization info.</param>
  /// <param name="context">The serialization context.</param>
  protected OutlookEntry(SerializationInfo info, StreamingContext context)
      : base(info, context)
  {
    // Keys must match the ones written in GetObjectData, or deserialization cannot find the
    // values.
    _messageID = info.GetValue<string>("MessageID");
    _folderID = info.GetValue<string>("FolderID");
    _version = info.GetValue<DateTime>("Version");
    _size = info.GetValue<long?>("Size");
  }

  /// <summary>
  /// Gets the UserID of that entry
  /// </summary>
  public string UserID => Length < 3 ? null : this[2];

  /// <summary>
  /// Gets the message identifier.
  /// </summary>
  /// <value>The message identifier (null if not a message).</value>
  public string MessageID => _messageID;

  /// <summary>
  /// Gets the folder identifier.
  /// </summary>
  /// <value>The folder identifier (null if not a folder).</value>
  public string FolderID => _folderID;

  /// <summary>
  /// Gets the message name, decoded from FileName
  /// </summary>
  public OutlookEntryName MessageName => _messageName ?? (_messageName = new OutlookEntryName(Name));

  /// <summary>
  /// Gets the version.
  /// </summary>
  public DateTime Version => _version;

  /// <summary>
  /// Gets the size.
  /// </summary>
  public long? Size => _size;

  /// <summary>
  /// Gets the attributes.
  /// </summary>
  /// <value>The attributes.</value>
  public FileAttributes Attributes
  {
    get
    {
      // MessageID is checked first, so an entry carrying both identifiers is reported as a file.
      if (MessageID != null)
        return FileAttributes.None;
      if (FolderID != null)
        return FileAttributes.Directory;
      // Neither identifier set: a directory that is also flagged as a reparse point.
      return FileAttributes.Directory | FileAttributes.ReparsePoint;
    }
  }

  /// <summary>
  /// Gets a value indicating whether this instance is directory.
  /// </summary>
  /// <value><c>true</c> if this instance is directory; otherwise, <c>false</c>.</value>
  public bool IsDirectory => Attributes.HasAny(FileAttributes.Directory);

  /// <inheritdoc />
  public override void GetObjectData(SerializationInfo info, StreamingContext context)
  {
    // Base data is written first so the base constructor can read it back before these values.
    base.GetObjectData(info, context);
    info.AddValue2("MessageID", MessageID);
    info.AddValue2("FolderID", FolderID);
    info.AddValue2("Version", Version);
    info.AddValue2("Size", Size);
  }
}
