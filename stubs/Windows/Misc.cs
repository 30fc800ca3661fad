// Stand-in for small parts of the Windows Runtime (Windows.ApplicationModel.DataTransfer: the clipboard, in this
// process only; Windows.Globalization: Language; Windows.System.Display: DisplayRequest), written for this
// project: no Windows runtime exists on Linux. Only what the project calls.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;

namespace Windows.ApplicationModel.DataTransfer
{
    public sealed class DataPackage
    {
        internal string Text;

        public void SetText(string value)
        {
            Text = value;
        }
    }

    public sealed class DataPackageView
    {
        private readonly string text;

        internal DataPackageView(string text)
        {
            this.text = text;
        }

        public bool Contains(string formatId)
        {
            return formatId == StandardDataFormats.Text && text != null;
        }

        // The text; throws as Windows does when the clipboard holds none
        public IAsyncOperation<string> GetTextAsync()
        {
            return StandIn.Async.Operation(() => text ?? throw new COMException("Invalid FORMATETC structure. (0x80040064)", unchecked((int)0x80040064)));
        }
    }

    public static class StandardDataFormats
    {
        public static string Text => "Text";
    }

    public static class Clipboard
    {
        private static string text;

        public static void SetContent(DataPackage content)
        {
            text = content?.Text;
        }

        public static DataPackageView GetContent()
        {
            return new DataPackageView(text);
        }
    }
}

namespace Windows.Globalization
{
    public sealed class Language
    {
        private readonly CultureInfo culture;

        // An unknown tag throws (CultureNotFoundException, an ArgumentException) as Windows does
        public Language(string languageTag)
        {
            culture = CultureInfo.GetCultureInfo(languageTag);
            LanguageTag = languageTag;
        }

        public string LanguageTag { get; }

        // E.g. "English (United States)"
        public string DisplayName => culture.DisplayName;
    }
}

namespace Windows.System.Display
{
    // Keeps the display on while requests are active; a release without a request throws as on Windows
    public sealed class DisplayRequest
    {
        private int requests;

        // The display stays on while any request is active: the stand-in says when that begins and ends
        public void RequestActive()
        {
            // Only the first of nested requests prints and counts as a console wait; the others
            // only add to the count.
            if (requests++ == 0)
            {
                StandIn.Output.WriteLine("display: kept active");
                StandIn.Console.Waits(1);
            }
        }

        public void RequestRelease()
        {
            if (requests == 0)
                throw new OverflowException("Arithmetic result exceeded 32 bits. (0x80070216)");
            if (--requests == 0)
            {
                StandIn.Output.WriteLine("display: released");
                StandIn.Console.Waits(-1);
            }
        }
    }
}
