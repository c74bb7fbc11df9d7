using GalrozaOne.Annotations;
using GalrozaOne.MrAdvice.Annotation;

namespace GalrozaOne.Core
{
    /// <summary>
    /// Core version
    /// </summary>
    [DynamicHandle]
    public interface IAgentCoreVersionApi9
    {
        /// <summary>
        /// Gets the legacy API level.
        /// </summary>
        /// <returns>The API level.</returns>
        [WebGet(UriTemplate = "/api/level")]
        [WebAuthentication(RequiresAuthentication = false)]
        string GetLegacyApiLevel();

        /// <summary>
        /// Gets the API level.
        /// </summary>
        /// <returns>The API level.</returns>
        [WebGet(UriTemplate = "/c9/api/level")]
        [WebAuthentication(RequiresAuthentication = false)]
        string GetApiLevel();
    }
}
