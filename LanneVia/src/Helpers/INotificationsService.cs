/*
 * Contract to check and request remote notification registration and reset the badge.
 */
namespace LanneVia.Helpers
{
    public interface INotificationsService
    {
        bool registeredForNotifications();
        void RegisterForRemoteNotifications();
		void ResetBadge();
    }
}
