// Stand-in for the Windows Runtime's dialogs (Windows.UI.Xaml.Controls.ContentDialog and
// Windows.UI.Popups.MessageDialog), written for this project: no Windows runtime exists on Linux. Only what
// the project calls. A dialog prints its title, text and buttons; the user's next input line is the button
// pressed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Windows.UI.Xaml.Controls
{
    public enum ContentDialogResult { None = 0, Primary = 1, Secondary = 2 }

    // ShowAsync prints "dialog: TITLE | TEXT | buttons: ..." and takes the next input line as the button
    // pressed (case-insensitive); the close button, Hide() or the end of input give None.
    public class ContentDialog : ContentControl
    {
        private TaskCompletionSource<ContentDialogResult> hidden;

        public ContentDialog()
        {
        }

        public object Title { get; set; }
        public string PrimaryButtonText { get; set; } = "";
        public string SecondaryButtonText { get; set; } = "";
        public string CloseButtonText { get; set; } = "";

        public IAsyncOperation<ContentDialogResult> ShowAsync()
        {
            return StandIn.Async.Operation(Show());
        }

        public void Hide()
        {
            hidden?.TrySetResult(ContentDialogResult.None);
        }

        private async Task<ContentDialogResult> Show()
        {
            var buttons = new List<(string Text, ContentDialogResult Result)>
            {
                (PrimaryButtonText, ContentDialogResult.Primary),
                (SecondaryButtonText, ContentDialogResult.Secondary),
                (CloseButtonText, ContentDialogResult.None),
            };
            buttons.RemoveAll(button => string.IsNullOrEmpty(button.Text));
            var hide = new TaskCompletionSource<ContentDialogResult>();
            hidden = hide;
            StandIn.Dialog.Print(Title, Content, buttons.Select(button => button.Text));
            RaiseSizeChanged();

            try
            {
                while (true)
                {
                    Task<string> answer = StandIn.Console.ReadAnswerAsync();
                    if (await Task.WhenAny(answer, hide.Task) == hide.Task)
                        return hide.Task.Result;
                    string pressed = answer.Result?.Trim();
                    if (pressed == null || buttons.Count == 0)
                        return ContentDialogResult.None;
                    foreach (var button in buttons)
                    {
                        if (string.Equals(button.Text, pressed, StringComparison.OrdinalIgnoreCase))
                            return button.Result;
                    }
                    StandIn.Output.WriteLine("choose: " + string.Join(", ", buttons.Select(button => button.Text)));
                }
            }
            finally
            {
                if (hidden == hide)
                    hidden = null;
            }
        }
    }
}

namespace Windows.UI.Popups
{
    public interface IUICommand
    {
    }

    // ShowAsync prints "dialog: TITLE | TEXT | buttons: Close"; any input line (or the end of input) closes it.
    public sealed class MessageDialog
    {
        private readonly string content;
        private readonly string title;

        public MessageDialog(string content, string title)
        {
            this.content = content;
            this.title = title;
        }

        public IAsyncOperation<IUICommand> ShowAsync()
        {
            return StandIn.Async.Operation(Show());
        }

        private async Task<IUICommand> Show()
        {
            StandIn.Dialog.Print(title, content, new[] { "Close" });
            await StandIn.Console.ReadAnswerAsync();
            return new StandIn.UICommand();
        }
    }
}

namespace StandIn
{
    // The command of the dialog's one button, "Close"
    internal sealed class UICommand : IUICommand
    {
    }

    internal static class Dialog
    {
        // Prints "dialog: TITLE | TEXT | buttons: A, B"; the text of an element content is the texts of the
        // TextBlocks and TextBoxes inside it
        public static void Print(object title, object content, IEnumerable<string> buttons)
        {
            var parts = new List<string> { TextOf(title), TextOf(content), "buttons: " + string.Join(", ", buttons) };
            parts.RemoveAll(part => part.Length == 0);
            Output.WriteLine("dialog: " + string.Join(" | ", parts));
        }

        private static string TextOf(object item)
        {
            string text;
            if (item is FrameworkElement element)
            {
                IEnumerable<string> texts = ElementText.Descendants(element)
                    .Where(descendant => descendant is TextBlock || descendant is TextBox)
                    .Select(descendant => ElementText.Of(descendant))
                    .Where(line => line.Length > 0);
                text = string.Join("\n", texts);
            }
            else
            {
                text = ElementText.Of(item);
            }
            return text.Replace("\r\n", "\n").Replace('\r', '\n').Trim();
        }
    }
}
