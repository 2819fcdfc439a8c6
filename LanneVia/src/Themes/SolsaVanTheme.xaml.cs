/*
 * Code-behind for a XAML-defined resource dictionary.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Shapes;

namespace LanneVia.Themes
{
  public partial class SolsaVanTheme : ResourceDictionary
  {
    public SolsaVanTheme()
    {
      // Loads the resources from the paired XAML; without this call the dictionary stays empty.
      InitializeComponent();
    }
  }
}
