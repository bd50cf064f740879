#pragma warning disable 1591

namespace MelnoBex.Droid {
	
	
	/// <summary>
	/// Fallback classes, used at design-time to represent Android resources.
	/// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
        
        public partial class Style {
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Style() {
            }
        }
	}
}
#pragma warning restore 1591
