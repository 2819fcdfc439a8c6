namespace Ads
{
	public interface IAdInterstitial
	{
		// Shows the interstitial
		void ShowAd();
	}
}
