using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Http;
using GalrozaOne.Http.IO.ContentStream;
using GalrozaOne.Localization;
using GalrozaOne.Log;
using GalrozaOne.Net;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Reset {
    /// <summary>
    /// Represents a strongly typed resource
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    [CompilerGenerated]
    public class ResetPageLocales {

        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager {
            get {
                if (ReferenceEquals(resourceMan, null)) {
                    var temp = new ResourceManager("GalrozaOne.Backup.Reset.ResetPageLocales", typeof(ResetPageLocales).Assembly);
                    resourceMan = temp;
                }

                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not configured yet.
        /// </summary>
        public static string NotConfigure {
            get {
                return ResourceManager.GetString("NotConfigure", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reset.
        /// </summary>
        public static string SubmitLabel {
            get {
                return ResourceManager.GetString("SubmitLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Account reset. Please quit the setup page and use this account.
        /// </summary>
        public static string SuccessLabel {
            get {
                return ResourceManager.GetString("SuccessLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Quit.
        /// </summary>
        public static string SuccessLabelButton {
            get {
                return ResourceManager.GetString("SuccessLabelButton", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reset Backup Server.
        /// </summary>
        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
    }
}
