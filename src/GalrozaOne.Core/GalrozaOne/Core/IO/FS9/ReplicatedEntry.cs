/*
 * Pairs an outer entry path with its matching path on another server's file system, and keeps that
 * server, that file system and an optional parent entry so callers can reach the inner side and
 * walk upward.
 */
using System;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.IO.FS9;
using GalrozaOne.Serialization;

namespace GalrozaOne.Core.IO.FS9
{
  [NotSerializable]
  public class ReplicatedEntry : EntryPath
  {
    private readonly ReplicatedEntry _parent;
    private readonly EntryPath _crossingPath;
    private readonly IFileSystem9 _innerFileSystem;
    private readonly ServerNode _innerServer;

    public ReplicatedEntry(EntryPath outerPath, EntryPath innerPath, ServerNode innerServer, IFileSystem9 innerFileSystem, ReplicatedEntry parent = null) : base(outerPath)
    {
      _innerServer = innerServer;
      _parent = parent;
      _innerFileSystem = innerFileSystem;
      _crossingPath = innerPath;
    }

    public IFileSystem9 InnerFileSystem
    {
      get { return _innerFileSystem; }
    }
    public ServerNode InnerServer {
      get { return _innerServer; }
    }

    public EntryPath GetInnerPath(ServerNode requestingServer)
    {
      // Only the inner server gets the stored path instance itself; any other requester receives a
      // shallow clone.
      if (requestingServer.Equals(InnerServer))
        return _crossingPath;
      return _crossingPath.ShallowClone();
    }

    public override EntryPath GetParent()
    {
      // With no parent given, the parent comes from the outer path.
      return _parent ?? base.GetParent();
    }
  }
}
