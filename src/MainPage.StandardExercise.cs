/*
 * Reopens an exercise on the main page in one of two ways: by the path last stored in app
 * settings, or from a fixed test exercise file in the exercises folder. Both call OpenExercise
 * with the same two true flags and then switch the exercise sequencer off in both the checkbox and
 * the settings. Failures are reported either by spoken status text in English or Spanish, or by a
 * message dialog.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.Storage.AccessCache;
using Windows.Storage.Compression;
using Windows.Storage.Pickers;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace PhysicalTherapyExercises;

public sealed partial class MainPage : Page
{
    private async Task ResetOpenExerciseClicked()
    {
        // Closing the sequencer file and any new or opened exercise first means that a failed
        // reopen leaves no exercise loaded.
        await CloseSequencerFile();

        // Close the current exercise if it is new or opened.
        //
        if (exercise.IsNew || exercise.IsOpened) await exercise.Close();

        string opened = (string)Settings.Values["priorOpenedExercise"];

        if (string.IsNullOrWhiteSpace(opened))
        {
            // Only the checked language gets a message; if neither synthesizer box is checked, the
            // status text is left as it was and nothing is spoken.
            if ((bool)xbUseEnglishSpeechSynthesizers.IsChecked)
            {
                appStatusBlock.Text = "Could not find the previously opened exercise.";

                await Speak("PT", "E", appStatusBlock.Text);
            }
            else if ((bool)xbUseSpanishSpeechSynthesizers.IsChecked)
            {
                appStatusBlock.Text = "No se pudo encontrar el ejercicio previamente abierto.";

                await Speak("PT", "S", appStatusBlock.Text);
            }
        }
        else
        {
            try
            {
                StorageFile theExercise = await StorageFile.GetFileFromPathAsync(opened);

                if (theExercise is null)
                {
                    // Clearing the stored path stops the next reset from trying a file that was
                    // not found.
                    Settings.Values["priorOpenedExercise"] = null;
                }
                else try
                {
                    await OpenExercise(theExercise, true, true);

                    if (exercise.IsOpened)
                    {
                        // The inner assignment sets the checkbox to false and yields false, and
                        // false == true is false, so the stored setting is also false.
                        Settings.Values["exerciseSequencerEnabled"] = (exerciseSequencerEnabled.IsChecked = false) == true;

                        // The ready announcement is made only if OpenExercise actually left the
                        // exercise opened.
                        await SayExerciseReady();
                    }
                }
                catch (Exception)
                {
                    if ((bool)xbUseEnglishSpeechSynthesizers.IsChecked)
                    {
                        appStatusBlock.Text = "Could not open the exercise.";

                        await Speak("PT", "E", appStatusBlock.Text);
                    }
                    else if ((bool)xbUseSpanishSpeechSynthesizers.IsChecked)
                    {
                        appStatusBlock.Text = "No se pudo abrir el ejercicio.";

                        await Speak("PT", "S", appStatusBlock.Text);
                    }
                }
            }
            catch (Exception)
            {
                // The path lookup failing, or an exception escaping the inner catch, clears the
                // stored path.
                Settings.Values["priorOpenedExercise"] = null;
            }
        }
    }

    private async Task OpenStandardExercise()
    {
        try
        {
            // Open the exercise data steps file.
            //
            StorageFile exerciseFile = await exercisesFolder.GetFileAsync("Speech Recognition Test.exercise");

            try
            {
                await OpenExercise(exerciseFile, true, true);

                Settings.Values["exerciseSequencerEnabled"] = (exerciseSequencerEnabled.IsChecked = false) == true;
            }
            catch (Exception ee)
            {
                // Open errors show the file's full path, while lookup errors below show the folder
                // path joined with the expected file name.
                await ClassMessage.Show("Could not open the Speech Recognition Test file", $"{exerciseFile.Path}\r\n{ee.Message}");
            }
        }
        catch (Exception ee)
        {
            await ClassMessage.Show("", $"{ee.Message}\r\n{exercisesFolder.Path}\\Speech Recognition Test.exercise");
        }
    }
}
