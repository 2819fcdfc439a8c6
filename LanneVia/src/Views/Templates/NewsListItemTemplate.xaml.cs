/*
 * Compiled-XAML list cell for news entries: both constructors build the layout, and the one taking
 * a News item also stores it in a private field.
 */
using LanneVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanneVia.Data;
using NLog;

namespace LanneVia.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsListItemTemplate : ViewCell
    {

        private News selectedItem;
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        public NewsListItemTemplate()
        {
            InitializeComponent();
        }

        public NewsListItemTemplate(News newsItem)
        {
            InitializeComponent();
            // The item is stored only after InitializeComponent has built the cell.
            selectedItem = newsItem;
        }
    }
}
