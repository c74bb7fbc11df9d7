using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Server.Objects;
using System.ComponentModel;
using GalrozaOne.Core.Objects.Configuration;

namespace GalrozaOne.Server
{
    /// <summary>
    /// Reporting API.
    /// </summary>
    [WebNamespace("/s9/report")]
    [ApiEntitlement("Report")]
    [DynamicHandle]
    public interface IReportPrilanixApi9
    {
        /// <summary>
        /// Sends a session report.
        /// </summary>
        /// <param name="sessionReport">The session report.</param>
        [Description("Sends a session report")]
        [WebInvoke(UriTemplate = "/s9/report/session", Method = "PUT")]
        void SendSessionReport(SessionReport sessionReport);

        /// <summary>
        /// Gets supervision report configuration
        /// </summary>
        /// <returns></returns>
        [Description("Get supervision report")]
        [WebGet(UriTemplate = "/s9/{account}//report/configuration")]
        [ApiLevel(MinimumVersion = "10.7")]
        SupervisionReportConfiguration GetSupervisionReportConfiguration([MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Sets supervision report
        /// </summary>
        /// <param name="supervisionReportConfiguration"></param>
        /// <returns></returns>
        [Description("Set supervision report")]
        [WebInvoke(UriTemplate = "/s9/{account}//report/configuration", Method = "PUT")]
        [ApiLevel(MinimumVersion = "10.7")]
        void SetSupervisionReportConfiguration(SupervisionReportConfiguration supervisionReportConfiguration, [MessageParameter(Name = "account")] AccountName account = null);
    }
}
