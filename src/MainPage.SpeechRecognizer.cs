/*
 * Builds and starts a continuous speech recognizer for English (en-US) or Spanish (es-MX), chosen
 * by two check boxes, that listens only for a fixed list of voice commands. StartSpeechRecognizer
 * disposes any earlier recognizer, sets its timeouts, attaches event handlers, compiles a list
 * constraint and then starts a continuous session whose results and completion go to separate
 * handlers. Recognizer events may arrive off the UI thread, so the state and audio-quality
 * handlers go through the Dispatcher before touching page controls. The bDoNotStartRecognizer flag
 * makes further calls return at once while a start is under way. Failures at each stage are shown
 * to the user and reported to App Center with a property that names the stage.
 */
using System;

using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;
using Windows.UI.Popups;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;

using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Graphics.Display;
using Windows.System.Display;
using Windows.Media.SpeechSynthesis;
using Windows.Media.SpeechRecognition;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

using System.Numerics;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PhysicalTherapyExercises
{
    /// <summary>
    /// The main program page.
    /// </summary>
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Reacts when the recognizer reports that the audio is too quiet.
        /// </summary>
        private async void Recognizer_QualityDegrading(SpeechRecognizer sender, SpeechRecognitionQualityDegradingEventArgs args)
        {
            // Only the too-quiet problem gets a response; every other reported audio problem is
            // ignored here.
            if (args.Problem == SpeechRecognitionAudioProblem.TooQuiet)
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, OnRecognizerAudioTooQuiet);
        }

        /// <summary>
        /// Shows the recognizer state in the status block.
        /// </summary>
        private async void Recognizer_StateChanged(SpeechRecognizer sender, SpeechRecognizerStateChangedEventArgs args)
        {
            // Dispatcher.RunAsync moves the status update onto the UI thread, because XAML
            // controls may only be changed from that thread.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                appStatusBlock.Text = "Recognizer state: " + args.State.ToString();
            });
        }

        /// <summary>
        /// Starts speech recognition.
        /// </summary>
        private async Task StartSpeechRecognizer()
        {
            //
            // On the second run of the speech recognizer on Windows 10 ARM, it threw the exception
            // 
            //      "TypeError: Cannot read property 'Columns' of null"
            //
            // deep inside this method at the call
            //
            //      speechRecognizer.CompileConstraintsAsync()
            //
            // I suspect a failure of garbage collection makes the exception, not the code. 
            // So---sleeping for a while before starting speech recognition---is often the tonic.


            if (bDoNotStartRecognizer) return;

            // The settings popup is closed first so it does not stay open while listening starts.
            popupRecognizerSettings.IsOpen = false;

            if (xbUseEnglishSpeechRecognizer.IsChecked == true)
                appStatusBlock.Text = "Recognizer status: Starting . . .";
            else if (xbUseSpanishSpeechRecognizer.IsChecked == true)
                appStatusBlock.Text = "Estado del reconocedor: Comenzando . . .";

            await Task.Delay(TimeSpan.FromMilliseconds(20.0));

            // Any recognizer from an earlier run is disposed and the field cleared before a new
            // one is made. If no language is checked below, the field therefore stays null.
            if (speechRecognizer != null)
            {
                speechRecognizer.Dispose();
                speechRecognizer = null;
            }

            // If both boxes are checked, English wins. If neither is checked, the user is told and
            // the method returns before building anything.
            if (xbUseEnglishSpeechRecognizer.IsChecked == true)
                speechRecognizer = new SpeechRecognizer(new Windows.Globalization.Language("en-US"));
            else if (xbUseSpanishSpeechRecognizer.IsChecked == true)
                speechRecognizer = new SpeechRecognizer(new Windows.Globalization.Language("es-MX"));
            else
            {
                await ClassMessage.Show("Could not initialize the speech recognizer", "The language is undefined.");
                return;
            }

            // The three timeouts come from fields in milliseconds. For example, a field value of
            // 2000 gives a two-second timeout.
            speechRecognizer.Timeouts.InitialSilenceTimeout = TimeSpan.FromMilliseconds(startSilenceTimeout);
            speechRecognizer.Timeouts.EndSilenceTimeout = TimeSpan.FromMilliseconds(endSilenceTimeout);
            speechRecognizer.Timeouts.BabbleTimeout = TimeSpan.FromMilliseconds(babbleTimeout);

            speechRecognizer.RecognitionQualityDegrading += Recognizer_QualityDegrading;
            speechRecognizer.HypothesisGenerated += Recognizer_Hypothesis;
            speechRecognizer.StateChanged += Recognizer_StateChanged;

            // Both lists hold the same 21 commands in the same order, one in English and one in
            // Spanish. The recognizer can report only these exact phrases.
            List<string> recChoices = new List<string>();

            try
            {
                // No language check is needed for Spanish here, because the method has already
                // returned when neither language box is checked.
                if (xbUseEnglishSpeechRecognizer.IsChecked == true)
                {
                    recChoices.Add("What can I say?");

                    // Navigation.
                    recChoices.Add("Hello?");

                    recChoices.Add("Reset exercise");
                    recChoices.Add("Open exercise");
                    recChoices.Add("Close exercise");

                    recChoices.Add("Open sequencer");
                    recChoices.Add("Close sequencer");
                    recChoices.Add("Disable sequencer");
                    recChoices.Add("Enable sequencer");

                    recChoices.Add("First exercise");
                    recChoices.Add("Last exercise");
                    recChoices.Add("Prior exercise");
                    recChoices.Add("Next exercise");

                    recChoices.Add("First group");
                    recChoices.Add("Last group");
                    recChoices.Add("Prior group");
                    recChoices.Add("Next group");

                    recChoices.Add("Repeat group");

                    recChoices.Add("Start");
                    recChoices.Add("Stop");

                    recChoices.Add("Exit program");
                }
                else
                {
                    recChoices.Add("¿Qué puedo decir?");

                    // Navigation.
                    recChoices.Add("¿Hola?");

                    recChoices.Add("Reinicia ejercicio");
                    recChoices.Add("Abrir ejercicio");
                    recChoices.Add("Cerrar ejercicio");

                    recChoices.Add("Abrir secuenciador");
                    recChoices.Add("Cerrar secuenciador");
                    recChoices.Add("Desactivar secuenciador");
                    recChoices.Add("Activar secuenciador");

                    recChoices.Add("Primer ejercicio");
                    recChoices.Add("Último ejercicio");
                    recChoices.Add("Ejercicio anterior");
                    recChoices.Add("Próximo ejercicio");

                    recChoices.Add("Primer grupo");
                    recChoices.Add("Último grupo");
                    recChoices.Add("Grupo anterior");
                    recChoices.Add("Próximo grupo");

                    recChoices.Add("Repetir grupo");

                    recChoices.Add("Empiece");
                    recChoices.Add("Pare");

                    recChoices.Add("Salir programa");
                }

                // Clearing first leaves the list constraint below as the recognizer's only
                // constraint.
                speechRecognizer.Constraints.Clear();

                SpeechRecognitionListConstraint constraint = new SpeechRecognitionListConstraint(recChoices);

                speechRecognizer.Constraints.Add(constraint);
            }
            catch (Exception ex)
            {
                // Errors while building the list are reported under their own property key, so
                // reports tell this stage apart from compiling. The method then stops without
                // listening.
                await ClassMessage.Show("Could not list the recognition choices", ex.Message);

                Dictionary<string, string> exProperties = new Dictionary<string, string>();
                exProperties.Add("Speech recognition choices", ex.Message);
                Crashes.TrackError(ex, exProperties);
                return;
            }

            // Compile the list of choices.
            try
            {
                // The constraints must be compiled before the continuous session can start. If
                // compiling fails, the method returns and no session is started.
                await speechRecognizer.CompileConstraintsAsync();
            }
            catch (Exception ex)
            {
                await ClassMessage.Show("Could not compile the recognition choices", ex.Message);

                Dictionary<string, string> exProperties = new Dictionary<string, string>();
                exProperties.Add("Speech recognition constraints", ex.Message);
                Crashes.TrackError(ex, exProperties);
                return;
            }

            // From here until the end, a new call to this method returns at its first check, so a
            // second start cannot overlap this one.
            bDoNotStartRecognizer = true;

            try
            {
                // These handlers are other methods than the state and quality handlers attached
                // earlier, so each of these events reaches both pairs.
                speechRecognizer.StateChanged += SpeechRecognizer_StateChanged;

                speechRecognizer.RecognitionQualityDegrading += SpeechRecognizer_RecognitionQualityDegrading;
            }
            catch (Exception ex)
            {
                // A failure here is reported but does not stop the method, which goes on to set up
                // the session.
                await ShowSpeechRecognizerError("StartSpeechRecognizer() [1]", ex.Message);

                Dictionary<string, string> exProperties = new Dictionary<string, string>();
                exProperties.Add("Start speech recognizer[1]", ex.Message);
                Crashes.TrackError(ex, exProperties);
            }

            try
            {
                // The session belongs to the recognizer just created, and it is kept in a field
                // for the handlers and for later use.
                ContinuousRecognition = speechRecognizer.ContinuousRecognitionSession;

                // TimeSpan.MaxValue stops the session from ending itself after silence, so it
                // keeps listening until it is stopped or fails.
                ContinuousRecognition.AutoStopSilenceTimeout = TimeSpan.MaxValue;

                // Recognized phrases arrive through ResultGenerated. Completed is raised when the
                // session ends.
                ContinuousRecognition.ResultGenerated += ContinuousRecognition_ResultGenerated;

                ContinuousRecognition.Completed += ContinuousRecognition_Completed;
            }
            catch (Exception ex)
            {
                await ShowSpeechRecognizerError("StartSpeechRecognizer() [2]", ex.Message);

                Dictionary<string, string> exProperties = new Dictionary<string, string>();
                exProperties.Add("Start speech recognizer[2]", ex.Message);
                Crashes.TrackError(ex, exProperties);
            }

            try
            {
                // Listening begins only here. Everything before this only prepares the recognizer.
                await ContinuousRecognition.StartAsync();
            }
            catch (Exception ex)
            {
                await ShowSpeechRecognizerError("StartAsync()", ex.Message);

                Dictionary<string, string> exProperties = new Dictionary<string, string>();
                exProperties.Add("ContinuousRecognition.StartAsync", ex.Message);
                Crashes.TrackError(ex, exProperties);

                // Not listening: the recognizer may be started again
                bDoNotStartRecognizer = false;
                // This early return skips the spoken confirmation, because nothing is listening.
                return;
            }

            // The status text and the spoken confirmation use the same language as the command
            // list.
            if (xbUseEnglishSpeechRecognizer.IsChecked == true)
            {
                appStatusBlock.Text = "Listening . . .";
                await Speak("PT", "E", "Listening.");
            }
            else if (xbUseSpanishSpeechRecognizer.IsChecked == true)
            {
                appStatusBlock.Text = "Escuchando . . .";
                await Speak("PT", "S", "Escuchando.");
            }

            // After a short pause, the guard is lifted so that a later call can restart the
            // recognizer.
            await Task.Delay(TimeSpan.FromMilliseconds(20.0));
            bDoNotStartRecognizer = false;
        }
    }
}
