/*
 * Backs a XAML resource dictionary that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PririTixTheme : ResourceDictionary
    {
        public PririTixTheme()
        {
            // Loads the XAML-declared resources; skipping it leaves the dictionary empty.
            InitializeComponent();
        }
    }
}
