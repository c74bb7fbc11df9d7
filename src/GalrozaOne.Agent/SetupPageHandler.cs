/*
 * Serves the agent's setup page over HTTP from embedded resources. A request for "/setup" renders
 * the index.html template with localized labels and the outcome of any submitted sign-in form.
 * Paths under "/s/" return the named resource as is, and any other path gets null. A posted
 * username and password are tried with each account-name formatter in turn, and the first one that
 * passes the account check and sets up the account configures the agent. The shared
 * AgentConfiguration decides whether the form is shown and is updated when setup succeeds.
 */
#region

using System.Diagnostics;
using System.Net;
using HttpUtility = System.Web.HttpUtility;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Aspect;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Backup.Setup;
using GalrozaOne.Backup.Utility;
using GalrozaOne.Http;
using GalrozaOne.Localization;
using GalrozaOne.Log;
using GalrozaOne.Utility;

#endregion

[LightDispose]
internal sealed class SetupPageHandler : IHttpRequestHandler, GalrozaOne.IAutoDisposable
{
    /// <summary>
    /// Read on each request through IsAccountConfigured and changed by TrySetupAccountWithPassword,
    /// so one page load can both configure the agent and show the result.
    /// </summary>
    private AgentConfiguration _configuration;

    public SetupPageHandler(AgentConfiguration configuration)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// Nothing is held that needs releasing; Dispose goes through DisposeSurrogate.
    /// </summary>
    void GalrozaOne.IAutoDisposable.LightDispose(bool disposing)
    {
    }

    public HttpResponse? ProcessRequest(HttpRequest request, HttpRequestContext context)
    {
        // Only this exact path builds the form-processing dictionary; resource requests never
        // touch the configuration.
        if (request.AbsolutePath == "/setup")
            return GetHttpResponse(request, "index.html", GetHttpResponseDictionary(request));
        if (!request.AbsolutePath.StartsWith("/s/"))
            return null;
        // Drops the three-character prefix, so "/s/app.css" looks up "app.css".
        return GetHttpResponse(request, request.AbsolutePath[3..]);
    }

    private Dictionary<string, object?> GetHttpResponseDictionary(HttpRequest request)
    {
        // Starts true while unconfigured and is cleared only by a successful account setup; it
        // picks the error or success style below.
        var haveToSubmitAccount = !_configuration.IsAccountConfigured;
        var resultMessage = _configuration.IsAccountConfigured ? LocalizedResource.GetLocalizedString(() => SetupPageLocales.AgentAlreadyConfigure) : "";
        // The body is read only while no account is configured; once configured, posted data is
        // ignored.
        if (!_configuration.IsAccountConfigured && request.ContentStream != null)
        {
            var stopwatch = Stopwatch.StartNew();
            Log9.WriteDebug("Checking account");
            using var streamReader = new StreamReader(request.ContentStream, System.Text.Encoding.UTF8);
            // The body is parsed as URL-encoded form fields.
            var values = HttpUtility.ParseQueryString(streamReader.ReadToEnd());
            var userName = values["username"];
            var password = values["password"];
            // If either field is missing or empty, no formatter is tried and the incorrect-login
            // message is returned.
            resultMessage = !userName.IsNullOrEmpty() && !password.IsNullOrEmpty()
                ? CheckAccountAndUpdateConfiguration(userName, password, stopwatch, ref haveToSubmitAccount)
                : LocalizedResource.GetLocalizedString(() => SetupPageLocales.IncorrectLogin);
        }

        return new Dictionary<string, object?>
        {
            ["ResultMessage"] = resultMessage ?? string.Empty,
            ["ResultClass"] = resultMessage.IsNullOrEmpty() ? null : haveToSubmitAccount ? "error-msg" : "success-msg",
            ["HideForm"] = _configuration.IsAccountConfigured ? "hidden" : "",
            // the reset page's button to this page (the page is shared)
            ["ResultMessageButton"] = "",
            ["HideConfigureButton"] = "hidden",
        };
    }

    private string? CheckAccountAndUpdateConfiguration(string userName, string password, Stopwatch stopwatch, ref bool haveToSubmitAccount)
    {
        // Stays as the result unless some formatter both checks and sets up the account.
        var resultMessage = LocalizedResource.GetLocalizedString(() => SetupPageLocales.IncorrectLogin);
        foreach (var formatter in AccountNameFormatter.AllFormatters)
        {
            var accountName = formatter.TryParse(userName);
            // A null means this formatter cannot read the user name, so the next one is tried.
            if (accountName == null)
                continue;
            Log9.WriteDebug($"Checking account {accountName}");
            // Setup runs only after the check returns OK; if setup fails, the loop goes on to the
            // next formatter.
            if (accountName.CheckAccount(password, _configuration) == AccountCheckResult.OK &&
                _configuration.TrySetupAccountWithPassword(accountName, password))
            {
                stopwatch.WriteDebugPerformance($"Account OK");
                resultMessage = LocalizedResource.GetLocalizedString(() => SetupPageLocales.AgentConfigure);
                haveToSubmitAccount = false;
                // The first formatter that succeeds wins, and later ones are not tried.
                break;
            }
        }

        return resultMessage;
    }

    private HttpResponse GetHttpResponse(HttpRequest request, string path, Dictionary<string, object?>? values = null)
    {
        var result = new HttpResponse(HttpStatusCode.OK, request.HttpVersion);
        var encoding = System.Text.Encoding.UTF8;
        var stream = result.ContentStream;
        // HTML is read as text, filled with localized values and encoded as UTF-8; every other
        // file is sent as raw bytes. The status is OK in both cases.
        var content = path.EndsWith(".html")
            ? encoding.GetBytes(GetLocalized(ReadResourceText(path), values))
            : GetResourceBytes(path);
        stream.Write(content);
        result.SetContentTypeFromFileName(path);
        return result;
    }

    private static string ReadResourceText(string path, Func<string, string>? localization = null)
    {
        using var reader = new StreamReader(new MemoryStream(GetResourceBytes(path)));
        var value = reader.ReadToEnd();
        return localization == null ? value : localization(value);
    }

    /// <summary>
    /// Looks up the name as given first, then with an "s." prefix.
    /// </summary>
    private static byte[] GetResourceBytes(string path) => typeof(PagesRoot).GetSiblingResourceBytes(path) ??
                                                           typeof(PagesRoot).GetSiblingResourceBytes("s." + path)!;

    private string GetLocalized(string setupPageResult, Dictionary<string, object?>? dictionary)
    {
        // Built-in labels come first; the caller's values are added on top before the template is
        // filled.
        var defaultDictionary = new Dictionary<string, object?>
        {
            ["Title"] = LocalizedResource.GetLocalizedString(() => SetupPageLocales.Title),
            ["AccountLabel"] = LocalizedResource.GetLocalizedString(() => SetupPageLocales.AccountLabel),
            ["PasswordLabel"] = LocalizedResource.GetLocalizedString(() => SetupPageLocales.PasswordLabel),
            ["SubmitLabel"] = LocalizedResource.GetLocalizedString(() => SetupPageLocales.SubmitLabel),
        };
        if (dictionary != null)
            defaultDictionary.AddRange(dictionary);
        return String2.Format(setupPageResult, defaultDictionary);
    }

    public void Dispose()
    {
        LightDispose.DisposeSurrogate(this);
    }
}
