/*
 * Connects speech recognizer events to the page and turns recognized phrases into commands. Event
 * handlers forward state, quality and hypothesis text to setter methods. The completion handler
 * moves itself onto the UI thread, then updates the recognizer and microphone flags according to
 * the session's end status. Each generated result is stored in the shared result field before the
 * display is updated. CommandRecognitionRetry filters results by status and confidence, then
 * matches exact English or Spanish phrases and sets the shared command field that the caller acts
 * on.
 */
using System;
using System.Threading.Tasks;

using Windows.Media.SpeechRecognition;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage
    {
        /// <summary>
        /// Only the text before the first blank line is shown; for example, "A\r\n\r\nB" from
        /// method "M" is shown as "M:\r\nA".
        /// </summary>
        private static async Task ShowSpeechRecognizerError(string method, string text)
        {
            int index = text.IndexOf("\r\n\r\n");

            if (index > -1)
                await ClassMessage.Show("The continuous recognizer encountered an error", $"{method}:\r\n{text.Substring(0, index)}");
            else
                await ClassMessage.Show("The continuous recognizer encountered an error", $"{method}:\r\n{text}");
        }

        /// <summary>
        /// This does nothing unless bUseSpeechRecognizer is true. It closes the settings popup,
        /// remembers which language box was checked, checks the none box, calls
        /// Exercise_UseNoRecognizer, and then checks the remembered box again.
        /// </summary>
        private async void Recognizer_Reset(object sender, TappedRoutedEventArgs e)
        {
            // Restart button handler for the speech recognizer

            if (bUseSpeechRecognizer)
            {
                try
                {
                    popupRecognizerSettings.IsOpen = false;

                    // Reset the speech recognizer
                    await Task.Delay(20);

                    // Remember what was chosen
                    bool english = (bool)xbUseEnglishSpeechRecognizer.IsChecked;
                    // These casts throw if a box is in its indeterminate (null) state, and that
                    // exception lands in the outer catch.
                    bool spanish = (bool)xbUseSpanishSpeechRecognizer.IsChecked;

                    // Set the recognizer to none
                    xbUseNoSpeechRecognizer.IsChecked = true;

                    // No further processing needed
                    if (!english && !spanish)
                        return;

                    // This point is reached only when English or Spanish was checked.
                    // Exercise_UseNoRecognizer gets a null event argument, and if it fails the
                    // message is shown but the reset still goes on.
                    try
                    {
                        Exercise_UseNoRecognizer(sender, null);
                    }
                    catch (Exception ex)
                    {
                        await ClassMessage.Show("Recogniser Reset", "Exercise_UseNoRecognizer:\r\n" + ex.Message);
                    }

                    // Restart the selected recognizer
                    await Task.Delay(20);

                    // English takes priority if both boxes were checked. Setting IsChecked is the
                    // only step after the stop; no recognizer start is called directly here.
                    if (english)
                    {
                        xbUseEnglishSpeechRecognizer.IsChecked = true;
                    }
                    else if (spanish)
                    {
                        xbUseSpanishSpeechRecognizer.IsChecked = true;
                    }
                }
                catch (Exception ex)
                {
                    // Report the exception
                    await ClassMessage.Show("The speech recognition reset enountered and error", ex.Message);
                }
            }
        }

        /// <summary>
        /// The problem enum is passed on as its name string.
        /// </summary>
        private async void SpeechRecognizer_RecognitionQualityDegrading(SpeechRecognizer sender, SpeechRecognitionQualityDegradingEventArgs args)
        {
            String problem = args.Problem.ToString();
            await SetRecognizerQuality(problem);
        }

        /// <summary>
        /// The state enum is passed on as its name string.
        /// </summary>
        private async void SpeechRecognizer_StateChanged(SpeechRecognizer sender, SpeechRecognizerStateChangedEventArgs args)
        {
            String state = args.State.ToString();
            await SetRecognizerState(state);
        }

        private async void ContinuousRecognition_Completed(SpeechContinuousRecognitionSession sender, SpeechContinuousRecognitionCompletedEventArgs args)
        {
            // The session raises this event on a background thread: handle it on the UI thread
            if (!Dispatcher.HasThreadAccess)
            {
                // The call re-enters this method on the UI thread, where the HasThreadAccess test
                // passes, so the code below always runs on the UI thread.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => ContinuousRecognition_Completed(sender, args));
                return;
            }

            // A successful end needs no action.
            if (args.Status != SpeechRecognitionResultStatus.Success)
            {
                string status;

                switch (args.Status)
                {
                    // A user cancel clears the status text and leaves bUseSpeechRecognizer as it
                    // was.
                    case SpeechRecognitionResultStatus.UserCanceled:
                        {
                            // UserCanceled
                            status = "The session ended when the user canceled.";
                        }

                        appStatusBlock.Text = "";
                        break;

                    // On a pause-limit end, the microphone is marked for restart and unpaused, the
                    // recognizer is switched off, and the status text is cleared.
                    case SpeechRecognitionResultStatus.PauseLimitExceeded:
                        {
                            // PauseLimitExceeded
                            status = "The session ended for pause limit exceeded.";

                            try
                            {
                                bRestartMicrophone = true;
                                bMicrophonePaused = false;
                            }
                            catch (Exception ex)
                            {
                                appStatusBlock.Text = string.Format("The microphone resume error:\r\n{0}", ex.Message);
                                return;
                            }

                            bUseSpeechRecognizer = false;
                        }

                        appStatusBlock.Text = "";
                        break;

                    // A timeout is handled the same way as a pause-limit end.
                    case SpeechRecognitionResultStatus.TimeoutExceeded:
                        {
                            // TimeoutExceeded
                            status = "The session ended for timeout exceeded.";

                            try
                            {
                                bRestartMicrophone = true;
                                bMicrophonePaused = false;
                            }
                            catch (Exception ex)
                            {
                                appStatusBlock.Text = string.Format("The microphone resume error:\r\n{0}", ex.Message);
                                return;
                            }

                            bUseSpeechRecognizer = false;
                        }

                        appStatusBlock.Text = "";
                        break;

                    // A network failure switches the recognizer off and leaves the status text
                    // alone; the second switch below then shows a message.
                    case SpeechRecognitionResultStatus.NetworkFailure:
                        {
                            // NetworkFailure
                            bUseSpeechRecognizer = false;
                            // Check the Privacy Policy setting
                            status = "The session ended for a network error.";
                        }
                        break;

                    // An unavailable microphone switches the recognizer off without showing a
                    // message here.
                    case SpeechRecognitionResultStatus.MicrophoneUnavailable:
                        {
                            // MicrophoneUnavailable
                            bUseSpeechRecognizer = false;
                            // Check the Privacy Policy setting
                            status = "The session ended when the microphone was unavailable.";
                        }
                        break;

                    // An unknown end also switches the recognizer off and leaves the status text
                    // alone.
                    case SpeechRecognitionResultStatus.Unknown:
                        {
                            // Unknown
                            bUseSpeechRecognizer = false;
                            status = "The session ended for an unknown reason.";
                        }
                        break;

                    // Any other non-success status clears the status text but keeps the recognizer
                    // flag.
                    default:
                        // Any other status
                        status = "The session ended: " + args.Status.ToString() + ".";
                        appStatusBlock.Text = "";
                        break;
                }

                // This switch runs after the flags are set, so the recognizer is already off when
                // the network message is shown.
                switch (args.Status)
                {
                    case SpeechRecognitionResultStatus.NetworkFailure:
                        await ClassMessage.Show("Speech Recognition Over", "You need internet access to use the speech recognizer.  Please check your internnet connection.  After establishing internet access, use the restart command.");
                        break;
                        // You can prompt the user to check privacy settings, at: ms-settings:privacy-speechtyping
                }
            }
        }

        /// <summary>
        /// Each result overwrites the shared result field before the display update runs. Unlike
        /// the completion handler, this handler does not move itself onto the UI thread.
        /// </summary>
        private async void ContinuousRecognition_ResultGenerated(SpeechContinuousRecognitionSession sender, SpeechContinuousRecognitionResultGeneratedEventArgs args)
        {
            result = args.Result;
            await UpdateProcessingDisplay(true);
        }

        private void Recognizer_SayStartPauseSecondsChanged(object sender, Windows.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            // User wants to changed the time in recognizer mode.

            Settings.Values["cbSayStartPauseSeconds"] = (int)cbSayStartPauseSeconds.SelectedItem;
            // The value is written both to the app's settings and to the field. Both casts assume
            // the selected item is an int; a null selection throws.
            iSayStartPauseSeconds = (int)cbSayStartPauseSeconds.SelectedItem;
        }

        private async void Recognizer_OpenRecognizerTest(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await OpenRecognizerTest();
        }

        private async void Recognizer_Hypothesis(SpeechRecognizer sender, SpeechRecognitionHypothesisGeneratedEventArgs args)
        {
            // Recognition Handler after recognizer.HypothesisGenerated is Partial

            String hypothesis = args.Hypothesis.Text;

            // Only the hypothesis text is passed on, not the event object.
            await SetRecognizerHypothesis(hypothesis);
        }

        /// <summary>
        /// The command is reset to None first, so every false return leaves it at None and only a
        /// true return leaves a command to act on. Checks run in this order: microphone
        /// unavailable, cancel, timeout, confidence, any other non-success status, then exact
        /// phrase matches.
        /// </summary>
        private async Task<bool> CommandRecognitionRetry(SpeechRecognitionResult result, SpeechRecognitionResultStatus resultStatus, String resultText)
        {
            command = COMMAND.None;

            if (resultStatus == SpeechRecognitionResultStatus.MicrophoneUnavailable)
            {
                // The microphone is not available
                bUseSpeechRecognizer = false;

                // The message is spoken in the language whose box is checked, with English tested
                // first; if neither box is checked, no text is set and nothing is spoken, but the
                // recognizer is still switched off.
                if ((bool)xbUseEnglishSpeechRecognizer.IsChecked)
                {
                    appStatusBlock.Text = "The microphone is not available.";
                    await Speak("PT", "E", appStatusBlock.Text);
                }
                else if ((bool)xbUseSpanishSpeechRecognizer.IsChecked)
                {
                    appStatusBlock.Text = "El micrófono no está disponible.";
                    await Speak("PT", "S", appStatusBlock.Text);
                }

                await Task.Delay(20);

                return false;
            }

            // Check for recognition errors 
            if (resultStatus == SpeechRecognitionResultStatus.UserCanceled)
                return false;


            if (resultStatus == SpeechRecognitionResultStatus.TimeoutExceeded)
                return false;

            // Check for recognition reliability
            if (result.Confidence == SpeechRecognitionConfidence.Rejected)
            {
                appStatusBlock.Text = "Recognizer status: Rejected.";
                return false;
            }

            if (result.Confidence == SpeechRecognitionConfidence.Low)
            {
                appStatusBlock.Text = "Recognizer confidence: Low.";
                return false;
            }

            if (resultStatus != SpeechRecognitionResultStatus.Success)
            {
                appStatusBlock.Text = "Recognizer status: " + resultStatus.ToString();
                return false;
            }

            if ((resultText == "What can I say?") || (resultText == "¿Qué puedo decir?"))
            {
                command = COMMAND.Commands;
                return true;
            }

            if ((resultText == "Hello?") || (resultText == "¿Hola?"))
            {
                command = COMMAND.Hello;
                return true;
            }

            if ((resultText == "Reset exercise") || (resultText == "Reinicia ejercicio"))
            {
                command = COMMAND.ResetExercise;
                return true;
            }

            if ((resultText == "Open exercise") || (resultText == "Abrir ejercicio"))
            {
                command = COMMAND.OpenExercise;
                return true;
            }

            if ((resultText == "Close exercise") || (resultText == "Cerrar ejercicio"))
            {
                command = COMMAND.CloseExercise;
                return true;
            }

            if ((resultText == "Open sequencer") || (resultText == "Abrir secuenciador"))
            {
                command = COMMAND.OpenSequencer;
                return true;
            }

            if ((resultText == "Close sequencer") || (resultText == "Cerrar secuenciador"))
            {
                command = COMMAND.CloseSequencer;
                return true;
            }

            if ((resultText == "Enable sequencer") || (resultText == "Activar secuenciador"))
            {
                command = COMMAND.EnableSequencer;
                return true;
            }

            if ((resultText == "Disable sequencer") || (resultText == "Desactivar secuenciador"))
            {
                command = COMMAND.DisableSequencer;
                return true;
            }

            if ((resultText == "First exercise") || (resultText == "Primer ejercicio"))
            {
                command = COMMAND.FirstExercise;
                return true;
            }

            if ((resultText == "Last exercise") || (resultText == "Último ejercicio"))
            {
                command = COMMAND.LastExercise;
                return true;
            }

            if ((resultText == "Prior exercise") || (resultText == "Ejercicio anterior"))
            {
                command = COMMAND.PriorExercise;
                return true;
            }

            if ((resultText == "Next exercise") || (resultText == "Próximo ejercicio"))
            {
                command = COMMAND.NextExercise;
                return true;
            }

            if ((resultText == "First group") || (resultText == "Primer grupo"))
            {
                command = COMMAND.FirstGroup;
                return true;
            }

            if ((resultText == "Last group") || (resultText == "Último grupo"))
            {
                command = COMMAND.LastGroup;
                return true;
            }

            if ((resultText == "Prior group") || (resultText == "Grupo anterior"))
            {
                command = COMMAND.PriorGroup;
                return true;
            }

            if ((resultText == "Next group") || (resultText == "Próximo grupo"))
            {
                command = COMMAND.NextGroup;
                return true;
            }

            if ((resultText == "Repeat group") || (resultText == "Repetir grupo"))
            {
                command = COMMAND.RepeatGroup;
                return true;
            }

            if ((resultText == "Start") || (resultText == "Empiece"))
            {
                command = COMMAND.Start;
                return true;
            }

            if ((resultText == "Stop") || (resultText == "Pare"))
            {
                // Speech output is stopped for every Stop phrase, even when the exercise is
                // already stopped. In that case false is returned and no Stop command is issued.
                ClassSpeech.Stop();

                if (bExerciseStopped)
                    return false;

                command = COMMAND.Stop;
                return true;
            }

            if ((resultText == "Exit program") || (resultText == "Salir programa"))
            {
                command = COMMAND.ExitProgram;
                return true;
            }

            // Any text that matches none of the phrases returns false with the command at None.
            return false;
        }

        private async Task SetRecognizerHypothesis(String text)
        {
            // Set the hypothesis string for display
            await Task.CompletedTask;
        }

        private async Task SetRecognizerQuality(String text)
        {
            // Set the degradation quality
            await Task.CompletedTask;
        }

        private async Task SetRecognizerState(String text)
        {
            // Set the recognizer state
            await Task.CompletedTask;
        }
    }
}
