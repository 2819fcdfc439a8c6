/*
 * Gives every item in a list the same Xamarin.Forms data template, built once on
 * OpenQuestionsDefaultView.
 */
using Xamarin.Forms;

namespace LanneVia.Views.Templates
{
    public class OpenQuestionsTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate defaultTemplate;
        private readonly DataTemplate advertTemplate;

        public OpenQuestionsTemplateSelector()
        {
            // Retain instances!
            defaultTemplate = new DataTemplate(typeof(OpenQuestionsDefaultView));
        }
        /// <summary>
        /// Item and container are ignored, so every row gets the single template instance that the
        /// constructor created.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return defaultTemplate;
        }
    }
}
