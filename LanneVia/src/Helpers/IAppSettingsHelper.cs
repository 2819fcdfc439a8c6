/*
 * Contract with one method for opening the app's settings.
 */
namespace LanneVia.Helpers
{
    public interface IAppSettingsHelper
    {
		void OpenAppSettings();
    }
}
