/*
 * Holds static layout values for option bars and question text: an icon cap picked by column
 * width, fixed bar colors for normal and full-screen views, and font sizes stepped by screen
 * height.
 */
using System.Security.Cryptography;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace LanneVia.Helpers
{
    public static class Globals 
    {
        /// <summary>
        /// Bounds are inclusive, so 35 gives 4, 40 gives 8 and 46 gives 10.
        /// </summary>
        public static int MaxUserIconsPerOptionOn2Options(int columnWidthPercent)
        {
            if (columnWidthPercent <= 35)
                return 4;

            if (columnWidthPercent <= 45)
                return 8;

            return 10;
        }

        public static int MaxUserIconsPerOptionOnMultipleOptions = 3;

        #region public class Colors
        public static class Colors
        {
            public static Color OptionsBarLeft = Color.FromHex("#FFE0E0E0");
            public static Color OptionsBarRight = Color.FromHex("#4DFFFFFF");
            public static Color OptionsBarWrong = Color.FromHex("#FD0D1B");
            public static Color OptionsBarCorrect = Color.FromHex("#1BBA41");

            /// <summary>
            /// These eight-digit hex values lead with an alpha byte, so full-screen bars are
            /// translucent.
            /// </summary>
            public static Color OptionsBarFullScreenLeft = Color.FromHex("#20FFFFFF");
            public static Color OptionsBarFullScreenRight = Color.FromHex("#60FFFFFF");
            public static Color OptionsBarFullScreenCorrect = Color.FromHex("#801BBA41");
            public static Color OptionsBarFullScreenWrong = Color.FromHex("#80FD0D1B");
        }
        #endregion

        #region public class Text
        public static class Text
        {
            /// <summary>
            /// Evaluated on each read: a height of 650 gives 18, and 600 or less gives 16.
            /// </summary>
            public static double QuestionTitleSinglePage => (App.DisplayScreenHeight > 700 ? 20 : App.DisplayScreenHeight > 600 ? 18 : 16);
            public static double InfoBoxText => (App.DisplayScreenHeight > 700 ? 18 : App.DisplayScreenHeight > 600 ? 16 : 14);
        }
        #endregion
    }
}
