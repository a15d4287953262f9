/*
 * Code-behind for a XAML resource dictionary whose constructor loads the resources defined in its
 * paired markup.
 */
namespace Access.Mobile.Platform.Themes {
    public partial class Fonts : global::Xamarin.Forms.ResourceDictionary {
        public Fonts() {
            this.InitializeComponent();
        }
    }
}
