// The app's generated resource ids (Xamarin.Android's Resource.designer.cs) for the resources the code names.

[assembly: Android.Runtime.ResourceDesignerAttribute("PribeVio.TESSALink.Mobile.Droid.Resource", IsApplication = true)]

namespace PribeVio.TESSALink.Mobile.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		public partial class Id
		{
			// aapt resource value: 0x7f050000
			public const int InfoTitle = 2131034112;

			// aapt resource value: 0x7f050001
			public const int InfoSubtitle = 2131034113;
		}

		public partial class Layout
		{
			// aapt resource value: 0x7f030000
			public const int map_info_popup = 2130903040;
		}

		public partial class Style
		{
			// aapt resource value: 0x7f060000
			public const int MainTheme = 2131099648;

			// aapt resource value: 0x7f060001
			public const int splashscreen = 2131099649;
		}
	}
}
