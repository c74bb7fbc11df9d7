using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Component;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.Process;
using GalrozaOne.MrAdvice.Advice;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.Information;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.External
{
    /// <summary>
    /// Connects
    /// </summary>
    /// <seealso cref="GalrozaOne.MrAdvice.Advice.IMethodAdvice" />
    public class ExternalComponentSourceAdapter : IMethodAdvice
    {
        /// <summary>
        /// The code page
        /// </summary>
        private readonly string _codePage;

        /// <summary>
        /// The credential
        /// </summary>
        private readonly PasswordCredential _credential;

        /// <summary>
        /// The executable
        /// </summary>
        private readonly EntryPath _executable;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalComponentSourceAdapter" /> class.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <param name="executable">The full file path.</param>
        /// <param name="codePage">The code page.</param>
        public ExternalComponentSourceAdapter(PasswordCredential credential, EntryPath executable, string codePage)
        {
            _codePage = codePage;
            _credential = credential;
            _executable = executable;
        }

        /// <summary>
        /// Logins this instance.
        /// </summary>
        private PasswordCredential Login()
        {
            return _credential;
        }

        /// <summary>
        /// Executables this instance.
        /// </summary>
        /// <returns></returns>
        private EntryPath Executable()
        {
            return _executable;
        }

        /// <summary>
        /// Advises the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        public void Advise(MethodAdviceContext context)
        {
            var serializer = Serializer.CreateExtension();
            // Every intercepted method must carry ExternalInvokeAttribute; without it the next
            // line dereferences null.
            var externalInvoke = context.TargetMethod.GetCustomAttribute<ExternalInvokeAttribute>();
            // Only methods whose ExternalInvokeAttribute asks for authentication pass credentials;
            // a missing credential yields an empty user name rather than an exception.
            var options = externalInvoke.WithAuthentication
                ? $"--user={Login()?.UserName ?? ""} --password={GetHiddenLogon()}"
                : "";
            var parameters = FormatMethodParameters(context, context.TargetMethod);
            // The whole command line is built as one string: the command tag comes first, then
            // authentication options (empty when not requested), then tagged parameters. The tool
            // gets ten units of TimeSpanUnit to run.
            var json = ProcessUtility.Run(Executable().ToPlatform(), (string)$"--{externalInvoke.Command} {options} {parameters}", null, ProcessRunOptions.WaitForExit, null, _codePage, 10.Unit<TimeSpanUnit>()).output;
            // A null output ends the call without setting a return value, so the intercepted
            // method returns whatever default the advice context already holds.
            if (json == null)
                return;
            // Output containing "error" in any letter case is checked for an error report; only a
            // report with a non-empty Error text is treated as a failure.
            if (json.Contains("error", StringComparison.OrdinalIgnoreCase))
                ThrowError(serializer, json);

            var method = (System.Reflection.MethodInfo)context.TargetMethod;
            // The tool is still run for methods with no return value; only the deserialization is
            // skipped.
            if (!context.HasReturnValue)
                return;

            var returnType = method.ReturnType;
            // The raw output is deserialized into the target method's declared return type, so the
            // tool must print JSON shaped like that type.
            context.ReturnValue = serializer.DeserializeString(json, returnType);
        }

        /// <summary>
        /// Gets the login string from authentication.
        /// </summary>
        /// <returns></returns>
        private string GetHiddenLogon()
        {
            var credential = Login();
            // The password is never put on the command line in clear form; it is wrapped as a
            // protected hidden argument stamped with the current time. A null credential or an
            // empty secure password gives an empty string, so "--password=" is still emitted.
            return credential != null && !credential.SecurePassword.IsNullOrEmpty()
                ? HiddenArgument.FromUnprotected(credential.Password, DateTime.Now, '2').ProtectedValue
                : "";
        }

        /// <summary>
        /// Formats the parameters
        /// </summary>
        /// <param name="context"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        private static string FormatMethodParameters(MethodAdviceContext context, System.Reflection.MethodBase method)
        {
            const string extraSpace = " ";
            // Each parameter becomes "--name=value" and is quoted only when it contains a space,
            // so values with spaces stay a single argument.
            var formattedParameters = Parameters(context, method).Select(p => ("--" + p.Item1 + "=" + p.Item2).EnquoteIfNecessary(extraSpace, "\"", true));
            return string.Join(extraSpace, formattedParameters);
        }

        /// <summary>
        /// Method parameters, as named tuples
        /// </summary>
        private static IEnumerable<(string, string)> Parameters(MethodAdviceContext context, System.Reflection.MethodBase method)
        {
            var parameters = method.GetParameters();
            for (var i = 0; i < parameters.Length; i++)
            {
                // Only parameters tagged with ExternalInvokeParameter are passed; the first tag
                // found supplies the option name.
                var external = parameters[i].GetCustomAttributes<ExternalInvokeParameter>().FirstOrDefault();
                if (external == null)
                    continue;
                // Arguments are matched by position, so context.Arguments must be in the same
                // order as the method's declared parameters.
                var o = context.Arguments[i];
                // Null arguments are omitted entirely instead of being sent as an empty value.
                if (o == null)
                    continue;
                // The value is sent as its ToString() text, so its format depends on the argument
                // type and the current culture.
                yield return (external.Name, o.ToString());
            }
        }

        /// <summary>
        /// Throws the error
        /// </summary>
        /// <param name="serializer"></param>
        /// <param name="json"></param>
        private static void ThrowError(Serializer serializer, string json)
        {
            // Throws only when the output deserializes as ExternalError with a non-empty Error
            // text, which becomes the exception message.
            ExternalError error;
            try
            {
                error = serializer.DeserializeString<ExternalError>(json);
            }
            catch (Exception)
            {
                return;
            }
            if (string.IsNullOrEmpty(error?.Error))
                return;
            throw new FileSystem9EntryException(" Error in external command : " + error.Error);
        }
    }

    /// <summary>
    /// Information returned
    /// </summary>
    [UsedImplicitly]
    public class ExternalComponentSourceInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalComponentSourceInformation"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="requiresLogin"><c>true</c> if connection requires login.</param>
        /// <param name="requiresToken">if set to <c>true</c> [requires token].</param>
        /// <param name="allowRemoteHost"><c>true</c> if remote host is allowed (other than <see cref="I:FileSystem9.HostUri" />).</param>
        /// <param name="allowMultipleInstances">if set to <c>true</c> [allow multiple instances].</param>
        /// <param name="canCopy">The can copy.</param>
        /// <param name="canSnapshot">if set to <c>true</c> [can snapshot].</param>
        /// <param name="supportedAuthenticationFormats">The supported authentication formats.</param>
        public ExternalComponentSourceInformation(string name, bool requiresLogin, bool requiresToken, bool allowRemoteHost, bool allowMultipleInstances, bool canCopy, bool canSnapshot, string[] supportedAuthenticationFormats)
        {
            // The name argument is accepted but not stored by this constructor.
            RequiresLogin = requiresLogin;
            RequiresToken = requiresToken;
            AllowRemoteHost = allowRemoteHost;
            AllowMultipleInstances = allowMultipleInstances;
            CanCopy = canCopy;
            CanSnapshot = canSnapshot;
            SupportedAuthenticationFormats = supportedAuthenticationFormats;
        }

        /// <summary>
        /// Gets or sets a value indicating whether connection requires login.
        /// </summary>
        /// <value>
        ///   <c>true</c> if connection requires login; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresLogin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ExternalComponentSourceInformation" /> is token.
        /// </summary>
        /// <value>
        ///   <c>true</c> if token; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresToken { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether remote host is allowed (other than <see cref="T:FileSystem9" />).
        /// </summary>
        /// <value>
        ///   <c>true</c> if remote host is <see cref="T:FileSystem9" />; otherwise, <c>false</c>.
        /// </value>
        public bool AllowRemoteHost { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether multiple instances of this connection can run concurrently.
        /// </summary>
        /// <value>
        ///   <c>true</c> if multiple instances can run concurently; otherwise, <c>false</c>.
        /// </value>
        public bool AllowMultipleInstances { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can copy entries.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can copy entries; otherwise, <c>false</c>.
        /// </value>
        public bool CanCopy { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can snapshot.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can snapshot; otherwise, <c>false</c>.
        /// </value>
        public bool CanSnapshot { get; set; }

        /// <summary>
        /// Gets or sets the supported authentication formats.
        /// </summary>
        /// <value>
        /// The supported authentication formats.
        /// </value>
        public string[] SupportedAuthenticationFormats { get; set; }
    }
}
