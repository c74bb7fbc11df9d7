namespace GalrozaOne.AzureFileSystem.IO.FS9
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = false)]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AzureLocales
    {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;

        [System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("GalrozaOne.AzureFileSystem.IO.FS9.AzureLocales", typeof(AzureLocales).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = false)]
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
        
        public static string SharepointGroups {
            get {
                return ResourceManager.GetString("SharepointGroups", resourceCulture);
            }
        }
        
        public static string SharepointSites {
            get {
                return ResourceManager.GetString("SharepointSites", resourceCulture);
            }
        }
    }
}
