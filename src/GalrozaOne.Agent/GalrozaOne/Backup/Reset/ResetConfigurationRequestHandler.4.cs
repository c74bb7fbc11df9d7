using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Text;
using HttpUtility = System.Web.HttpUtility;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Backup.Setup;
using GalrozaOne.Backup.Utility;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Http;
using GalrozaOne.Http.IO.ContentStream;
using GalrozaOne.IO.FS9;
using GalrozaOne.Localization;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Reset;

/// <summary>
/// A <see cref="IHttpRequestHandler"/> that receives a reset-configuration request.
/// </summary>
public class ResetConfigurationRequestHandler : IHttpRequestHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ResetConfigurationRequestHandler"/> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    public ResetConfigurationRequestHandler(AgentConfiguration configuration)
    {
        Configuration = configuration;
    }

    /// <summary>
    /// Gets the configuration.
    /// </summary>
    private AgentConfiguration Configuration { get; }

    /// <inheritdoc />
    void IAutoDisposable.LightDispose(bool releaseAll)
    {
    }

    /// <inheritdoc />
    public HttpResponse? ProcessRequest(HttpRequest httpRequest, HttpRequestContext context)
    {
        var request = httpRequest;
        // Every other path returns null so the request falls through to whatever handler comes
        // next; only "/reset" is answered here.
        if (request.AbsolutePath != "/reset")
            return null;

        // The page is always rendered with status 200, including after a failed login, and the
        // outcome is carried only by the macros.
        var response = Page(httpRequest, "index.html", GetMacros(httpRequest));
        return response;
    }

    /// <summary>
    /// Gets the macros.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns></returns>
    private Dictionary<string, object> GetMacros(HttpRequest request)
    {
        // While no account is configured there is nothing to reset, so the message is shown up
        // front and any posted form is never read.
        var resultMessage = !Configuration.IsAccountConfigured
            ? LocalizedResource.GetLocalizedString(() => ResetPageLocales.NotConfigure, CultureInfo.CurrentUICulture)
            : "";
        // isError starts true so a message that is set without a successful check is styled as an
        // error; the message stays hidden whenever it is empty.
        var isError = true;
        var isSetBySuccess = false;

        // A request with no body, such as the first page load, skips the check and just shows the
        // form.
        if (Configuration.IsAccountConfigured && request.ContentStream != null)
        {
            var stopwatch = Stopwatch.StartNew();
            Log9.WriteDebug("Checking account");

            var requestStream = request.ContentStream;

            using var requestStreamReader = new StreamReader(requestStream, System.Text.Encoding.UTF8);
            // The body is read as a URL-encoded form, so "username=a&password=b" gives "a" and
            // "b".
            var parsedQueryString = HttpUtility.ParseQueryString(requestStreamReader.ReadToEnd());
            var userName = parsedQueryString["username"];
            var password = parsedQueryString["password"];

            // An empty or missing field fails at once and no account formatter is tried.
            if (!userName.IsNullOrEmpty() && !password.IsNullOrEmpty())
            {
                resultMessage = GetMatchingAccountName(userName!, password!, stopwatch, resultMessage, ref isSetBySuccess, ref isError);
            }
            else
            {
                resultMessage = LocalizedResource.GetLocalizedString(() => SetupPageLocales.IncorrectLogin, CultureInfo.CurrentUICulture);
            }
        }

        if (resultMessage is null)
            resultMessage = string.Empty;

        // These are CSS class names used by the page template; "hide" replaces either one when
        // there is no message.
        var resultClass = isError ? "error-msg" : "success-msg";

        Dictionary<string, object> macros = new()
        {
            { "ResultMessage", resultMessage },
            { "ResultMessageButton", LocalizedResource.GetLocalizedString(
                () => ResetPageLocales.SuccessLabelButton, CultureInfo.CurrentUICulture) },
            { "ResultClass", string.IsNullOrEmpty(resultMessage) ? "hide" : resultClass },
            { "HideForm", Configuration.IsAccountConfigured ? "" : "hidden"},
            { "HideConfigureButton", isSetBySuccess ? "" : "hidden" }
        };

        return macros;
    }

    /// <summary>
    /// Checks if the user and password match one of the account format of this machine.
    /// This checks against the agent configuration.
    /// </summary>
    /// <param name="userName">User name to check.</param>
    /// <param name="password">Password to check.</param>
    /// <param name="stopwatch">The stopwatch.</param>
    /// <param name="message">The message.</param>
    /// <param name="isSetBySuccess">if set to <c>true</c> [is set by success].</param>
    /// <param name="isError">Whether or not there is error.</param>
    /// <returns>The message to display.</returns>
    private string GetMatchingAccountName(string userName, string password, Stopwatch stopwatch, string message, ref bool isSetBySuccess, ref bool isError)
    {
        // look for a single account name formatter valid
        foreach (var an in AccountNameFormatter.AllFormatters
            .Select(f => f.TryParse(userName))
            .Where(a => a is not null))
        {
            // check for everything is fine
            Log9.WriteDebug($"Checking account {an}");
            if (an!.CheckAccount(password, Configuration) == AccountCheckResult.Success)
            {
                stopwatch.WriteDebugPerformance($"Account OK");
                AccountCheckSuccess();
                message = LocalizedResource.GetLocalizedString(
                    () => ResetPageLocales.SuccessLabel, CultureInfo.CurrentUICulture);
                isSetBySuccess = true;
                isError = false;
                break;
            }

            // Each failed candidate sets the error message; when no formatter parses the name, the
            // message passed in is returned unchanged.
            message = LocalizedResource.GetLocalizedString(() => SetupPageLocales.IncorrectLogin, CultureInfo.CurrentUICulture);
        }

        return message;
    }

    /// <summary>
    /// Success to check the account : remove old installed configuration file.
    /// </summary>
    private void AccountCheckSuccess()
    {
        // The stored configuration file is deleted and then reloaded, so the agent goes back to
        // its unconfigured state; this order has to stay as it is.
        var configurationPath = AgentFileConfigurationAccessorSource.GetConfigurationPath();
        // The delete result is not checked, so the reload runs even when no file was there.
        UnifiedFileSystem9.Local.TryDelete(configurationPath, null, EntryAccess.Open, false, null, null);
        Configuration.Reload(false);
    }

    /// <summary>
    /// Gets a page.
    /// </summary>
    /// <returns></returns>
    private HttpResponse Page(HttpRequest request, string page, Dictionary<string, object>? additionalMacros)
    {
        const int status = 200;
        var response = new HttpResponse((HttpStatusCode)status, request.HttpVersion);
        var httpContentStream = response.ContentStream;
        byte[] data;
        // Only .html pages go through macro substitution; any other page is sent as raw resource
        // bytes.
        if (page.EndsWith(".html"))
        {
            data = Encoding.UTF8.GetBytes(Macro(UpdatePage(page, null), additionalMacros));
        }
        else
        {
            data = GetPageContent(page);
        }

        httpContentStream.Write(data);
        response.SetContentTypeFromFileName(page);
        return response;
    }

    /// <summary>
    /// Updates the page.
    /// </summary>
    /// <param name="page">The page.</param>
    /// <param name="updater">The updater.</param>
    /// <returns></returns>
    private static string UpdatePage(string page, Func<string, string>? updater)
    {
        // The resource bytes are decoded with StreamReader's default UTF-8 handling, which also
        // honors a byte order mark.
        using var reader = new StreamReader(new MemoryStream(GetPageContent(page)));
        var data = reader.ReadToEnd();
        if (updater != null)
            data = updater(data);
        return data;
    }

    /// <summary>
    /// Pages the content.
    /// </summary>
    /// <param name="page">The page.</param>
    /// <returns></returns>
    private static byte[] GetPageContent(string page) =>
        typeof(PagesRoot).GetSiblingResourceBytes(page) ?? typeof(PagesRoot).GetSiblingResourceBytes($"s.{page}")!;

    /// <summary>
    /// Macroes the specified text.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="macros">The macros.</param>
    /// <returns></returns>
    private string Macro(string text, Dictionary<string, object>? macros)
    {
        var resultMacroped = new Dictionary<string, object>
        {
            { "Title", LocalizedResource.GetLocalizedString(() => ResetPageLocales.Title, CultureInfo.CurrentUICulture) },
            { "AccountLabel", LocalizedResource.GetLocalizedString(() => SetupPageLocales.AccountLabel, CultureInfo.CurrentUICulture) },
            { "PasswordLabel", LocalizedResource.GetLocalizedString(() => SetupPageLocales.PasswordLabel, CultureInfo.CurrentUICulture) },
            { "SubmitLabel", LocalizedResource.GetLocalizedString(() => ResetPageLocales.SubmitLabel, CultureInfo.CurrentUICulture) }
        };
        // Macros from the caller are added after the defaults, so the page-specific values join
        // the shared labels.
        if (macros != null)
            resultMacroped.AddRange(macros);
        return String2.Format(text, resultMacroped);
    }
}
