// Stand-in for the Windows Runtime's media capture (Windows.Media.Capture: the microphone access the
// speech recognizer needs), written for this project: no Windows runtime exists on Linux. Only what the
// project calls; access is always granted.
using Windows.Foundation;

namespace Windows.Media.Capture
{
    public enum StreamingCaptureMode { Audio = 1 }

    public sealed class MediaCaptureInitializationSettings
    {
        public StreamingCaptureMode StreamingCaptureMode { get; set; }
    }

    public sealed class MediaCapture : global::System.IDisposable
    {
        public void Dispose()
        {
        }

        /// <summary>
        /// The settings are ignored and no device is opened, so this never fails here.
        /// </summary>
        public IAsyncAction InitializeAsync(MediaCaptureInitializationSettings mediaCaptureInitializationSettings)
        {
            return StandIn.Async.Action(() => { });
        }
    }
}

// Namespaces of media devices that the project names in using directives but uses nothing of
namespace Windows.Media.Audio
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Media.Capture.Frames
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Media.Devices
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Media.MediaProperties
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Media.Render
{
    internal static class StandInNamespace
    {
    }
}
