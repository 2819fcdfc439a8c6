/*
 * Holds one option of a multi-answer question: its ID, text, sort position, selection state and
 * the background and text colors for the selected and unselected states.
 */
using Xamarin.Forms;

namespace LanneVia.Data
{
    public class MultiAnswerQuestionButtonInfo
    {
        public int OptionID{ get; set; }

        public string OptionText{ get; set; }

        public int SortID{ get; set; }

        public bool Selected{ get; set; }

        public Color SelectedColor{ get; set; }

        public Color UnSelectedColor{ get; set; }

        public Color SelectedTextColor { get; set; }

        public Color UnSelectedTextColor { get; set; }
    }
}
