#pragma warning disable 1591

namespace Pelrevio.MyPasswordApp.Droid
{
	/// <summary>
	/// IMPORTANT: This file is managed by the Xamarin.Android.Build.Tasks package and should
	/// not be modified manually.  To generate a new version of this file, you can either:
	///		1) Clean and rebuild your project.
	///		2) Run Xamarin.Android.UpdateResourceCacheTask.exe,
	///
	/// Developers should not be making modifications to this file.
	/// Unexpected edits to this file may cause errors in the Xamarin.Android application build.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.99")]
	public partial class Resource
	{
		
		public partial class Color
		{
			static Color()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Color() { }

		}
	}
}
