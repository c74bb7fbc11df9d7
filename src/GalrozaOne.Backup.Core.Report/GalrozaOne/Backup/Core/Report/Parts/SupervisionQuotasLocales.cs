using System.CodeDom.Compiler;
using System.Diagnostics;

namespace GalrozaOne.Backup.Core.Report.Parts;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
public class SupervisionQuotasLocales
{
	private static global::System.Resources.ResourceManager resourceMan;

	private static global::System.Globalization.CultureInfo resourceCulture;

	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
	public static global::System.Resources.ResourceManager ResourceManager
	{
		get
		{
			if (resourceMan == null)
			{
				resourceMan = new global::System.Resources.ResourceManager("GalrozaOne.Backup.Core.Report.Parts.SupervisionQuotasLocales", typeof(SupervisionQuotasLocales).Assembly);
			}
			return resourceMan;
		}
	}

	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
	public static global::System.Globalization.CultureInfo Culture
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

	public static string NoUse => ResourceManager.GetString("NoUse", resourceCulture);

	public static string Percent => ResourceManager.GetString("Percent", resourceCulture);
}
