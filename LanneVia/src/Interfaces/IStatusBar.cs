/*
 * Contract with separate calls to hide and show the status bar.
 */
namespace LanneVia.Interfaces
{
	public interface IStatusBar
	{
		void HideStatusBar();

		void ShowStatusBar();
	}
}
