/*
 * Checks an update server for a version newer than the one of this provider's assembly. When one
 * exists, it writes an update marker file and runs the downloaded updater, starting the service if
 * that does not succeed. Run first tries with the injected network and branding configuration. On
 * any exception it retries once with boot configuration built from an empty source stack. Upgrade
 * finds the current channel from the running version, compares that channel's upgrade version,
 * writes the marker, then starts the update and waits for it to exit.
 */
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Update;
using GalrozaOne.Information;
using GalrozaOne.Log.File;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Setup;
using GalrozaOne.SystemService;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GalrozaOne.Updater
{
    /// <summary>
    /// Application update provider.
    /// </summary>
    public class ApplicationUpdateProvider
    {
        /// <summary>
        /// Network configuration
        /// </summary>
        protected INetworkConfiguration NetworkConfiguration { get; [InjectDependency] private set; }
        /// <summary>
        /// The service controller.
        /// </summary>
        protected IServiceController ServiceController { get; [InjectDependency] private set; }
        /// <summary>
        /// Branding
        /// </summary>
        protected BrandingConfiguration BrandingConfiguration { get; [InjectDependency] private set; }
        /// <summary>
        /// Runs this instance.
        /// </summary>
        public void Run()
        {
            // Any exception from the injected configuration or from Upgrade itself lands in the
            // empty catch and leads to the boot-configuration retry.
            try
            {
                Upgrade(NetworkConfiguration, BrandingConfiguration);
                return;
            }
            catch
            {
            }
            // if anything goes wrong, use boot config
            var configuration = ConfigurationStack.FromSources(Array.Empty<IConfigurationSource>());
            // This second attempt is not guarded, so an exception here propagates out of Run.
            Upgrade(new AgentBootConfiguration(configuration), new BrandingConfiguration(configuration));
        }

        private void Upgrade(INetworkConfiguration networkConfiguration, BrandingConfiguration brandingConfiguration)
        {
            // The CSV writer scope covers every Log9 call below, including the early return and
            // the service start.
            using (Log9WriterScope.Create(new CsvLog9Writer()))
            {
                var assembly = GetType().Assembly;
                var version = ProductInformation.Get(assembly).Version;
                Log9.Write($"Running version is {version}");

                var download = Download.Create(ChannelProduct.Backup, networkConfiguration, brandingConfiguration)
                    .WithManifest(IsWindowsManifest());
                Log9.WriteDebug($"Update server is {download.Server}");

                var currentChannel = download.ForVersion(version).ProductChannel;
                Log9.Write($"Agent channel is {currentChannel}");

                var upgradeDownload = download.UpgradeChannel(currentChannel);
                var remoteVersion = upgradeDownload.ProductVersion;
                Log9.Write($"Remote version is {remoteVersion}");
                // For example, running 2.1 against a remote 2.1 or 2.0 exits here; only a strictly
                // greater remote version continues.
                if (remoteVersion <= version)
                {
                    Log9.WriteDebug("No update available, exiting");
                    return;
                }
                try
                {
                    // The parent folder is created before the one-byte marker is written; lacking
                    // write permission is ignored, so the download still goes ahead.
                    if (!Directory.Exists(Path.GetDirectoryName(Configuration.File.UpdatePath)))
                        Directory.CreateDirectory(Path.GetDirectoryName(Configuration.File.UpdatePath));
                    using (var stream = File.Create(Configuration.File.UpdatePath))
                    {
                        stream.WriteByte(1);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                }
                try
                {
                    Log9.WriteDebug("Downloading update…");
                    var updateStartInfo = upgradeDownload.StartUpdate();
                    // Returns only when the updater reports success after exiting; a false result
                    // or an exception falls through to starting the service.
                    if (updateStartInfo.Run(waitForExit: true))
                        return;
                }
                catch (Exception exception)
                {
                    Log9.WriteError($"Exception while downloading update (antiviruses={GetAntiviruses()}): {exception}");
                }
                ServiceController.Start(Configuration.Service.Name);
            }
        }

        private static bool IsWindowsManifest()
        {
            return Download.IsWindowsManifest();
        }

        /// <summary>
        /// Feeds the error log, where "-" marks a null list and an empty list gives an empty
        /// string.
        /// </summary>
        private static string GetAntiviruses()
        {
            var antiviruses = OSInformation.GetAntiviruses();
            if (antiviruses == null)
                return "-";
            return string.Join(", ", antiviruses);
        }
    }
}
