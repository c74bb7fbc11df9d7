/*
 * Serves the reset page and performs a configuration reset. ProcessRequest answers only the
 * "/reset" path and builds the page from resources bundled beside PagesRoot. HTML resources are
 * decoded as text and filled with the current account's request variables before being written.
 * HandleReset deletes the configuration file and then reloads the configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;
using GalrozaOne.Core.Utility;
using System.Text;
using System.Collections.Generic;

namespace GalrozaOne.Backup.Reset;
public partial class ResetConfigurationRequestHandler : IHttpRequestHandler, IDisposable, IAutoDisposable
{
    public ResetConfigurationRequestHandler(AgentConfiguration configuration)
    {
        Configuration = configuration;
    }

    private AgentConfiguration Configuration { get; set; }

    void IAutoDisposable.LightDispose(bool light)
    {
    }

    public HttpResponse? ProcessRequest(HttpRequest httpRequest, HttpRequestContext context)
    {
        // Any other path yields null instead of a response.
        if (httpRequest.AbsolutePath != "/reset") return null;
        return SendResource(httpRequest, "index.html", GetCurrentAccountRequestVariables(httpRequest));
    }

    private void HandleReset()
    {
        var cp = AgentFileConfigurationAccessorSource.GetConfigurationPath();
        // The delete runs before Reload(false), so the reload reads the state without that file.
        UnifiedFileSystem9.Local.TryDelete(cp);
        Configuration.Reload(false);
    }

    private HttpResponse SendResource(HttpRequest httpRequest, string name, Dictionary<string, object>? variables)
    {
        var response = new HttpResponse(HttpStatusCode.OK, httpRequest.HttpVersion);
        // Names ending in .html are read as text, passed through ApplyVariables and encoded back
        // as UTF-8; any other resource is written as its raw bytes.
        response.ContentStream.Write(name.EndsWith(".html") ? Encoding.UTF8.GetBytes(ApplyVariables(GetPreProcessedResource(name, null), variables)) : GetResource(name));
        response.SetContentTypeFromFileName(name);
        return response;
    }

    private static string GetPreProcessedResource(string name, Func<string, string>? func)
    {
        // With a null func the text comes back unchanged, and SendResource always passes null.
        string result;
        // open a stream reader from the correct source
        using (var sr = new StreamReader(new MemoryStream(GetResource(name))))
        {
            // read the entire content as text
            var resourceContent = sr.ReadToEnd();
            // call the processor
            result = func is null ? resourceContent : func(resourceContent);
        }
        return result;
    }

    private static byte[] GetResource(string resourcePathName)
    {
        // If the plain name yields null, the same name with an "s." prefix is tried.
        return typeof(PagesRoot).GetSiblingResourceBytes(resourcePathName) ?? typeof(PagesRoot).GetSiblingResourceBytes("s." + resourcePathName)!;
    }
}
