// Stand-in for the phone's screen: reads what the app shows (pages, popups, dialogs, status bar) as text and
// collects what can be touched on it. Runs on the main thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Activity = Android.App.Activity;
using AlertDialog = Android.App.AlertDialog;
using StatusBarVisibility = Android.Views.StatusBarVisibility;
using SystemUiFlags = Android.Views.SystemUiFlags;
using WindowManagerFlags = Android.Views.WindowManagerFlags;
using Plugin.Segmented.Control;
using Rg.Plugins.Popup.Services;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.SfSchedule.XForms;
using Xamarin.Forms;

namespace DeviceStandIn
{
    /// <summary>
    /// Something on the screen the user can tap or type into, known by the texts shown on it and its x:Name.
    /// </summary>
    class Target
    {
        public int Layer;
        public string[] Names;
        public Action Tap;
        public Action<string> Type;
    }

    class ScreenReader
    {
        readonly List<string> lines = new List<string>();
        int layer;

        public List<Target> Targets { get; } = new List<Target>();

        public List<SfSchedule> Schedules { get; } = new List<SfSchedule>();

        public List<CarouselView> Carousels { get; } = new List<CarouselView>();

        public List<ListView> Lists { get; } = new List<ListView>();

        public IReadOnlyList<AlertDialog> Dialogs { get; private set; }

        public string Text => string.Join(Environment.NewLine, lines);

        public static ScreenReader Read(Activity activity)
        {
            var screen = new ScreenReader();
            screen.ReadAll(activity);
            return screen;
        }

        void ReadAll(Activity activity)
        {
            var window = activity.Window;
            if ((window.Attributes.Flags & WindowManagerFlags.Fullscreen) != 0)
                lines.Add("[status bar hidden]");
            else
                lines.Add("[status bar " + window.StatusBarColor
                    + ((window.DecorView.SystemUiVisibility & (StatusBarVisibility)SystemUiFlags.LightStatusBar) != 0 ? ", dark icons" : ", light icons") + "]");

            var app = Application.Current;
            if (activity.IsFinishing || app?.MainPage == null)
            {
                lines.Add("(app closed)");
                return;
            }

            ReadPage(VisiblePages(app));
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                layer++;
                lines.Add("-- popup --");
                Walk(popup, lines);
            }

            Dialogs = activity.Dialogs;
            foreach (var dialog in activity.Dialogs)
            {
                lines.Add("-- dialog: " + dialog.Title + " --");
                if (!string.IsNullOrEmpty(dialog.Message))
                    lines.Add(dialog.Message);
                lines.Add(string.Join(" ", dialog.Buttons.Where(b => b != null).Select(b => "[" + b + "]")) + (dialog.HasInput ? " (type an answer)" : ""));
            }
        }

        // The pages on top: from the main page, or the modal page on top of it, down to the page shown.
        static List<Page> VisiblePages(Application app)
        {
            var pages = new List<Page>();
            int top = 0;
            Page page = app.MainPage;
            while (page != null)
            {
                pages.Add(page);
                var modals = page.Navigation.ModalStack;
                if (modals.Count > 0 && !pages.Contains(modals[modals.Count - 1]))
                {
                    page = modals[modals.Count - 1];
                    top = pages.Count;
                }
                else if (page is IPageContainer<Page> container && !pages.Contains(container.CurrentPage))
                    page = container.CurrentPage;
                else
                    page = null;
            }
            return pages.GetRange(top, pages.Count - top);
        }

        void ReadPage(List<Page> pages)
        {
            var page = pages[pages.Count - 1];
            var shell = pages[0] as Shell;

            if (!string.IsNullOrEmpty(page.Title))
                lines.Add("== " + page.Title + " ==");
            var titleView = shell != null ? Shell.GetTitleView(page) : NavigationPage.GetTitleView(page);
            if (titleView != null)
                Walk(titleView, lines);
            if (page.ToolbarItems.Count > 0)
            {
                var items = new List<string>();
                foreach (var item in page.ToolbarItems)
                {
                    string name = FirstOf(item.Text, item.StyleId, ImageName(item.IconImageSource));
                    items.Add("[" + name + "]" + (item.IsEnabled ? "" : " (disabled)"));
                    var controller = (IMenuItemController)item;
                    AddTap(() => controller.Activate(), item.Text, item.StyleId, ImageName(item.IconImageSource));
                }
                lines.Add("[toolbar] " + string.Join(" ", items));
            }

            Walk(page, lines);

            if (shell != null && Shell.GetTabBarIsVisible(page) && shell.CurrentItem != null && shell.CurrentItem.Items.Count > 1)
            {
                var tabs = new List<string>();
                foreach (var section in shell.CurrentItem.Items)
                {
                    tabs.Add(section == shell.CurrentItem.CurrentItem ? "*" + section.Title + "*" : section.Title);
                    var item = shell.CurrentItem;
                    var tab = section;
                    AddTap(() => item.CurrentItem = tab, section.Title);
                }
                lines.Add("[tabs] " + string.Join(" | ", tabs));
            }
        }

        void Walk(Element element, List<string> output)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var view = element as View;
            var tap = view?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

            switch (element)
            {
                case Label label:
                    ReadLabel(label, output);
                    return;
                case Button button:
                    {
                        string name = FirstOf(button.Text, button.StyleId, ImageName(button.ImageSource));
                        output.Add("[button] " + name + (button.IsEnabled ? "" : " (disabled)"));
                        var controller = (IButtonController)button;
                        AddTap(() => { if (button.IsEnabled) controller.SendClicked(); }, button.Text, button.StyleId, ImageName(button.ImageSource));
                        return;
                    }
                case ImageButton imageButton:
                    {
                        output.Add("[button] " + FirstOf(imageButton.StyleId, ImageName(imageButton.Source)) + (imageButton.IsEnabled ? "" : " (disabled)"));
                        var controller = (IButtonController)imageButton;
                        AddTap(() => { if (imageButton.IsEnabled) controller.SendClicked(); }, imageButton.StyleId, ImageName(imageButton.Source));
                        return;
                    }
                case InputView input:
                    ReadInput(input, output);
                    return;
                case Picker picker:
                    output.Add("[picker " + (picker.StyleId ?? picker.Title) + "] " + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "(" + picker.Title + ")")
                        + " {" + string.Join(", ", picker.Items) + "}");
                    // A picker is set by typing an item's text (matched ignoring case and outer
                    // spaces), where on a phone it opens a list to choose from; a text that is in
                    // no item throws, and the message is printed.
                    AddInput(picker, text =>
                    {
                        int index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => Same(i, text)));
                        if (index < 0)
                            throw new ArgumentException($"\"{text}\" is not in the picker.");
                        ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
                    }, picker.StyleId, picker.Title);
                    return;
                case DatePicker datePicker:
                    output.Add("[date " + datePicker.StyleId + "] " + datePicker.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    // The date is typed as yyyy-MM-dd, e.g. "2024-03-01", and set in one go, where
                    // on a phone the picker opens a calendar to choose from; any other form throws
                    // a FormatException.
                    AddInput(datePicker, text => ((IElementController)datePicker).SetValueFromRenderer(DatePicker.DateProperty,
                        DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture)), datePicker.StyleId);
                    return;
                case TimePicker timePicker:
                    output.Add("[time " + timePicker.StyleId + "] " + timePicker.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture));
                    // The time is typed as h:mm, e.g. "9:05", and set in one go, where on a phone
                    // the picker opens a clock to choose from; any other form throws.
                    AddInput(timePicker, text => ((IElementController)timePicker).SetValueFromRenderer(TimePicker.TimeProperty,
                        TimeSpan.ParseExact(text, @"h\:mm", CultureInfo.InvariantCulture)), timePicker.StyleId);
                    return;
                case Stepper stepper:
                    output.Add("[stepper " + stepper.StyleId + "] " + stepper.Value.ToString(CultureInfo.InvariantCulture) + (stepper.IsEnabled ? "" : " (disabled)"));
                    if (stepper.IsEnabled)
                        AddInput(stepper, text => stepper.Value = double.Parse(text, CultureInfo.InvariantCulture), stepper.StyleId);
                    return;
                case Switch toggle:
                    output.Add("[switch " + toggle.StyleId + "] " + (toggle.IsToggled ? "on" : "off"));
                    AddTap(() => { if (toggle.IsEnabled) toggle.IsToggled = !toggle.IsToggled; }, toggle.StyleId);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        output.Add("[busy]");
                    return;
                case WebView web:
                    // Only the URL of the web view is shown, not the page it loads; a source that
                    // is not a URL shows nothing after the tag, and nothing inside the page can be
                    // tapped.
                    output.Add("[web] " + (web.Source as UrlWebViewSource)?.Url);
                    return;
                case ListView list:
                    ReadList(list, output);
                    return;
                case TableView table:
                    ReadTable(table, output);
                    return;
                case CarouselView carousel:
                    ReadCarousel(carousel, output);
                    return;
                case SfListView sfList:
                    ReadSfList(sfList, output);
                    return;
                case SfSchedule schedule:
                    ReadSchedule(schedule, output);
                    return;
                case SegmentedControl segments:
                    output.Add("[segments] " + string.Join(" | ", segments.Children.Select((o, i) => o.Text)));
                    for (int i = 0; i < segments.Children.Count; i++)
                    {
                        int index = i;
                        AddTap(() => segments.Select(index), segments.Children[i].Text);
                    }
                    return;
            }

            if (tap != null)
            {
                // A tappable area: shown with the texts inside it; the controls inside stay touchable.
                var inner = new List<string>();
                foreach (var child in ((IElementController)element).LogicalChildren)
                    Walk(child, inner);
                string name = FirstOf(element.StyleId, ImageName((element as Image)?.Source));
                output.Add("[tap" + (element.StyleId != null ? " " + element.StyleId : "") + "] " + string.Join(" | ", inner));
                AddTap(() => tap.SendTapped(view), new[] { name, string.Join(" | ", inner) }.Concat(inner).ToArray());
                return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, output);
        }

        void ReadLabel(Label label, List<string> output)
        {
            string text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            if (IsIcon(text))
                text = label.StyleId != null ? "" : IconName(text);
            var tap = label.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null)
            {
                output.Add("[tap" + (label.StyleId != null ? " " + label.StyleId : "") + "] " + text);
                AddTap(() => tap.SendTapped(label), text, label.StyleId);
            }
            else if (!string.IsNullOrWhiteSpace(text))
                output.Add(text);
            // Links inside a text: spans with their own tap.
            if (label.FormattedText != null)
                foreach (var span in label.FormattedText.Spans)
                {
                    var spanTap = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (spanTap != null)
                    {
                        output.Add("[link] " + span.Text);
                        AddTap(() => spanTap.SendTapped(label), span.Text);
                    }
                }
        }

        void ReadInput(InputView input, List<string> output)
        {
            string placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
            string text = input.Text;
            if ((input as Entry)?.IsPassword == true && !string.IsNullOrEmpty(text))
                text = new string('•', text.Length);
            string kind = input is SearchBar ? "search" : input is Editor ? "editor" : "entry";
            output.Add("[" + kind + (input.StyleId != null ? " " + input.StyleId : "") + "] "
                + (!string.IsNullOrEmpty(text) ? "\"" + text + "\"" : !string.IsNullOrEmpty(placeholder) ? "(" + placeholder + ")" : "\"\"") + (input.IsEnabled ? "" : " (disabled)"));
            // The whole typed text replaces the field's text in one change, where a phone's
            // keyboard changes it key by key.
            AddInput(input, value => ((IElementController)input).SetValueFromRenderer(InputView.TextProperty, value), input.StyleId, placeholder);
        }

        void ReadList(ListView list, List<string> output)
        {
            var controller = (IListViewController)list;
            Lists.Add(list);
            if (controller.HeaderElement != null)
                Walk(controller.HeaderElement, output);
            if (list.IsRefreshing)
                output.Add("[refreshing]");
            int index = 0;
            foreach (Cell cell in list.TemplatedItems)
            {
                int row = index++;
                var texts = CellTexts(cell);
                output.Add("[row] " + string.Join(" | ", texts));
                AddTap(() => controller.NotifyRowTapped(row, cell), new[] { string.Join(" | ", texts) }.Concat(texts).ToArray());
            }
            if (controller.FooterElement != null)
                Walk(controller.FooterElement, output);
        }

        void ReadTable(TableView table, List<string> output)
        {
            var model = ((ITableViewController)table).Model;
            for (int s = 0; s < model.GetSectionCount(); s++)
            {
                if (!string.IsNullOrEmpty(model.GetSectionTitle(s)))
                    output.Add("[section] " + model.GetSectionTitle(s));
                for (int r = 0; r < model.GetRowCount(s); r++)
                {
                    var cell = model.GetCell(s, r);
                    var texts = CellTexts(cell);
                    if (cell is SwitchCell switchCell)
                    {
                        output.Add("[switch] " + switchCell.Text + ": " + (switchCell.On ? "on" : "off"));
                        AddTap(() => switchCell.On = !switchCell.On, switchCell.Text, switchCell.StyleId);
                        continue;
                    }
                    output.Add("[cell] " + string.Join(" | ", texts));
                    AddTap(() => model.RowSelected(cell), new[] { string.Join(" | ", texts), cell.StyleId }.Concat(texts).ToArray());
                }
            }
        }

        // The texts of a cell; controls inside a ViewCell stay touchable.
        List<string> CellTexts(Cell cell)
        {
            var texts = new List<string>();
            switch (cell)
            {
                case TextCell textCell:
                    texts.Add(textCell.Text);
                    if (!string.IsNullOrEmpty(textCell.Detail))
                        texts.Add(textCell.Detail);
                    break;
                case EntryCell entryCell:
                    texts.Add(entryCell.Label + ": " + entryCell.Text);
                    break;
                case ViewCell viewCell when viewCell.View != null:
                    Walk(viewCell.View, texts);
                    break;
            }
            texts.RemoveAll(string.IsNullOrEmpty);
            return texts;
        }

        void ReadCarousel(CarouselView carousel, List<string> output)
        {
            Carousels.Add(carousel);
            var items = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            int position = carousel.CurrentItem != null ? items.IndexOf(carousel.CurrentItem) : carousel.Position;
            output.Add("[carousel " + (position + 1) + "/" + items.Count + "]");
            if (position >= 0 && position < items.Count && carousel.ItemTemplate != null)
            {
                // A new view is built from the item template for each read and bound to the
                // current item, instead of reading the view the carousel shows, so taps on targets
                // inside it act on this new view and not on the shown one.
                var content = (View)carousel.ItemTemplate.CreateContent();
                content.BindingContext = items[position];
                Walk(content, output);
            }
        }

        void ReadSfList(SfListView list, List<string> output)
        {
            foreach (var child in ((IElementController)((ContentView)list).Content).LogicalChildren.OfType<View>())
            {
                var texts = new List<string>();
                Walk(child, texts);
                texts.RemoveAll(string.IsNullOrEmpty);
                if (child.BindingContext is GroupResult)
                {
                    output.Add("[group] " + string.Join(" | ", texts));
                    continue;
                }
                var item = child.BindingContext;
                output.Add("[row] " + string.Join(" | ", texts));
                if (item != null)
                    AddTap(() => list.TapItem(item), new[] { string.Join(" | ", texts) }.Concat(texts).ToArray());
            }
        }

        void ReadSchedule(SfSchedule schedule, List<string> output)
        {
            var dates = schedule.VisibleDates;
            output.Add("[schedule " + schedule.ScheduleView + " " + dates[0].ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                + (dates.Count > 1 ? ".." + dates[dates.Count - 1].ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "") + "]");
            foreach (var appointment in schedule.VisibleAppointments)
            {
                output.Add("[appointment] " + appointment.StartTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
                    + "-" + appointment.EndTime.ToString("HH:mm", CultureInfo.InvariantCulture) + " " + appointment.Subject);
                var tapped = appointment;
                AddTap(() =>
                {
                    if (schedule.ScheduleView == ScheduleView.MonthView)
                        schedule.TapInlineAppointment(tapped);
                    else
                        schedule.TapCell(tapped.StartTime);
                }, appointment.Subject);
            }
            Schedules.Add(schedule);
            if (schedule.InlineView != null)
                Walk(schedule.InlineView, output);
        }

        void AddTap(Action tap, params string[] names)
        {
            Targets.Add(new Target { Layer = layer, Names = names.Where(n => !string.IsNullOrWhiteSpace(n)).ToArray(), Tap = tap });
        }

        void AddInput(VisualElement element, Action<string> set, params string[] names)
        {
            Targets.Add(new Target
            {
                Layer = layer,
                Names = names.Where(n => !string.IsNullOrWhiteSpace(n)).ToArray(),
                Type = text =>
                {
                    if (!element.IsEnabled)
                        throw new InvalidOperationException("The field is disabled.");
                    // As on the phone: the field gets the focus, takes the input and loses the focus.
                    var controller = (IElementController)element;
                    controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    set(text);
                    controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                }
            });
        }

        /// <summary>
        /// The target on the top layer named <paramref name="name"/>: an exact name first, else a name containing it.
        /// </summary>
        public Target Find(string name, bool input)
        {
            var candidates = Targets.Where(t => input ? t.Type != null : t.Tap != null)
                .OrderByDescending(t => t.Layer).ToList();
            if (candidates.Count == 0)
                return null;
            int top = candidates[0].Layer;
            candidates = candidates.Where(t => t.Layer == top).ToList();
            return candidates.FirstOrDefault(t => t.Names.Any(n => Same(n, name)))
                ?? candidates.FirstOrDefault(t => t.Names.Any(n => n.IndexOf(name.Trim(), StringComparison.OrdinalIgnoreCase) >= 0));
        }

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        // Icon-font glyphs (private use characters) say nothing as text.
        static bool IsIcon(string text) => !string.IsNullOrEmpty(text) && text.All(c => c >= '\uE000' && c <= '\uF8FF' || char.IsWhiteSpace(c));

        // A glyph is known as icon-<code>, e.g. icon-E14C (close).
        static string IconName(string glyph) => "icon-" + ((int)glyph.Trim()[0]).ToString("X4");

        static string FirstOf(params string[] names) => names.FirstOrDefault(n => !string.IsNullOrWhiteSpace(n));

        static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case FontImageSource font:
                    return IsIcon(font.Glyph) ? IconName(font.Glyph) : font.Glyph;
                default:
                    return null;
            }
        }
    }
}
