/*
 * Runs exercises and the exercise sequencer for MainPage: it opens and closes the sequencer popup,
 * moves between sequencer files and groups, starts and stops exercises, and handles the help and
 * disclaimer popups. ExerciseStart is the main loop. It finds group header rows with
 * GetGroupIndexes and runs the selected range through DoProcessExercise. When the sequencer is
 * enabled and the exercise completed, it checks that exercise off, saves the list and jumps back
 * to run the next one. ExerciseStop is the common exit that silences speech, releases the display
 * and resets the toolbar from whether an exercise is open. The methods share page fields such as
 * the started, stopped and completed flags, groupIndexes, groupIndex and the start and stop
 * indexes, so the order of calls that set and read them matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.ApplicationModel.Resources;
using Windows.Foundation;
using Windows.Graphics.Printing;
using Windows.Media.Capture;
using Windows.Media.SpeechSynthesis;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Provider;
using Windows.Storage.Streams;
using Windows.System;
using Windows.System.Display;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;

// https://learn.microsoft.com/en-us/windows/apps/design/device-experiences/print-support?tabs=vs#create-a-xaml-printing-element
// https://docs.microsoft.com/en-us/uwp/api/Windows.Graphics.Printing
namespace PhysicalTherapyExercises
{
    /// <summary>
    /// Manages the XAML Page "MainPage".
    /// </summary>
    public sealed partial class MainPage : Page
    {
        // Exercise Sequencer methods

        private async void App_ExerciseSequencerOpen(object sender, TappedRoutedEventArgs e)
        {
            // A second tap while the popup is already showing does nothing, so the setup below
            // never runs twice for one opening.
            if (popupExerciseSequencer.IsOpen) { return; }

            // The toolbar button stays disabled while the popup is open. ExerciseSequencerClose
            // turns it back on, or the End label does if opening fails.
            appExerciseSequencer.Background = brushLightGray;
            appExerciseSequencer.IsEnabled = false;

            try
            {
                try
                {
                    popupExerciseSequencer.IsOpen = true;
                }
                catch (InvalidCastException ex)
                {
                    // If the popup cannot open, goto End skips all the sizing below and goes
                    // straight to re-enabling the toolbar button.
                    await ClassMessage.Show("Could not open the Exercise Sequencer List", $"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}"); goto End;
                }
                catch (Exception ex)
                {
                    await ClassMessage.Show("Could not open the Exercise Sequencer List", $"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}"); goto End;
                }

                // With no sequencer file set, only a notice is shown: nothing is scrolled and the
                // completed count is left as it was.
                if (string.IsNullOrWhiteSpace(exerciseSequencerList.SequenceFile))
                {
                    exerciseSequencerFile.Text = "The sequencer file is not defined.";
                }
                else
                {
                    exerciseSequencerFile.Text = exerciseSequencerList.SequenceFile;
                    // The status bar stays up during loading. Below, it is either reused for the
                    // listening prompt or hidden again.
                    appStatus.Visibility = Visibility.Visible;
                    appStatusBlock.Text = "Loading the list view . . .";

                    // this allows the sequencer list view to scroll to the item without crashing
                    await Task.Delay(20);

                    // The completed count is written only after the scroll finishes, so it
                    // reflects the list as it is now displayed.
                    await ExerciseSequencerScrollItemIntoView();
                    exerciseSequencerListTextBlock.Text = $"Completed: {exerciseSequencerList.GetNumberCompleted()} of {exerciseSequencerList.Dictionary.Count}";
                }

                // With speech recognition on, the status bar stays visible and now shows that the
                // app is listening instead of loading.
                if (bUseSpeechRecognizer) { appStatusBlock.Text = "Listening . . ."; }
                else { appStatus.Visibility = Visibility.Collapsed; }

                // The space already taken is the working height plus the sequencer group header
                // plus an 18 pixel margin. For example, with a working height of 200, a header of
                // 100 and a page 800 high, the list scroller gets 800 - 318 = 482. If the page is
                // not taller than that sum, the scroller keeps its previous height.
                double height = GetWorkingHeight() + exerciseSequencerGroup.ActualHeight + 18;

                if (ActualHeight > height) { exerciseSequencerListScrollViewer.Height = ActualHeight - height; }
                // The popup is 500 pixels wide at most, or the full page width on narrow pages.
                // The inner widths then follow from it. For a 400 wide page: border 400, title
                // 312, scroller 392 and grid 374.
                if (ActualWidth < 500) { exerciseSequencerBorder.Width = ActualWidth; }
                else { exerciseSequencerBorder.Width = 500; }
                exerciseSequencerListTitle.Width = exerciseSequencerBorder.Width - 88;
                exerciseSequencerListScrollViewer.Width = exerciseSequencerBorder.Width - 8;
                exerciseSequencerListGridView.Width = exerciseSequencerListScrollViewer.Width - 18;
                UpdateSequencerStatus();
                // On success the method returns here without re-enabling the toolbar button,
                // because the popup is now open and its close handler will do that.
                return;
            }
            catch (Exception ex)
            {
                // An unexpected failure falls through to End, so the toolbar button is re-enabled
                // and the status refreshed even after an error.
                await ClassMessage.Show("App_ExerciseSequencerOpen", ex.Message);
            }

            End:
            appExerciseSequencer.IsEnabled = true;
            UpdateSequencerStatus();
        }

// https://learn.microsoft.com/en-us/windows/apps/design/input/scroll-into-view-xaml#scroll-an-item-into-view-xaml-and-c

        private async void App_ExerciseSequencerClose(object sender, TappedRoutedEventArgs e)
        {
            // The tap handler only awaits the shared close routine, which other code can also call
            // directly.
            await ExerciseSequencerClose();
        }
        
        /// <summary>
        /// Rebuilds the sequencer list so that its order follows each entry's Index, saves it if
        /// needed, stores its path and closes the popup.
        /// </summary>
        private async Task ExerciseSequencerClose()
        {
            try
            {
                bool bReindex = false;
                // The modified flag is captured before the list is cleared and refilled, and it is
                // recombined at the end with whether a renumbering happened.
                bool modified = exerciseSequencerList.Modified;
                SortedDictionary<int, ClassExerciseSequencerData> sortedParts = new();

                // First pass: the SortedDictionary rejects duplicate keys, so this loop stops at
                // the first Index already used and marks the list for renumbering.
                foreach (string s in exerciseSequencerList.Dictionary.Keys)
                {
                    ClassExerciseSequencerData part = exerciseSequencerList.Dictionary[s];

                    if (sortedParts.ContainsKey(part.Index)) { bReindex = true; break; }
                    sortedParts.Add(part.Index, part);
                }

                // On duplicates, every entry is renumbered from 1 in the order the dictionary
                // enumerates its keys. Indexes 1, 3, 3 become 1, 2, 3 that way.
                if (bReindex)
                {
                    int index = 0;
                    sortedParts.Clear();
                    foreach (string s in exerciseSequencerList.Dictionary.Keys)
                    {
                        ClassExerciseSequencerData part = exerciseSequencerList.Dictionary[s];
                        sortedParts.Add(++index, part);
                        part.Index = index;
                    }
                    exerciseSequencerList.Modified = true;
                }
                else
                {
                    // Without duplicates, the existing indexes are kept as they are, gaps
                    // included. Indexes 5, 2, 9 are simply sorted to 2, 5, 9.
                    sortedParts.Clear();
                    foreach(string s in exerciseSequencerList.Dictionary.Keys)
                    {
                        ClassExerciseSequencerData part = exerciseSequencerList.Dictionary[s];
                        sortedParts.Add(part.Index, part);
                    }
                }
                // The list is emptied and then refilled in ascending Index order, keyed by
                // exercise name, so later enumeration follows the sorted order.
                exerciseSequencerList.Clear();
                foreach (int x in sortedParts.Keys)
                {
                    ClassExerciseSequencerData part = sortedParts[x];
                    exerciseSequencerList.Add(part.ExerciseName, part);
                }

                // The list counts as modified if it was modified before or if indexes were
                // renumbered. ShouldSave then decides whether to write it.
                exerciseSequencerList.Modified = modified || bReindex;
                await exerciseSequencerList.ShouldSave();
            }
            catch (Exception ex)
            {
                await ClassMessage.Show("Could not reindex the exercise sequence", $"ExerciseSequencerClose: {ex.Message}");
            }

            // The path is stored even when reindexing failed, so OpenSequencerFile can reload the
            // same file next time.
            Settings.Values["exerciseSequencerFile"] = exerciseSequencerList.SequenceFile;

            UpdateSequencerStatus();
            appExerciseSequencer.IsEnabled = true;
            popupExerciseSequencer.IsOpen = false;

        }

        // Help event handler methods

        private void App_Help(object sender, TappedRoutedEventArgs e)
        {
            // Shows the help popup. Nothing else changes here.
            popupHelp.IsOpen = true;
        }

        private async void App_LogFile(object sender, TappedRoutedEventArgs e)
        {
            // Passes the tap on to ShowLogFile, which does the actual work.
            await ShowLogFile();
        }

        // Disclaimer event handler methods

        private void App_Disclaimer(object sender, TappedRoutedEventArgs e)
        {
            // Reopens the disclaimer popup on request, regardless of the stored showDisclaimer
            // setting.
            popupDisclaimer.IsOpen = true;
        }

        private void Disclaimer_Accept(object sender, RoutedEventArgs e)
        {
            // Accepting stores false under showDisclaimer, recording that the user accepted.
            Settings.Values["showDisclaimer"] = false;
            popupDisclaimer.IsOpen = false;
        }

        private void Disclaimer_Reject(object sender, RoutedEventArgs e)
        {
            // Rejecting stores null instead of false and then exits the application.
            Settings.Values["showDisclaimer"] = null;
            popupDisclaimer.IsOpen = false;
            Application.Current.Exit();
        }

        // Exercise methods

        private async Task OpenExerciseFile()
        {
            // Opening an exercise file is handed entirely to ShowExerciseFiles.
            await ShowExerciseFiles();
        }

        private async Task ExerciseClose()
        {
            // save the exercise when closing because the exercise data changed
            await SaveExercise();

            try
            {
                // Close can fail. In that case the error is shown and the controls keep their
                // open-exercise state.
                await exercise.Close();
            }
            catch (Exception ex)
            {
                await ClassMessage.Show("Could not close the exercise", ex.Message);
                return;
            }

            // The changes could not be saved: the exercise stays open
            if (exercise.IsModified) return;

            // From here the edit area, the exercise list and all start, stop and restart controls
            // return to the state for no open exercise.
            exerciseNew.Background = brushLightGray;
            exerciseNew.IsEnabled = true;
            exerciseEdit.Background = brushLightGray;
            exerciseEditWindow.IsReadOnly = true;
            exerciseEdit.IsEnabled = true;
            exerciseEditWindow.Text = "";
            exerciseNew.Content = "New";
            exerciseEdit.Content = "Edit";
            // Clearing the list view also drops the rows that GetGroupIndexes scans, so any group
            // search made after closing finds none.
            exerciseListView.Items.Clear();

            exerciseEdit.IsEnabled = false;
            appExerciseEdit.IsEnabled = false;
            exerciseEditWindow.IsReadOnly = true;
            exerciseRepeatExercise.IsChecked = false;
            exerciseRepeatSelection.IsChecked = false;

            appExercisesRestart.IsEnabled = false;
            appExercisesStart.IsEnabled = false;
            appExercisesStop.IsEnabled = false;
            appExerciseEdit.IsEnabled = false;

            exercisesStart.IsEnabled = false;
            exercisesStop.IsEnabled = false;
            // bExerciseStarted is reset so later code does not treat the closed exercise as still
            // running.
            bExerciseStarted = false;
            appExercisesRestart.Background = brushLightGray;
            appExercisesStart.Background = brushLightGray;
            appExercisesStop.Background = brushLightGray;
            appExerciseEdit.Background = brushLightGray;
            // The sequencer status is refreshed because the closed exercise may have been the
            // sequencer's current one.
            UpdateSequencerStatus();
        }

        /// <summary>
        /// Runs the selected range of the open exercise. When the sequencer is enabled, it then
        /// marks the exercise done and loops back to Start to run the next one, until the sequence
        /// ends or the user stops.
        /// </summary>
        private async Task ExerciseStart()
        {
            if (exerciseSequencerList.IsOpened)
            {
                // The check at the start of a sequence runs only while bStartExerciseSequence is
                // set, and the flag is cleared at once so it runs just once.
                if (exerciseSequencerEnabled.IsChecked == true && bStartExerciseSequence)
                {
                    try
                    {
                        bool bCheckedAll = true;
                        bStartExerciseSequence = false;

                        // The loop looks for any row whose first child is a CheckBox that is
                        // unchecked. One such row means the prior sequence is still unfinished.
                        // Because the test is `!IsChecked == true`, only a box that is plainly
                        // false counts as unchecked.
                        foreach (GridViewItem item in exerciseSequencerListGridView.Items.Cast<GridViewItem>())
                        {
                            if (item.Content is StackPanel)
                            {
                                StackPanel panel = item.Content as StackPanel;

                                if (panel.Children.Count == 2)
                                {
                                    if (panel.Children[0] is CheckBox)
                                    {
                                        if(!(panel.Children[0] as CheckBox).IsChecked == true)
                                        {
                                            bCheckedAll = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // When every row is already checked, the user may restart. Saying yes
                        // unchecks all rows and clears the exercise's modified flag.
                        if (bCheckedAll)
                        {
                            if (await ClassMessage.ShowYesNo("The prior session exercise sequence ended", "Do you want to restart the sequence?"))
                            {
                                Exercise_SequencerUncheckAll(null, null);
                                exercise.IsModified = false;
                            }
                        }
                            
                        // Opens the next unfinished sequencer exercise so the run below uses it
                        // rather than whatever was open before.
                        await OpenNextSequencerExercise();
                        if(exercise.IsOpened)
                        {
                            bExerciseStarted = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        await ClassMessage.Show("Could not open the next sequencer exercise", ex.Message);
                    }
                }
            }

        // The loop over a sequence returns to this label, so each next exercise runs inside the
        // same call.
        Start:

            ClassDisplay.KeepActive();

            // These flags tell other handlers that a run is in progress and that no stop has been
            // asked for.
            bExerciseStarted = true;
            bExerciseStopped = false;

            appExercisesRestart.Background = brushLightGray;
            appExercisesStart.Background = brushLightGray;
            // During a run only Stop is enabled, and it is colored tomato. ExerciseStop later
            // restores the other buttons.
            appExercisesStop.Background = brushTomato;
            appExercisesRestart.IsEnabled = false;
            appExercisesStart.IsEnabled = false;
            appExercisesStop.IsEnabled = true;

            // The group rows and the selected start and stop rows must be set before the range
            // check and the group lookup below.
            await GetGroupIndexes();
            await SetExerciseSelectedIndexes();

            // A start row past the stop row means there is nothing to run, so the code jumps to
            // the error messages.
            if (iStartIndex > iStopIndex) { goto Empty_Selection; }

            // The run range goes to DoProcessExercise through exerciseData, with Int0 as the first
            // row and IntN as the last.
            exerciseData.IntN = iStopIndex;
            exerciseData.Int0 = iStartIndex;

            try
            {
                // groupIndexes is in ascending row order, so this leaves groupIndex at the last
                // group header at or before the start row. Groups at 0, 10 and 20 with a start row
                // of 15 give 10. If the start row comes before the first header, groupIndex keeps
                // its previous value.
                foreach (int i in groupIndexes)
                {
                    if (iStartIndex < i) { break; }
                    groupIndex = i;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"ExerciseStart:\r\n{ex.Message}");
            }

            // bSayStart is reset before processing. ExerciseStop also resets it later.
            bSayStart = false;

            try
            {
                await DoProcessExercise(exerciseData);
            }
            catch (Exception ex)
            {
                await ClassMessage.Show("Could not process the exercise", ex.Message);
            }

        // coming here should mean the exercise has completed or stopped
        // the sequencer could be engaged

            if (bExerciseStopped)
            {
                await ExerciseStop();
                goto Stop;
            }

            if (exerciseSequencerList.IsOpened)
            {
                // Only a completed exercise advances the sequence. Otherwise control reaches Stop
                // with the sequence where it was.
                if (exerciseSequencerEnabled.IsChecked == true && bExerciseCompleted)
                {
                    // set the check box
                    try
                    {
                        foreach (GridViewItem item in exerciseSequencerListGridView.Items.Cast<GridViewItem>())
                        {
                            if (item.Content is StackPanel)
                            {
                                StackPanel panel = item.Content as StackPanel;

                                if (panel.Children.Count == 2)
                                {
                                    if (panel.Children[0] is CheckBox)
                                    {
                                        CheckBox cb = panel.Children[0] as CheckBox;

                                        // The matching row is the first unchecked box whose Tag
                                        // equals the current exercise name. Rows already checked
                                        // are skipped, so a repeated name marks its next
                                        // unfinished entry.
                                        if (cb.IsChecked != true && (string)cb.Tag == exercise.Name)
                                        {
                                            cb.IsChecked = true;

                                            if (panel.Children[1] is TextBlock)
                                            {
                                                string exerciseName = (string)cb.Tag;

                                                ClassExerciseSequencerData part;
                                                // If the name has no entry in the sequencer
                                                // dictionary, the loop stops without saving, but
                                                // OpenIt still runs below.
                                                if (!exerciseSequencerList.Dictionary.TryGetValue(exerciseName, out part)) { break; }

                                                // The completion is saved to the sequencer file
                                                // right away and the grid redrawn, so progress
                                                // survives the app closing in mid-sequence.
                                                part.ExerciseCompleted = true;
                                                exerciseSequencerList.Modified = true;
                                                await exerciseSequencerList.FileSave();
                                                await UpdateSequencerGridView();

                                                // Leaves the search as soon as one row is marked, so
                                                // only one entry is completed for each run.
                                                goto OpenIt;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"ExerciseCompleted:\r\n{ex.Message}");
                    }

                OpenIt:
                    exerciseSequencerEnabled.IsChecked = true;

                    try
                    {
                        // A new exercise that is open restarts the whole run at Start with its own
                        // selection and groups.
                        await OpenNextSequencerExercise();

                        // OpenNextSequencerExercise() could close the exercise
                        if (exercise.IsOpened)
                        {
                            bExerciseStarted = false;
                            goto Start;
                        }
                    }
                    catch (Exception ex)
                    {
                        await ClassMessage.Show("Could not open the next sequencer exercise", ex.Message);
                    }

                    // No next exercise could be opened, so the sequence has ended: the completed
                    // flag is cleared and the last exercise closed.
                    bExerciseCompleted = false;
                    await ExerciseClose();

                    exerciseEditWindow.Text = "The exercise sequence has ended.";
                    // The modified flag is cleared after the end message so that message is not
                    // taken as an edit to save.
                    exercise.IsModified = false;
                }
            }
        Stop: 
            await ExerciseStop();
            // The return keeps the normal path from falling into the Empty_Selection messages
            // below.
            return;

            Empty_Selection:
            if (exerciseEditWindow.Text.Length > 0)
            {
                await ClassMessage.Show("Could not start the exercise!", "The starting point is at the end of the file\nor there are no additional valid statements.\n\nselect a valid statement and try again.");
            }
            else
            {
                await ClassMessage.Show("Could not start the exercise", "The exercise does not exist.");
            }

            // ExerciseStop restores the buttons that were switched to run mode before the range
            // check failed.
            await ExerciseStop();
        }

        /// <summary>
        /// Ends any run: it releases the display and speech, sets the stopped flags and rebuilds
        /// the toolbar from whether an exercise is open. ExerciseStart calls it on every exit, and
        /// so do the sequencer and group navigation methods before they move.
        /// </summary>
        private async Task ExerciseStop()
        {
            ClassDisplay.Release();
            ClassSpeech.Stop();

            bSayStart = false;
            bSpeaking = false;

            bExerciseStopped = true;
            bExerciseStarted = false;

            // Restart, Start and Edit are available exactly when an exercise is open. Stop is
            // always disabled after stopping.
            appExercisesRestart.IsEnabled = exercise.IsOpened;
            appExercisesStart.IsEnabled = exercise.IsOpened;
            appExerciseEdit.IsEnabled = exercise.IsOpened;
            exercisesStart.IsEnabled = exercise.IsOpened;

            appExercisesStop.IsEnabled = false;
            exercisesStop.IsEnabled = false;

            appExercisesStop.Background = brushLightGray;

            // Each button's color follows its enabled state: blue for restart, green for start and
            // edit, and gray for disabled.
            if (appExercisesRestart.IsEnabled) { appExercisesRestart.Background = brushLightBlue; }
            else { appExercisesRestart.Background = brushLightGray; }

            if (appExercisesStart.IsEnabled) { appExercisesStart.Background = brushLightGreen; }
            else { appExercisesStart.Background = brushLightGray; }

            if (appExerciseEdit.IsEnabled) { appExerciseEdit.Background = brushLightGreen; }
            else { appExerciseEdit.Background = brushLightGray; }

            // The Spanish and English speak buttons are re-enabled after every stop.
            characterSpanishSpeak.IsEnabled = true;
            characterEnglishSpeak.IsEnabled = true;

            // A valid repeat range, with the start below the stop, is passed to ExerciseStartReset
            // after stopping.
            if (iRepeatStartIndex < iRepeatStopIndex) { await ExerciseStartReset(); }
        }

        /// <summary>
        /// Fills groupIndexes with the edit-window indexes where "[G]" was found
        /// </summary>
        private async Task<bool> GetGroupIndexes()
        {
            // index starts at -1 and goes up for every item, null ones included, so each stored
            // value is the item's real position in exerciseListView.
            int index = -1;
            groupIndexes.Clear();

            try
            {
                foreach (ListViewItem item in exerciseListView.Items.Cast<ListViewItem>())
                {
                    index++;
                    if (item is not null)
                    {
                        // Each row holds a TextBox. A row whose content is some other type throws
                        // here, and the outer catch rethrows with the method name added.
                        TextBox text = (TextBox)item.Content;
                        if (text is not null)
                        {
                            // A row is a group header when it contains "; [G] ". Text is trimmed
                            // first, so the marker must be followed by more text; a line ending in
                            // the marker loses its trailing space and does not match.
                            if (!string.IsNullOrWhiteSpace(text.Text) && text.Text.Trim().Contains("; [G] "))
                            {
                                groupIndexes.Add(index);
                            }
                        }
                    }
                }

                if (groupIndexes.Count == 0)
                {
                    // The spoken reason tells a missing exercise apart from an open exercise that
                    // has no group markers.
                    if (!exercise.IsNew && !exercise.IsOpened) { await Speak("PT","E", "Please open the exercise."); }
                    else { await Speak("PT", "E", "Could not find any groups."); }
                    
                    // groupIndex is set to -1 when no groups exist, and the false return lets the
                    // group navigation methods stop early.
                    groupIndex = -1;
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"GetGroupIndex:\r\n{ex.Message}");
            }
            return true;
        }

        // Exercise Sequencer Methods

        private async Task OpenSequencerFile()
        {
            string file;

            if (Settings.Values["exerciseSequencerFile"] != null)
            {
                file = (string)Settings.Values["exerciseSequencerFile"];
                // Only a non-blank stored path goes on to loading. A missing or blank one falls
                // through to the spoken notice.
                if (!string.IsNullOrWhiteSpace(file)) { goto Load_File; }
            }

            if (xbUseEnglishSpeechSynthesizers.IsChecked == true)
            {
                // The assignment inside the call shows the same sentence in the status bar and
                // speaks it. Nothing is spoken if neither language box is checked.
                await Speak("PT", "E", appStatusBlock.Text = "Could not find the previously opened exercise sequencer file.");
            }
            else if (xbUseSpanishSpeechSynthesizers.IsChecked == true)
            {
                await Speak("PT", "S", appStatusBlock.Text = "No se pudo encontrar el archivo de secuenciador de ejercicios previamente abierto.");
            }

            return;

            Load_File:
            await ExerciseClose();

            if (!string.IsNullOrWhiteSpace(file) && await exerciseSequencerList.FileOpen(file))
            {
                // After a successful open the grid is redrawn before opening the next exercise, so
                // its check marks match the loaded file.
                await UpdateSequencerGridView();
                await OpenNextSequencerExercise();
            }
        }

        private async Task CloseSequencerFile()
        {
            // Task.Delay(0) allows any dialog to close
            await Task.Delay(0);

            // The exercise is closed first, and then the same handler that the sequencer's close
            // control uses runs, called here with null sender and arguments.
            await exercise.Close();
            Exercise_SequencerFileClose(null, null);
        }

        /// <summary>
        /// ExerciseFileFirst, Last, Prior and Next share one pattern: stop any run, check in order
        /// that the list is open, not empty and enabled, ask the list for a file, open it and
        /// announce it. Each failed check is spoken instead.
        /// </summary>
        private async Task ExerciseFileFirst()
        {
            await ExerciseStop();

            if (exerciseSequencerList.IsOpened)
            {
                if (exerciseSequencerList.Dictionary.Count == 0)
                {
                    await Speak("PT", "E", "The exercise sequence list is empty.");
                    return;
                }

                if (exerciseSequencerEnabled.IsChecked == true)
                {
                    try
                    {
                        // A null result or a file that does not end up open falls through to the
                        // spoken message after the try block.
                        ClassExerciseSequencerData data = exerciseSequencerList.GetFirstFile();
                        if (data != null)
                        {
                            try
                            {
                                // An open that succeeds ends the method here, after
                                // SaySequencerReady has announced it.
                                await OpenExercise(data.ExerciseFile, false, true);
                                if (exercise.IsOpened)
                                {
                                    await SaySequencerReady();
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The failing file's path is shown with the error so the bad entry
                                // can be found in the sequence.
                                await ClassMessage.Show("ExerciseFileFirst failed", $"{data.ExerciseFile.Path}\r\n{ex.Message}");
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        await ClassMessage.Show("ExerciseFileFirst failed", ex.Message);
                        return;
                    }

                    await Speak("PT", "E", "Could not find the first file.");
                }
                else
                {
                    await Speak("PT", "E", "The exercise sequencer is not enabled.");
                }
            }
            else
            {
                await Speak("PT", "E", "The exercise sequence file is not open.");
            }
        }

        private async Task ExerciseFileLast()
        {
            await ExerciseStop();

            if (exerciseSequencerList.IsOpened)
            {
                if (exerciseSequencerList.Dictionary.Count == 0)
                {
                    await Speak("PT", "E", "The exercise sequence list is empty.");
                    return;
                }

                if (exerciseSequencerEnabled.IsChecked == true)
                {
                    try
                    {
                        // Asks the list for its last file. The remaining steps are the same as in
                        // ExerciseFileFirst.
                        ClassExerciseSequencerData data = exerciseSequencerList.GetLastFile();
                        if (data != null)
                        {
                            try
                            {
                                await OpenExercise(data.ExerciseFile, false, true);
                                if (exercise.IsOpened)
                                {
                                    await SaySequencerReady();
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                await ClassMessage.Show("ExerciseFileLast failed", $"{data.ExerciseFile.Path}\r\n{ex.Message}");
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        await ClassMessage.Show("ExerciseFileLast failed", ex.Message);
                        return;
                    }

                    await Speak("PT", "E", "Could not find the first file.");
                }
                else
                {
                    await Speak("PT", "E", "The exercise sequencer is not enabled.");
                }
            }
            else
            {
                await Speak("PT", "E", "The exercise sequence file is not open.");
            }
        }

        private async Task ExerciseFilePrior()
        {
            await ExerciseStop();

            if (exerciseSequencerList.IsOpened)
            {
                if (exerciseSequencerList.Dictionary.Count == 0)
                {
                    await Speak("PT", "E", "The exercise sequence list is empty.");
                    return;
                }

                if (exerciseSequencerEnabled.IsChecked == true)
                {
                    try
                    {
                        ClassExerciseSequencerData data;

                        // With no exercise open, an empty name is passed and GetPriorFile decides
                        // what that returns.
                        data = exerciseSequencerList.GetPriorFile(exercise.IsOpened ? exercise.Name : "");
                        if (data != null)
                        {
                            try
                            {
                                await OpenExercise(data.ExerciseFile, false, true);
                                if (exercise.IsOpened)
                                {
                                    await SaySequencerReady();
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                await ClassMessage.Show("ExerciseFilePrior failed", $"{data.ExerciseFile.Path}\r\n{ex.Message}");
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        await ClassMessage.Show("ExerciseFilePrior failed", ex.Message);
                        return;
                    }

                    await Speak("PT", "E", "Could not find a prior file.");
                }
                else
                {
                    await Speak("PT", "E", "The exercise sequencer is not enabled.");
                }
            }
            else
            {
                await Speak("PT", "E", "The exercise sequence file is not open.");
            }
        }

        private async Task ExerciseFileNext()
        {
            await ExerciseStop();

            if (exerciseSequencerList.IsOpened)
            {
                if (exerciseSequencerList.Dictionary.Count == 0)
                {
                    await Speak("PT", "E", "The exercise sequence list is empty.");
                    return;
                }

                if (exerciseSequencerEnabled.IsChecked == true)
                {
                    try
                    {
                        ClassExerciseSequencerData data;

                        // The current exercise's name, or an empty one when none is open, is the
                        // point from which GetNextFile looks forward.
                        data = exerciseSequencerList.GetNextFile(exercise.IsOpened ? exercise.Name : "");
                        if (data != null)
                        {
                            try
                            {
                                await OpenExercise(data.ExerciseFile, false, true);
                                if (exercise.IsOpened)
                                {
                                    await SaySequencerReady();
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                await ClassMessage.Show("ExerciseFileNext failed", $"{data.ExerciseFile.Path}\r\n{ex.Message}");
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        await ClassMessage.Show("ExerciseFileNext failed", ex.Message);
                        return;
                    }

                    // Reached when the list returned no file or the file it returned did not stay
                    // open.
                    await Speak("PT", "E", "Could not find the next file.");
                }
                else
                {
                    await Speak("PT", "E", "The exercise sequencer is not enabled.");
                }
            }
            else
            {
                await Speak("PT", "E", "The exercise sequence file is not open.");
            }
        }

        private async Task ExerciseGroupFirst()
        {
            // Any run is stopped first, and a fresh scan of header rows follows. A false result
            // has already spoken why and ends the method.
            await ExerciseStop();
            if (!await GetGroupIndexes()) { return; }

            if (groupIndexes.Count > 0)
            {
                // groupIndex is set to the first header row, and AnnounceGroup then works from
                // that value.
                groupIndex = groupIndexes[0];
                await AnnounceGroup();
            }
            else
            {
                await Speak("PT", "E", "Could not find the first group.");
            }
        }

        private async Task ExerciseGroupLast()
        {
            await ExerciseStop();
            if (!await GetGroupIndexes()) { return; }

            if (groupIndexes.Count > 0)
            {
                // The last element is the bottom-most header, since rows are added in list order.
                groupIndex = groupIndexes[groupIndexes.Count - 1];
                await AnnounceGroup();
            }
            else
            {
                await Speak("PT", "E", "Could not find the first group.");
            }
        }
    }
}
