using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Intel.DSA.CommonCore.Resources;

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[DebuggerNonUserCode]
[CompilerGenerated]
public class Resources
{
	private static ResourceManager resourceMan;

	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public static ResourceManager ResourceManager
	{
		get
		{
			if (resourceMan == null)
			{
				resourceMan = new ResourceManager("Intel.DSA.CommonCore.Resources.Resources", typeof(Resources).Assembly);
			}
			return resourceMan;
		}
	}

	/// <summary>
	///   Looks up a localized string similar to the DSA page of a production build.
	/// </summary>
	public static string DsaUrl => ResourceManager.GetString("DsaUrl");

	/// <summary>
	///   Looks up a localized string similar to the DSA page of a beta build.
	/// </summary>
	public static string DsaBetaUrl => ResourceManager.GetString("DsaBetaUrl");
}
