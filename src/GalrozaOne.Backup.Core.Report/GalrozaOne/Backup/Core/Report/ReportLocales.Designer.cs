namespace GalrozaOne.Backup.Core.Report {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class ReportLocales {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    resourceMan = new System.Resources.ResourceManager("GalrozaOne.Backup.Core.Report.ReportLocales", typeof(ReportLocales).Assembly);
                }
                return resourceMan;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string AboutReportLabel {
            get {
                return ResourceManager.GetString("AboutReportLabel", resourceCulture);
            }
        }

        public static string AccountLabel {
            get {
                return ResourceManager.GetString("AccountLabel", resourceCulture);
            }
        }
        
        public static string DateFormat {
            get {
                return ResourceManager.GetString("DateFormat", resourceCulture);
            }
        }

        public static string EmailSubjectFormat {
            get {
                return ResourceManager.GetString("EmailSubjectFormat", resourceCulture);
            }
        }

        public static string ErrorFormat1 {
            get {
                return ResourceManager.GetString("ErrorFormat1", resourceCulture);
            }
        }

        public static string ErrorFormatN {
            get {
                return ResourceManager.GetString("ErrorFormatN", resourceCulture);
            }
        }

        public static string FailureFormat1 {
            get {
                return ResourceManager.GetString("FailureFormat1", resourceCulture);
            }
        }

        public static string FailureFormatN {
            get {
                return ResourceManager.GetString("FailureFormatN", resourceCulture);
            }
        }

        public static string Format {
            get {
                return ResourceManager.GetString("Format", resourceCulture);
            }
        }

        public static string OnDate {
            get {
                return ResourceManager.GetString("OnDate", resourceCulture);
            }
        }

        public static string TechSupportLabel {
            get {
                return ResourceManager.GetString("TechSupportLabel", resourceCulture);
            }
        }

        public static string WarningFormat1 {
            get {
                return ResourceManager.GetString("WarningFormat1", resourceCulture);
            }
        }

        public static string WarningFormatN {
            get {
                return ResourceManager.GetString("WarningFormatN", resourceCulture);
            }
        }
    }
}
