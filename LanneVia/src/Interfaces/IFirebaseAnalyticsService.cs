namespace LanneVia.Interfaces
{
	/// <summary>
	/// Platform implementations send analytics events to Firebase, which shared Xamarin.Forms code
	/// cannot reach directly.
	/// </summary>
	public interface IFirebaseAnalyticsService
	{
		void LogEvent(string eventName);

		void LogEvent(string eventName, string parameterName, string parameterValue);
	}
}
