/*
 * Serves the "/reset" page: it renders an embedded HTML template and, when a configured account
 * posts valid credentials, deletes the configuration file and reloads the configuration.
 * ProcessRequest filters by path and hands off to GetParameters. GetParameters reads the posted
 * form, asks CheckValidity to try the credentials and turns the outcome into template values.
 * RenderHtml and TransformHtml then merge those values with default localized labels into the
 * page. The AgentConfiguration given to the constructor is the shared state: it is read for
 * IsAccountConfigured and reloaded in place after a reset.
 */
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Backup.Setup;
using GalrozaOne.Backup.Utility;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9;
using GalrozaOne.Localization;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using HttpUtility = System.Web.HttpUtility;
using GalrozaOne.Backup.Logic.Login;
using GalrozaOne.Core.Objects.Security;
using System;


namespace GalrozaOne.Backup.Reset;

/// <summary>
///     Handles requests toward configuration reset
/// </summary>
public class ResetConfigurationRequestHandler : IHttpRequestHandler
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ResetConfigurationRequestHandler" /> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    public ResetConfigurationRequestHandler(AgentConfiguration configuration)
    {
        // The same instance is later reloaded by ResetConfiguration, so no new configuration
        // object is created here or elsewhere in this handler.
        Configuration = configuration;
    }

    /// <summary>
    /// Gets the configuration.
    /// </summary>
    private AgentConfiguration Configuration { get; set; }

    #region light disposable

    /// <summary>
    /// Nothing to release: the handler holds only the configuration reference.
    /// </summary>
    void IAutoDisposable.LightDispose(bool disposing)
    {
    }

    #endregion light disposable

    /// <summary>
    ///     Processes the request and provides a response.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="context">The request context.</param>
    /// <returns></returns>
    public HttpResponse? ProcessRequest(HttpRequest httpRequest, HttpRequestContext context)
    {
        // A null result means this handler gives no response for other paths; every "/reset"
        // request, with or without a body, renders the same template.
        if (httpRequest.AbsolutePath != "/reset")
            return null;
        return RenderHtml(httpRequest, "index.html", GetParameters(httpRequest));
    }

    /// <summary>
    /// Gets the page parameters, checking the posted account if any.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <returns></returns>
    private Dictionary<string, object> GetParameters(HttpRequest httpRequest)
    {
        // With no account configured, the page opens with the NotConfigure message, HideForm hides
        // the form, and any posted credentials are never read.
        string resultMessage = Configuration.IsAccountConfigured
            ? string.Empty
            : LocalizedResource.GetLocalizedString(() => ResetPageLocales.NotConfigure, System.Globalization.CultureInfo.CurrentUICulture);
        // hideMessage true styles the message as an error; only a successful check in
        // CheckValidity flips it, together with hideConfigireForm.
        bool hideConfigireForm = false;
        bool hideMessage = true;
        // A non-null ContentStream is taken as a posted form; a plain GET leaves resultMessage
        // empty, so ResultClass becomes "hide".
        if (Configuration.IsAccountConfigured && httpRequest.ContentStream != null)
        {
            var stopwatch = Stopwatch.StartNew();
            Log9.WriteDebug("Checking account");
            using (var reader = new StreamReader(httpRequest.ContentStream, Encoding.UTF8))
            {
                // The body is parsed as URL-encoded form data, for example "username=a&password=b"
                // gives the two fields read below.
                var parameters = HttpUtility.ParseQueryString(reader.ReadToEnd());

                var account = parameters["username"];
                var password = parameters["password"];
                // If either field is missing or empty, CheckValidity is skipped and the
                // IncorrectLogin message is shown in the error style.
                resultMessage = !account.IsNullOrEmpty() && !password.IsNullOrEmpty()
                                ? CheckValidity(account, password, stopwatch, resultMessage, ref hideConfigireForm, ref hideMessage)
                                : LocalizedResource.GetLocalizedString(() => SetupPageLocales.IncorrectLogin, System.Globalization.CultureInfo.CurrentUICulture);
            }
        }

        // For example, after a successful reset hideMessage is false and the class is
        // "success-msg"; after a rejected login it is "error-msg".
        var messageClass = hideMessage ? "error-msg" : "success-msg";
        // ResultClass uses "hide" whenever the message is empty, which takes priority over the
        // error or success class.
        return new Dictionary<string, object>(
            new Dictionary<string, object>
            {
                {
                    "ResultMessage",
                    resultMessage ?? string.Empty
                },
                {
                    "ResultMessageButton",
                    LocalizedResource.GetLocalizedString(() => ResetPageLocales.SuccessLabelButton, System.Globalization.CultureInfo.CurrentUICulture)
                },
                {
                    "ResultClass",
                    resultMessage.IsNullOrEmpty() ? "hide" : messageClass
                },
                {
                    "HideForm",
                    Configuration.IsAccountConfigured ? "" : "hidden"
                },
                {
                    "HideConfigureButton",
                    hideConfigireForm ? "" : "hidden"
                },
            });
    }

    /// <summary>
    /// Check if the login is valid.
    /// </summary>
    /// <param name="account">The account.</param>
    /// <param name="password">the password.</param>
    /// <param name="stopwatch">the stopwatch.</param>
    /// <param name="resultMessage">the resultMessage</param>
    /// <param name="hideConfigireForm">true to hide the configure form.</param>
    /// <param name="hideMessage">true to show the message as an error.</param>
    /// <returns></returns>
    private string CheckValidity(string account, string password, Stopwatch stopwatch, string resultMessage, ref bool hideConfigireForm, ref bool hideMessage)
    {
        // Each formatter tries to parse the typed account name and null results are skipped. If no
        // formatter parses it, the loop body never runs and the incoming resultMessage comes back
        // unchanged.
        foreach (var accountName in AccountNameFormatter.AllFormatters
                     .Select(_ => _.TryParse(account))
                     .Where(_ => _ != null))
        {
            Log9.WriteDebug($"Checking account {accountName}");
            // The first parsed name whose check returns Ok wins. Each failed candidate overwrites
            // the message with IncorrectLogin, so that message remains only if every candidate
            // fails.
            if (accountName.CheckAccount(password, Configuration) == AccountCheckResult.Ok)
            {
                Log9Utility.WriteDebugPerformance(stopwatch, $"Account OK");
                // The reset runs before the success message is set; the ref flags then show the
                // success style and the configure button.
                ResetConfiguration();
                resultMessage = LocalizedResource.GetLocalizedString(() => ResetPageLocales.SuccessLabel, System.Globalization.CultureInfo.CurrentUICulture);
                hideConfigireForm = true;
                hideMessage = false;
                break;
            }

            resultMessage = LocalizedResource.GetLocalizedString(() => SetupPageLocales.IncorrectLogin, System.Globalization.CultureInfo.CurrentUICulture);
        }
        return resultMessage;
    }

    /// <summary>
    /// Deletes the configuration file and reloads the configuration.
    /// </summary>
    private void ResetConfiguration()
    {
        // The file is deleted first so that the Reload that follows reads the configuration
        // without it.
        var configurationPath = AgentFileConfigurationAccessorSource.GetConfigurationPath();
        UnifiedFileSystem9.Local.TryDelete(configurationPath);
        Configuration.Reload(false);
    }

    #region HTML render

    /// <summary>
    /// Files ending in ".html" go through the template transform with the page parameters; any
    /// other file is written as raw resource bytes. In both cases the content type is set from the
    /// file name.
    /// </summary>
    private HttpResponse RenderHtml(HttpRequest httpRequest, string file, Dictionary<string, object>? parameters)
    {
        var httpResponse = new HttpResponse(HttpStatusCode.OK, httpRequest.HttpVersion);
        var stream = httpResponse.ContentStream;
        var bytes = file.EndsWith(".html") ? Encoding.UTF8.GetBytes(TransformHtml(ReadPage(file), parameters)) : GetBytes(file);
        stream.Write(bytes);
        httpResponse.SetContentTypeFromFileName(file);
        return httpResponse;
    }

    /// <summary>
    /// Reads the page.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <param name="builder">The builder.</param>
    /// <returns></returns>
    private static string ReadPage(string filePath, Func<string, string>? builder = null)
    {
        // The resource bytes are decoded as text here and then passed through the optional builder
        // before being returned.
        using var reader = new StreamReader(new MemoryStream(GetBytes(filePath)));
        var result = reader.ReadToEnd();
        return builder == null ? result : builder(result);
    }

    /// <summary>
    /// Gets the bytes.
    /// </summary>
    /// <param name="file">The file.</param>
    /// <returns></returns>
    private static byte[] GetBytes(string file)
    {
        // When the plain resource name yields null, the same name with an "s." prefix is tried
        // next to PagesRoot.
        return typeof(PagesRoot).GetSiblingResourceBytes(file) ?? typeof(PagesRoot).GetSiblingResourceBytes("s." + file);
    }

    /// <summary>
    /// Transforms the HTML.
    /// </summary>
    /// <param name="html">The HTML.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    private string TransformHtml(string html, Dictionary<string, object>? parameters)
    {
        // These labels are present on every rendered page, and the parameters from GetParameters
        // are added to them.
        var defaultParameters =
            new Dictionary<string, object>
            {
                {
                    "Title",
                    LocalizedResource.GetLocalizedString(() => ResetPageLocales.Title, System.Globalization.CultureInfo.CurrentUICulture)
                },
                {
                    "AccountLabel",
                    LocalizedResource.GetLocalizedString(() => SetupPageLocales.AccountLabel, System.Globalization.CultureInfo.CurrentUICulture)
                },
                {
                    "PasswordLabel",
                    LocalizedResource.GetLocalizedString(() => SetupPageLocales.PasswordLabel, System.Globalization.CultureInfo.CurrentUICulture)
                },
                {
                    "SubmitLabel",
                    LocalizedResource.GetLocalizedString(() => ResetPageLocales.SubmitLabel, System.Globalization.CultureInfo.CurrentUICulture)
                }
            };

        if (parameters != null)
            defaultParameters.AddRange(parameters);

        // The merged dictionary supplies the named values that String2.Format substitutes into the
        // template.
        return String2.Format(html, defaultParameters);
    }

    #endregion HTML render
}
