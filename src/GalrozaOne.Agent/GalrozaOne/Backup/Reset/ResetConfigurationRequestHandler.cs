/*
 * Serves the reset page at "/reset" by returning the embedded index.html with template values
 * filled in. If an account is configured and the request has a body, the body is read as a form
 * and the username is tried with each account-name formatter that can parse it. The first account
 * that passes the check causes the configuration file to be deleted and the configuration to be
 * reloaded. ValidateLogin reports back to BuildParameters through ref flags, and those flags pick
 * the message style and which page elements are hidden.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using HttpUtility = System.Web.HttpUtility;
using GalrozaOne.Http;
using GalrozaOne.Http.IO.ContentStream;
using GalrozaOne.IO.FS9;
using GalrozaOne.Backup.Setup;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Utility;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using GalrozaOne.Localization;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace GalrozaOne.Backup.Reset
{
    /// <summary>
    /// Handles web interface (rest method).
    /// </summary>
    public class ResetConfigurationRequestHandler : IHttpRequestHandler, IAutoDisposable
    {
        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="configuration"></param>
        public ResetConfigurationRequestHandler(AgentConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Gets or sets the UI configuration.
        /// </summary>
        /// <value>
        /// The UI configuration.
        /// </value>
        private AgentConfiguration Configuration { get; }

        /// <summary>
        /// Left empty, so the handler never disposes the configuration passed to its constructor.
        /// </summary>
        void IAutoDisposable.LightDispose(bool disposing)
        {
        }

        /// <summary>Processes a request.</summary>
        /// <param name="httpRequest"></param>
        /// <param name="context">Context</param>
        /// <returns></returns>
        public HttpResponse ProcessRequest(HttpRequest httpRequest, HttpRequestContext context)
        {
            // The comparison is exact and case-sensitive, so "/Reset" or "/reset/" returns null
            // here.
            if (httpRequest.AbsolutePath != "/reset") return null;
            return RespondWithLocalizedFile(httpRequest, "index.html", BuildParameters(httpRequest));
        }

        /// <summary>
        /// Builds the parameters.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private Dictionary<string, object> BuildParameters(HttpRequest request)
        {
            string resultMessage;
            var authenticated = false;
            // Starts as true, so any message other than a successful reset is styled as an error.
            var errorLevel = true;
            // When no account is configured this becomes the page message. Otherwise it is "", and
            // ValidateLogin returns it unchanged if no formatter parses the username, which leaves
            // the message hidden.
            var resultMessageButton = !Configuration.IsAccountConfigured
                ? LocalizedResource.GetLocalizedString(() => ResetPageLocales.NotConfigure, CultureInfo.CurrentUICulture)
                : "";
            // A request without a body, such as the first page load, renders the form with no
            // message and no account check.
            if (Configuration.IsAccountConfigured && request.ContentStream != null)
            {
                var stopWatch = Stopwatch.StartNew();
                Log9.WriteDebug("Checking account");
                
                using (var reader = new StreamReader(request.ContentStream, Encoding.UTF8))
                {
                    // The body is parsed as URL-encoded form data, and a key that is not present
                    // reads as null.
                    var parsedQueryString = HttpUtility.ParseQueryString(reader.ReadToEnd());
                    string username = parsedQueryString["username"];
                    string password = parsedQueryString["password"];
                    // A blank username or password gets the invalid-credentials message without
                    // trying any account.
                    if (username.IsNullOrEmpty() || password.IsNullOrEmpty())
                        resultMessage = LocalizedResource.GetLocalizedString(() => SetupPageLocales.IncorrectLogin, CultureInfo.CurrentUICulture);
                    else
                        resultMessage = ValidateLogin(username, password, stopWatch, 
                            resultMessageButton, ref authenticated, ref errorLevel);
                }
            }
            else
                resultMessage = resultMessageButton;

            // This class is used only when the message is non-empty, because an empty message maps
            // to "hide" below.
            var resultClass = errorLevel ? "error-msg" : "success-msg";
            // IsAccountConfigured is read again here, after any reload done by a successful reset,
            // so HideForm reflects the configuration as it is after that reload.
            return new Dictionary<string, object>(new Dictionary<string, object>
            {
                { "ResultMessage", resultMessage ?? string.Empty },
                { "ResultMessageButton", LocalizedResource.GetLocalizedString(() => ResetPageLocales.SuccessLabelButton, CultureInfo.CurrentUICulture) },
                { "ResultClass", resultMessage.IsNullOrEmpty() ? "hide" : resultClass },
                { "HideForm", Configuration.IsAccountConfigured ? "" : "hidden" },
                { "HideConfigureButton", authenticated ? "" : "hidden" }
            });
        }

        /// <summary>
        /// Validates the login, using username/password
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="stopWatch">The performance counter.</param>
        /// <param name="resultMessage">result message.</param>
        /// <param name="authenticated">set to <c>true</c> when authenticated.</param>
        /// <param name="error">set to <c>false</c> when authenticated.</param>
        /// <returns>result message.</returns>
        private string ValidateLogin(string username, string password, Stopwatch stopWatch, string resultMessage, ref bool authenticated, ref bool error)
        {
            // The Select and Where are evaluated lazily, so formatters are only tried until the
            // first account passes the check. Formatters whose TryParse returns null are skipped.
            foreach (AccountName accountName in AccountNameFormatter.AllFormatters.Select(f => f.TryParse(username)).Where(a => a != null))
            {
                Log9.WriteDebug($"Checking account {accountName}");
                // A connection error and a wrong password both fall through to the
                // invalid-credentials message below, because only OK is treated as success.
                var accountCheckResult = accountName.CheckAccount(password, Configuration);
                if (accountCheckResult == AccountCheckResult.OK)
                {
                    stopWatch.WriteDebugPerformance($"Account OK");
                    // The configuration file is deleted before the success message is built, so a
                    // successful login takes effect even though only a page is returned.
                    SuppressAccountFile();
                    resultMessage = LocalizedResource.GetLocalizedString(() => ResetPageLocales.SuccessLabel, CultureInfo.CurrentUICulture);
                    authenticated = true;
                    error = false;
                    break;
                }
                // A later failure cannot overwrite an earlier success, because the loop breaks on
                // success; the message shown is the one set by the last formatter tried.
                resultMessage = LocalizedResource.GetLocalizedString(() => SetupPageLocales.IncorrectLogin, CultureInfo.CurrentUICulture);
            }
            return resultMessage;
        }

        /// <summary>
        /// Suppresses the account file and reloads the configuration.
        /// </summary>
        private void SuppressAccountFile()
        {
            var configurationPath = AgentFileConfigurationAccessorSource
                .GetConfigurationPath();
            // The configuration is reloaded after the delete so that this handler's configuration
            // matches what is left on disk.
            UnifiedFileSystem9.Local.TryDelete(configurationPath);
            Configuration.Reload(false);
        }

        /// <summary>
        /// Responds with the file given, localizing it w/ its own resource language
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="localizationProperties">The localization properties.</param>
        /// <returns></returns>
        private HttpResponse RespondWithLocalizedFile(HttpRequest request, string fileName, Dictionary<string, object> localizationProperties = null)
        {
            // The status is always 200, including after a failed login; the outcome is carried
            // only by the page content.
            var response = new HttpResponse(HttpStatusCode.OK, request.HttpVersion);
            var contentStream = response.ContentStream;
            byte[] content;
            // Only HTML files go through template substitution. Any other file is sent as raw
            // resource bytes.
            if (fileName.EndsWith(".html"))
                content = Encoding.UTF8.GetBytes(ApplyLocalization(LoadFile(fileName), localizationProperties));
            else
                content = LoadBytes(fileName);
            contentStream.Write(content);
            response.SetContentTypeFromFileName(fileName);
            return response;
        }
        /// <summary>
        /// Loads the file from the embedded page resources.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="contentLocalizer">The content localizer.</param>
        /// <returns></returns>
        private static string LoadFile(string fileName, Func<string, string> contentLocalizer = null)
        {
            // StreamReader detects the encoding from a byte order mark and falls back to UTF-8
            // when there is none.
            using (var reader = new StreamReader(new MemoryStream(LoadBytes(fileName))))
            {
                var content = reader.ReadToEnd();
                return contentLocalizer != null ? contentLocalizer(content) : content;
            }
        }

        /// <summary>
        /// Loads the bytes of the given <paramref name="fileName"/> from the embedded page resources.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        private static byte[] LoadBytes(string fileName)
        {
            // The file is looked up as a resource next to PagesRoot first, then under the same
            // name prefixed with "s.". Null is returned if neither is found.
            var bytes = typeof(PagesRoot).GetSiblingResourceBytes(fileName);
            if (bytes == null)
            {
                bytes = typeof(PagesRoot).GetSiblingResourceBytes("s." + fileName);
            }
            return bytes;
        }

        /// <summary>
        /// Applies the localization.
        /// </summary>
        /// <param name="contents">The contents.</param>
        /// <param name="extraProperties">The extra properties.</param>
        /// <returns></returns>
        private string ApplyLocalization(string contents, Dictionary<string, object> extraProperties)
        {
            // These are the built-in labels. The extra properties from BuildParameters are added
            // to them afterwards.
            var replacements = new Dictionary<string, object>
            {
               {"Title", LocalizedResource.GetLocalizedString(() => ResetPageLocales.Title, CultureInfo.CurrentUICulture) },
                {"AccountLabel", LocalizedResource.GetLocalizedString(() => SetupPageLocales.AccountLabel, CultureInfo.CurrentUICulture) },
                {"PasswordLabel", LocalizedResource.GetLocalizedString(() => SetupPageLocales.PasswordLabel, CultureInfo.CurrentUICulture) },
                {"SubmitLabel", LocalizedResource.GetLocalizedString(() => ResetPageLocales.SubmitLabel, CultureInfo.CurrentUICulture) }
            };

            //add extraProperties.
            if (extraProperties != null)
                replacements.AddRange(extraProperties);
            // Each key in replacements is a name substituted into the page template.
            return String2.Format(contents, replacements);
        }
    }
}
