/*
 * Code-behind for a XAML resource dictionary whose resources are loaded from its markup when
 * constructed.
 */
namespace Access.Mobile.Platform.Themes {
    public partial class LightTheme : global::Xamarin.Forms.ResourceDictionary {
        public LightTheme() {
            this.InitializeComponent();
        }
    }
}
