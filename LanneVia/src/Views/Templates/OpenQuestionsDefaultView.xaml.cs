/*
 * A XAML-built list cell whose height comes from an app-wide value.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Templates
{
	public partial class OpenQuestionsDefaultView : ViewCell
	{
		public OpenQuestionsDefaultView()
		{
			InitializeComponent();
            // Set after InitializeComponent, so it replaces any Height the XAML assigns.
            Height = App.InboxTileHeight;
        }
	}
}
