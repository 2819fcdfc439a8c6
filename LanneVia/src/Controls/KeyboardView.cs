/*
 * A Xamarin.Forms Grid subclass whose empty constructor adds nothing beyond Grid.
 */
using Xamarin.Forms;

namespace LanneVia.Controls
{
	public class KeyboardView : Grid
	{ 
		public KeyboardView()
		{
		}
	}
}
