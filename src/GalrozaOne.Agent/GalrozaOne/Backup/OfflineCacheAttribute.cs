namespace GalrozaOne.Backup
{
    /// <summary>
    /// Marks a REST method whose responses a client may keep for offline use, but must revalidate on each request
    /// (the session handler answers them with a zero max-age).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class OfflineCacheAttribute : Attribute
    {
    }
}
