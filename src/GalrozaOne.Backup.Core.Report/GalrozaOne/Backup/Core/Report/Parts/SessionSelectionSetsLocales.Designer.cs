namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// Locales.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
public class SessionSelectionSetsLocales {
    
    /// <summary>
    /// Created lazily on first access to ResourceManager and then reused.
    /// </summary>
    private static global::System.Resources.ResourceManager resourceMan;
    
    /// <summary>
    /// Null until set, in which case lookups use the current UI culture.
    /// </summary>
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Resources.ResourceManager ResourceManager {
        get {
            // The null check is unsynchronized, so concurrent first calls may each build a
            // manager; whichever is assigned last is kept, and every one reads the same resources.
            if (object.ReferenceEquals(resourceMan, null)) {
                // The name must match the embedded resource's full name, or lookups return null.
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GalrozaOne.Backup.Core.Report.Parts.SessionSelectionSetsLocales", typeof(SessionSelectionSetsLocales).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Globalization.CultureInfo Culture {
        get {
            return resourceCulture;
        }
        set {
            resourceCulture = value;
        }
    }
    
    /// <summary>
    /// Read in resourceCulture; the result is null if the key is absent.
    /// </summary>
    public static string DefaultLabel {
        get {
            return ResourceManager.GetString("DefaultLabel", resourceCulture);
        }
    }
}
