/*
 * Serves the agent's /reset page, where a configured account can wipe the agent's configuration. A
 * request without a body just renders the form. A form post with a username and password is
 * checked against the configured account, and on success the configuration file is deleted and the
 * configuration reloaded. ProcessRequest filters on the path, GetVariables reads the form and
 * calls CheckAccount to build template values, and RenderPage loads an embedded HTML template and
 * fills it through I18N.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using HttpUtility = System.Web.HttpUtility;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Backup.Setup;
using GalrozaOne.Backup.Utility;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9;
using GalrozaOne.Localization;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Reset;

/// <summary>
/// Configuration request handler
/// </summary>
/// <seealso cref="IHttpRequestHandler" />
public class ResetConfigurationRequestHandler : IHttpRequestHandler
{
    /// <summary>
    /// The configuration
    /// </summary>
    private AgentConfiguration Configuration { get; set; } = null!;

    /// <summary>
    /// Initializes a new instance of the <see cref="ResetConfigurationRequestHandler"/> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    public ResetConfigurationRequestHandler(AgentConfiguration configuration)
    {
        Configuration = configuration;
    }

    void IAutoDisposable.LightDispose(bool isManualDispose)
    {
    }

    /// <summary>
    /// Processes the request.
    /// </summary>
    /// <param name="httpRequest">The request.</param>
    /// <param name="context">The context.</param>
    /// <returns></returns>
    public HttpResponse? ProcessRequest(HttpRequest httpRequest, HttpRequestContext context)
    {
        // The comparison is ordinal and exact, so "/Reset" or "/reset/" yield null and this
        // handler produces no response for them.
        if (httpRequest.AbsolutePath != "/reset")
            return null;

        // The variables are built before rendering, and any configuration reset happens while they
        // are built, so the page always shows the outcome of this request.
        return RenderPage(httpRequest, "index.html", GetVariables(httpRequest));
    }

    /// <summary>
    /// Gets the variables.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    private Dictionary<string, object?> GetVariables(HttpRequest httpRequest)
    {
        // With no account configured, the page starts with the NotConfigure message and the form
        // is hidden. Otherwise the message starts empty, and ResultClass stays "hide" unless a
        // check sets a message.
        string? resultMessage = !Configuration.IsAccountConfigured
            ? LocalizedResource.GetLocalizedString(() => ResetPageLocales.NotConfigure, System.Globalization.CultureInfo.CurrentUICulture)
            : "";
        var variables = new Dictionary<string, object?>();
        // success and error are only flipped together, on a successful check, so every other
        // message, including NotConfigure, gets the error styling.
        var success = false;
        var error = true;

        // The form is only read when an account is configured and the request carries a body.
        if (Configuration.IsAccountConfigured && httpRequest.ContentStream != null)
        {
            var stopwatch = Stopwatch.StartNew();

            Log9.WriteDebug("Checking account");
            using var reader = new StreamReader(httpRequest.ContentStream, Encoding.UTF8);
            // The body is parsed as URL-encoded form data, so "username=a%40b&password=x" gives
            // username "a@b" and password "x".
            var formValues = HttpUtility.ParseQueryString(reader.ReadToEnd());
            var username = formValues["username"];
            var password = formValues["password"];

            // If either field is missing or empty, no account check runs and IncorrectLogin is
            // shown.
            resultMessage = !username.IsNullOrEmpty() && !password.IsNullOrEmpty()
                ? CheckAccount(username!, password!, stopwatch, resultMessage, ref success, ref error)
                : LocalizedResource.GetLocalizedString(() => SetupPageLocales.IncorrectLogin, System.Globalization.CultureInfo.CurrentUICulture);
        }

        var resultClass = error ? "error-msg" : "success-msg";

        // HideForm and HideConfigureButton hold either "" or "hidden", and the template places
        // them directly.
        return new Dictionary<string, object?>(variables)
        {
            ["ResultMessage"] = resultMessage ?? string.Empty,
            ["ResultMessageButton"] = LocalizedResource.GetLocalizedString(() => ResetPageLocales.SuccessLabelButton, System.Globalization.CultureInfo.CurrentUICulture),
            ["ResultClass"] = !resultMessage.IsNullOrEmpty() ? resultClass : "hide",
            ["HideForm"] = Configuration.IsAccountConfigured ? "" : "hidden",
            ["HideConfigureButton"] = success ? "" : "hidden",
        };
    }

    /// <summary>
    /// Checks the account.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <param name="password">The password.</param>
    /// <param name="stopwatch">The stopwatch.</param>
    /// <param name="resultMessage"></param>
    /// <param name="success"></param>
    /// <param name="error"></param>
    /// <returns></returns>
    private string? CheckAccount(string username, string password, Stopwatch stopwatch, string? resultMessage, ref bool success, ref bool error)
    {
        // The query is lazy and the loop stops at the first success, so formatters after a
        // matching one never have TryParse called. A null from a formatter means it could not
        // parse the name, and it is dropped.
        var accountNames = AccountNameFormatter.AllFormatters
            .Select(f => f.TryParse(username))
            .Where(an => an != null);
        foreach (var accountName in accountNames)
        {
            Log9.WriteDebug($"Checking account {accountName}");
            // The first successful check clears the configuration and stops. Each failed check
            // overwrites the message with IncorrectLogin. If no formatter parses the username, the
            // incoming message is returned unchanged, which is empty on this path.
            if (accountName!.CheckAccount(password, Configuration) == AccountCheckResult.Success)
            {
                stopwatch.WriteDebugPerformance($"Account OK");
                ClearConfiguration();
                resultMessage = LocalizedResource.GetLocalizedString(() => ResetPageLocales.SuccessLabel, System.Globalization.CultureInfo.CurrentUICulture);
                success = true;
                error = false;
                break;
            }

            resultMessage = LocalizedResource.GetLocalizedString(() => SetupPageLocales.IncorrectLogin, System.Globalization.CultureInfo.CurrentUICulture);
        }

        return resultMessage;
    }

    private void ClearConfiguration()
    {
        // The configuration file is deleted first, and then Reload(false) is called, so the held
        // configuration is refreshed after the deletion. The result of TryDelete is not checked.
        var configurationPath = AgentFileConfigurationAccessorSource.GetConfigurationPath();
        UnifiedFileSystem9.Local.TryDelete(configurationPath);
        Configuration.Reload(false);
    }

    /// <summary>
    /// Renders the page.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="page">The configuration template page.</param>
    /// <param name="variables">The variables.</param>
    /// <returns></returns>
    private HttpResponse RenderPage(HttpRequest httpRequest, string page, Dictionary<string, object?> variables)
    {
        // The status is 200 for every outcome, including a rejected login. Success and failure
        // differ only in the rendered content.
        const int statusCode = 200;
        var response = new HttpResponse((HttpStatusCode)statusCode, httpRequest.HttpVersion);

        var responseStream = response.ContentStream;
        // ".html" pages are read as text, have their placeholders filled by I18N, and are
        // re-encoded as UTF-8. Any other name is written out as its raw resource bytes.
        var bytes = page.EndsWith(".html") ? Encoding.UTF8.GetBytes(I18N(GetResource(page, null), variables)) : GetResource(page);
        responseStream.Write(bytes);
        response.SetContentTypeFromFileName(page);
        return response;
    }

    /// <summary>
    /// Gets the resource as string.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="processor">The I18N processor.</param>
    /// <returns></returns>
    private static string GetResource(string name, Func<string, string>? processor)
    {
        // The processor is null on the only call shown, so the template text comes back as read.
        using var reader = new StreamReader(new MemoryStream(GetResource(name)));
        var text = reader.ReadToEnd();
        if (processor != null)
            return processor(text);
        return text;
    }

    /// <summary>
    /// Gets the resource as bytes.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    private static byte[] GetResource(string name)
    {
        // The resource is looked up beside PagesRoot, with a fallback to the same name prefixed
        // with "s.". If neither exists, null is passed on.
        return typeof(PagesRoot).GetSiblingResourceBytes(name)
               ?? typeof(PagesRoot).GetSiblingResourceBytes($"s.{name}")!;
    }

    /// <summary>
    /// Internationalizes text.
    /// </summary>
    /// <param name="text">The input text.</param>
    /// <param name="variables">The variables.</param>
    /// <returns>Internationalized text</returns>
    private string I18N(string text, Dictionary<string, object?>? variables)
    {
        // The fixed labels are added first and the request variables after them. text.Format then
        // substitutes the combined values into the template.
        var values = new Dictionary<string, object?>
        {
            ["Title"] = LocalizedResource.GetLocalizedString(() => ResetPageLocales.Title, System.Globalization.CultureInfo.CurrentUICulture),
            ["AccountLabel"] = LocalizedResource.GetLocalizedString(() => SetupPageLocales.AccountLabel, System.Globalization.CultureInfo.CurrentUICulture),
            ["PasswordLabel"] = LocalizedResource.GetLocalizedString(() => SetupPageLocales.PasswordLabel, System.Globalization.CultureInfo.CurrentUICulture),
            ["SubmitLabel"] = LocalizedResource.GetLocalizedString(() => ResetPageLocales.SubmitLabel, System.Globalization.CultureInfo.CurrentUICulture),
        };
        if (variables != null)
            values.AddRange(variables);
        return text.Format(values);
    }
}
