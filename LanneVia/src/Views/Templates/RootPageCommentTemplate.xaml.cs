/*
 * Shows a comment entry that, when tapped, logs an analytics event and opens the comments page for
 * the tapped question modally. The constructor flag picks which event is logged and whether the
 * friends-comments setting is cleared.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Templates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RootPageCommentTemplate : ContentView
	{
		/// <summary>
		/// Set once in the constructor; chooses the carousel or friends branch on every tap.
		/// </summary>
		bool fromCarousel;

        public RootPageCommentTemplate (bool isInCarousel)
		{
			InitializeComponent ();

            fromCarousel = isInCarousel;
		}

        void CommentTapped(object sender, EventArgs e)
        {
            // The tap gesture's parameter must be a boxed Guid; any other type makes this cast
            // throw.
            Guid qID = (Guid)((TappedEventArgs)e).Parameter;

            // An empty id means no question is attached, so the tap does nothing.
            if (qID != Guid.Empty)
            {
                if (fromCarousel)
                {
                    Helpers.General.TrackEvent("User clicked on carousel comment on AllDoneView");
                } else
                {
                    Helpers.General.TrackEvent("User clicked on friends comment on AllDoneView");
                    // Only the friends path turns this setting off.
                    Helpers.Settings.ShowLatestCommentsFromFriends = false;
                }

                QuestionCommentsPage qcp = new QuestionCommentsPage(qID, Guid.Empty);

                Navigation.PushModalAsync(qcp);
            }
        }
    }
}
