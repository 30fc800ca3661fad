/*
 * Holds the helper routines behind the exercise page: selection ranges, speech on/off switches,
 * edit and run button states, character ID rename and delete scans, statement parsing, spoken
 * start cues, crash-report prompts and help popups. The selection indexes written by
 * SetExerciseSelectedIndexes are the range that DoProcessExercise writes back into exerciseData
 * and that SelectStatements re-highlights after a run. The speech flags set by
 * ShouldUseSynthesizers and ShouldUseRecognizers decide what Speak and SayStart do. EditExercise
 * toggles between the edit window and the list view, then calls UpdateExerciseCommands so the
 * command buttons match the exercise's open, new and modified state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Page, IDisposable, Windows.UI.Xaml.Markup.IComponentConnector, Windows.UI.Xaml.Markup.IComponentConnector2
    {
        /// <summary>
        /// Turns the list view selection into a start index, a stop index and a repeat range,
        /// writing start and stop both to fields and to Settings. For example, selecting the items
        /// at positions 2 through 5 gives iStartIndex 2, iStopIndex 5 and a repeat range of 2 to 5.
        /// With one item selected, the Settings stop value stays at that item's index even when the
        /// iStopIndex field is moved to the end of the list.
        /// </summary>
        private async Task SetExerciseSelectedIndexes()
        {
            if (exerciseListView.SelectedItems.Count == 0)
            {
                // With nothing selected, repeating is off (-1) and the run covers the whole list.
                // The stop index is Items.Count, one past the last valid index.
                iRepeatStartIndex = iRepeatStopIndex = -1;
                Settings.Values["iStartIndex"] = iStartIndex = 0;
                Settings.Values["iStopIndex"] = iStopIndex = exerciseListView.Items.Count;
            }
            else
            {
                int i = 0;
                int n = exerciseListView.SelectedItems.Count;
                int count = exerciseListView.Items.Count;
                try
                {
                    // SelectedItems and Items are both cast to ListViewItem. An item of another
                    // type throws, and the catch below reports it.
                    ListViewItem first = (ListViewItem)exerciseListView.SelectedItems[0];
                    ListViewItem last = (ListViewItem)exerciseListView.SelectedItems[n - 1];
                    // Scans positions in list order. The scan breaks as soon as the last selected
                    // item is found, so if that item comes before the first selected one,
                    // iStartIndex keeps its earlier value.
                    foreach (ListViewItem item in exerciseListView.Items.Cast<ListViewItem>())
                    {
                        if (item == first)
                        {
                            Settings.Values["iStartIndex"] = iStartIndex = i;
                        }
                        if (item == last)
                        {
                            Settings.Values["iStopIndex"] = iStopIndex = i;
                            break;
                        }
                        i++;
                    }
                    // A single selected item repeats by itself only when the repeat box is
                    // checked. Otherwise repeating is cleared and the run goes from that item to
                    // the end of the list.
                    if (iStartIndex == iStopIndex)
                    {
                        if (exerciseRepeatSelection.IsChecked.Value)
                        {
                            iRepeatStartIndex = iRepeatStopIndex = iStartIndex;
                            iStopIndex = iStartIndex;
                        }
                        else
                        {
                            iRepeatStartIndex = iRepeatStopIndex = -1;
                            iStopIndex = exerciseListView.Items.Count;
                        }
                    }
                    else if (iStartIndex < iStopIndex)
                    {
                        iRepeatStopIndex = iStopIndex;
                        iRepeatStartIndex = iStartIndex;
                    }
                    else
                    {
                        // Reached only when start ended up greater than stop, as in the
                        // out-of-order scan above.
                        await ClassMessage.Show("Could not set the exercise selected range", string.Format("Range {0} to {1}. The start must be less than or equal to stop.", iStartIndex, iStopIndex));
                    }
                }
                catch (Exception ex)
                {
                    // Reports i, the position the scan had reached, and i + n, along with the list
                    // size.
                    await ClassMessage.Show("Could not set the exercise selected range", string.Format("Range {0} to {1} of {2}: {3}", i, i + n, count, ex.Message));
                }
            }
        }

        /// <summary>
        /// Turns speech output on when either the English or the Spanish synthesizer box is
        /// checked, and off otherwise.
        /// </summary>
        private void ShouldUseSynthesizers()
        {
            if (xbUseEnglishSpeechSynthesizers.IsChecked.Value || xbUseSpanishSpeechSynthesizers.IsChecked.Value)
            {
                bUseSpeechSynthesizers = true;
                return;
            }
            bUseSpeechSynthesizers = false;
        }

        /// <summary>
        /// Turns on speech recognition only if a language box is checked and microphone permission
        /// is granted. After that, it shows the status text and starts the recognizer. Every other
        /// path falls through to the reset at the end. These are: no language checked, permission
        /// refused, or an exception before the inner return. A failure inside StartSpeechRecognizer
        /// is reported but still returns, so the checkboxes stay as they were. When
        /// bDoNotStartRecognizer is set, the method returns before the reset and changes nothing.
        /// </summary>
        private async Task ShouldUseRecognizers()
        {
            try
            {
                if (bDoNotStartRecognizer)
                {
                    return;
                }
                if (xbUseEnglishSpeechRecognizer.IsChecked.Value || xbUseSpanishSpeechRecognizer.IsChecked.Value)
                {
                    if (await AudioCapturePermissions.RequestMicrophonePermission())
                    {
                        bUseSpeechRecognizer = true;
                        appStatus.Visibility = Visibility.Visible;
                        // English takes priority when both recognizer boxes are checked.
                        if (xbUseEnglishSpeechRecognizer.IsChecked.Value)
                        {
                            appStatusBlock.Text = "Speech recognition is enabled.";
                        }
                        else if (xbUseSpanishSpeechRecognizer.IsChecked.Value)
                        {
                            appStatusBlock.Text = "Reconocimiento de voz está habilitado.";
                        }
                        await Task.Delay(20);
                        try
                        {
                            await StartSpeechRecognizer();
                        }
                        catch (Exception ex)
                        {
                            await ClassMessage.Show("ShouldUseRecognizers failed at StartSpeechRecognizer", ex.Message);
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                await ClassMessage.Show("ShouldUseRecognizers failed", ex.Message);
            }
            // Fallback: clears both language boxes, hides the status bar and selects the
            // no-recognizer option, so the UI shows that recognition is off.
            xbUseEnglishSpeechRecognizer.IsChecked = false;
            xbUseSpanishSpeechRecognizer.IsChecked = false;
            appStatus.Visibility = Visibility.Collapsed;
            xbUseNoSpeechRecognizer.IsChecked = true;
        }

        /// <summary>
        /// Copies the skip-instructions checkbox into the "skipInstructions" setting as true or
        /// false.
        /// </summary>
        private void ShouldSkipInstructions()
        {
            if (skipInstructions.IsChecked.Value)
            {
                Settings.Values["skipInstructions"] = true;
                return;
            }
            Settings.Values["skipInstructions"] = false;
        }

        /// <summary>
        /// Sets the exercise command buttons from the exercise state. The app-bar Edit is enabled
        /// only for an open exercise that is not running. New is disabled while the current
        /// exercise is new. Save is enabled only when there are unsaved changes. With no exercise
        /// open or new, only Edit is enabled and it is highlighted green.
        /// </summary>
        private void UpdateExerciseCommands()
        {
            appExerciseEdit.IsEnabled = exercise.IsOpened && !bExerciseStarted;
            exerciseNew.IsEnabled = !exercise.IsNew;
            if (exercise.IsOpened || exercise.IsNew)
            {
                exerciseEdit.IsEnabled = false;
                exerciseClose.IsEnabled = true;
                exerciseSaveAs.IsEnabled = true;
                exerciseSave.IsEnabled = exercise.IsModified;
                appExerciseEdit.Background = brushLightGray;
                return;
            }
            exerciseEdit.IsEnabled = true;
            exerciseSave.IsEnabled = false;
            exerciseClose.IsEnabled = false;
            exerciseSaveAs.IsEnabled = false;
            appExerciseEdit.Background = brushLightGreen;
        }

        /// <summary>
        /// Switches between the edit window and the list view according to
        /// exerciseEditWindow.IsReadOnly. Read-only means leaving edit mode: the method saves,
        /// rebuilds the list if there were edits, and restores the run buttons. Writable means
        /// entering edit mode: it shows the editor and disables the run and edit commands. In both
        /// cases it finishes by resizing the windows.
        /// </summary>
        private async Task EditExercise()
        {
            // A new exercise is always made editable. When nothing is open, the editor is forced
            // read-only, which sends the method down the leave-edit path.
            if (exercise.IsNew)
            {
                exerciseWindowStatus.Text = "Edit new unnamed exercise . . .";
                exerciseEditWindow.IsReadOnly = false;
            }
            else if (exercise.IsOpened)
            {
                if (exerciseEditWindow.IsReadOnly)
                {
                    exerciseWindowStatus.Text = "Exercise: " + exercise.Name;
                }
                else
                {
                    exerciseWindowStatus.Text = "Edit: " + exercise.Name;
                }
            }
            else
            {
                exerciseWindowStatus.Text = "Select an exercise . . .";
                exerciseEditWindow.IsReadOnly = true;
            }
            EnableClipboardEdits();
            if (exerciseEditWindow.IsReadOnly)
            {
                // The modified flag is read before SaveExercise runs, so the list is rebuilt based
                // on the edits made before the save. A failed save is reported, and the view still
                // switches back.
                bool modified = exercise.IsModified;
                try
                {
                    await SaveExercise();
                }
                catch (Exception ex)
                {
                    await ClassMessage.Show("Could not save the exercise changes", ex.Message);
                }
                if (modified)
                {
                    exerciseWindowStatus.Text = "Getting: " + exercise.Name;
                    try
                    {
                        await GetExerciseListViewItems();
                    }
                    catch (Exception ex)
                    {
                        await ClassMessage.Show("Could not get the exercise list view items", ex.Message);
                    }
                }
                exerciseWindowStatus.Text = "Exercise: " + exercise.Name;
                exerciseEditWindowBorder.Visibility = Visibility.Collapsed;
                exerciseListViewBorder.Visibility = Visibility.Visible;
                appExercisesRestart.IsEnabled = exercise.IsOpened;
                appExercisesStart.IsEnabled = exercise.IsOpened;
                exercisesStart.IsEnabled = exercise.IsOpened;
                exerciseEdit.Background = brushLightGray;
                appExercisesStop.IsEnabled = false;
                exercisesStop.IsEnabled = false;
                exerciseEdit.IsEnabled = true;
                exerciseEdit.Content = "Edit";
                UpdateExerciseCommands();
                appExercisesStop.Background = brushLightGray;
                // Restart is highlighted only when an exercise is open and its stored start index,
                // Int0, is not zero. DoProcessExercise sets Int0 from iStartIndex.
                if (exercise.IsOpened && exerciseData.Int0 != 0)
                {
                    appExercisesRestart.Background = brushLightBlue;
                }
                else
                {
                    appExercisesRestart.Background = brushLightGray;
                }
                if (exercise.IsOpened)
                {
                    appExercisesStart.Background = brushLightGreen;
                }
                else
                {
                    appExercisesStart.Background = brushLightGray;
                }
            }
            else
            {
                appExercisesStop.Background = brushLightGray;
                appExercisesStart.Background = brushLightGray;
                exerciseListViewBorder.Visibility = Visibility.Collapsed;
                exerciseEditWindowBorder.Visibility = Visibility.Visible;
                exerciseEdit.Background = brushLightGreen;
                exerciseEdit.Content = "Edit enabled";
                appExercisesRestart.IsEnabled = false;
                appExercisesStart.IsEnabled = false;
                appExercisesStop.IsEnabled = false;
                exercisesStart.IsEnabled = false;
                exercisesStop.IsEnabled = false;
                exerciseEdit.IsEnabled = false;
                UpdateExerciseCommands();
                // Brief pause after switching to the editor, before the windows are resized.
                await Task.Delay(100);
            }
            ResizeExerciseWindows();
        }

        /// <summary>
        /// Renames a character ID. The method re-keys the voice entry under newID, then rewrites
        /// every exercise file under exercisesFolder, replacing each "&lt;oldID." with "&lt;newID."
        /// without regard to case. For example, with oldID "PT" and newID "COACH", "&lt;pt."
        /// becomes "&lt;COACH.". Files with no match are not rewritten. It then saves the voice
        /// list and closes the current exercise. It returns true on completion, and exceptions
        /// reach the caller.
        /// </summary>
        private async Task<bool> RenameCharacterID(string oldID, string newID)
        {
            Console.WriteLine("RenameCharacter {0} to {1}", oldID, newID);
            characterExerciseScan.Visibility = Visibility.Visible;
            characterExerciseName.Visibility = Visibility.Visible;
            ClassCharacterData data = ClassCharacterVoices.GetCharacterData(oldID);
            // The entry is deleted under its old ID before SpeakerID changes, then added back
            // under the new key.
            ClassCharacterVoices.Delete(data);
            data.SpeakerID = newID;
            ClassCharacterVoices.GetCharacterDataList().Add(newID, data);
            foreach (StorageFile file in await GetExerciseFiles(exercisesFolder))
            {
                characterExerciseName.Text = file.DisplayName;
                string text = await ClassExercise.ReadBytes(file);
                string renamed = text.Replace($"<{oldID}.", $"<{newID}.", StringComparison.OrdinalIgnoreCase);
                if (renamed != text)
                {
                    await new ClassExercise().WriteBytes(file, renamed);
                }
            }
            await ClassCharacterVoices.FileSave(docFolder);
            characterExerciseScan.Visibility = Visibility.Collapsed;
            characterExerciseName.Visibility = Visibility.Collapsed;
            await ExerciseClose();
            return true;
        }

        /// <summary>
        /// Scans the exercise files for the first one that mentions "&lt;ID." in any letter case
        /// and returns its display name. An empty string means no file references the ID. The file
        /// name is shown in characterExerciseName as each file is read.
        /// </summary>
        private async Task<string> CanDeleteID(string ID)
        {
            Console.WriteLine("CanDeleteID {0}", ID);
            characterExerciseScan.Visibility = Visibility.Visible;
            characterExerciseName.Visibility = Visibility.Visible;
            string name = "";
            foreach (StorageFile file in await GetExerciseFiles(exercisesFolder))
            {
                characterExerciseName.Text = file.DisplayName;
                if ((await ClassExercise.ReadBytes(file)).Contains($"<{ID}.", StringComparison.OrdinalIgnoreCase))
                {
                    name = file.DisplayName;
                    break;
                }
            }
            await ExerciseClose();
            characterExerciseScan.Visibility = Visibility.Collapsed;
            characterExerciseName.Visibility = Visibility.Collapsed;
            return name;
        }

        /// <summary>
        /// Collects exercise files depth first: this folder's files come first, then each
        /// subfolder's, recursively. The extension test is an exact, case-sensitive comparison with
        /// ".exercise".
        /// </summary>
        private async Task<List<StorageFile>> GetExerciseFiles(StorageFolder folder)
        {
            List<StorageFile> files = (await folder.GetFilesAsync()).Where(file => file.FileType == ".exercise").ToList();
            foreach (StorageFolder subFolder in await folder.GetFoldersAsync())
            {
                files.AddRange(await GetExerciseFiles(subFolder));
            }
            return files;
        }

        /// <summary>
        /// Prefix test: returns true when s1 begins with s2, comparing character by character. An
        /// s2 longer than s1 returns false at once, and an empty s2 always matches.
        /// </summary>
        private static bool GetMatch(string s1, string s2)
        {
            if (s1.Length < s2.Length)
            {
                return false;
            }
            for (int i = 0; i < s2.Length; i++)
            {
                if (s1[i] != s2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Classifies a statement by its leading keyword. The statement is uppercased first, so
        /// "&lt;Pause 5&gt;" becomes "&lt;PAUSE 5&gt;" and matches "&lt;PAUSE ". Each pattern
        /// includes its trailing space, colon or dot, so "&lt;TITLE:x" with no space does not
        /// match. Returns the enum value as an int, or -1 when no keyword fits.
        /// </summary>
        private static int GetKeyword(string statement)
        {
            statement = statement.ToUpper();
            if (GetMatch(statement, "<COMMENT: "))
            {
                return (int)EnumExerciseKeyWord.COMMENT;
            }
            if (GetMatch(statement, "<REPEAT "))
            {
                return (int)EnumExerciseKeyWord.REPEAT;
            }
            if (GetMatch(statement, "<TITLE: "))
            {
                return (int)EnumExerciseKeyWord.TITLE;
            }
            if (GetMatch(statement, "<GROUP: "))
            {
                return (int)EnumExerciseKeyWord.GROUP;
            }
            if (GetMatch(statement, "<COUNT."))
            {
                return (int)EnumExerciseKeyWord.COUNT;
            }
            if (GetMatch(statement, "<PAUSE "))
            {
                return (int)EnumExerciseKeyWord.PAUSE;
            }
            if (GetMatch(statement, "<END>"))
            {
                return (int)EnumExerciseKeyWord.END;
            }
            return -1;
        }

        /// <summary>
        /// Speaks only when speech output is on. A voice ID of "E", in any case, uses English if
        /// the English box is checked; any other ID uses Spanish if the Spanish box is checked. If
        /// the matching box is unchecked, nothing is said. Errors are rethrown with a language
        /// prefix on the message.
        /// </summary>
        private async Task Speak(string speakerID, string voiceID, string text)
        {
            if (bUseSpeechSynthesizers)
            {
                if (voiceID.ToUpper() == "E")
                {
                    if (xbUseEnglishSpeechSynthesizers.IsChecked.Value)
                    {
                        try
                        {
                            await ClassSpeech.SpeakEnglish(speakerID, text);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("SpeakEnglish: " + ex.Message);
                        }
                    }
                }
                else if (xbUseSpanishSpeechSynthesizers.IsChecked.Value)
                {
                    try
                    {
                        await ClassSpeech.SpeakSpanish(speakerID, text);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("SpeakSpanish: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the start cue before an exercise and does nothing once the exercise is stopped. In
        /// recognizer mode, it announces the prompt and then waits until bSayStart is cleared
        /// elsewhere or the exercise stops. Otherwise it says "get ready", pauses, and may say
        /// "start now". Unlike Speak, voiceID here must be exactly "E" to pick English.
        /// </summary>
        private async Task SayStart(string speakerID, string voiceID, int seconds = 0, bool sayStartNow = true)
        {
            if (bExerciseStopped)
            {
                return;
            }
            string text;
            if (bUseSpeechRecognizer && !xbIgnoreSayStart.IsChecked.Value)
            {
                try
                {
                    // bSayStartNow is stored for whatever clears bSayStart, since this path never
                    // speaks the closing cue itself.
                    bSayStart = true;
                    bSayStartNow = sayStartNow;
                    if (voiceID == "E")
                    {
                        appStatusBlock.Text = text = "When ready, say: Start";
                        await Speak(speakerID, "E", text);
                    }
                    else
                    {
                        appStatusBlock.Text = text = "Quándo listo, diga: Empiece";
                        await Speak(speakerID, "S", text);
                    }
                    // Polls every 100 ms and refreshes the short prompt. The loop has no timeout;
                    // it ends only through the flags.
                    while (bSayStart && !bExerciseStopped)
                    {
                        if (voiceID == "E")
                        {
                            appStatusBlock.Text = "Say: Start";
                        }
                        else
                        {
                            appStatusBlock.Text = "Diga: Empiece";
                        }
                        await Task.Delay(100);
                    }
                    appStatusBlock.Text = "Recognizer state: " + speechRecognizer.State.ToString();
                    await Task.Delay(20);
                }
                catch (Exception)
                {
                }
                return;
            }
            try
            {
                if (voiceID == "E")
                {
                    appStatusBlock.Text = text = "Get ready.";
                    await Speak(speakerID, "E", text);
                }
                else
                {
                    appStatusBlock.Text = text = "Prepárate";
                    await Speak(speakerID, "S", text);
                }
            }
            catch (Exception)
            {
            }
            // Only 1 to 10 seconds are taken from the caller. For example, 0 or 15 falls back to
            // iSayStartPauseSeconds.
            if (0 < seconds && seconds < 11)
            {
                await Task.Delay(1000 * seconds);
            }
            else
            {
                await Task.Delay(1000 * iSayStartPauseSeconds);
            }
            if (sayStartNow)
            {
                // The closing cue always uses the "PT" speaker. Its language follows the
                // synthesizer boxes, with English first, not voiceID.
                if (xbUseEnglishSpeechSynthesizers.IsChecked.Value)
                {
                    await Speak("PT", "E", "Start now.");
                }
                else if (xbUseSpanishSpeechSynthesizers.IsChecked.Value)
                {
                    await Speak("PT", "S", "Empiece ahora.");
                }
            }
        }

        /// <summary>
        /// Pulls the first number from a string. It takes the first minus sign or digit, then every
        /// digit that follows. For example, "&lt;PAUSE 12s&gt;" gives "12", "a-3b" gives "-3",
        /// "5-3" gives "5", a lone "x-y" gives "-", and a string with no such character gives "".
        /// </summary>
        private static string GetDigits(string value)
        {
            string digits = "";
            int i = 0;
            for (; i < value.Length; i++)
            {
                if ("-0123456789".IndexOf(value[i]) > -1)
                {
                    digits += value[i].ToString();
                    break;
                }
            }
            i++;
            for (; i < value.Length && "0123456789".IndexOf(value[i]) > -1; i++)
            {
                digits += value[i].ToString();
            }
            return digits;
        }

        /// <summary>
        /// Runs one pass of the exercise unless it is already stopped. After a successful pass that
        /// is not a restart, it stores the current start and stop indexes in exerciseData and
        /// re-highlights that range. A restart clears its flag and returns early, which also skips
        /// the stop check at the end. Errors are shown in a message, and a stop during the run
        /// triggers ExerciseStop.
        /// </summary>
        private async Task DoProcessExercise(ClassExerciseData exerciseData)
        {
            if (bExerciseStopped)
            {
                return;
            }
            try
            {
                if (await ProcessExercise(exerciseData))
                {
                    if (bExerciseRestart)
                    {
                        bExerciseRestart = false;
                        return;
                    }
                    exerciseData.IntN = iStopIndex;
                    exerciseData.Int0 = iStartIndex;
                    SelectStatements(exerciseData);
                }
            }
            catch (Exception ex)
            {
                await ClassMessage.Show("ProcessExercise Could not process the exercise", ex.Message);
            }
            if (bExerciseStopped)
            {
                await ExerciseStop();
            }
        }

        /// <summary>
        /// Selects every list item from Int0 through IntN inclusive. Any exception, such as an
        /// index past the end when IntN equals Items.Count, ends the loop silently, and the items
        /// already selected stay selected.
        /// </summary>
        private void SelectStatements(ClassExerciseData exerciseData)
        {
            try
            {
                if (exerciseListView.Items.Count >= exerciseListView.Items.Count)
                {
                    for (int i = exerciseData.Int0; i <= exerciseData.IntN; i++)
                    {
                        ListViewItem item = (ListViewItem)exerciseListView.Items[i];
                        if (item != null)
                        {
                            item.IsSelected = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// These getters return the stored default rate, pitch and volume for each language
        /// unchanged.
        /// </summary>
        public int GetEnglishSpeechRate()
        {
            return defaultEnglishRate;
        }

        public int GetEnglishSpeechPitch()
        {
            return defaultEnglishPitch;
        }

        public int GetEnglishSpeechVolume()
        {
            return defaultEnglishVolume;
        }

        public int GetSpanishSpeechRate()
        {
            return defaultSpanishRate;
        }

        public int GetSpanishSpeechPitch()
        {
            return defaultSpanishPitch;
        }

        public int GetSpanishSpeechVolume()
        {
            return defaultSpanishVolume;
        }

        /// <summary>
        /// Called when speech finishes: re-enables both speak buttons and clears bSpeaking so that
        /// new speech can start.
        /// </summary>
        public void SpeechEnded()
        {
            characterSpanishSpeak.IsEnabled = true;
            characterEnglishSpeak.IsEnabled = true;
            bSpeaking = false;
        }

        /// <summary>
        /// Logs a non-empty status, but only while the sequencer grid has items; empty status is
        /// ignored.
        /// </summary>
        public void SpeechStatus(string status)
        {
            if (status != "")
            {
                if (exerciseSequencerListGridView.Items.Count == 0)
                {
                    return;
                }
                Console.WriteLine("SpeechStatus: " + status);
            }
        }

        /// <summary>
        /// Same cleanup as SpeechEnded, with the failure message written to the console first.
        /// </summary>
        public void SpeechFailed(string message)
        {
            Console.WriteLine("SpeechFailed: " + message);
            characterSpanishSpeak.IsEnabled = true;
            characterEnglishSpeak.IsEnabled = true;
            bSpeaking = false;
        }

        /// <summary>
        /// Releases the recognizer and sets it to null, so a second Dispose call finds nothing to
        /// release.
        /// </summary>
        public void Dispose()
        {
            if (speechRecognizer != null)
            {
                speechRecognizer.Dispose();
                speechRecognizer = null;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Hides the crash-permission popup while the log file popup is open, checking every 100
        /// ms. It reopens the permission popup once the log popup closes.
        /// </summary>
        private async void Crash_ReportShow(object sender, RoutedEventArgs e)
        {
            await ShowLogFile();
            popupPermitCrashReport.IsOpen = false;
            while (popupLogFile.IsOpen)
            {
                await Task.Delay(100);
            }
            popupPermitCrashReport.IsOpen = true;
        }

        private void Crash_ReportClose(object sender, TappedRoutedEventArgs e)
        {
            popupLogFile.IsOpen = false;
        }

        /// <summary>
        /// Each of the three crash buttons passes the user's choice to the Crashes service, then
        /// clears the log and closes the prompt.
        /// </summary>
        private async void Crash_ReportDoNotSend(object sender, RoutedEventArgs e)
        {
            Crashes.NotifyUserConfirmation(UserConfirmation.DontSend);
            await CrashReportClear();
        }

        private async void Crash_ReportAlwaysSend(object sender, RoutedEventArgs e)
        {
            Crashes.NotifyUserConfirmation(UserConfirmation.AlwaysSend);
            await CrashReportClear();
        }

        private async void Crash_ReportSend(object sender, RoutedEventArgs e)
        {
            Crashes.NotifyUserConfirmation(UserConfirmation.Send);
            await CrashReportClear();
        }

        /// <summary>
        /// Clears the app log and sets App.WaitForPermission to false, then closes the permission
        /// popup.
        /// </summary>
        private async Task CrashReportClear()
        {
            await App.LogClear();
            App.WaitForPermission = false;
            popupPermitCrashReport.IsOpen = false;
        }

        /// <summary>
        /// Adds up the vertical space not available to content: the page's top and bottom margins
        /// plus any visible app bars. For example, margins of 10 and 10 with a visible 48-pixel top
        /// bar and a hidden bottom bar give 68.
        /// </summary>
        private double GetWorkingHeight()
        {
            double height = 0d;
            height += Margin.Top + Margin.Bottom;
            if (TopAppBar != null && TopAppBar.Visibility == Visibility.Visible)
            {
                height += TopAppBar.ActualHeight;
            }
            if (BottomAppBar != null && BottomAppBar.Visibility == Visibility.Visible)
            {
                height += BottomAppBar.ActualHeight;
            }
            return height;
        }

        /// <summary>
        /// Sizes the help popup to the page. With ActualHeight 800 and a working height of 68, the
        /// views are 800 - 68 - 22 = 710 tall. At width 1000 the views are 900 wide and the topic
        /// list is 240. At width 300 they are the full 300 wide and the topic list is 130.
        /// </summary>
        private void SetHelpViewHeight()
        {
            double workingHeight = GetWorkingHeight();
            helpView.Width = ActualWidth;
            helpView.Height = ActualHeight - workingHeight - 22d;
            helpWebView.Width = ActualWidth;
            helpWebView.Height = ActualHeight - workingHeight - 22d;
            if (ActualWidth > 320d)
            {
                helpView.Width = 0.9 * ActualWidth;
                helpWebView.Width = 0.9 * ActualWidth;
                helpTopics.Width = 240d;
                return;
            }
            helpTopics.Width = 130d;
        }

        /// <summary>
        /// Opens the help view popup in place of the help menu, if it is not already open. After a
        /// 100 ms pause, it loads the selected topic's page packaged with the app.
        /// </summary>
        private async void Help_TopicSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetHelpViewHeight();
            if (!popupHelpView.IsOpen)
            {
                popupHelp.IsOpen = false;
                popupHelpView.IsOpen = true;
                helpTopics.Visibility = Visibility.Visible;
                await Task.Delay(100);
            }
            if (helpTopics.SelectedItem != null)
            {
                string topic = (string)helpTopics.SelectedItem;
                helpWebView.Navigate(new Uri(string.Format("ms-appx-web:///help/topics/{0}.html", topic)));
                helpWebView.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens the help view, then copies the topic chosen in the drop-down list into helpTopics
        /// when the two differ, matching by string value. Setting SelectedItem raises helpTopics'
        /// SelectionChanged, which is where any page load happens, not here.
        /// </summary>
        private async void Help_TopicListDropDownClosed(object sender, object e)
        {
            SetHelpViewHeight();
            popupHelp.IsOpen = false;
            popupHelpView.IsOpen = true;
            helpTopics.Visibility = Visibility.Visible;
            await Task.Delay(100);
            string topic = (string)helpTopicList.SelectedItem;
            if (topic != (string)helpTopics.SelectedItem)
            {
                try
                {
                    foreach (object item in helpTopicList.Items)
                    {
                        if (topic == (string)item)
                        {
                            helpTopics.SelectedItem = item;
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Help_TopicListDropDownClosed:\r\n{0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Shows the help view with the topic list hidden, so the web view shows the external help
        /// site instead of a packaged topic.
        /// </summary>
        private async void Help_GoToWebSite(object sender, TappedRoutedEventArgs e)
        {
            SetHelpViewHeight();
            popupHelp.IsOpen = false;
            popupHelpView.IsOpen = true;
            helpTopics.Visibility = Visibility.Collapsed;
            await Task.Delay(100);
            helpWebView.Navigate(new Uri("http://www.help-site.example"));
        }
    }
}
