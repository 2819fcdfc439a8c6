/*
 * Code-behind for a theme whose contents are defined and compiled from XAML.
 */
using Xamarin.Forms.Xaml;

namespace LanneVia.Themes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BelnotixGarvoviaTheme
	{
		public BelnotixGarvoviaTheme ()
		{
			// Loads the XAML-declared contents into this instance.
			InitializeComponent ();
		}
	}
}
