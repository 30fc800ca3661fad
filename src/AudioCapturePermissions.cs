using System;
using System.Threading.Tasks;
using Windows.Media.Capture;

namespace PhysicalTherapyExercises
{
    public static class AudioCapturePermissions
    {
        // Initialize the audio capture, which asks the user for the microphone; false when it is refused
        public static async Task<bool> RequestMicrophonePermission()
        {
            try
            {
                var settings = new MediaCaptureInitializationSettings
                {
                    StreamingCaptureMode = StreamingCaptureMode.Audio
                };
                // The capture exists only to raise the consent prompt and is disposed at once.
                // Exceptions other than a refusal reach the caller.
                using (var capture = new MediaCapture())
                    await capture.InitializeAsync(settings);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
