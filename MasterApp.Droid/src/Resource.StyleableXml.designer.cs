#pragma warning disable 1591

namespace MasterApp.Droid {
	
	
	/// <summary>Wrapper for the Android resource file, containing all application designer class references.</summary>
	public partial class Resource {
		public partial class Styleable {
			
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7F100000
			public const int xamarin_essentials_fileprovider_file_paths = 2131755008;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
