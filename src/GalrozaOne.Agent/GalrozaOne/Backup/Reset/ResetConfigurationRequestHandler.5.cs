/*
 * Serves the /reset page: when an account is already configured, a posted username and password
 * are checked against it, and if the check passes the agent's configuration file is deleted and
 * the configuration reloaded. ProcessRequest gathers page values in GetData, which calls
 * TrySetupAccount for the check and DeleteLContextFileConfiguration when it passes. GetResponse
 * then loads the embedded index.html and fills it with fixed localized labels plus those values.
 * The two ref flags set by TrySetupAccount choose the message style and whether the configure
 * button is shown.
 */
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Setup;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9;
using GalrozaOne.Localization;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

// ReSharper disable UseObjectOrCollectionInitializer
// ReSharper disable AccessToModifiedClosure
// ReSharper disable ExpressionIsAlwaysNull
#pragma warning disable 693

namespace GalrozaOne.Backup.Reset
{
    public class ResetConfigurationRequestHandler : IHttpRequestHandler, IAutoDisposable
    {
        public ResetConfigurationRequestHandler(AgentConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Read in GetData both to decide whether a posted login is checked at all and to hide the
        /// form.
        /// </summary>
        private AgentConfiguration Configuration { get; }

        void IAutoDisposable.LightDispose(bool disposing)
        {
        }

        public HttpResponse ProcessRequest(HttpRequest httpRequest, HttpRequestContext context)
        {
            // Any other path gets null from this handler, and nothing in the request is read.
            if (httpRequest.AbsolutePath != "/reset")
                return null;
            return GetResponse(httpRequest, "index.html", GetData(httpRequest));
        }

        private Dictionary<string, object> GetData(HttpRequest httpRequest)
        {
            // Empty when an account is configured, so a configured agent with no posted body shows
            // no message and its ResultClass becomes "hide".
            string? formErrorMsg = Configuration.IsAccountConfigured ? "" : LocalizedResource.GetLocalizedString(() => ResetPageLocales.NotConfigure, CultureInfo.CurrentUICulture);
            string? resultMessage = null;
            var configured = false;
            // Starts as true so that every outcome except a passed check is styled as an error.
            var isInError = true;

            if (Configuration.IsAccountConfigured && httpRequest.ContentStream != null)
            {
                var stopwatch = Stopwatch.StartNew();
                Log9.WriteDebug("Checking account");

                using (var streamReader = new StreamReader(httpRequest.ContentStream))
                {
                    // The body is split into fields first and each value is unescaped afterwards,
                    // so an encoded '&' or '=' inside the password stays part of the value.
                    var content = streamReader.ReadToEnd();
                    var rawAccountName = content.GetUriQueryParameter("username");
                    var rawAccountPassword = content.GetUriQueryParameter("password");
                    var accountName = rawAccountName == null ? null : Uri.UnescapeDataString(rawAccountName);
                    var accountPassword = rawAccountPassword == null ? null : Uri.UnescapeDataString(rawAccountPassword);

                    // Both fields must be non-empty: for example "username=a&password=" leaves the
                    // password empty, gives IncorrectLogin, keeps isInError true and keeps the
                    // configure button hidden.
                    resultMessage =
                        !accountName.IsNullOrEmpty() && !accountPassword.IsNullOrEmpty()
                            ? TrySetupAccount(accountName, accountPassword, stopwatch, resultMessage, ref configured, ref isInError)
                            : LocalizedResource.GetLocalizedString(() => SetupPageLocales.IncorrectLogin, CultureInfo.CurrentUICulture);
                }
            }
            else
            {
                resultMessage = formErrorMsg;
            }

            var resultClass = isInError ? "error-msg" : "success-msg";

            // A null or empty message turns ResultClass into "hide", whatever the error flag says.
            return new Dictionary<string, object>()
            {
                {"ResultMessage", resultMessage ?? string.Empty},
                {"ResultMessageButton", LocalizedResource.GetLocalizedString(() => ResetPageLocales.SuccessLabelButton, CultureInfo.CurrentUICulture)},
                {"ResultClass", !resultMessage.IsNullOrEmpty() ? resultClass : "hide"},
                {"HideForm", Configuration.IsAccountConfigured ? "" : "hidden"},
                {"HideConfigureButton", configured ? "" : "hidden"}
            };
        }

        /// <summary>
        /// Tries each account-name formatter that can parse the name and stops at the first passing
        /// check. If no formatter parses it, the loop never runs and the incoming resultMessage,
        /// null from GetData, is returned, so the page shows no message.
        /// </summary>
        private string TrySetupAccount(string accountName, string accountPassword, Stopwatch stopWatch, string resultMessage, ref bool isConfigured, ref bool isInError)
        {
            // Formatters whose TryParse returns null are skipped, so one input name can yield
            // several candidate names.
            foreach (var accountNameStruct in Core.Objects.Security.AccountNameFormatter.AllFormatters.Select(f => f.TryParse(accountName)).Where(n => n != null))
            {
                Log9.WriteDebug($"Checking account {accountNameStruct}");
                var result = Utility.AccountNameExtension.CheckAccount(accountNameStruct, accountPassword, Configuration);
                if (result == Api.Objects.AccountCheckResult.Passed)
                {
                    Log9Utility.WriteDebugPerformance(stopWatch, $"Account OK");
                    // The file is removed and the configuration reloaded before the success flags
                    // are set.
                    DeleteLContextFileConfiguration();
                    resultMessage = LocalizedResource.GetLocalizedString(() => ResetPageLocales.SuccessLabel, CultureInfo.CurrentUICulture);
                    isConfigured = true;
                    isInError = false;
                    break;
                }

                // Set after each failed candidate; a later passing candidate replaces it before
                // the loop breaks.
                resultMessage = LocalizedResource.GetLocalizedString(() => SetupPageLocales.IncorrectLogin, CultureInfo.CurrentUICulture);
            }

            return resultMessage;
        }

        private void DeleteLContextFileConfiguration()
        {
            var configurationPath = AgentFileConfigurationAccessorSource.GetConfigurationPath();
            UnifiedFileSystem9.Local.TryDelete(configurationPath);
            // Reloading after the delete keeps the in-memory configuration in step with the
            // removed file.
            Configuration.Reload(false);
        }

        private HttpResponse GetResponse(HttpRequest request, string indexName, Dictionary<string, object> data)
        {
            var response = new HttpResponse(System.Net.HttpStatusCode.OK, request.HttpVersion);
            // Only .html names are run through the template fill and UTF-8 encoded; any other name
            // is written as the raw resource bytes.
            response.ContentStream.Write(indexName.EndsWith(".html") ? Encoding.UTF8.GetBytes(FillResourceData(ReadResourceContentFile(indexName), data)) : QueryRoot(indexName));
            // The content type is taken from the file name, matching the choice made for the body.
            response.SetContentTypeFromFileName(indexName);
            return response;
        }

        private static string ReadResourceContentFile(string indexName, Func<string, string>? afterRead = null)
        {
            // QueryRoot supplies the bytes, and the StreamReader turns them back into a string for
            // templating.
            using (var streamReader = new StreamReader(new MemoryStream(QueryRoot(indexName))))
            {
                var content = streamReader.ReadToEnd();
                // ReSharper disable once InvertIf
                if (afterRead != null)
                {
                    var afterReadContent = afterRead(content);
                    content = afterReadContent;
                }

                return content;
            }
        }

        private static byte[] QueryRoot(string path)
        {
            // Looks up the resource beside PagesRoot, and if that returns null tries the same name
            // with an "s." prefix.
            return typeof(PagesRoot).GetSiblingResourceBytes(path) ?? typeof(PagesRoot).GetSiblingResourceBytes("s." + path);
        }

        private string FillResourceData(string content, Dictionary<string, object>? data)
        {
            // Fixed labels come first, and the caller's data is added to them afterwards.
            var dictData = new Dictionary<string, object>()
            {
                {"Title", LocalizedResource.GetLocalizedString(() => ResetPageLocales.Title, CultureInfo.CurrentUICulture)},
                {"AccountLabel", LocalizedResource.GetLocalizedString(() => SetupPageLocales.AccountLabel, CultureInfo.CurrentUICulture)},
                {"PasswordLabel", LocalizedResource.GetLocalizedString(() => SetupPageLocales.PasswordLabel, CultureInfo.CurrentUICulture)},
                {"SubmitLabel", LocalizedResource.GetLocalizedString(() => ResetPageLocales.SubmitLabel, CultureInfo.CurrentUICulture)}
            };
            // apply data only if it's defined
            if (data != null)
                dictData.AddRange(data);

            // content.Format receives the merged dictionary, so both the labels and GetData's
            // values reach the page.
            return content.Format(dictData);
        }
    }
}
