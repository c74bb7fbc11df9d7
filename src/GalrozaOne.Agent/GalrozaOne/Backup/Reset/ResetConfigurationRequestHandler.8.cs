using GalrozaOne.Agent.Configuration;
using GalrozaOne.Common;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;

namespace GalrozaOne.Backup.Reset
{
    public partial class ResetConfigurationRequestHandler : IHttpRequestHandler
    {
        public ResetConfigurationRequestHandler(AgentConfiguration configuration)
        {
            Configuration = configuration;
        }

        private AgentConfiguration Configuration { get; set; }

        void IAutoDisposable.LightDispose(bool disposing)
        {

        }

        public HttpResponse ProcessRequest(HttpRequest httpRequest, HttpRequestContext context)
        {
            // Only the exact path "/reset" is served here. Returning null for any other path
            // leaves the request to other handlers.
            if (httpRequest.AbsolutePath != "/reset")
                return null;

            return ProcessSPARequest(httpRequest, "index.html", ParseContext(httpRequest));
        }

        private void ResetConfig()
        {
            var filePath = AgentFileConfigurationAccessorSource.GetConfigurationPath();
            UnifiedFileSystem9.Local.TryDelete(filePath);
            ((AgentBootConfiguration)Configuration).Reload(false);

        }

        private HttpResponse ProcessSPARequest(HttpRequest httpRequest, string fileName, Dictionary<string, object> context)
        {
            var httpResponse = new HttpResponse(HttpStatusCode.OK, httpRequest.HttpVersion);

            httpResponse.ContentStream.Write((fileName.EndsWith(".html")
                 ? Encoding.UTF8.GetBytes(ApplyContext(ProcessFile(fileName, null), context))
                 : ReadFile(fileName)));

            httpResponse.SetContentTypeFromFileName(fileName);
            return httpResponse;
        }

        private static string ProcessFile(string path, Func<string, string> process)
        {
            string text;
            using (var streamReader = new StreamReader(new MemoryStream(ReadFile(path))))
            {
                text = streamReader.ReadToEnd();
                return process == null ? text : process(text);
            }
        }

        private static byte[] ReadFile(string fileName)
        {
            return typeof(PagesRoot).GetSiblingResourceBytes(fileName)
                   ?? typeof(PagesRoot).GetSiblingResourceBytes("s." + fileName);
        }
    }
}
