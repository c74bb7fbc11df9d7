namespace GalrozaOne.AzureFileSystem.Services
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Base class for Graph services: lists read page after page
    /// </summary>
    public abstract partial class GraphService
    {
        /// <summary>
        /// Gets all values of a list, following its next links; pages are read as they are enumerated.
        /// </summary>
        /// <param name="requestUrl">The request URL.</param>
        /// <param name="chunkSize">Items asked for per page (0: the server's page size).</param>
        protected IEnumerable<TValue> QueryValues<TValue>(string requestUrl, int chunkSize = 0)
            => Query<TValue>(requestUrl, chunkSize).SelectMany(values => values);
    }
}
