/*
 * A Xamarin.Forms Editor subclass whose empty constructor adds nothing beyond Editor.
 */
using Xamarin.Forms;

namespace LanneVia.Controls
{
	public class NoCursorEditor : Editor
	{
		public NoCursorEditor()
		{
		}
	}
}
