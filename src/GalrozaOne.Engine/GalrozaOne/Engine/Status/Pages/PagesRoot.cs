namespace GalrozaOne.Engine.Status.Pages
{
    /// <summary>
    /// Marks where the status pages and their assets are embedded: each is a resource beside this type.
    /// </summary>
    public static class PagesRoot
    {
    }
}
