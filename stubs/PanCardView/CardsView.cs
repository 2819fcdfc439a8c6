// Stand-in for the package CardsView (PanCardView; no registry serves it): CardsView and CarouselView show the
// view at SelectedIndex out of ItemsSource (a list of views) and raise ItemAppearing when it becomes current.
using System.Collections;
using System.Linq;
using Xamarin.Forms;
using PanCardView.EventArgs;
using PanCardView.Extensions;

namespace PanCardView
{
    public delegate void CardsViewItemAppearingHandler(CardsView view, ItemAppearingEventArgs args);

    public class CardsView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CardsView),
                propertyChanged: (bindable, oldValue, newValue) => ((CardsView)bindable).OnItemsSourceChanged());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), -1,
                propertyChanged: (bindable, oldValue, newValue) => ((CardsView)bindable).ShowSelected());

        /// <summary>
        /// IsCyclical, IsUserInteractionEnabled, IsAutoNavigatingAnimationEnabled and
        /// VerticalSwipeThresholdDistance are only stored: nothing here reads them, so there is no
        /// swiping, looping or animation, unlike PanCardView, where the user swipes from card to
        /// card.
        /// </summary>
        public static readonly BindableProperty IsCyclicalProperty =
            BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(CardsView), false);

        public static readonly BindableProperty IsUserInteractionEnabledProperty =
            BindableProperty.Create(nameof(IsUserInteractionEnabled), typeof(bool), typeof(CardsView), true);

        public static readonly BindableProperty IsAutoNavigatingAnimationEnabledProperty =
            BindableProperty.Create(nameof(IsAutoNavigatingAnimationEnabled), typeof(bool), typeof(CardsView), true);

        public static readonly BindableProperty VerticalSwipeThresholdDistanceProperty =
            BindableProperty.Create(nameof(VerticalSwipeThresholdDistance), typeof(double), typeof(CardsView), 30.0);

        public event CardsViewItemAppearingHandler ItemAppearing;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public bool IsCyclical
        {
            get => (bool)GetValue(IsCyclicalProperty);
            set => SetValue(IsCyclicalProperty, value);
        }

        // Whether the user may swipe between the items.
        public bool IsUserInteractionEnabled
        {
            get => (bool)GetValue(IsUserInteractionEnabledProperty);
            set => SetValue(IsUserInteractionEnabledProperty, value);
        }

        public bool IsAutoNavigatingAnimationEnabled
        {
            get => (bool)GetValue(IsAutoNavigatingAnimationEnabledProperty);
            set => SetValue(IsAutoNavigatingAnimationEnabledProperty, value);
        }

        public double VerticalSwipeThresholdDistance
        {
            get => (double)GetValue(VerticalSwipeThresholdDistanceProperty);
            set => SetValue(VerticalSwipeThresholdDistanceProperty, value);
        }

        // New items: the first becomes current, or the selected one is shown anew.
        private void OnItemsSourceChanged()
        {
            int count = CardViewExtensions.Count(ItemsSource);
            if (count > 0 && (SelectedIndex < 0 || SelectedIndex >= count))
                SelectedIndex = 0;
            else
                ShowSelected();
        }

        private void ShowSelected()
        {
            Children.Clear();
            object item = ItemsSource?.Cast<object>().ElementAtOrDefault(SelectedIndex);
            if (SelectedIndex < 0 || item == null)
                return;
            // Only an item that is itself a View is shown, filling the layout. PanCardView can
            // build views from other items, but here such items show nothing, though ItemAppearing
            // is still raised.
            if (item is View view)
            {
                SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
                SetLayoutFlags(view, AbsoluteLayoutFlags.All);
                Children.Add(view);
            }
            ItemAppearing?.Invoke(this, new ItemAppearingEventArgs(SelectedIndex, item));
        }
    }

    public class CarouselView : CardsView
    {
    }
}

namespace PanCardView.EventArgs
{
    public class ItemAppearingEventArgs : System.EventArgs
    {
        public ItemAppearingEventArgs(int index, object item)
        {
            Index = index;
            Item = item;
        }

        public int Index { get; }

        public object Item { get; }
    }
}

namespace PanCardView.Extensions
{
    public static class CardViewExtensions
    {
        public static int Count(this IEnumerable items) => items == null ? 0 : Enumerable.Count(items.Cast<object>());
    }
}
