/*
 * Reusable content view for a quiz summary item, compiled from its paired XAML, holding no state.
 */
using NLog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Quiz
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class QuizQuestionsSummaryItemTemplate : ContentView
  {
    public QuizQuestionsSummaryItemTemplate()
    {
      // Builds the XAML-defined layout; named elements are null until this call runs.
      InitializeComponent();
    }
  }
}
