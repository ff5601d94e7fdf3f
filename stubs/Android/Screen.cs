// Stand-in for the phone's screen: what the renderers would draw, as text, and the finger's taps and
// typing on the page shown; dialogs (alerts and action sheets) wait here for an answer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Android
{
    public class Dialog
    {
        readonly Action<int> answer;
        public Dialog(string title, string message, string[] answers, Action<int> answer)
        {
            Title = title; Message = message; Answers = answers; this.answer = answer;
        }
        public string Title { get; }
        public string Message { get; }
        public string[] Answers { get; }

        /// <summary>Answers with the numbered choice (1 and up); 0 dismisses the dialog.</summary>
        public void Answer(int choice)
        {
            lock (Screen.Dialogs) Screen.Dialogs.Remove(this);
            answer(choice);
        }
    }

    public static class Screen
    {
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();

        /// <summary>The hook that the host and the tests set, told of each dialog as it opens.</summary>
        public static Action<Dialog> DialogShown = _ => { };

        internal static void Show(Dialog dialog)
        {
            lock (Dialogs) Dialogs.Add(dialog);
            DialogShown(dialog);
        }

        internal static void Appear(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigation) navigation.CurrentPage.IsPlatformEnabled = true;
            ((IPageController)page).SendAppearing();
        }

        public static Page Current
        {
            get
            {
                var page = Application.Current?.MainPage;
                return page is NavigationPage navigation ? navigation.CurrentPage : page;
            }
        }

        /// <summary>The screen as text: the page, its visible labels, entries, buttons, pickers, busy indicators, switches, list rows, then the open dialogs.</summary>
        public static string Text() => Phone.Run(() =>
        {
            var text = new StringBuilder();
            var page = Current;
            if (page != null)
            {
                text.AppendLine("== " + page.GetType().Name + " ==");
                Draw(page, text);
            }
            lock (Dialogs)
                foreach (var dialog in Dialogs)
                {
                    text.AppendLine("[dialog] " + dialog.Title);
                    if (!string.IsNullOrEmpty(dialog.Message)) text.AppendLine("  " + dialog.Message);
                    for (int i = 0; i < dialog.Answers.Length; i++) text.AppendLine("  " + (i + 1) + ") " + dialog.Answers[i]);
                }
            return text.ToString();
        });

        static void Draw(Element element, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            string name = string.IsNullOrEmpty(element.StyleId) ? "" : " " + element.StyleId;
            switch (element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text):
                    text.AppendLine("label" + name + ": " + label.Text);
                    break;
                case Entry entry:
                    text.AppendLine("entry" + name + ": " + (string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : entry.Text));
                    break;
                case Button button:
                    text.AppendLine("button" + name + ": " + button.Text);
                    break;
                case ImageButton imageButton:
                    text.AppendLine("image button" + name);
                    break;
                case Picker picker:
                    text.AppendLine("picker" + name + ": " + string.Join(" | ", picker.Items.Select((item, i) => (i == picker.SelectedIndex ? "*" : "") + i + " " + item)));
                    break;
                case ActivityIndicator indicator when indicator.IsRunning:
                    text.AppendLine("busy" + name);
                    break;
                case Switch toggle:
                    text.AppendLine("switch" + name + ": " + (toggle.IsToggled ? "on" : "off"));
                    break;
                case ListView list:
                    DrawRows(list, text);
                    return;
                case TableView table:
                    foreach (var cell in table.Root.SelectMany(section => section).OfType<ViewCell>()) Draw(cell.View, text);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren) Draw(child, text);
        }

        static void DrawRows(ListView list, StringBuilder text)
        {
            var groups = list.IsGroupingEnabled ? list.ItemsSource?.Cast<object>() : new[] { list.ItemsSource };
            foreach (var group in groups ?? Enumerable.Empty<object>())
            {
                if (list.IsGroupingEnabled)
                {
                    var header = new Label();
                    header.SetBinding(Label.TextProperty, ((Binding)list.GroupDisplayBinding).Path);
                    header.BindingContext = group;
                    text.AppendLine("list " + list.StyleId + ": " + header.Text);
                }
                foreach (var item in (IEnumerable)group ?? Enumerable.Empty<object>())
                {
                    var cell = (ViewCell)list.ItemTemplate.CreateContent();
                    cell.BindingContext = item;
                    var row = new StringBuilder();
                    Draw(cell.View, row);
                    text.AppendLine("  - " + string.Join(" / ", row.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Substring(line.IndexOf(": ") + 2).Trim())));
                }
            }
        }

        static T Find<T>(string name) where T : VisualElement
        {
            var element = Current?.FindByName<T>(name);
            // Throws for a missing, hidden or disabled element, where a finger on a real screen
            // would just have no effect.
            if (element == null || !element.IsVisible || !element.IsEnabled) throw new InvalidOperationException("no " + name + " to touch on the screen");
            return element;
        }

        /// <summary>A finger's tap on a button or an image button.</summary>
        public static void Tap(string name) => Phone.Run(() =>
        {
            var element = Find<VisualElement>(name);
            // Only Clicked and its command fire; a real tap also raises Pressed and Released.
            if (element is Button button) button.SendClicked();
            else ((ImageButton)element).SendClicked();
            return 0;
        });

        /// <summary>Focuses the entry as a finger does (Focused fires), clears it and types the text (TextChanged fires).</summary>
        public static void Type(string name, string value) => Phone.Run(() =>
        {
            var entry = Find<Entry>(name);
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            // TextChanged fires at most twice, for the clearing and then the whole value, not once
            // per character as on a real keyboard; the clearing fires nothing when the entry is
            // already empty.
            entry.Text = "";
            entry.Text = value;
            return 0;
        });

        /// <summary>The keyboard's enter key on the entry (Completed fires).</summary>
        public static void Enter(string name) => Phone.Run(() => { Find<Entry>(name).SendCompleted(); return 0; });

        public static void Pick(string name, int index) => Phone.Run(() => Find<Picker>(name).SelectedIndex = index);

        /// <summary>Answers the first open dialog.</summary>
        public static void Answer(int choice)
        {
            Dialog dialog;
            lock (Dialogs) dialog = Dialogs.FirstOrDefault() ?? throw new InvalidOperationException("no dialog is open");
            Phone.Post(() => dialog.Answer(choice));
        }
    }
}
