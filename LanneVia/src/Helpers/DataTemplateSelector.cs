using LanneVia.Data;
using LanneVia.Views.Onboarding;
using Xamarin.Forms;

namespace LanneVia.Helpers
{
    public class AlternateColorDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EvenTemplate { get; set; }
        public DataTemplate UnevenTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Odd rowId picks UnevenTemplate, and negative odd ids do too, since -1 % 2 is -1.
            // Zero and even ids pick EvenTemplate.
            if (((SelectFollowingPage.userProposalsClass) item).rowId % 2 != 0)
            {
                return UnevenTemplate;
            }

            return EvenTemplate;
        }
    }
    
    class ChatDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate JoinedTemplate { get; set; }
        public DataTemplate OpenTemplate { get; set; }
        public DataTemplate ProposeTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            
            // The item must be a Questions, or the cast throws.
            var question = (Questions) item;
            
            //By default, if it is sortableByVotes -> The Question is joined and therefore you will access it over right side (with Background)
            if (question.SortResultsByVotes)
            {
                // Checked first, so a joined "propose" question still gets JoinedTemplate.
                return JoinedTemplate;
            }
            
            //The Question titled "propose" is the predefined proposal - so you get another design template, too
            if (question.Question == "propose")
            {
                // This is an exact, case-sensitive match.
                return ProposeTemplate;
            }
            
            //else no join - results will not be sorted
            return OpenTemplate;
        }
    }
}
