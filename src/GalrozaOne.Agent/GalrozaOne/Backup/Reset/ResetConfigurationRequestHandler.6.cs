/*
 * Answers only requests for "/reset", returning the embedded index.html with placeholders filled
 * from the values PostDone returns for that request. UnconfigureDevice removes the agent's
 * configuration file and then reloads the held configuration. Pages are read from resources beside
 * PagesRoot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

// ReSharper disable AccessToDisposedClosure

namespace GalrozaOne.Backup.Reset
{
    /// <summary>
    /// Agent web request handler
    /// </summary>
    /// <seealso cref="GalrozaOne.Http.IHttpRequestHandler" />
    public partial class ResetConfigurationRequestHandler : IHttpRequestHandler, IDisposable, IAutoDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResetConfigurationRequestHandler"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public ResetConfigurationRequestHandler(AgentConfiguration configuration)
        {
            Configuration = configuration;
        }

        private AgentConfiguration Configuration { get; set; }

        void IAutoDisposable.LightDispose(bool disposing)
        {
        }

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="context"></param>
        /// <returns></returns>
        public HttpResponse? ProcessRequest(HttpRequest httpRequest, HttpRequestContext context)
        {
            // not under a folder name? not our job!
            if (httpRequest.AbsolutePath != "/reset")
                return null;

            // PostDone runs before the page is built because arguments are evaluated first, so any
            // work it does happens before the response exists.
            return GetPageResponse(httpRequest, "index.html", PostDone(httpRequest));
        }

        private void UnconfigureDevice()
        {
            var configurationPath = AgentFileConfigurationAccessorSource.GetConfigurationPath();
            UnifiedFileSystem9.Local.TryDelete(configurationPath);
            // Reloads after the delete so the held configuration is re-read once the file is gone,
            // rather than keeping the values it had in memory.
            Configuration.Reload();
        }

        private HttpResponse GetPageResponse(HttpRequest httpRequest, string pageName, Dictionary<string, object?>? replacements)
        {
            var response = new HttpResponse(HttpStatusCode.OK, httpRequest.HttpVersion);
            // Pages ending in ".html" are decoded as text, passed through the substitution, and
            // encoded again as UTF-8; any other name is written as its raw resource bytes.
            response.ContentStream.Write(pageName.EndsWith(".html")
                ? Encoding.UTF8.GetBytes(SubstituteVariablesInAnHtmlPage(GetPageText(pageName, null), replacements))
                : GetPageResource(pageName));
            response.SetContentTypeFromFileName(pageName);
            return response;
        }

        private static string GetPageText(string page, Func<string, string>? translation)
        {
            var content = string.Empty;
            // GetPageResponse passes a null translation, so in that path the text is returned
            // exactly as read.
            using var stringReader = new StreamReader(new MemoryStream(GetPageResource(page)));
            content = stringReader.ReadToEnd();
            if (translation != null)
                content = translation(content);
            return content;
        }

        private static byte[] GetPageResource(string name)
        {
            // Falls back to the same name with "s." prepended when the plain name has no resource;
            // the null-forgiving operator means a missing fallback is not checked here.
            return typeof(PagesRoot).GetSiblingResourceBytes(name) ?? typeof(PagesRoot).GetSiblingResourceBytes("s." + name)!;
        }
    }
}
