using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Static
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyPage : ContentPage
    {
    }
}
