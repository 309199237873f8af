#pragma warning disable 1591

namespace DALVINOR.MAP.Droid
{
#if false // The same attribute stands on Resource.designer.cs's part of the class.
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
#endif
	public partial class Resource
	{
		public partial class Style
		{
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style()
			{
			}
		}
	}
}
