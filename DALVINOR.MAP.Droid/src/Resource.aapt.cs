// The resource ids of Resources/ that the code uses and the designer parts lack, as Debian's aapt
// gives them (R.java of: aapt package -m -J gen -M Properties/AndroidManifest.xml -S Resources
// -I /usr/share/android-framework-res/framework-res.apk).
namespace DALVINOR.MAP.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int notification_action_background = 0x7f020000;
		}

		public partial class Id
		{
			public const int toolbar = 0x7f060000;
		}

		public partial class Layout
		{
			public const int toolbar = 0x7f040000;
		}

		public partial class Mipmap
		{
			public const int appicon = 0x7f030000;
		}
	}
}
