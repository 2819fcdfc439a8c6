/*
 * A Xamarin.Forms list cell whose content is defined entirely in its XAML, which is compiled ahead
 * of time.
 */
using NLog;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentSkeletonTemplate : ViewCell
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public CommentSkeletonTemplate()
        {
            // Builds the cell's views from the XAML; without this call the cell has no content.
            InitializeComponent();
        }
    }
}
