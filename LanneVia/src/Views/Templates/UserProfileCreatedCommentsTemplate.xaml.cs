/*
 * Shows a user's created comments and, when one is tapped, reads the question ID carried by the
 * tap gesture and opens that question's comments page as a modal; an empty ID is only logged.
 */
using Newtonsoft.Json.Linq;
using NLog;
using Plugin.Connectivity;
using System;
using System.Diagnostics;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfileCreatedCommentsTemplate : ContentView
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public UserProfileCreatedCommentsTemplate()
        {
            InitializeComponent();
        }

        public async void OnCommentTapped(object sender, EventArgs e)
        {
            Logger.Debug($"OnCommentTapped -> Start.");

            // The tap gesture's parameter must be a boxed Guid, because a null or other type
            // throws here before the empty check runs.
            var questionId = (Guid)((TappedEventArgs)(e)).Parameter;

            if(questionId != Guid.Empty)
            {
                Logger.Debug($"Tapped Question ID is '{questionId}'.");

                var qcp = new QuestionCommentsPage(questionId, Guid.Empty);

                // Navigation comes from this view's own navigation.
                await Navigation.PushModalAsync(qcp);
            }
            else
            {
                Logger.Info($"Comment ID is null.");
            }

            Logger.Debug($"OnCommentTapped -> End.");
        }

    }
}
