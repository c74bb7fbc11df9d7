using GalrozaOne.MrAdvice.Annotation;

namespace GalrozaOne.Core.External
{
    /// <summary>
    /// External source
    /// </summary>
    [DynamicHandle]
    public interface IExternalComponentSource
    {
        /// <summary>
        /// To authenticate the other way
        /// </summary>
        /// <returns></returns>
        [ExternalInvoke(Command = "login", WithAuthentication = true)]
        ExternalLoginValidation TryLogin([ExternalInvokeParameter(Name = "instance")] string instance = null);

        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <returns></returns>
        [ExternalInvoke(Command = "information")]
        ExternalComponentSourceInformation GetInformation();

        /// <summary>
        /// Gets the instances.
        /// </summary>
        /// <returns></returns>
        [ExternalInvoke(Command = "instances")]
        ExternalComponentSources GetInstances();

        /// <summary>
        /// Gets the components.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        [ExternalInvoke(Command = "components", WithAuthentication = true)]
        ExternalComponents GetComponents([ExternalInvokeParameter(Name = "instance")] string instance = null);

        /// <summary>
        /// Gets the component files.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        [ExternalInvoke(Command = "files", WithAuthentication = true)]
        ExternalComponentFiles GetComponentFiles([ExternalInvokeParameter(Name = "component")] string component, [ExternalInvokeParameter(Name = "instance")] string instance = null);

        /// <summary>
        /// Takes the relevant action in order to have backups versioned.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="instance">The instance.</param>
        /// <returns>Component files.</returns>
        [ExternalInvoke(Command = "snapshot", WithAuthentication = true)]
        ExternalComponentBackupFiles Snapshot([ExternalInvokeParameter(Name = "component")] string component, [ExternalInvokeParameter(Name = "instance")] string instance = null);

        /// <summary>
        /// Takes the relevant action in order to have backups versioned.<br/>
        /// Will copy all files into given target path.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="instance">The instance.</param>
        /// <returns>Component files.</returns>
        [ExternalInvoke(Command = "copy", WithAuthentication = true)]
        ExternalComponentBackupFiles Copy([ExternalInvokeParameter(Name = "component")] string component, [ExternalInvokeParameter(Name = "target")] string targetPath, [ExternalInvokeParameter(Name = "instance")] string instance = null);
    }
}
