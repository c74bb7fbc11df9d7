/// <summary>
/// Holds a name, a path, a marked flag and a version list, all set and read through plain get/set
/// methods. The version list is created once and handed out directly, so callers fill it in place.
/// HasNoVersions is true only when the path is null and the list is empty, so setting a path makes
/// it false even with no versions.
/// </summary>
internal sealed class FragmentEntry2
{
  private string? name;
  private GalrozaOne.IO.FS9.EntryPath? path;
  private bool marked;
  private readonly System.Collections.Generic.IList<GalrozaOne.Backup.Storage.IO.FS9.Fragment.FragmentEntryVersionInformation> versions = new System.Collections.Generic.List<GalrozaOne.Backup.Storage.IO.FS9.Fragment.FragmentEntryVersionInformation>();
  public FragmentEntry2()
  {
  }
  public string? GetName()
  {
    return name;
  }
  public void SetName(string? value)
  {
    name = value;
  }
  public GalrozaOne.IO.FS9.EntryPath? GetPath()
  {
    return path;
  }
  public void SetPath(GalrozaOne.IO.FS9.EntryPath? value)
  {
    path = value;
  }
  public bool GetMarked()
  {
    return marked;
  }
  public void SetMarked(bool value)
  {
    marked = value;
  }
  public System.Collections.Generic.IList<GalrozaOne.Backup.Storage.IO.FS9.Fragment.FragmentEntryVersionInformation> GetVersions()
  {
    return versions;
  }
  public bool HasNoVersions()
  {
    return GetPath() is null && GetVersions().Count == 0;
  }
}
