#pragma warning disable 1591

namespace Access.Mobile.Platform.Droid {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {
		
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Drawable {
			public const int notification_icon = 0x7f080001;
		}

		public partial class Layout {
			public const int tabs = 0x7f0b0001;
			public const int toolbar = 0x7f0b0002;
		}

		public partial class Style {
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
