/*
 * Theme resource dictionary whose entries come from its paired XAML when constructed.
 */
using Xamarin.Forms;

namespace LanneVia.Themes
{
    public partial class LanneViaTheme : ResourceDictionary
    {
        public LanneViaTheme ()
        {
            InitializeComponent ();
        }
    }
}
