// Stand-in for the phone's screen and touch (no renderer is here): shows the visible page as
// lines of text, numbers what a finger can act on, and carries out typed commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace MagnuM.Host
{
    public class Screen
    {
        public const string Help = "commands: tap N, hold N, type N TEXT, set N VALUE, back, left, right, yes, no, quit";

        private readonly TextWriter m_output;
        private readonly Action m_quit;
        private readonly List<Element> m_targets = new List<Element>();
        private readonly Queue<Question> m_questions = new Queue<Question>();
        private readonly ConditionalWeakTable<ListView, Dictionary<object, Cell>> m_cells = new ConditionalWeakTable<ListView, Dictionary<object, Cell>>();
        private Page m_visiblePage;
        private string m_lastScreen;

        public Screen(TextWriter output, Action quit)
        {
            m_output = output;
            m_quit = quit;

            // Alerts of the app's pages, as a renderer receives them.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                var question = new Question(args.Title, args.Message, args.Accept, args.Cancel);
                question.Answer.Task.ContinueWith(t => args.SetResult(t.Result), TaskScheduler());
                Ask(question);
            });
        }

        public PhoneDialogs.ProgressDialog Loading { get; set; }

        public void Ask(Question question) => m_questions.Enqueue(question);

        /// <summary>Something that comes and goes, such as a toast: printed once, as it comes.</summary>
        public void ShowEvent(string text) => m_output.WriteLine(text);

        private static System.Threading.Tasks.TaskScheduler TaskScheduler() =>
            System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();

        #region Showing

        private static Page VisiblePage(Page page)
        {
            if (page is NavigationPage navigation)
                return VisiblePage(navigation.CurrentPage);
            if (page is CarouselPage carousel && carousel.CurrentPage != null)
                return VisiblePage(carousel.CurrentPage);
            return page;
        }

        private static Page VisiblePage()
        {
            var app = Application.Current;
            if (app?.MainPage == null)
                return null;
            return VisiblePage(app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage);
        }

        /// <summary>A renderer enables every page it shows; Forms holds a page's alerts until then.</summary>
        private static void EnablePages(Page page)
        {
            if (page == null)
                return;
            page.IsPlatformEnabled = true;
            if (page is IPageContainer<Page> container)
                EnablePages(container.CurrentPage);
            if (page is CarouselPage carousel)
                foreach (var child in carousel.Children)
                    child.IsPlatformEnabled = true;
        }

        /// <summary>Brings the screen up to date; prints it when it changed.</summary>
        public void Refresh()
        {
            var app = Application.Current;
            if (app?.MainPage != null)
            {
                EnablePages(app.MainPage);
                foreach (var modal in app.MainPage.Navigation.ModalStack)
                    EnablePages(modal);
            }

            var page = VisiblePage();
            if (page != m_visiblePage)
            {
                m_visiblePage?.SendDisappearing();
                m_visiblePage = page;
                page?.SendAppearing();
            }

            var text = Render();
            if (text == m_lastScreen)
                return;
            m_lastScreen = text;
            m_output.WriteLine(text);
        }

        public string Render()
        {
            m_targets.Clear();
            var lines = new List<string>();
            var page = VisiblePage();
            lines.Add("==== " + (page?.GetType().Name ?? "(no page)"));
            if (page != null)
                RenderElement(page, lines);
            if (Loading != null)
                lines.Add("LOADING " + Loading.Title + " [no] " + Loading.CancelText);
            if (m_questions.Count > 0)
            {
                var question = m_questions.Peek();
                var line = "ALERT " + question.Title + ": " + question.Message;
                if (question.Accept != null)
                    line += " [yes] " + question.Accept;
                if (question.Cancel != null)
                    line += " [no] " + question.Cancel;
                lines.Add(line);
            }
            lines.Add("----");
            return string.Join(Environment.NewLine, lines);
        }

        private string Target(Element element, string text)
        {
            m_targets.Add(element);
            return "[" + m_targets.Count + "] " + text;
        }

        private static bool IsActionable(Element element)
        {
            switch (element)
            {
                case Button _:
                case Entry _:
                case Switch _:
                case Slider _:
                    return true;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    return true;
            }
            return false;
        }

        private static string ImageName(ImageSource source)
        {
            // Only file image sources give a name to print; on Android any source is drawn, but
            // other sources show nothing here.
            return (source as FileImageSource)?.File;
        }

        private void RenderElement(Element element, List<string> lines)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            switch (element)
            {
                case ContentPage page:
                    RenderElement(page.Content, lines);
                    return;
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text))
                        lines.Add(IsActionable(label) ? Target(label, label.Text) : label.Text);
                    return;
                case Button button:
                    var caption = string.IsNullOrEmpty(button.Text)
                        ? ImageName(button.ImageSource) ?? ImageName((button as ExtendedButton)?.Source) ?? string.Empty
                        : button.Text;
                    lines.Add(Target(button, caption + (button.IsEnabled ? string.Empty : " (off)")));
                    return;
                case Entry entry:
                    var text = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    lines.Add(Target(entry, entry.Placeholder + ": " + text));
                    return;
                case Switch toggle:
                    lines.Add(Target(toggle, toggle.IsToggled ? "(on)" : "(off)"));
                    return;
                case Slider slider:
                    lines.Add(Target(slider, string.Format(CultureInfo.InvariantCulture, "slider {0}..{1}: {2}", slider.Minimum, slider.Maximum, slider.Value)));
                    return;
                case Image image:
                    var name = ImageName(image.Source);
                    if (!string.IsNullOrEmpty(name))
                        lines.Add(name);
                    return;
                case BoxView box:
                    // The level bars: a lit bar in the good colour, an unlit one in the normal colour.
                    var style = DependencyService.Get<IVisualStyleService>();
                    if (box.BackgroundColor == style.GoodLevelColor)
                        lines.Add("#");
                    else if (box.BackgroundColor == style.NormalLevelColor)
                        lines.Add("-");
                    return;
                case Map map:
                    RenderMap(map, lines);
                    return;
                case ListView list:
                    RenderList(list, lines);
                    return;
                case TableView table:
                    foreach (var section in table.Root)
                        foreach (var cell in section)
                            RenderCell(cell, lines);
                    return;
                case ScrollView scroll:
                    RenderElement(scroll.Content, lines);
                    return;
                case ContentView content:
                    RenderElement(content.Content, lines);
                    return;
                case Layout layout:
                    RenderLayout(layout, lines);
                    return;
            }
        }

        private void RenderLayout(Layout layout, List<string> lines)
        {
            var children = layout.Children.OfType<View>().Where(v => v.IsVisible).ToList();

            // Views laid over text-less buttons (their captions and icons) are read as those
            // buttons' captions, shared out in order.
            var buttons = children.Where(v => v is Button b && string.IsNullOrEmpty(b.Text) && ImageName(b.ImageSource) == null && ImageName((b as ExtendedButton)?.Source) == null).ToList();
            var overlays = children.Where(v => v.InputTransparent).ToList();
            if (buttons.Count > 0 && overlays.Count > 0 && overlays.Count % buttons.Count == 0)
            {
                var share = overlays.Count / buttons.Count;
                for (int i = 0; i < buttons.Count; i++)
                {
                    var captionLines = new List<string>();
                    foreach (var overlay in overlays.Skip(i * share).Take(share))
                        RenderElement(overlay, captionLines);
                    lines.Add(Target(buttons[i], string.Join(" ", captionLines)) + (buttons[i].IsEnabled ? string.Empty : " (off)"));
                }
                children = children.Except(buttons).Except(overlays).ToList();
            }

            if (layout is StackLayout stack && stack.Orientation == StackOrientation.Horizontal)
            {
                var rowLines = new List<string>();
                foreach (var child in children)
                    RenderElement(child, rowLines);
                if (rowLines.Count > 0)
                    lines.Add(string.Join(" ", rowLines));
                return;
            }

            // Bars and icons side by side read as one line.
            var run = new List<string>();
            foreach (var child in children)
            {
                if (child is Image || child is BoxView || child is RelativeLayout && child.GetType() == typeof(RelativeLayout) && ((Layout)child).Children.All(c => c is BoxView))
                {
                    RenderElement(child, run);
                    continue;
                }
                FlushRun(run, lines);
                RenderElement(child, lines);
            }
            FlushRun(run, lines);
        }

        private static void FlushRun(List<string> run, List<string> lines)
        {
            if (run.Count > 0)
                lines.Add(string.Join(run.All(s => s == "#" || s == "-") ? "" : " ", run));
            run.Clear();
        }

        private void RenderMap(Map map, List<string> lines)
        {
            foreach (var pin in map.Pins)
                lines.Add(string.Format(CultureInfo.InvariantCulture, "pin {0} at {1:0.######}, {2:0.######}", pin.Label, pin.Position.Latitude, pin.Position.Longitude));
            var track = (map as ExtendedMapView)?.GeoData;
            lines.Add("track: " + (track?.Count ?? 0) + " points");
        }

        private Cell GetCell(ListView list, DataTemplate template, object item)
        {
            if (!m_cells.TryGetValue(list, out var cells))
            {
                cells = new Dictionary<object, Cell>();
                m_cells.Add(list, cells);
            }
            if (!cells.TryGetValue(item, out var cell))
            {
                // From Forms, a ListView with no ItemTemplate gets default text cells that each
                // show the item's ToString, while here the template is used as it is, even when
                // null.
                cell = (Cell)template.CreateContent();
                cell.BindingContext = item;
                cell.Parent = list;
                cells[item] = cell;
            }
            return cell;
        }

        private void RenderList(ListView list, List<string> lines)
        {
            if (list.ItemsSource == null)
                return;
            foreach (var item in list.ItemsSource)
            {
                if (list.IsGroupingEnabled)
                {
                    if (list.GroupHeaderTemplate != null)
                        RenderCell(GetCell(list, list.GroupHeaderTemplate, item), lines);
                    foreach (var groupItem in (IEnumerable)item)
                        RenderCell(GetCell(list, list.ItemTemplate, groupItem), lines);
                }
                else
                {
                    RenderCell(GetCell(list, list.ItemTemplate, item), lines);
                }
            }
        }

        private void RenderCell(Cell cell, List<string> lines)
        {
            if (cell is ViewCell viewCell)
            {
                var cellLines = new List<string>();
                RenderElement(viewCell.View, cellLines);
                lines.AddRange(cellLines);
            }
            else if (cell is TextCell textCell)
            {
                // Only Text is shown here, while the Android text cell also shows Detail beneath
                // it; cells of other kinds, such as SwitchCell or EntryCell, show nothing here.
                lines.Add(textCell.Text);
            }
        }

        #endregion

        #region Commands

        /// <summary>Carries out one typed command; false when it asks the program to end.</summary>
        public void Execute(string command)
        {
            var parts = (command ?? string.Empty).Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts.Length > 0 ? parts[0] : string.Empty;
            try
            {
                switch (verb)
                {
                    case "tap": Tap(Find(parts)); return;
                    case "hold": Hold(Find(parts)); return;
                    case "type": ((Entry)Find(parts)).Text = parts.Length > 2 ? parts[2] : string.Empty; ((IEntryController)Find(parts)).SendCompleted(); return;
                    case "set": Set(Find(parts), parts.Length > 2 ? parts[2] : string.Empty); return;
                    case "back": Back(); return;
                    case "left": Move(-1); return;
                    case "right": Move(1); return;
                    case "yes": Answer(true); return;
                    case "no": Answer(false); return;
                    case "quit": m_quit(); return;
                }
            }
            catch (InvalidCastException)
            {
                m_output.WriteLine("that number is not something to do this with");
                return;
            }
            catch (ArgumentException ex)
            {
                m_output.WriteLine(ex.Message);
                return;
            }
            m_output.WriteLine(Help);
        }

        private Element Find(string[] parts)
        {
            if (parts.Length < 2 || !int.TryParse(parts[1], out var number) || number < 1 || number > m_targets.Count)
                throw new ArgumentException("no such number on the screen");
            return m_targets[number - 1];
        }

        private void Tap(Element element)
        {
            switch (element)
            {
                // Buttons shown as (off) are clicked here too, while a disabled Android button
                // takes no touches; switches and entries are likewise changed whatever their
                // IsEnabled.
                case Button button:
                    ((IButtonController)button).SendClicked();
                    break;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case Entry entry:
                    entry.Focus();
                    break;
                case View view:
                    foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        recognizer.SendTapped(view);
                    break;
            }
        }

        private void Hold(Element element)
        {
            // A long press nobody used up counts as a tap, as on the phone.
            if (!(element is ExtendedButton button) || !button.SendLongPress())
                Tap(element);
        }

        private static void Set(Element element, string value)
        {
            switch (element)
            {
                case Slider slider:
                    slider.Value = double.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case Switch toggle:
                    toggle.IsToggled = value == "on" || value == "true";
                    break;
                case Entry entry:
                    entry.Text = value;
                    break;
                default:
                    throw new InvalidCastException();
            }
        }

        private void Answer(bool yes)
        {
            if (m_questions.Count > 0)
            {
                var question = m_questions.Dequeue();
                question.Answer.TrySetResult(yes && question.Accept != null);
            }
            else if (!yes && Loading != null)
            {
                Loading.Cancel();
            }
        }

        private void Back()
        {
            if (m_questions.Count > 0 || Loading != null)
            {
                Answer(false);
                return;
            }
            var app = Application.Current;
            var top = app?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app?.MainPage;
            // The result is dropped here; on Android a back press that no page handles goes on to
            // the activity, which by default closes it.
            top?.SendBackButtonPressed();
        }

        private static void Move(int step)
        {
            var main = Application.Current?.MainPage;
            if (main is CarouselPage carousel && carousel.Navigation.ModalStack.Count == 0)
            {
                var index = carousel.Children.IndexOf(carousel.CurrentPage) + step;
                if (index >= 0 && index < carousel.Children.Count)
                    carousel.CurrentPage = carousel.Children[index];
            }
        }

        #endregion
    }
}
