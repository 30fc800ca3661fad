/*
 * Turns each speech recognition result into status text and, when a command is recognized, into an
 * action on the exercise page, in English or Spanish depending on which recognizer checkbox is
 * checked. The shared field result supplies the text and status. CommandRecognitionRetry decides
 * whether a command was heard, and the shared field command then picks a case in a switch. When
 * bUseSpeechRecognizer is set, the continuous recognition session is paused before the switch and
 * resumed after it, so speech is not taken in while the page reacts. Each case shows and speaks
 * what it heard and awaits the page method that does the work.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Media.Core;
using Windows.Media.SpeechRecognition;

using Windows.Media;
using Windows.Media.Control;
using Windows.Media.Playback;

using Windows.UI.ViewManagement;

using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Page
    {

        /// <summary>
        /// Handles the result currently held in the field result, in one of three ways: null, blank
        /// text, or text passed on for command matching. When neither language checkbox is checked,
        /// the language-specific status text is skipped and no command is dispatched, though the
        /// delays and the final listening text still run.
        /// </summary>
        private async Task UpdateProcessingDisplay(bool useAsync)
        {
            // A null result means there is no recognition result to report, so the status says
            // nothing is being heard and no matching is tried.
            if (result == null)
            {
                // IsChecked is a nullable bool, so comparing with true treats null like unchecked.
                // English is tested first, so if both boxes are checked the English branch wins
                // everywhere in this method.
                if (xbUseEnglishSpeechRecognizer.IsChecked == true)
                {
                    appStatusBlock.Text = "Listening to nothing . . .";
                }
                else if (xbUseSpanishSpeechRecognizer.IsChecked == true)
                {
                    appStatusBlock.Text = "Escuchando de nada . . .";
                }
                // Awaiting the short delay hands the UI thread back for 20 ms, so the new status
                // text can be drawn before the method returns.
                await Task.Delay(20);
            }
            else if (string.IsNullOrWhiteSpace(result.Text))
            {
                // Text that is null, empty or only white space is reported as silence and goes no
                // further; no command matching is tried.
                if (xbUseEnglishSpeechRecognizer.IsChecked == true)
                {
                    appStatusBlock.Text = "Listening to silence . . .";
                }
                else if (xbUseSpanishSpeechRecognizer.IsChecked == true)
                {
                    appStatusBlock.Text = "Escuchando el silencio . . .";
                }
                await Task.Delay(20);
            }
            else
            {
                // Non-blank text is echoed to the status line before matching, so the user sees
                // what was heard even when it turns out not to be a command.
                if (xbUseEnglishSpeechRecognizer.IsChecked == true)
                {
                    appStatusBlock.Text = "Listening heard: " + result.Text;
                }
                else if (xbUseSpanishSpeechRecognizer.IsChecked == true)
                {
                    appStatusBlock.Text = "Escuchando escuchado: " + result.Text;
                }
                await Task.Delay(20);
                // The heard text is kept in a local before the awaited call, and the recognition
                // status is written to the debug output.
                String heard = result.Text;
                Debug.WriteLine(result.Status.ToString());
                // CommandRecognitionRetry receives the whole result, its status and its text. Only
                // a true return leads to the switch below, and that switch reads the shared field
                // command rather than any value returned here, so command must hold the intended
                // command by the time this call returns true.
                if (await CommandRecognitionRetry(result, result.Status, heard)) // if the command is recognized . . .
                {
                    if (xbUseEnglishSpeechRecognizer.IsChecked == true)
                    {
                        // Pausing is tried only when bUseSpeechRecognizer is set. A failure is
                        // reported through ShowSpeechRecognizerError with a tag naming the call
                        // and path, and the command still runs afterwards.
                        if (bUseSpeechRecognizer) // if using the speech recognizer . . .
                        {
                            try
                            {
                                await ContinuousRecognition.PauseAsync(); // the recognizer cannot hear new commands while the program is reacting
                            }
                            catch (Exception exception)
                            {
                                await ShowSpeechRecognizerError("PauseAsync() [1]", exception.Message);
                            }
                        }
                        // Each case sets the status text and speaks a line, before or after
                        // awaiting the page method that does the work. A command with no case
                        // falls to default and does nothing, but the session is still resumed
                        // below.
                        switch (command)
                        {
                            case COMMAND.Commands:
                                // Each line is joined with CR LF followed by a space, so every
                                // line after the first starts indented by one space in the popup.
                                tbYouCanSay.Text = "You can say: Hello?\r\n " +
                                                   "Reset exercise, Start, Stop,\r\n " +
                                                   "Open exercise, Close exercise,\r\n " +
                                                   "Open sequencer, Close sequencer,\r\n " +
                                                   "Enable sequencer, Disable sequencer,\r\n " +
                                                   "First exercise, Last exercise,\r\n " +
                                                   "Prior exercise, Next exercise,\r\n " +
                                                   "First group, Last group,\r\n " +
                                                   "Prior group, Next group, Repeat group,\r\n " +
                                                   "Exit program.";
                                // The popup stays open across the awaited Speak call and a further
                                // 2000 ms, then closes.
                                popupWhatCanISay.IsOpen = true;
                                await Speak("PT", "E", tbYouCanSay.Text);
                                await Task.Delay(2000);
                                popupWhatCanISay.IsOpen = false;
                                break;
                            case COMMAND.Hello:
                                // Random.Next excludes its upper bound, so with four greetings the
                                // index runs from 0 to 3 and every entry can be picked. The
                                // collection must hold at least one entry, because Next(0, 0)
                                // returns 0 and index 0 would then be out of range.
                                String helloE = eHellos[randomHello.Next(0, eHellos.Length)];
                                appStatusBlock.Text = helloE;
                                await Speak("PT", "E", helloE);
                                break;
                            case COMMAND.ResetExercise:
                                // The reset is awaited before the confirmation is shown and
                                // spoken, so the message follows the finished reset.
                                await ExerciseReset();
                                appStatusBlock.Text = "The exercise is reset.";
                                await Speak("PT", "E", "The exercise is reset.");
                                break;
                            case COMMAND.OpenExercise:
                                appStatusBlock.Text = "I heard you say: Open exercise.";
                                await Speak("PT", "E", "I heard you say: Open exercise.");
                                // The confirmation is spoken first, and only then is opening the
                                // exercise file awaited; the remaining open, close and navigation
                                // cases follow the same announce-then-act order.
                                await OpenExerciseFile();
                                break;
                            case COMMAND.CloseExercise:
                                appStatusBlock.Text = "I heard you say: Close exercise.";
                                await Speak("PT", "E", "I heard you say: Close exercise.");
                                await ExerciseClose();
                                break;
                            case COMMAND.OpenSequencer:
                                appStatusBlock.Text = "I heard you say: Open sequencer.";
                                await Speak("PT", "E", "I heard you say: Open sequencer.");
                                await OpenSequencerFile();
                                break;
                            case COMMAND.CloseSequencer:
                                appStatusBlock.Text = "I heard you say: Close sequencer.";
                                await Speak("PT", "E", "I heard you say: Close sequencer.");
                                await CloseSequencerFile();
                                break;
                            case COMMAND.EnableSequencer:
                                appStatusBlock.Text = "I heard you say: Enable sequencer.";
                                await Speak("PT", "E", "I heard you say: Enable sequencer.");
                                // UpdateSequencerStatus is called right after the box changes, so
                                // the shown status matches the new checked state.
                                exerciseSequencerEnabled.IsChecked = true;
                                UpdateSequencerStatus();
                                break;
                            case COMMAND.DisableSequencer:
                                appStatusBlock.Text = "I heard you say: Disable sequencer.";
                                await Speak("PT", "E", "I heard you say: Disable sequencer.");
                                exerciseSequencerEnabled.IsChecked = false;
                                UpdateSequencerStatus();
                                break;
                            case COMMAND.FirstExercise:
                                appStatusBlock.Text = "I heard you say: First exercise.";
                                await Speak("PT", "E", "I heard you say: First exercise.");
                                // Exercise and group navigation cases differ only in their phrase
                                // and in which page method they await.
                                await ExerciseFileFirst();
                                break;
                            case COMMAND.LastExercise:
                                appStatusBlock.Text = "I heard you say: Last exercise.";
                                await Speak("PT", "E", "I heard you say: Last exercise.");
                                await ExerciseFileLast();
                                break;
                            case COMMAND.PriorExercise:
                                appStatusBlock.Text = "I heard you say: Prior exercise.";
                                await Speak("PT", "E", "I heard you say: Prior exercise.");
                                await ExerciseFilePrior();
                                break;
                            case COMMAND.NextExercise:
                                appStatusBlock.Text = "I heard you say: Next exercise.";
                                await Speak("PT", "E", "I heard you say: Next exercise.");
                                await ExerciseFileNext();
                                break;
                            case COMMAND.FirstGroup:
                                appStatusBlock.Text = "I heard you say: First group";
                                await Speak("PT", "E", "I heard you say: First group");
                                await ExerciseGroupFirst();
                                break;
                            case COMMAND.LastGroup:
                                appStatusBlock.Text = "I heard you say: Last group";
                                await Speak("PT", "E", "I heard you say: Last group");
                                await ExerciseGroupLast();
                                break;
                            case COMMAND.PriorGroup:
                                appStatusBlock.Text = "I heard you say: Prior group";
                                await Speak("PT", "E", "I heard you say: Prior group");
                                await ExerciseGroupPrior();
                                break;
                            case COMMAND.NextGroup:
                                appStatusBlock.Text = "I heard you say: Next group.";
                                await Speak("PT", "E", "I heard you say: Next group.");
                                await ExerciseGroupNext();
                                break;
                            case COMMAND.RepeatGroup:
                                appStatusBlock.Text = "I heard you say: Repeat group.";
                                await Speak("PT", "E", "I heard you say: Repeat group.");
                                await ExerciseGroupRepeat();
                                break;
                            case COMMAND.Start:
                                // Start has three outcomes. While bSayStart is set, the command is
                                // only acknowledged, spoken as Start now when bSayStartNow is also
                                // set, and the flag is cleared, so a later Start goes on to start.
                                // Otherwise the exercise starts only if bExerciseStarted is false.
                                // If an exercise is already running, nothing happens.
                                if (bSayStart)
                                {
                                    if (bSayStartNow)
                                    {
                                        appStatusBlock.Text = "Start now.";
                                        await Speak("PT", "E", "Start now.");
                                    }
                                    bSayStart = false; // don't nag about speaking the start exercise command
                                }
                                else if (!bExerciseStarted)
                                {
                                    appStatusBlock.Text = "Starting.";
                                    await Speak("PT", "E", "Starting.");
                                    try
                                    {
                                        // The session is resumed before ExerciseStart is awaited,
                                        // so commands can be heard while the exercise runs inside
                                        // that await. The resume after the switch happens only
                                        // once ExerciseStart has returned.
                                        ContinuousRecognition.Resume(); // the run hears Start and Stop
                                        await ExerciseStart();
                                    }
                                    catch (Exception exception)
                                    {
                                        // If resuming or starting throws, ExerciseStop is awaited
                                        // first and the error is shown afterwards with the
                                        // English-path tag.
                                        await ExerciseStop();
                                        await ShowSpeechRecognizerError("ExerciseStart [E]", exception.Message);
                                    }
                                }
                                break;
                            case COMMAND.Stop:
                                // Stop acts only while bExerciseStopped is false, so repeated Stop
                                // commands are ignored. The confirmation comes after the awaited
                                // stop.
                                if (!bExerciseStopped)
                                {
                                    await ExerciseStop();
                                    appStatusBlock.Text = "Exercise stopped.";
                                    await Speak("PT", "E", "Exercise stopped.");
                                }
                                break;
                            case COMMAND.ExitProgram:
                                appStatusBlock.Text = "I heard you say: Exit program.";
                                await Speak("PT", "E", "I heard you say: Exit program.");
                                // Exit asks the application to close and returns at once, skipping
                                // both the resume and the final listening status below.
                                Application.Current.Exit();
                                return;
                            default:
                                break;
                        }
                        // The session paused before the switch is resumed here for every command
                        // except Exit. A failure is reported, not rethrown, so the method still
                        // reaches the idle status.
                        if (bUseSpeechRecognizer) // if using the speech recognizer . . .
                        {
                            try
                            {
                                ContinuousRecognition.Resume();
                            }
                            catch (Exception exception)
                            {
                                await ShowSpeechRecognizerError("ResumeAsync() [1]", exception.Message);
                            }
                        }
                    }
                    else if (xbUseSpanishSpeechRecognizer.IsChecked == true)
                    {
                        // The Spanish path mirrors the English one: the same pause, dispatch on
                        // command and resume. Its error tags end in [2] or [S], so a report shows
                        // which path failed.
                        if (bUseSpeechRecognizer) // if using the speech recognizer . . .
                        {
                            try
                            {
                                await ContinuousRecognition.PauseAsync(); // the recognizer cannot hear new commands while the program is reacting
                            }
                            catch (Exception exception)
                            {
                                await ShowSpeechRecognizerError("PauseAsync() [2]", exception.Message);
                            }
                        }
                        switch (command)
                        {
                            case COMMAND.Commands:
                                // These phrases are only shown and spoken here; whether speech
                                // counts as a command is decided by the retry call above, not by
                                // this text.
                                tbYouCanSay.Text = "Se puede decir: Hola\r\n " +
                                                   "Reinicia ejercicio, Empiece, Pare,\r\n " +
                                                   "Abrir ejercicio, Cerrar ejercicio,\r\n " +
                                                   "Abrir secuenciador, Cerrar secuenciador,\r\n " +
                                                   "Activar secuenciador, Desactivar sequenciador,\r\n " +
                                                   "Primer ejercicio, Último ejercicio,\r\n " +
                                                   "Ejercicio anterior, Próximo ejercicio,\r\n " +
                                                   "Premir grupo, Último grupo,\r\n " +
                                                   "Grupo anterior, Próximo grupo, Repetir grupo,\r\n " +
                                                   "Salir programa.";
                                popupWhatCanISay.IsOpen = true;
                                await Speak("PT", "S", tbYouCanSay.Text);
                                await Task.Delay(2000);
                                popupWhatCanISay.IsOpen = false;
                                break;
                            case COMMAND.Hello:
                                // Uses the same exclusive-bound pick as the English greeting,
                                // drawn from the Spanish collection, which likewise must not be
                                // empty.
                                String helloS = sHellos[randomHello.Next(0, sHellos.Length)];
                                appStatusBlock.Text = helloS;
                                await Speak("PT", "S", helloS);
                                break;
                            case COMMAND.ResetExercise:
                                // Unlike the English path, the confirmation is shown and spoken
                                // before the reset is awaited.
                                appStatusBlock.Text = "El ejercicio se restablece.";
                                await Speak("PT", "S", "El ejercicio se restablece.");
                                await ExerciseReset();
                                break;
                            case COMMAND.OpenExercise:
                                appStatusBlock.Text = "Te oí decir: Abrir ejercicio.";
                                await Speak("PT", "S", "Te oí decir: Abrir ejercicio.");
                                await OpenExerciseFile();
                                break;
                            case COMMAND.CloseExercise:
                                appStatusBlock.Text = "I heard you say: Cerrar ejercicio.";
                                await Speak("PT", "E", "I heard you say: Cerrar ejercicio.");
                                await ExerciseClose();
                                break;
                            case COMMAND.OpenSequencer:
                                appStatusBlock.Text = "Te oí decir: Abrir secuenciador.";
                                await Speak("PT", "S", "Te oí decir: Abrir secuenciador.");
                                await OpenSequencerFile();
                                break;
                            case COMMAND.CloseSequencer:
                                appStatusBlock.Text = "Te oí decir: Cerrar secuenciador.";
                                await Speak("PT", "S", "Te oí decir: Cerrar secuenciador.");
                                await CloseSequencerFile();
                                break;
                            case COMMAND.EnableSequencer:
                                appStatusBlock.Text = "Te oí decir: Activar secuenciador.";
                                await Speak("PT", "S", "Te oí decir: Activar secuenciador.");
                                exerciseSequencerEnabled.IsChecked = true;
                                UpdateSequencerStatus();
                                break;
                            case COMMAND.DisableSequencer:
                                appStatusBlock.Text = "Te oí decir: Desactivar secuenciador.";
                                await Speak("PT", "S", "Te oí decir: Desactivar secuenciador.");
                                exerciseSequencerEnabled.IsChecked = false;
                                UpdateSequencerStatus();
                                break;
                            case COMMAND.FirstExercise:
                                appStatusBlock.Text = "Te oí decir: Primer ejercicio.";
                                await Speak("PT", "S", "Te oí decir: Primer ejercicio.");
                                await ExerciseFileFirst();
                                break;
                            case COMMAND.LastExercise:
                                appStatusBlock.Text = "Te oí decir: Último ejercicio.";
                                await Speak("PT", "S", "Te oí decir: Último ejercicio.");
                                await ExerciseFileLast();
                                break;
                            case COMMAND.FirstGroup:
                                appStatusBlock.Text = "Te oí decir: First group";
                                await Speak("PT", "S", "Te oí decir: First group");
                                await ExerciseGroupFirst();
                                break;
                            case COMMAND.LastGroup:
                                appStatusBlock.Text = "Te oí decir: Last group";
                                await Speak("PT", "S", "Te oí decir: Last group");
                                await ExerciseGroupLast();
                                break;
                            case COMMAND.PriorExercise:
                                appStatusBlock.Text = "Te oí decir: Ejercicio anterior.";
                                await Speak("PT", "S", "Te oí decir: Ejercicio anterior.");
                                await ExerciseFilePrior();
                                break;
                            case COMMAND.NextExercise:
                                appStatusBlock.Text = "Te oí decir: Próximo ejercicio.";
                                await Speak("PT", "S", "Te oí decir: Próximo ejercicio.");
                                await ExerciseFileNext();
                                break;
                            case COMMAND.PriorGroup:
                                appStatusBlock.Text = "Te oí decir: Grupo anterior.";
                                await Speak("PT", "S", "Te oí decir: Grupo anterior.");
                                await ExerciseGroupPrior();
                                break;
                            case COMMAND.NextGroup:
                                appStatusBlock.Text = "Te oí decir: Próximo grupo.";
                                await Speak("PT", "S", "Te oí decir: Próximo grupo.");
                                await ExerciseGroupNext();
                                break;
                            case COMMAND.RepeatGroup:
                                appStatusBlock.Text = "Te oí decir: Repetir grupo.";
                                await Speak("PT", "S", "Te oí decir: Repetir grupo.");
                                await ExerciseGroupRepeat();
                                break;
                            case COMMAND.Start:
                                // Follows the same three-way Start rule as the English path, with
                                // Spanish phrases.
                                if (bSayStart)
                                {
                                    if (bSayStartNow)
                                    {
                                        appStatusBlock.Text = "Empiece ahora.";
                                        await Speak("PT", "S", "Empiece ahora.");
                                    }
                                    bSayStart = false; // don't nag about speaking the start exercise command
                                }
                                else if (!bExerciseStarted)
                                {
                                    appStatusBlock.Text = "Comenzando.";
                                    await Speak("PT", "S", "Comenzando.");
                                    try
                                    {
                                        ContinuousRecognition.Resume(); // the run hears Start and Stop
                                        await ExerciseStart();
                                    }
                                    catch (Exception exception)
                                    {
                                        // On failure on this path, ClassDisplay.Release is called
                                        // instead of ExerciseStop before the error is shown.
                                        ClassDisplay.Release();
                                        await ShowSpeechRecognizerError("ExerciseStart [S]", exception.Message);
                                    }
                                }
                                break;
                            case COMMAND.Stop:
                                // As in English, repeated Stop commands are ignored. This path
                                // speaks the confirmation but does not change the status text.
                                if (!bExerciseStopped)
                                {
                                    await ExerciseStop();
                                    await Speak("PT", "S", "el ejercicio se detiene.");
                                }
                                break;
                            case COMMAND.ExitProgram:
                                appStatusBlock.Text = "Te oí decir: Salir programa";
                                await Speak("PT", "S", "Te oí decir: Salir programa");
                                // Takes the same early return as the English Exit, so the session
                                // is not resumed.
                                Application.Current.Exit();
                                return;
                            default:
                                break;
                        }
                        // Resumes the session for every Spanish command except Exit, reporting
                        // failures with the [2] tag.
                        if (bUseSpeechRecognizer) // if using the speech recognizer . . .
                        {
                            try
                            {
                                ContinuousRecognition.Resume();
                            }
                            catch (Exception exception)
                            {
                                await ShowSpeechRecognizerError("ResumeAsync() [2]", exception.Message);
                            }
                        }
                    }
                }

                // Reached after every non-blank result, recognized or not. It puts the idle
                // listening text back, so a command's status message stays only until its case and
                // the resume have finished.
                appStatusBlock.Text = "Listening . . .";
                // A final 20 ms await lets the idle text render before control returns to the
                // caller.
                await Task.Delay(20);
            }
        }
    }
}
