using GalrozaOne.Annotations;
using GalrozaOne.MrAdvice.Annotation;

namespace GalrozaOne.Backup.Api {
    /// <summary>
    /// CoreApi version for agent
    /// </summary>
    [DynamicHandle]
    public interface IAgentCoreVersionApi9 {
        /// <summary>
        /// Gets the API level.
        /// </summary>
        [WebGet(UriTemplate = "/api/level")]
        [WebAuthentication(RequiresAuthentication = false)]
        public string GetLegacyApiLevel();

        /// <summary>
        /// Gets the API level.
        /// </summary>
        [WebGet(UriTemplate = "/c9/api/level")]
        [WebAuthentication(RequiresAuthentication = false)]
        string GetApiLevel();
    }
}
