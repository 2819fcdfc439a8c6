// Stand-in for the phone (stubs/Host): its screen. After each command it shows the page on top as text, each
// element a user can act on numbered, and it takes the user's commands from standard input, so a person types
// them and a script pipes them. Start: dotnet run --project stubs/Host -- [data-folder]  (default ~/.lannevia)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LanneVia.Host
{
    /// <summary>The screen: <see cref="Show"/> gives the page on top as text, <see cref="Do"/> runs a command.</summary>
    public static class Screen
    {
        private const string Help =
            "Commands: tap N | type N text | toggle N | pick N choice | swipe N left|right|down | back | answer text | " +
            "push <type> <id> [news-date] [tap] | sleep | resume | show | wait S | quit";

        private static List<Target> targets = new List<Target>();
        private static int errorsShown;
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<(object, DataTemplate, int), View>> itemViews =
            new ConditionalWeakTable<ItemsView, Dictionary<(object, DataTemplate, int), View>>();
        private static readonly ConditionalWeakTable<Cell, object> appearedCells = new ConditionalWeakTable<Cell, object>();

        public static int Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".lannevia");
            Phone.Start(folder);
            Console.Out.WriteLine(Show());
            for (string line = Console.In.ReadLine(); line != null && line.Trim() != "quit"; line = Console.In.ReadLine())
            {
                if (line.Trim().Length == 0)
                    continue;
                if (Console.IsInputRedirected)
                    Console.Out.WriteLine("> " + line.Trim());
                Console.Out.WriteLine(Do(line));
            }
            LogManager.Shutdown();
            return 0;
        }

        /// <summary>Waits until the UI thread is idle and gives the screen as text.</summary>
        public static string Show()
        {
            bool idle = Phone.WaitIdle();
            return (idle ? "" : $"(still working after {Phone.IdleTimeout.TotalSeconds:0} s)\n") + Phone.Invoke(Render);
        }

        /// <summary>Runs one command as a user gives it, once the UI thread is idle; gives what the command
        /// says and the screen after it.</summary>
        public static string Do(string command)
        {
            Phone.WaitIdle();
            string message;
            try
            {
                message = Execute(command.Trim());
            }
            catch (Exception e)
            {
                Phone.Crash(e);
                message = null;
            }
            return (message == null ? "" : message + "\n") + Show();
        }

        private static string Execute(string command)
        {
            string[] words = command.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0].ToLowerInvariant() : "";
            string rest = command.Length > verb.Length ? command.Substring(verb.Length).Trim() : "";
            switch (verb)
            {
                case "show":
                    return null;
                case "wait":
                    if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                        return "wait S: S seconds.";
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    return null;
                case "sleep":
                    Phone.Sleep();
                    return null;
                case "resume":
                    Phone.Resume();
                    return null;
                case "back":
                    Phone.Back();
                    return null;
                case "answer":
                    return Phone.Answer(rest);
                case "push":
                    string[] push = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    bool tapped = push.Length > 2 && push[^1] == "tap";
                    int given = push.Length - (tapped ? 1 : 0);
                    if (given < 2 || given > 3)
                        return "push <type> <id> [news-date] [tap]";
                    Phone.Push(push[0], push[1], given == 3 ? push[2] : null, tapped);
                    return null;
                case "tap":
                case "type":
                case "toggle":
                case "pick":
                case "swipe":
                    if (words.Length < 2 || !int.TryParse(words[1], out int number) || number < 1 || number > targets.Count)
                        return $"{verb}: no element {(words.Length > 1 ? words[1] : "")} on the screen.";
                    string argument = words.Length > 2 ? words[2] : "";
                    return Phone.Invoke(() => Act(verb, targets[number - 1], argument));
                default:
                    return Help;
            }
        }

        private static string Act(string verb, Target target, string argument)
        {
            if (Phone.IsAsleep)
                return "The app is in the background.";
            if (Phone.Dialogs.Count > 0)
                return "A dialog is open: answer it or go back.";
            if (target.Element is VisualElement visual && !visual.IsEnabled)
                return "That element is disabled.";
            switch (verb)
            {
                case "tap" when target.Tap != null:
                    return target.Tap();
                case "type" when target.Type != null:
                    return target.Type(argument);
                case "toggle" when target.Toggle != null:
                    return target.Toggle();
                case "pick" when target.Pick != null:
                    return target.Pick(argument);
                case "swipe" when target.Swipe != null:
                    string direction = argument.ToLowerInvariant();
                    return direction == "left" || direction == "right" || direction == "down"
                        ? target.Swipe(direction) : "swipe N left|right|down";
                default:
                    return $"That element does not take {verb}.";
            }
        }

        // The screen as text; runs on the UI thread.
        private static string Render()
        {
            targets = new List<Target>();
            var lines = new List<Line>();
            Page top = Phone.TopPage();
            if (Phone.IsAsleep)
                lines.Add(Plain("(the app is in the background: resume, or push <type> <id> tap)"));
            else if (top != null)
                RenderPage(top, lines);
            var text = new System.Text.StringBuilder();
            foreach (Line line in lines.Where(l => !l.Image))
                text.Append(' ', 2 * line.Depth).Append(line.Bullet ? "- " : "").AppendLine(line.Text);
            if (!Phone.IsAsleep)
                foreach (object dialog in Phone.Dialogs.ToArray().Reverse())
                    RenderDialog(dialog, text);
            lock (Phone.Errors)
                foreach (Exception e in Phone.Errors.Skip(errorsShown))
                    text.AppendLine($"!! unhandled exception on the UI thread (a phone would end the app): {e.GetType().Name}: {e.Message}");
            errorsShown = Phone.Errors.Count;
            return text.ToString().TrimEnd('\n');
        }

        private static void RenderPage(Page top, List<Line> lines)
        {
            var chain = new List<Page>();
            for (Page page = top; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                chain.Add(page);
            Page shown = chain.Last();
            lines.Add(new Line { Text = $"== {shown.GetType().Name}{(string.IsNullOrEmpty(shown.Title) ? "" : $" \"{shown.Title}\"")} ==" });
            if (chain.Any(p => p.IsBusy))
                lines.Add(Plain("(busy)"));
            foreach (CarouselPage carousel in chain.OfType<CarouselPage>())
            {
                int index = carousel.Children.IndexOf(carousel.CurrentPage);
                lines.Add(AddTarget(new Target
                {
                    Element = carousel,
                    Swipe = direction => Step(index, carousel.Children.Count, direction, false, i => carousel.CurrentPage = carousel.Children[i])
                }, $"pages: {index + 1}/{carousel.Children.Count}"));
            }
            if (chain.OfType<NavigationPage>().Any() && NavigationPage.GetHasNavigationBar(shown))
                foreach (ToolbarItem item in shown.ToolbarItems)
                    lines.Add(AddTarget(new Target { Element = item, Tap = () => Run(((IMenuItemController)item).Activate) }, "toolbar: " + (item.Text ?? Describe(item.IconImageSource))));
            if (shown is ContentPage content && content.Content != null)
                Walk(content.Content, lines);
        }

        private static void RenderDialog(object dialog, System.Text.StringBuilder text)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    text.AppendLine("-- alert: " + alert.Title);
                    AppendIf(text, alert.Message);
                    text.AppendLine("   answer: " + string.Join(" | ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)));
                    break;
                case ActionSheetArguments sheet:
                    text.AppendLine("-- action sheet: " + sheet.Title);
                    text.AppendLine("   answer: " + string.Join(" | ", sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null)));
                    break;
                case PromptArguments prompt:
                    text.AppendLine("-- prompt: " + prompt.Title);
                    AppendIf(text, prompt.Message);
                    text.AppendLine($"   answer: <text> for {prompt.Accept} (placeholder \"{prompt.Placeholder}\", text \"{prompt.InitialValue}\"); back: {prompt.Cancel}");
                    break;
            }
        }

        private static void AppendIf(System.Text.StringBuilder text, string message)
        {
            if (!string.IsNullOrEmpty(message))
                text.AppendLine("   " + OneLine(message));
        }

        // An element and what is inside it. Gesture recognizers make it an element to tap or swipe, whose line
        // takes the texts inside it.
        private static void Walk(Element element, List<Line> lines)
        {
            // A date picker that has the focus shows its dialog, also when the picker itself is hidden.
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0) && !(visual is DatePicker && visual.IsFocused))
                return;
            var view = element as View;
            var taps = view?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            var swipes = view?.GestureRecognizers.OfType<SwipeGestureRecognizer>().ToList();
            if (view == null || (taps.Count == 0 && swipes.Count == 0))
            {
                Content(element, lines);
                return;
            }
            var target = new Target { Element = view };
            if (taps.Count > 0)
                target.Tap = () => Run(() => taps.ForEach(t => t.SendTapped(view)));
            if (swipes.Count > 0)
                target.Swipe = direction =>
                {
                    var matching = swipes.Where(s => s.Direction.HasFlag(ToSwipeDirection(direction))).ToList();
                    if (matching.Count == 0)
                        return "It does not take that swipe.";
                    return Run(() => matching.ForEach(s => s.SendSwiped(view, ToSwipeDirection(direction))));
                };
            Container(lines, target, taps.Count > 0 ? "tap" : "swipe", inner => Content(element, inner));
        }

        private static void Content(Element element, List<Line> lines)
        {
            switch (element)
            {
                case Label label:
                    string text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrWhiteSpace(text))
                        lines.Add(Plain(OneLine(text)));
                    foreach (Span span in label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? Enumerable.Empty<Span>())
                        lines.Add(AddTarget(new Target
                        {
                            Element = label,
                            Tap = () => Run(() => span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(t => t.SendTapped(label)))
                        }, "tap: " + OneLine(span.Text)));
                    break;
                case Button button:
                    lines.Add(AddTarget(new Target { Element = button, Tap = () => Click(button) },
                        "button: " + (string.IsNullOrEmpty(button.Text) ? Describe(button.ImageSource) : OneLine(button.Text)) + Disabled(button)));
                    break;
                case ImageButton imageButton:
                    lines.Add(AddTarget(new Target { Element = imageButton, Tap = () => Click(imageButton) }, "button: " + Describe(imageButton.Source) + Disabled(imageButton)));
                    break;
                case Entry entry:
                    lines.Add(AddTarget(TextTarget(entry, entry.Text, t => entry.Text = entry.MaxLength >= 0 && t.Length > entry.MaxLength ? t.Substring(0, entry.MaxLength) : t,
                        () => ((IEntryController)entry).SendCompleted()),
                        $"entry \"{entry.Placeholder}\": {(entry.IsPassword ? new string('•', entry.Text?.Length ?? 0) : entry.Text)}{Disabled(entry)}"));
                    break;
                case Editor editor:
                    // The platform sends an editor's Completed when it loses the focus.
                    lines.Add(AddTarget(TextTarget(editor, editor.Text, t => editor.Text = t, editor.SendCompleted),
                        $"editor \"{editor.Placeholder}\": {OneLine(editor.Text ?? "")}{Disabled(editor)}"));
                    break;
                case SearchBar search:
                    lines.Add(AddTarget(TextTarget(search, search.Text, t => search.Text = t, ((ISearchBarController)search).OnSearchButtonPressed),
                        $"search \"{search.Placeholder}\": {search.Text}"));
                    break;
                case Switch toggle:
                    var switchTarget = new Target { Element = toggle, Toggle = () => Run(() => toggle.IsToggled = !toggle.IsToggled) };
                    switchTarget.Tap = switchTarget.Toggle;
                    lines.Add(AddTarget(switchTarget, "switch: " + (toggle.IsToggled ? "on" : "off") + Disabled(toggle)));
                    break;
                case CheckBox checkBox:
                    var checkTarget = new Target { Element = checkBox, Toggle = () => Run(() => checkBox.IsChecked = !checkBox.IsChecked) };
                    checkTarget.Tap = checkTarget.Toggle;
                    lines.Add(AddTarget(checkTarget, "check box: " + (checkBox.IsChecked ? "[x]" : "[ ]") + Disabled(checkBox)));
                    break;
                case RadioButton radio:
                    var radioTarget = new Target { Element = radio, Toggle = () => Run(() => radio.IsChecked = true) };
                    radioTarget.Tap = radioTarget.Toggle;
                    lines.Add(AddTarget(radioTarget, $"radio: {(radio.IsChecked ? "(x)" : "( )")} {radio.Content}"));
                    break;
                case Picker picker:
                    lines.Add(AddTarget(new Target
                    {
                        Element = picker,
                        Pick = choice =>
                        {
                            int index = picker.Items.ToList().FindIndex(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase));
                            return index < 0 ? "Pick one of: " + string.Join(" | ", picker.Items) : Chosen(picker, () => picker.SelectedIndex = index);
                        }
                    }, $"picker \"{picker.Title}\": {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")} (choices: {string.Join(" | ", picker.Items)}){Disabled(picker)}"));
                    break;
                case DatePicker datePicker:
                    lines.Add(AddTarget(new Target
                    {
                        Element = datePicker,
                        Pick = choice => DateTime.TryParseExact(choice, new[] { "dd.MM.yyyy", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                            ? Chosen(datePicker, () => datePicker.Date = date) : "Pick a date as dd.MM.yyyy."
                    }, "date picker: " + datePicker.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) + Disabled(datePicker)));
                    break;
                case TimePicker timePicker:
                    lines.Add(AddTarget(new Target
                    {
                        Element = timePicker,
                        Pick = choice => TimeSpan.TryParseExact(choice, "hh\\:mm", CultureInfo.InvariantCulture, out TimeSpan time)
                            ? Chosen(timePicker, () => timePicker.Time = time) : "Pick a time as HH:mm."
                    }, "time picker: " + timePicker.Time.ToString("hh\\:mm", CultureInfo.InvariantCulture)));
                    break;
                case Slider slider:
                    lines.Add(AddTarget(new Target { Element = slider, Pick = value => SetNumber(value, v => slider.Value = v) },
                        $"slider: {slider.Value.ToString(CultureInfo.InvariantCulture)} ({slider.Minimum}..{slider.Maximum})"));
                    break;
                case Stepper stepper:
                    lines.Add(AddTarget(new Target { Element = stepper, Pick = value => SetNumber(value, v => stepper.Value = v) },
                        $"stepper: {stepper.Value.ToString(CultureInfo.InvariantCulture)} ({stepper.Minimum}..{stepper.Maximum})"));
                    break;
                case ListView list:
                    RenderList(list, lines);
                    break;
                case ItemsView items:
                    RenderItems(items, lines);
                    break;
                case RefreshView refresh:
                    if (refresh.IsRefreshing)
                        lines.Add(Plain("(refreshing)"));
                    else
                        lines.Add(AddTarget(new Target { Element = refresh, Swipe = d => d == "down" ? Run(() => refresh.IsRefreshing = true) : "Swipe down to refresh." }, "pull to refresh"));
                    Children(refresh, lines);
                    break;
                case WebView web:
                    lines.Add(Plain("(web page: " + ((web.Source as UrlWebViewSource)?.Url ?? "html") + ")"));
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        lines.Add(Plain("(busy)"));
                    break;
                case Image image:
                    lines.Add(new Line { Image = true, Text = Describe(image.Source) });
                    break;
                default:
                    if (IsCardsView(element))
                        RenderCards((View)element, lines);
                    else if (element.GetType().GetProperty("Source")?.GetValue(element) is ImageSource source)
                        lines.Add(new Line { Image = true, Text = Describe(source) });   // the CachedImage stand-in
                    else
                        Children(element, lines);
                    break;
            }
        }

        private static void Children(Element element, List<Line> lines)
        {
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, lines);
        }

        private static void RenderList(ListView list, List<Line> lines)
        {
            var controller = (IListViewController)list;
            if (list.IsRefreshing)
                lines.Add(Plain("(refreshing)"));
            else if (list.IsPullToRefreshEnabled && controller.RefreshAllowed)
                lines.Add(AddTarget(new Target { Element = list, Swipe = d => d == "down" ? Run(controller.SendRefreshing) : "Swipe down to refresh." }, "pull to refresh"));
            if (controller.HeaderElement != null)
                Walk(controller.HeaderElement, lines);
            ITemplatedItemsList<Cell> rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < rows.Count; g++)
                {
                    ITemplatedItemsList<Cell> group = rows.GetGroup(g);
                    if (group.HeaderContent != null)
                        RenderCell(group.HeaderContent, lines);
                    for (int i = 0; i < group.Count; i++)
                        RenderRow(list, group[i], g, i, lines);
                }
            }
            else
            {
                for (int i = 0; i < rows.Count; i++)
                    RenderRow(list, rows[i], -1, i, lines);
            }
            if (controller.FooterElement != null)
                Walk(controller.FooterElement, lines);
        }

        private static void RenderRow(ListView list, Cell cell, int group, int index, List<Line> lines)
        {
            // Unlike a phone, which raises ItemAppearing each time a row scrolls into view and
            // only for rows on screen, this raises it for every row at once, only once per cell
            // for as long as the cell lives, and never raises ItemDisappearing.
            if (!appearedCells.TryGetValue(cell, out _))
            {
                appearedCells.Add(cell, null);
                ((IListViewController)list).SendCellAppearing(cell);
            }
            var target = new Target
            {
                Element = cell,
                Tap = () => cell.IsEnabled
                    ? Run(() => { if (group < 0) list.NotifyRowTapped(index, cell); else list.NotifyRowTapped(group, index, cell); })
                    : "That row is disabled."
            };
            Container(lines, target, list.SelectedItem != null && list.SelectedItem == cell.BindingContext ? "row (selected)" : "row", inner => RenderCell(cell, inner));
        }

        private static void RenderCell(Cell cell, List<Line> lines)
        {
            switch (cell)
            {
                case ViewCell viewCell:
                    if (viewCell.View != null)
                        Walk(viewCell.View, lines);
                    break;
                case TextCell textCell:
                    lines.Add(Plain(OneLine(string.Join(" · ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t))))));
                    break;
                case SwitchCell switchCell:
                    lines.Add(Plain(switchCell.Text ?? ""));
                    var switchTarget = new Target { Element = switchCell, Toggle = () => Run(() => switchCell.On = !switchCell.On) };
                    lines.Add(AddTarget(switchTarget, "switch: " + (switchCell.On ? "on" : "off")));
                    break;
                case EntryCell entryCell:
                    lines.Add(AddTarget(new Target
                    {
                        Element = entryCell,
                        Type = t => Run(() => { entryCell.Text = t; ((IEntryCellController)entryCell).SendCompleted(); })
                    }, $"entry {entryCell.Label} \"{entryCell.Placeholder}\": {entryCell.Text}"));
                    break;
            }
        }

        // CollectionView and CarouselView: their items made from the item template with the item as binding
        // context, as children of the view; a selectable item can be tapped.
        private static void RenderItems(ItemsView itemsView, List<Line> lines)
        {
            // Unlike a device, which makes views only for the items near the visible area as the
            // user scrolls, every item gets a view and a line here at once, so nothing here raises
            // Scrolled or RemainingItemsThresholdReached.
            var made = new Made { ItemsView = itemsView, Views = itemViews.GetOrCreateValue(itemsView) };
            var structured = itemsView as StructuredItemsView;
            if (structured != null)
                RenderDecoration(structured.Header, structured.HeaderTemplate, made, lines);

            var entries = new List<(object Item, DataTemplate Template, bool IsItem)>();
            List<object> source = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (itemsView is GroupableItemsView groupable && groupable.IsGrouped)
            {
                foreach (object group in source)
                {
                    entries.Add((group, groupable.GroupHeaderTemplate, false));
                    foreach (object item in (group as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
                        entries.Add((item, itemsView.ItemTemplate, true));
                    entries.Add((group, groupable.GroupFooterTemplate, false));
                }
            }
            else
            {
                foreach (object item in source)
                    entries.Add((item, itemsView.ItemTemplate, true));
            }

            if (itemsView is CarouselView carousel)
            {
                int position = carousel.Position;
                object current = source.ElementAtOrDefault(position);
                var target = new Target
                {
                    Element = carousel,
                    Swipe = direction => !carousel.IsSwipeEnabled ? "Swiping is off here."
                        : Step(position, source.Count, direction, carousel.Loop, i => carousel.Position = i)
                };
                Container(lines, target, $"carousel {position + 1}/{source.Count}", inner => RenderItem(current, itemsView.ItemTemplate, made, inner));
            }
            else if (source.Count == 0)
            {
                RenderDecoration(itemsView.EmptyView, itemsView.EmptyViewTemplate, made, lines);
            }
            else
            {
                var selectable = itemsView as SelectableItemsView;
                foreach (var entry in entries)
                {
                    if (!entry.IsItem)
                    {
                        if (entry.Template != null)
                            RenderItem(entry.Item, entry.Template, made, lines);
                        continue;
                    }
                    if (selectable == null || selectable.SelectionMode == SelectionMode.None)
                    {
                        Container(lines, null, null, inner => RenderItem(entry.Item, entry.Template, made, inner));
                        continue;
                    }
                    bool selected = selectable.SelectionMode == SelectionMode.Single
                        ? Equals(selectable.SelectedItem, entry.Item) : selectable.SelectedItems.Contains(entry.Item);
                    var target = new Target
                    {
                        Element = itemsView,
                        Tap = () => Run(() =>
                        {
                            if (selectable.SelectionMode == SelectionMode.Single)
                                selectable.SelectedItem = entry.Item;
                            else if (!selectable.SelectedItems.Remove(entry.Item))
                                selectable.SelectedItems.Add(entry.Item);
                        })
                    };
                    Container(lines, target, selected ? "item (selected)" : "item", inner => RenderItem(entry.Item, entry.Template, made, inner));
                }
            }

            if (structured != null)
                RenderDecoration(structured.Footer, structured.FooterTemplate, made, lines);
            foreach (var old in made.Views.Where(m => !made.Used.Contains(m.Value)).ToList())
            {
                made.Views.Remove(old.Key);
                itemsView.RemoveLogicalChild(old.Value);
            }
        }

        // A header, footer or empty view: a view, a text, or an object shown through its template.
        private static void RenderDecoration(object content, DataTemplate template, Made made, List<Line> lines)
        {
            if (content is View view)
                Walk(view, lines);
            else if (template != null)
                RenderItem(content, template, made, lines);
            else if (content != null)
                lines.Add(Plain(OneLine(content.ToString())));
        }

        private static void RenderItem(object item, DataTemplate template, Made made, List<Line> lines)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, made.ItemsView);
            if (template == null)
            {
                if (item != null)
                    lines.Add(Plain(OneLine(item.ToString())));
                return;
            }
            // The same item twice gets a view for each time.
            made.Counts.TryGetValue((item, template), out int occurrence);
            made.Counts[(item, template)] = occurrence + 1;
            if (!made.Views.TryGetValue((item, template, occurrence), out View view))
            {
                object content = template.CreateContent();
                view = content as View ?? (content as ViewCell)?.View;
                if (view == null)
                    return;
                view.BindingContext = item;
                made.ItemsView.AddLogicalChild(view);
                made.Views[(item, template, occurrence)] = view;
            }
            else if (!ReferenceEquals(view.BindingContext, item))
            {
                view.BindingContext = item;
            }
            made.Used.Add(view);
            Walk(view, lines);
        }

        // The CardsView stand-in (PanCardView): the current one of its views, swiped to the next or previous.
        private static void RenderCards(View cards, List<Line> lines)
        {
            Type type = cards.GetType();
            int count = (type.GetProperty("ItemsSource").GetValue(cards) as IEnumerable)?.Cast<object>().Count() ?? 0;
            int index = (int)type.GetProperty("SelectedIndex").GetValue(cards);
            if (!(bool)type.GetProperty("IsUserInteractionEnabled").GetValue(cards) || count < 2)
            {
                Children(cards, lines);
                return;
            }
            var target = new Target
            {
                Element = cards,
                Swipe = direction => Step(index, count, direction, (bool)type.GetProperty("IsCyclical").GetValue(cards),
                    i => type.GetProperty("SelectedIndex").SetValue(cards, i))
            };
            Container(lines, target, $"cards {index + 1}/{count}", inner => Children(cards, inner));
        }

        private static bool IsCardsView(Element element)
        {
            for (Type type = element.GetType(); type != null; type = type.BaseType)
                if (type.Name == "CardsView")
                    return true;
            return false;
        }

        // Swiping left shows the next one, right the previous one.
        private static string Step(int index, int count, string direction, bool cyclical, Action<int> show)
        {
            int next = direction == "left" ? index + 1 : direction == "right" ? index - 1 : int.MinValue;
            if (next == int.MinValue)
                return "Swipe left or right.";
            if (cyclical && count > 0)
                next = (next + count) % count;
            if (next < 0 || next >= count)
                return "There is nothing more that way.";
            return Run(() => show(next));
        }

        // An element whose line takes the texts inside it (its own and those of elements without a number);
        // the numbered elements inside it follow, indented. Without a target it is one line of text.
        private static void Container(List<Line> lines, Target target, string kind, Action<List<Line>> fill)
        {
            int number = 0;
            if (target != null)
            {
                targets.Add(target);
                number = targets.Count;
            }
            var inner = new List<Line>();
            fill(inner);
            string texts = string.Join(" · ", inner.Where(l => !l.Target && !l.Image).Select(l => l.Text).Where(t => t.Length > 0));
            if (texts.Length == 0 && target != null)
                texts = inner.FirstOrDefault(l => l.Image)?.Text ?? target.Element.StyleId ?? target.Element.GetType().Name;
            else if (target != null)
                texts = string.Join(" ", new[] { texts }.Concat(inner.Where(l => l.Image).Select(l => l.Text)));
            if (target != null)
                lines.Add(new Line { Target = true, Text = $"[{number}] {kind}: {texts}" });
            else if (texts.Length > 0)
                lines.Add(new Line { Text = texts, Bullet = true });
            foreach (Line line in inner.Where(l => l.Target || (l.Image && target == null)))
                lines.Add(new Line { Target = line.Target, Image = line.Image, Text = line.Text, Depth = line.Depth + (line.Target ? 1 : 0) });
        }

        private static Line AddTarget(Target target, string text)
        {
            targets.Add(target);
            return new Line { Target = true, Text = $"[{targets.Count}] {text}" };
        }

        private static Line Plain(string text) => new Line { Text = text };

        // What the user does with the keyboard: touch the field, type, press the key that ends the input.
        private static Target TextTarget(InputView input, string text, Action<string> setText, Action completed)
        {
            return new Target
            {
                Element = input,
                Tap = () => input.IsReadOnly ? "That field is read-only." : Run(() => Phone.SetFocus(input)),
                Type = typed => input.IsReadOnly ? "That field is read-only." : Run(() =>
                {
                    Phone.SetFocus(input);
                    // The whole typed text replaces the field's text in one step, so TextChanged
                    // fires once with the final text. A device keyboard raises it for each
                    // keystroke and inserts at the cursor instead of replacing what was there.
                    setText(typed);
                    Phone.SetFocus(null);
                    completed();
                })
            };
        }

        private static string Click(VisualElement button) => Run(() =>
        {
            var controller = (IButtonController)button;
            controller.SendPressed();
            controller.SendReleased();
            controller.SendClicked();
        });

        // A picker opens its list when touched and closes it once a choice is made.
        private static string Chosen(VisualElement picker, Action choose) => Run(() =>
        {
            Phone.SetFocus(picker);
            choose();
            Phone.SetFocus(null);
        });

        private static string SetNumber(string value, Action<double> set) =>
            double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? Run(() => set(number)) : "Give a number.";

        private static string Run(Action action)
        {
            action();
            return null;
        }

        private static SwipeDirection ToSwipeDirection(string direction) =>
            direction == "left" ? SwipeDirection.Left : direction == "right" ? SwipeDirection.Right : SwipeDirection.Down;

        private static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

        private static string Describe(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return $"(image {file.File})";
                case UriImageSource uri:
                    return $"(image {uri.Uri})";
                case null:
                    return "(image)";
                default:
                    return "(image)";
            }
        }

        private static string OneLine(string text) => string.Join(" ", (text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)).Trim();

        private class Line
        {
            public string Text;
            public bool Target;
            public bool Image;
            public bool Bullet;
            public int Depth;
        }

        // The views made for the items of an items view, kept while their items stay; and those used now.
        private class Made
        {
            public ItemsView ItemsView;
            public Dictionary<(object, DataTemplate, int), View> Views;
            public HashSet<View> Used = new HashSet<View>();
            public Dictionary<(object, DataTemplate), int> Counts = new Dictionary<(object, DataTemplate), int>();
        }

        private class Target
        {
            public Element Element;
            public Func<string> Tap;
            public Func<string, string> Type;
            public Func<string> Toggle;
            public Func<string, string> Pick;
            public Func<string, string> Swipe;
        }
    }
}
