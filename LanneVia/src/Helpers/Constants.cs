/*
 * Exposes one public static, writable product identifier string for auto-renewable ads.
 */
namespace LanneVia.Helpers
{
	public partial class Constants
    {
        #region 
        public static string autoRenewableAdsID = "YOUR_AUTO_RENEWABLE_ADS_PRODUCT_ID";
        #endregion

    }
}
