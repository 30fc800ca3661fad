/*
 * Logs unhandled application exceptions and drives the popups for installed voices and the
 * character voice test. The exception handler builds one text from the event and exception
 * messages plus the stack trace, then hands it to App.Log.
 */
using System;
using System.Threading.Tasks;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage
    {
        private void Current_UnhandledException(object sender, Windows.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            string text = string.Format("MainPage Unhandled Exception:\r\n{0}", e.Message);

            // The exception's own message is added only when it is not empty and differs from the
            // event message, so the same text is not logged twice.
            if (!String.IsNullOrEmpty(e.Exception.Message) && e.Message != e.Exception.Message)
                text += "\r\n" + e.Exception.Message;

            if (e.Exception.StackTrace != null)
                text += "\r\n" + e.Exception.StackTrace;

            // Logging runs on a thread-pool task that is not awaited; e.Handled is never set here.
            Task.Run(() => App.Log(text));
        }

        private async void Synthesizer_ListInstalledVoices(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // Indicate we opened the installed voices
            popupInstalledVoices.IsOpen = true;
            installedVoicesTextBlock.Text = "Installed Desktop Voices";

            try
            {
                // Any failure here is shown to the user and reported to App Center, with the
                // message as the single property.
                ClassSpeech.GetInstalledVoices(installedVoiceListView);
            }
            catch (Exception ex)
            {
                await ClassMessage.Show("Could not get the installed voices", ex.Message);
                var properties = new System.Collections.Generic.Dictionary<string, string> { { "GetInstalledVoices", ex.Message } };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
            }
        }

        private void Synthesizer_ListInstalledVoicesClose(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // Indicate we closed the installed voices
            popupInstalledVoices.IsOpen = false;
        }

        private async void Synthesizer_OpenCharacterVoiceTest(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await OpenCharacterVoiceTest();
        }
    }
}
