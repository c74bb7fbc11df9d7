namespace GalrozaOne.Configuration
{
    /// <summary>
    ///     Commodity class to provide the service name
    /// </summary>
    public static class Service
    {
        /// <summary>
        /// The service name (as is, if installed as a service)
        /// </summary>
        public const string Name = "arxone-backup";

        /// <summary>
        /// Default port used when no other engine port is configured.
        /// </summary>
        public const int DefaultEngineHttpPort = 10060;

        /// <summary>
        /// All acceptable names - for runner, and Windows service name acceptable service name is the first, and newer service is later (GalrozaOne.Engine)
        /// </summary>
        public static readonly string[] AllNames = new string[] { Name, "GalrozaOne.Engine" };
        /// <summary>
        /// Names are joined with '/', so no name may contain '/', or GetAllNames would split it
        /// apart.
        /// </summary>
        public static readonly string AllNamesSingle = string.Join("/", AllNames);

        /// <summary>
        /// This reverses AllNamesSingle. The input must be non-null.
        /// </summary>
        public static string[] GetAllNames(string allNamesSingle) => allNamesSingle.Split('/');
    }
}
