/*
 * Parses one exercise statement of the form <SPEAKER.LANG; text> and then does one of three
 * things: speaks the text in the character's voice, runs a bracketed speech option (stop, or a
 * start countdown through SayStart), or rejects the statement. The shared bExerciseStopped flag is
 * checked on entry and decides most return values, so one stop ends all later statements.
 * Rejections either set exerciseData.Message and go through ReportError, or show a message
 * directly and sometimes stop the exercise. Small helpers push recognizer status onto the UI
 * thread, and ShowLogFile fills a popup from the crash log or the log file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Media.SpeechRecognition;
using Windows.Media.SpeechSynthesis;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Page, IDisposable
    {
        /// <summary>
        /// Returns true when the exercise should go on to the next statement, and false when it is
        /// stopped or the statement is rejected. Trace: "&lt;PT.E; \"Hello\"&gt;" has ';' at 5, so
        /// voiceCharacter is "PT.E" (Substring starts at 1, skipping '&lt;'), speaker "PT",
        /// language "E", and the text becomes "Hello".
        /// </summary>
        async Task<bool> ProcessSpeech(ClassExerciseData exerciseData)
        {
            // Checked first so that nothing after a stop is parsed or spoken.
            if (bExerciseStopped)
                return false;

            String textSpoken = exerciseData.Statement;
            //
            if (textSpoken.Contains("[I]"))
            {
                // When the skip box is checked, an instruction statement returns true without
                // speaking, so the exercise simply moves on.
                if (skipInstructions.IsChecked == true) return true;    // skip the instructions

                // The marker is removed before parsing so that its brackets are not later taken
                // for a speech option.
                textSpoken = textSpoken.Replace("[I]", "");    // hear the instructions
            }
            //
            int speakerDelimiterIndex = textSpoken.IndexOf(';');
            // This error returns false directly instead of going through ReportError like most of
            // the later ones.
            if (speakerDelimiterIndex < 0)
            {
                exerciseData.Message = string.Format("Invalid statement:  '{0}'"
                    + "\n\nExpected a speaker ';' delimiter\nas in <PT.E; ...>", textSpoken);
                return false;
            }
            //
            String voiceCharacter = textSpoken.Substring(1, speakerDelimiterIndex - 1);
            // The '.' splits the speaker from the language letter, and both halves are trimmed and
            // uppercased, so "pt . e" matches "PT" and "E".
            int separation = voiceCharacter.IndexOf('.');
            //
            if (separation < 0)
            {
                exerciseData.Message = string.Format("Invalid speaker:  '{0}'", voiceCharacter);
                return await ReportError(exerciseData);
            }
            var speakerName = voiceCharacter.Substring(0, separation).Trim().ToUpper();
            var voiceLanguage = voiceCharacter.Substring(separation + 1).Trim().ToUpper();
            //
            try
            {
                // An unknown speaker rejects only this statement; the exercise is not stopped
                // here.
                if (ClassCharacterVoices.GetCharacterData(speakerName) == null)
                {
                    await ClassMessage.Show("Could not speak the text",
                        string.Format("SpeakEnglish: Could not find the '{0}' voice", speakerName));
                    return false;
                }
            }
            catch (Exception e)
            {
                await ClassMessage.Show(string.Format("ProcessSpeech GetCharacterData '{0}'", speakerName),
                    e.Message);
                return false;
            }
            //
            String text = textSpoken.Substring(speakerDelimiterIndex + 1);
            // Quotes and '>' are removed anywhere in the text, not only at its ends.
            text = text.Replace("\"", "");    // strip off the double quote delimiters
            text = text.Replace(">", "");     // strip off the trailing >
            text = text.Trim();

            if (voiceLanguage == "S")
            {
                // Spanish needs '¿' and '?' both present or both absent, so "¿Listo" fails. Only
                // presence is checked, not the count or the order.
                if (text.Contains('¿') && !text.Contains('?') || !text.Contains('¿') && text.Contains('?'))
                {
                    await ClassMessage.Show("The statement contains an invalid question syntax.",
                        string.Format("at {0}.{1} {2}\r\n\r\n", speakerName, voiceLanguage, text) + "Expected: ¿text?");
                    // A malformed Spanish or English statement stops the whole exercise, not just
                    // this line.
                    await ExerciseStop();
                    return false;
                }
                else if (text.Contains('¡') && !text.Contains('!') || !text.Contains('¡') && text.Contains('!'))
                {
                    await ClassMessage.Show("The statement contains an invalid exclamation syntax.",
                        string.Format("at {0}.{1} {2}\r\n\r\n", speakerName, voiceLanguage, text) + "Expected: ¡text!");
                    await ExerciseStop();
                    return false;
                }
            }
            else if (voiceLanguage == "E" && (text.Contains('¿') || text.Contains('¡')))
            {
                await ClassMessage.Show("The English statement contains a Spanish '¿' or '¡'.",
                    string.Format("at {0}.{1} {2}\r\n\r\n", speakerName, voiceLanguage, text));
                await ExerciseStop();
                return false;
            }
            //
            // ---------------------------
            // Speak anything before the [...]
            // Is there a speech option  [...]
            // ---------------------------
            //
            int optionStartIndex = text.IndexOf('[');
            // No '[' means plain text. A '[' at index 0 or 1 means the option spans the statement.
            // A later '[' is allowed only when the text starts with a letter or digit, and then
            // the whole text, brackets included, is spoken.
            bool hasSpeechOptions = true;
            int optionEndIndex;
            //
            if (optionStartIndex < 0)
            {
                hasSpeechOptions = false;
            }
            else if (optionStartIndex <= 1)
            { /* [...] encloses all of the statement to be spoken */ }
            else if (Char.IsLetterOrDigit(text[0]))
            {
                hasSpeechOptions = false;
            }
            else
            {
                exerciseData.Message = "The speech option [...] format is not valid\n"
                    + "  Example: <PT.E; [SayStartNow].> is a valid statement\n"
                    + "To include [...] in the text, the first character between the voiceID ';' and '[' must be a letter of digit.";
                return await ReportError(exerciseData);
            }
            //
            if (hasSpeechOptions)
            {
                // Step past '[' so the ']' search and the substring start inside the brackets: for
                // "[SayStart 5]", start is 1, end is 11, and the option is "SayStart 5".
                optionStartIndex++;
                optionEndIndex = text.IndexOf(']', optionStartIndex);
                //
                if (optionEndIndex < 0)
                {
                    exerciseData.Message = "The speech option [...] is invalid.";
                    return await ReportError(exerciseData);
                }
                //
                string speechOption = text.Substring(optionStartIndex, optionEndIndex - optionStartIndex);
                speechOption = speechOption.Trim();
                //
                if (speechOption == "")
                {
                    exerciseData.Message = "Empty speech option []";
                    return await ReportError(exerciseData);
                }
                //
                if (speechOption.CompareTo("Stop") == 0 || speechOption.CompareTo("Pare") == 0)
                {
                    bExerciseStopped = true;
                    return true;
                }
                else if (speechOption.Contains("SayStartNow") || speechOption.Contains("DigaEmpieceAhora"))
                {
                    int seconds = 0;
                    try
                    {
                        // The seconds come from the text after the first space: "SayStartNow 10"
                        // gives 10, and no space gives 0. A non-number throws and is reported as
                        // an invalid option.
                        int index = speechOption.IndexOf(' ');
                        if (index > 0)
                        {
                            seconds = Convert.ToInt32(speechOption.Substring(index).Trim());
                        }
                    }
                    catch (Exception e)
                    {
                        exerciseData.Message = "Invalid [SayStart #] or [DigaEmpiece #]\r\n" + e.Message;
                        return await ReportError(exerciseData);
                    }
                    //
                    await SayStart(speakerName,voiceLanguage,seconds,true);

                    return !bExerciseStopped;
                }
                else if (speechOption.Contains("SayStart") || speechOption.Contains("DigaEmpiece"))
                {
                    int seconds = 0;
                    try
                    {
                        int index = speechOption.IndexOf(' ');
                        if (index > 0)
                        {
                            seconds = Convert.ToInt32(speechOption.Substring(index).Trim());
                        }
                    }
                    catch (Exception e)
                    {
                        exerciseData.Message = "Invalid [SayStart #] or [DigaEmpiece #]\r\n" + e.Message;
                        return await ReportError(exerciseData);
                    }
                    //
                    await SayStart(speakerName, voiceLanguage, seconds,false);

                    return !bExerciseStopped;
                }
                else
                {
                    exerciseData.Message = string.Format("Invalid speech option [{0}]", speechOption);
                    return await ReportError(exerciseData);
                }
            }
            else if (text == "")
            {
                // Reached when nothing is left after stripping quotes, for example "<PT.E; \"\">".
                exerciseData.Message = "Empty speech text";
                return await ReportError(exerciseData);
            }
            else
            {
                //
                // Speak everything between "..."
                //
                if (bExerciseStopped)
                    return false;     // nothing more to speak
                //
                try
                {
                    // The flag is rechecked just above because the earlier awaits may have let a
                    // stop take effect.
                    await Speak(speakerName, voiceLanguage, text);
                }
                catch (Exception e)
                {
                    // A speech failure stops the exercise before the message is shown. The method
                    // then returns whatever the flag holds.
                    await ExerciseStop();
                    await ClassMessage.Show("ProcessSpeech default listen failed",e.Message);
                }
                //
                return !bExerciseStopped;
            }
        }

        /// <summary>
        /// Status text goes through the page Dispatcher because appStatusBlock is a UI element,
        /// which must be updated on its own thread.
        /// </summary>
        async Task ReportRecognizerHypothesis(string text)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => { appStatusBlock.Text = "Recognizer hypothesis: " + text; });
        }

        async Task ReportRecognizerQuality(string text)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => { appStatusBlock.Text = "Recognizer quality: " + text; });
        }

        async Task ReportRecognizerState(string text)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => { appStatusBlock.Text = "Recognizer state: " + text; });
        }

        private async Task ShowLogFile()
        {
            // The popup opens first, so it appears even when the read below fails.
            popupLogFile.IsOpen = true;

            // A non-blank crash log takes precedence, and the log file is not read at all.
            if(!string.IsNullOrWhiteSpace(App.CrashLogText))
            {
                tbLogFile.Text = App.CrashLogText;
                return;
            }

            try
            {
                tbLogFile.Text = await FileIO.ReadTextAsync(App.LogFile);
            }
            catch(Exception ex)
            {
                // A read failure is shown in the popup itself, together with the file path,
                // instead of being thrown.
                tbLogFile.Text = $"Could not open the log-file:\r\n{ex.Message}\r\n{App.LogFile.Path}";
            }
        }

    }
}
