using LanneVia.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanneVia.Views
{
    /// <summary>
    /// a Custom view that uses the View in its BindingContext as content
    /// </summary>
    public class BindingView : ContentView
    {
        /// <summary>
        /// Width is read once at construction, so a later rotation does not update it.
        /// </summary>
        public BindingView()
        {
            this.BindingContextChanged += BindingView_BindingContextChanged;
            var metrics = DeviceDisplay.MainDisplayInfo;
            // MainDisplayInfo.Width is in physical pixels; dividing by Density gives
            // device-independent units, e.g. 1080 px at density 3 becomes 360.
            this.WidthRequest = metrics.Width / metrics.Density; //Set Current width of device
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        private async void  BindingView_BindingContextChanged(object sender, EventArgs e)
        {
            var bindingView = sender as BindingView;
            if(bindingView!= null)
            {
                var innerView = bindingView.BindingContext as View;
                if(innerView!= null)
                {
                    // A context that is not a View leaves the previous Content in place.
                    bindingView.Content = innerView;
                }
            }
        }
    }
}
