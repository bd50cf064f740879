// Stand-in for the phone's screen (what Xamarin.Forms.Platform.Android draws): the visible page, the popups over it,
// the loading indicator, alerts, notifications and what was opened outside the app, as text. Each thing the user
// can act on gets a number [N]; the actions are the user's touches and run on the UI thread, then wait until idle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using SkiaSharp.Views.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        sealed class Target
        {
            public Element Element;
            public Action Tap;
        }

        static readonly List<Target> targets = new List<Target>();
        static readonly ConditionalWeakTable<SKCanvasView, object> painted = new ConditionalWeakTable<SKCanvasView, object>();
        static StringBuilder text;
        static bool active; // only the top layer (alerts, else the top popup, else the page) takes touches
        internal static readonly List<Page> shown = new List<Page>(); // popups pushed by the last action, that may have closed already

        static Screen() => PopupNavigation.Instance.Pushed += (s, popup) => shown.Add(popup);

        public static string Render()
        {
            targets.Clear();
            text = new StringBuilder();
            var main = Application.Current?.MainPage;
            var alerts = Alerts.Pending.ToList();
            var popupStack = PopupNavigation.Instance.PopupStack;
            bool loading = Acr.UserDialogs.UserDialogs.LoadingMessage != null;
            active = !loading && alerts.Count == 0 && popupStack.Count == 0;
            if (main != null)
            {
                var page = Visible(main);
                Line(0, "== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ==");
                Walk(page, 0, false);
            }
            foreach (var popup in popupStack)
            {
                active = !loading && alerts.Count == 0 && popup == popupStack[popupStack.Count - 1];
                Line(0, "-- popup " + popup.GetType().Name + " --");
                Walk(popup, 0, false);
            }
            active = false;
            foreach (var popup in shown.Except(popupStack).ToList())
            {
                Line(0, "-- shown meanwhile: popup " + popup.GetType().Name + " --");
                Walk(popup, 0, false);
            }
            if (loading)
                Line(0, "-- loading: " + Acr.UserDialogs.UserDialogs.LoadingMessage);
            active = true; // an alert opens above the loading indicator
            foreach (var alert in alerts)
            {
                Line(0, "-- alert: " + alert.Title + (string.IsNullOrEmpty(alert.Message) ? "" : " / " + alert.Message));
                foreach (var choice in new[] { alert.Accept, alert.Cancel }.Where(c => c != null))
                    Add(1, "button", choice, null, () => alert.Answer(choice));
            }
            foreach (var shown in global::Android.App.NotificationManager.Shown.OrderBy(p => p.Key))
                Line(0, "-- notification: " + shown.Value.Title + " / " + shown.Value.Text);
            foreach (var opened in Copy(Xamarin.Essentials.Launcher.Opened).Concat(Copy(Plugin.StoreInfo.CrossStoreInfo.Opened)))
                Line(0, "-- opened: " + opened);
            return text.ToString();
        }

        static List<string> Copy(List<string> list)
        {
            lock (list) return list.ToList();
        }

        static Page Visible(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation: return Visible(navigation.CurrentPage);
                case FlyoutPage flyout: return Visible(flyout.IsPresented ? flyout.Flyout : flyout.Detail);
                default: return page;
            }
        }

        static void Line(int depth, string line) => text.Append(' ', depth * 2).Append(line).Append('\n');

        static void Add(int depth, string kind, string label, Element element, Action tap)
        {
            if (active) targets.Add(new Target { Element = element, Tap = tap });
            Line(depth, (active ? "[" + targets.Count + "] " : "") + kind + (string.IsNullOrEmpty(label) ? "" : " " + label)
                + (element is VisualElement v && !v.IsEnabled ? " (disabled)" : ""));
        }

        // quiet: the text of labels and images was already shown on the line of the tappable thing holding them.
        static void Walk(Element element, int depth, bool quiet)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && !(element is Button || element is ImageButton))
            {
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                Add(depth, "tap", Texts(element), element, () => taps.ForEach(t => t.SendTapped(view)));
                quiet = true;
            }
            if (element is RefreshView refresh)
                Add(depth, "pull to refresh", refresh.IsRefreshing ? "(refreshing)" : null, refresh, () => refresh.IsRefreshing = true);
            switch (element)
            {
                case Label label:
                    if (!quiet && LabelText(label).Length > 0) Line(depth, LabelText(label));
                    return;
                case Image image:
                    if (!quiet) Line(depth, "image " + SourceName(image.Source));
                    return;
                case Entry entry:
                    Add(depth, "entry", Quote(entry.Placeholder) + ": " + (entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text), entry, null);
                    return;
                case Editor editor:
                    Add(depth, "editor", Quote(editor.Placeholder) + ": " + editor.Text, editor, null);
                    return;
                case Picker picker:
                    var items = PickerItems(picker);
                    Add(depth, "picker", Quote(picker.Title) + ": " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : "")
                        + "  (" + string.Join(" | ", items.Select((item, i) => i + " " + item)) + ")", picker, null);
                    return;
                case DatePicker date:
                    Add(depth, "date", date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), date, null);
                    return;
                case TimePicker time:
                    Add(depth, "time", time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture), time, null);
                    return;
                case CheckBox check:
                    Add(depth, check.IsChecked ? "[x]" : "[ ]", SiblingText(check), check, null);
                    return;
                case Button button:
                    Add(depth, "button", button.Text, button, button.SendClicked);
                    return;
                case ImageButton imageButton:
                    Add(depth, "button", SourceName(imageButton.Source), imageButton, imageButton.SendClicked);
                    return;
                case SignaturePadView pad:
                    Add(depth, "signature pad", null, pad, null);
                    return;
                case SKCanvasView canvas:
                    // Each canvas is painted once, the first time it is rendered, and later
                    // renders only print its line, while a real view also repaints after layout
                    // changes.
                    if (!painted.TryGetValue(canvas, out _))
                    {
                        painted.Add(canvas, null);
                        canvas.InvalidateSurface();
                    }
                    Line(depth, "canvas");
                    return;
                case ListView list:
                    foreach (var cell in list.LogicalChildren)
                    {
                        var item = cell.BindingContext;
                        Add(depth, "-", Texts(cell), cell, () => list.SendItemTapped(item));
                        WalkChildren(cell, depth + 1, true);
                    }
                    return;
                case CollectionView collection:
                    foreach (var child in collection.LogicalChildren)
                    {
                        var item = child.BindingContext;
                        if (collection.SelectionMode == SelectionMode.None) Line(depth, "-");
                        else Add(depth, item == collection.SelectedItem || collection.SelectedItems.Contains(item) ? "*" : "-", Texts(child), child,
                            () => collection.SendSelected(item));
                        WalkChildren(child, depth + 1, collection.SelectionMode != SelectionMode.None);
                    }
                    return;
            }
            WalkChildren(element, depth, quiet);
        }

        static void WalkChildren(Element element, int depth, bool quiet)
        {
            foreach (var child in element.LogicalChildren.ToList())
                if (!(child is Page)) Walk(child, depth, quiet);
        }

        static string Quote(string s) => "\"" + s + "\"";

        static string LabelText(Label label) =>
            Glyphs(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);

        // The words a tappable thing or a list item shows: its labels, else its images.
        static string Texts(Element element)
        {
            var labels = new List<string>();
            var images = new List<string>();
            void Collect(Element e)
            {
                if (e is VisualElement v && !v.IsVisible) return;
                if (e is Label l && LabelText(l).Length > 0) labels.Add(LabelText(l));
                if (e is TextCell c && !string.IsNullOrEmpty(c.Text)) labels.Add(c.Text);
                if (e is Image i) images.Add(SourceName(i.Source));
                foreach (var child in e.LogicalChildren) Collect(child);
            }
            Collect(element);
            return string.Join(" | ", labels.Count > 0 ? labels : images);
        }

        static string SiblingText(View view)
        {
            if (!(view.Parent is Layout<View> layout)) return "";
            var siblings = layout.Children.ToList();
            int at = siblings.IndexOf(view);
            var label = siblings.Skip(at + 1).OfType<Label>().FirstOrDefault() ?? siblings.Take(at).OfType<Label>().LastOrDefault();
            return label == null ? "" : LabelText(label);
        }

        static string SourceName(ImageSource source) => source switch
        {
            null => "",
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            FontImageSource font => Glyphs(font.Glyph),
            _ => "(image)",
        };

        // Icon-font glyphs (private use characters) are shown by their code.
        static string Glyphs(string s) => string.Concat((s ?? "").EnumerateRunes().Select(r =>
            r.Value >= 0xE000 && r.Value <= 0xF8FF || r.Value >= 0xF0000 ? "U+" + r.Value.ToString("X") : r.ToString()));

        static List<string> PickerItems(Picker picker)
        {
            if (picker.Items.Count > 0 || picker.ItemsSource == null) return picker.Items.ToList();
            return picker.ItemsSource.Cast<object>().Select(o => o?.ToString()).ToList();
        }

        static Target Get(int n)
        {
            if (targets.Count == 0) Render();
            if (n < 1 || n > targets.Count) throw new InvalidOperationException("no [" + n + "] on the screen");
            var target = targets[n - 1];
            if (target.Element is VisualElement v && !v.IsEnabled) throw new InvalidOperationException("[" + n + "] is disabled");
            return target;
        }

        static T Get<T>(int n, string what) where T : class =>
            Get(n).Element as T ?? throw new InvalidOperationException("[" + n + "] is not " + what);

        static void Act(Action action)
        {
            shown.Clear();
            action();
            WaitIdle();
        }

        public static void Tap(int n)
        {
            var target = Get(n);
            if (target.Tap == null) throw new InvalidOperationException("[" + n + "] is not tapped; use type, pick, date, check or draw");
            Act(target.Tap);
        }

        public static void Type(int n, string text)
        {
            var input = Get<InputView>(n, "a text field");
            Act(() =>
            {
                input.SendFocused();
                input.Text = text;
                // The text changes in one step, so TextChanged fires once rather than once per
                // keystroke, and an Entry's Completed is always raised, as if the user pressed the
                // return key.
                if (input is Entry entry) entry.SendCompleted();
                input.SendUnfocused();
            });
        }

        public static void Pick(int n, int index)
        {
            var picker = Get<Picker>(n, "a picker");
            Act(() =>
            {
                picker.SendFocused();
                picker.SelectedIndex = index;
                picker.SendUnfocused();
            });
        }

        // A date picker takes the date, a time picker the time of day.
        public static void Date(int n, DateTime d)
        {
            var element = Get<View>(n, "a date or time picker");
            if (!(element is DatePicker || element is TimePicker)) throw new InvalidOperationException("[" + n + "] is not a date or time picker");
            Act(() =>
            {
                element.SendFocused();
                if (element is TimePicker time) time.Time = d.TimeOfDay;
                else ((DatePicker)element).Date = d.Date;
                element.SendUnfocused();
            });
        }

        public static void Check(int n)
        {
            var check = Get<CheckBox>(n, "a check box");
            Act(() => check.IsChecked = !check.IsChecked);
        }

        public static void Photo(string path) => Plugin.Media.CrossMedia.NextPhotoPath = path;

        public static void Draw(int n, IEnumerable<Point> pts)
        {
            var pad = Get<SignaturePadView>(n, "a signature pad");
            Act(() => pad.Draw(pts));
        }

        public static void Network(bool on) => Act(() =>
            Xamarin.Essentials.Connectivity.SetNetworkAccess(on ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None));

        // The phone's back key: the top popup, else the main page (open flyout, then the navigation stack),
        // each page's OnBackButtonPressed first.
        public static void Back() => Act(() =>
        {
            var popups = PopupNavigation.Instance;
            var main = Application.Current?.MainPage;
            // When the main page does not handle the key, as at the root of a navigation stack,
            // nothing more happens here, whereas Android would then close the activity.
            if (popups.PopupStack.Count > 0)
            {
                if (!popups.PopupStack[popups.PopupStack.Count - 1].SendBackButtonPressed()) _ = popups.PopAsync();
            }
            else main?.SendBackButtonPressed();
        });

        public static void WaitIdle() => UiThread.RunUntilIdle();
    }
}
