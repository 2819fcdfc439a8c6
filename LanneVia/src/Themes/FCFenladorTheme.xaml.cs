/*
 * Code-behind for a Xamarin.Forms resource dictionary whose entries are declared in XAML.
 */
namespace LanneVia.Themes {
    public partial class FCFenladorTheme : Xamarin.Forms.ResourceDictionary {
        
        public FCFenladorTheme() {
            // Loads the resources from the paired XAML file into this dictionary.
            this.InitializeComponent();
        }
    }
}
