// Stand-in for the Windows Runtime's media player element (Windows.UI.Xaml.Controls.MediaElement and
// Windows.UI.Xaml.Media.MediaElementState), written for this project: no Windows runtime exists on Linux.
// Only what the project calls. It "plays" synthesized speech by printing "speaks (VOICE): TEXT".
using Windows.Media.SpeechSynthesis;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml.Media
{
    public enum MediaElementState { Closed = 0, Opening = 1, Buffering = 2, Playing = 3, Stopped = 5 }
}

// Namespaces of media playback that the project names in using directives but uses nothing of
namespace Windows.Media.Control
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Media.Core
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Media.Playback
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.UI.Xaml.Controls
{
    public sealed class MediaElement : FrameworkElement
    {
        private SpeechSynthesisStream source;
        private int playback; // counts the playbacks: a pending step of an earlier one does nothing

        public event RoutedEventHandler CurrentStateChanged;
        public event ExceptionRoutedEventHandler MediaFailed;
        public event RoutedEventHandler MediaEnded;

        public MediaElementState CurrentState { get; private set; }

        // Only synthesized speech plays; any other stream fails
        public void SetSource(IRandomAccessStream stream, string mimeType)
        {
            Stop();
            source = stream as SpeechSynthesisStream;
            if (source == null)
                StandIn.UiThread.Enqueue(() => MediaFailed?.Invoke(this, new ExceptionRoutedEventArgs("MF_MEDIA_ENGINE_ERR_SRC_NOT_SUPPORTED : HRESULT - 0xC00D36C4")));
        }

        // Opening now; Playing (it speaks), then, as long as a voice takes to say it (about a second for a word,
        // with the silence before and after it, and 30 ms more a letter), Stopped and MediaEnded on the UI thread
        public void Play()
        {
            if (source == null)
                return;
            SpeechSynthesisStream speech = source;
            int current = ++playback;
            ChangeState(MediaElementState.Opening);
            StandIn.UiThread.Enqueue(async () =>
            {
                if (current != playback)
                    return;
                ChangeState(MediaElementState.Playing);
                StandIn.Output.WriteLine($"speaks ({speech.Voice}): {speech.Text}");
                await global::System.Threading.Tasks.Task.Delay(1000 + 30 * speech.Text.Length);
                if (current != playback)
                    return;
                ChangeState(MediaElementState.Stopped);
                MediaEnded?.Invoke(this, new RoutedEventArgs());
            });
        }

        public void Stop()
        {
            playback++;
            if (CurrentState == MediaElementState.Opening || CurrentState == MediaElementState.Playing)
                ChangeState(MediaElementState.Stopped);
        }

        private void ChangeState(MediaElementState state)
        {
            if (CurrentState == state)
                return;
            bool playing = state == MediaElementState.Opening || state == MediaElementState.Playing;
            if (playing != (CurrentState == MediaElementState.Opening || CurrentState == MediaElementState.Playing))
                StandIn.Console.Waits(playing ? 1 : -1);
            CurrentState = state;
            CurrentStateChanged?.Invoke(this, new RoutedEventArgs());
        }
    }
}
