/*
 * Handles the exercise-sequencer toggle and the character-voice editor on the main page. The
 * sequencer path stores the checkbox in Settings, may offer to restart a finished sequence, and
 * then opens the next sequenced exercise and recolours the status and toolbar buttons. The
 * character path lets the user pick a two-character ID in cbCharacters, choose English and Spanish
 * voices, edit the name, description, gender and sample text, play the samples (optionally on
 * repeat), and add, rename or delete IDs. Edits change the data through ClassCharacterVoices, flag
 * it as modified and call ShouldCommit. The bSpeaking flag is shared by every speak, stop and
 * reset handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Windows.Foundation;
using Windows.Media.SpeechRecognition;
using Windows.Media.SpeechSynthesis;
using Windows.Storage;
using Windows.Storage.Search;
using Windows.System;
using Windows.UI;
using Windows.UI.Popups;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.ViewManagement;
using Windows.Storage.AccessCache;
using Windows.ApplicationModel;
using Windows.Media.Devices;
using Windows.Media.Capture;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Saves the checkbox state first, so the setting is stored even when the sequencer list is
        /// closed. When the list is open and the box is checked, this branch returns early and
        /// never reaches UpdateSequencerStatus at the bottom. That call runs only when the list is
        /// closed or the box is unchecked.
        /// </summary>
        async void Exercise_SequencerEnabled(object sender, RoutedEventArgs e)
        {
            Settings.Values["exerciseSequencerEnabled"] = exerciseSequencerEnabled.IsChecked.Value;

            if (exerciseSequencerList.IsOpened)
            {
                if (exerciseSequencerEnabled.IsChecked.Value)
                {
                    try
                    {
                        // The flag stays true unless some item is an unchecked CheckBox in a
                        // two-child StackPanel. Example: three items, all checked, gives the
                        // restart prompt. If the second is unchecked, the loop stops there and no
                        // prompt appears. An empty grid, or items of any other shape, also leaves
                        // the flag true, so the prompt still appears.
                        bool bShowMessage = true;

                        // Will all exercises have been sequenced?

                        bStartExerciseSequence = false;
                        // Cast throws InvalidCastException during the loop if any item is not a
                        // GridViewItem. The catch below turns that into a message box.
                        foreach (GridViewItem sequence_item in exerciseSequencerListGridView.Items.Cast<GridViewItem>())
                        {
                            if (sequence_item.Content is StackPanel)
                            {
                                StackPanel item_panel = sequence_item.Content as StackPanel;
                                if (item_panel.Children.Count == 2)
                                {
                                    if (item_panel.Children[0] is CheckBox)
                                    {
                                        if (!(item_panel.Children[0] as CheckBox).IsChecked.Value)
                                        {
                                            bShowMessage = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (bShowMessage)
                        {
                            // The flag is reused to hold the answer. A "no" leaves every item
                            // checked and skips the reset below.
                            bShowMessage = await ClassMessage.ShowYesNo(
                                "The prior session exercise sequence ended",
                                "Do you want to restart the sequence?");
                        }

                        if (bShowMessage)
                        {
                            // Called directly with null sender and arguments to clear every
                            // sequence checkbox. The loaded exercise's modified flag is then
                            // cleared so the restart does not count as an unsaved edit.
                            Exercise_SequencerUncheckAll(null, null);
                            exercise.IsModified = false;
                        }

                        await OpenNextSequencerExercise();

                        // bExerciseStarted is reset only when opening the next sequencer exercise
                        // actually left an exercise open.
                        if (exercise.IsOpened)
                        {
                            bExerciseStarted = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catching here keeps a failure from escaping this async void handler. It
                        // would otherwise be raised on the UI context with nothing to observe it.
                        await ClassMessage.Show("Could not open the next sequencer exercise", ex.Message);
                    }

                    // Update the status once again.  Sequencer ended?

                    await OpenNextSequencerExercise();

                    return;
                }
            }

            // Reached when the sequencer list is closed or the checkbox is unchecked.
            UpdateSequencerStatus();
        }

        /// <summary>
        /// Sets the status text in priority order: an open exercise wins, then an enabled
        /// sequencer, then the "select" prompt. In the open-exercise case the Start button's colour
        /// and enabled state are left as they were. Only the other two cases set them.
        /// </summary>
        void UpdateSequencerStatus()
        {
            if (exercise.IsOpened)
            {
                exerciseWindowStatus.Text = $"Exercise: {exercise.Name}";
            }
            else if (exerciseSequencerList.IsOpened && exerciseSequencerEnabled.IsChecked.Value)
            {
                exerciseWindowStatus.Text = $"The exercise sequencer is enabled . . .";

                appExercisesStart.Background = brushLightGreen;
                appExercisesStart.IsEnabled = true;
            }
            else
            {
                exerciseWindowStatus.Text = $"Select an exercise . . .";

                appExercisesStart.Background = brushLightGray;
                appExercisesStart.IsEnabled = false;
            }

            // Sequencer button colour: green when the list is open and enabled. Each check returns
            // as soon as its colour is set.
            if (exerciseSequencerList.IsOpened)
            {
                if (exerciseSequencerEnabled.IsChecked.Value)
                {
                    appExerciseSequencer.Background = brushLightGreen;
                    return;
                }
            }

            // Salmon means the grid holds items but the sequencer is not active. Yellow means the
            // grid is empty.
            if (exerciseSequencerListGridView.Items.Count > 0)
            {
                appExerciseSequencer.Background = brushLightSalmon;
                return;
            }

            appExerciseSequencer.Background = brushLightYellow;
        }

        /// <summary>
        /// Hands straight to InstallCurrentExercises. The tap arguments are not used.
        /// </summary>
        async void Exercise_InstallExercises(object sender, TappedRoutedEventArgs e)
        {
            InstallCurrentExercises();
        }

        void Exercise_Options(object sender, TappedRoutedEventArgs e)
        {
            // Only opens the options popup. Closing it is handled by Exercise_OptionsClose.
            popupExerciseOptions.IsOpen = true;
        }

        void Exercise_OptionsClose(object sender, TappedRoutedEventArgs e)
        {
            popupExerciseOptions.IsOpen = false;
        }

        /// <summary>
        /// Switching characters clears bSpeaking, edit mode and repeat before refreshing. A repeat
        /// loop waiting on bSpeaking is released and then ends at its next repeat check.
        /// </summary>
        void Exercise_CharacterSelectChanged(object sender, SelectionChangedEventArgs e)
        {
            bSpeaking = false;
            characterEdit.IsChecked = false;
            characterSpeakRepeat.IsChecked = false;

            CharacterSelectionChanged();
        }

        /// <summary>
        /// Edit mode is turned off before the popup opens. The scroll viewer gets whatever page
        /// height the working area leaves. For example, an ActualHeight of 900 and a working height
        /// of 200 gives 700.
        /// </summary>
        void Exercise_CharacterSettings(object sender, TappedRoutedEventArgs e)
        {
            characterEdit.IsChecked = false;

            double workingHeight = GetWorkingHeight();

            charactersScrollViewer.Height = ActualHeight - workingHeight;

            popupCharacterVoices.IsOpen = true;

            CharacterSelectionChanged();
        }

        void Exercise_CharactersClose(object sender, TappedRoutedEventArgs e)
        {
            popupCharacterVoices.IsOpen = false;
        }

        /// <summary>
        /// Items come from Exercise_EnglishVoice or Exercise_SpanishVoice with content
        /// "name-language" and the character ID in Tag. The ID is the one selected when the list
        /// was built, not the current selection. An unknown ID returns after the popup has already
        /// closed.
        /// </summary>
        void Exercise_VoiceSelected(object sender, TappedRoutedEventArgs e)
        {
            popupSelectVoice.IsOpen = false;

            if (sender is ListViewItem)
            {
                ListViewItem item = sender as ListViewItem;

                string voice = item.Content as string;
                string ID = item.Tag as string;

                ClassCharacterData data = ClassCharacterVoices.GetCharacterData(ID);
                if (data == null)
                {
                    return;
                }

                int index;

                // IndexOf finds the first "-en". Everything before it is the voice name. Example:
                // "Voice1-en-US" gives index 6 and the name "Voice1". The English test runs before
                // the Spanish one.
                if ((index = voice.IndexOf("-en")) > -1)
                {
                    VoiceInformation selectVoice = ClassSpeech.GetVoice(voice.Substring(0, index));

                    characterEnglishVoice.Text = selectVoice.DisplayName;

                    // Blank stored text falls back to a fixed English sample.
                    if (string.IsNullOrWhiteSpace(data.EnglishVoice.Text))
                    {
                        characterEnglishSample.Text = $"Hello world. How are you all?";
                    }
                    else
                    {
                        characterEnglishSample.Text = data.EnglishVoice.Text;
                    }

                    // The sample is refreshed before this check, so re-picking the current voice
                    // updates the display but does not enable Speak, reset the gender or call
                    // ShouldCommit.
                    if (data.EnglishVoice.Voice == selectVoice)
                    {
                        return;
                    }

                    data.EnglishVoice.Voice = selectVoice;

                    characterEnglishSpeak.IsEnabled = true;

                    // Both gender buttons are cleared first so that only the new voice's gender
                    // stays checked.
                    characterMale.IsChecked = false;
                    characterFemale.IsChecked = false;

                    if (data.EnglishVoice.Voice.Gender == VoiceGender.Female)
                    {
                        characterFemale.IsChecked = true;
                    }
                    else if (data.EnglishVoice.Voice.Gender == VoiceGender.Male)
                    {
                        characterMale.IsChecked = true;
                    }

                    ShouldCommit();
                }
                else if ((index = voice.IndexOf("-es")) > -1)
                {
                    // Same parsing as the English branch, using "-es". Example: "Voice2-es-MX"
                    // gives "Voice2".
                    VoiceInformation selectVoice = ClassSpeech.GetVoice(voice.Substring(0, index));

                    characterSpanishVoice.Text = selectVoice.DisplayName;

                    // Blank stored text falls back to a fixed Spanish sample.
                    if (string.IsNullOrWhiteSpace(data.SpanishVoice.Text))
                    {
                        characterSpanishSample.Text = $"Hola mundo. ¿Cómo están ustedes?";
                    }
                    else
                    {
                        characterSpanishSample.Text = data.SpanishVoice.Text;
                    }

                    // As in the English branch, an unchanged voice returns before anything is
                    // marked.
                    if (data.SpanishVoice.Voice == selectVoice)
                    {
                        return;
                    }

                    data.SpanishVoice.Voice = selectVoice;

                    characterSpanishSpeak.IsEnabled = true;

                    // The gender buttons are shared with the English branch, so they always show
                    // the voice chosen most recently in either language.
                    characterMale.IsChecked = false;
                    characterFemale.IsChecked = false;

                    if (data.SpanishVoice.Voice.Gender == VoiceGender.Female)
                    {
                        characterFemale.IsChecked = true;
                    }
                    else if (data.SpanishVoice.Voice.Gender == VoiceGender.Male)
                    {
                        characterMale.IsChecked = true;
                    }

                    ShouldCommit();
                }
            }
        }

        void Exercise_SelectVoiceClose(object sender, TappedRoutedEventArgs e)
        {
            popupSelectVoice.IsOpen = false;
        }

        /// <summary>
        /// Each toggle of edit mode greys out and disables Commit, stops repeat and clears
        /// bSpeaking. A later change must call ShouldCommit to enable Commit again.
        /// </summary>
        void Exercise_CharacterEdit(object sender, RoutedEventArgs e)
        {
            CharacterSelectionChanged();

            characterCommit.Background = brushLightGray;
            characterSpeakRepeat.IsChecked = false;

            characterCommit.IsEnabled = false;

            bSpeaking = false;
        }

        /// <summary>
        /// Swaps the voices popup for the modify popup, which Exercise_CharacterModifyClose swaps
        /// back. With no selection only Add is enabled. With a selection, Rename and Delete are
        /// enabled and Add is disabled until a valid new ID is typed.
        /// </summary>
        void Exercise_CharacterModify(object sender, TappedRoutedEventArgs e)
        {
            popupCharacterVoices.IsOpen = false;

            popupCharacterModify.IsOpen = true;

            string characterID = cbCharacters.SelectedItem as string;

            if (cbCharacters.SelectedIndex < 0)
            {
                characterOldID.Text = $"* not selected *";

                characterRenameID.IsEnabled = false;
                characterDeleteID.IsEnabled = false;

                characterAddID.IsEnabled = true;
            }
            else
            {
                characterOldID.Text = $"{characterID}";
                // The new-ID box and its hint are reset only when an ID is selected.
                characterNewID.Text = "";
                characterErrorID.Text = "L# or LL";

                characterRenameID.IsEnabled = true;
                characterDeleteID.IsEnabled = true;

                characterAddID.IsEnabled = false;
            }
        }

        /// <summary>
        /// Validates on every keystroke. The text is upper-cased and trimmed, must be exactly two
        /// characters, both letters or digits, and must not already be in the list. For example, "
        /// a1" becomes "A1" and is accepted if absent, while "AB1" fails on length. Either position
        /// accepts a letter or a digit, so "12" also passes.
        /// </summary>
        void Exercise_CharacterNewIDChanged(object sender, TextChangedEventArgs e)
        {
            string text = characterNewID.Text.ToUpper().Trim();

            characterNewID.Background = brushWhite;
            // Add starts disabled on each change and is enabled only by the final branch. This
            // overrides what Exercise_CharacterModify set.
            characterAddID.IsEnabled = false;

            if (string.IsNullOrWhiteSpace(text))
            {
                characterNewID.Background = brushTomato;
                characterErrorID.Text = "L# or LL";
            }
            else if (text.Length != 2)
            {
                characterNewID.Background = brushTomato;
                characterErrorID.Text = "L# or LL";
            }
            else if (!char.IsLetterOrDigit(text[0])
               || !char.IsLetterOrDigit(text[1]))
            {
                characterNewID.Background = brushTomato;
                characterErrorID.Text = "L# or LL";
            }
            else if (cbCharacters.Items.Contains(text))
            {
                characterNewID.Background = brushTomato;
                characterErrorID.Text = "exists";
            }
            else
            {
                characterAddID.IsEnabled = true;
            }
        }

        void Exercise_CharacterModifyClose(object sender, TappedRoutedEventArgs e)
        {
            // Returns to the voices popup rather than just closing.
            popupCharacterModify.IsOpen = false;

            popupCharacterVoices.IsOpen = true;
        }

        /// <summary>
        /// Repeats the keystroke validation because the button can be tapped with text that was
        /// never checked, such as an empty box.
        /// </summary>
        async void Exercise_CharacterAdd(object sender, TappedRoutedEventArgs e)
        {
            string text = characterNewID.Text.ToUpper().Trim();

            characterNewID.Background = brushWhite;

            if (string.IsNullOrWhiteSpace(text))
            {
                characterNewID.Background = brushTomato;
                characterErrorID.Text = "L# or LL";
                return;
            }
            else if (text.Length != 2)
            {
                characterNewID.Background = brushTomato;
                characterErrorID.Text = "L# or LL";
                return;
            }
            else if (!char.IsLetterOrDigit(text[0])
               || !char.IsLetterOrDigit(text[1]))
            {
                characterNewID.Background = brushTomato;
                characterErrorID.Text = "L# or LL";
                return;
            }
            else if (cbCharacters.Items.Contains(text))
            {
                characterNewID.Background = brushTomato;
                characterErrorID.Text = "exists";
                return;
            }

            try
            {
                // The ID goes into the combo box and then the voice store. Any exception from
                // either is reported, and the "added" status is not shown.
                cbCharacters.Items.Add(text);
                ClassCharacterVoices.AddCharacter(text);
            }
            catch (Exception ex)
            {
                await ClassMessage.Show("Could not add the ID", ex.Message);
                return;
            }

            characterErrorID.Text = "added";
        }

        async void Exercise_CharacterDelete(object sender, TappedRoutedEventArgs e)
        {
            // The ID comes from the old-ID label that Exercise_CharacterModify filled from the
            // selection.
            string text = characterOldID.Text.ToUpper().Trim();

            bool response = await ClassMessage.ShowYesNo(
                "Delete the character ID from the list",
                "The program cannot delete the character ID if it is in use in any exercise. " +
                "The program will scan all the exercises for the character ID. " +
                "The scan might take several minutes to complete.\r\n\r\n" +
                "Do you want to delete the ID now?");

            if (!response)
            {
                return;
            }

            // Can we delete the character ID?  It cannot be in use in any exercise.

            string exercise_name = await CanDeleteID(text);
            // CanDeleteID returns the name of an exercise that uses the ID. Any non-blank name
            // blocks the delete and is shown to the user.
            if (!string.IsNullOrWhiteSpace(exercise_name))
            {
                await ClassMessage.Show(
                    "Could not delete the character ID",
                    $"The '{text}' character ID is used in exercise '{exercise_name}'.");
                return;
            }

            // The combo entry is removed before the stored data. The data is looked up again by
            // the same text.
            cbCharacters.Items.Remove(text);
            ClassCharacterVoices.Delete(ClassCharacterVoices.GetCharacterData(text));

            characterErrorID.Text = "deleted";
        }

        async void Exercise_CharacterRename(object sender, TappedRoutedEventArgs e)
        {
            // The new ID gets the same rules as Add. The old ID below is taken from the label
            // as-is, without upper-casing.
            string newID = characterNewID.Text.ToUpper().Trim();

            characterNewID.Background = brushWhite;

            if (string.IsNullOrWhiteSpace(newID))
            {
                characterNewID.Background = brushTomato;
                characterErrorID.Text = "L# or LL";
                return;
            }
            else if (newID.Length != 2)
            {
                characterNewID.Background = brushTomato;
                characterErrorID.Text = "L# or LL";
                return;
            }
            else if (!char.IsLetterOrDigit(newID[0])
               || !char.IsLetterOrDigit(newID[1]))
            {
                characterNewID.Background = brushTomato;
                characterErrorID.Text = "L# or LL";
                return;
            }
            else if (cbCharacters.Items.Contains(newID))
            {
                characterNewID.Background = brushTomato;
                characterErrorID.Text = "exists";
                return;
            }

            // Remove the old ID.

            string oldID = characterOldID.Text;

            // Remove returns false when the exact old text is not in the list. Nothing has changed
            // at that point, so returning is enough.
            if (!cbCharacters.Items.Remove(oldID))
            {
                await ClassMessage.Show(
                    "Could not rename the character ID",
                    $"Could not remove the old ID from the list.");
                return;
            }

            // Add the new ID.

            try
            {
                // If adding the new ID fails, the old ID is put back so the list is not left
                // missing both. A second failure is reported separately.
                cbCharacters.Items.Add(newID);
            }
            catch (Exception ex)
            {
                await ClassMessage.Show("Could not rename the ID", ex.Message);

                try
                {
                    cbCharacters.Items.Add(oldID);
                }
                catch (Exception exx)
                {
                    await ClassMessage.Show("Could not restore the old ID to the list.", exx.Message);
                }

                return;
            }

            // The user is told before the exercises are rewritten. The rename of the exercises
            // runs only after this message is dismissed.
            await ClassMessage.Show(
                "The program needs to update the exercises",
                "The program will scan all exercises for statements that contain the old-ID and will change the old-ID to the new-ID.\r\n\r\n" +
                $"Change <{oldID} ...> to <{newID} ...>\r\n\r\n" +
                "This process might take several minutes to complete.\r\n\r\n" +
                "Do not turn-off the computer until after the conversion.");

            await RenameCharacterID(oldID, newID);

            // Converted all exercises that use the character ID.

            characterErrorID.Text = "renamed";
        }

        /// <summary>
        /// Edit mode and Commit are turned off before awaiting the save, so no edits arrive
        /// mid-write. Nothing in this handler turns Commit back on, whether the save succeeds or
        /// fails.
        /// </summary>
        async void Exercise_CharacterCommit(object sender, TappedRoutedEventArgs e)
        {
            // Don't allow changes until the save is finished.

            characterEdit.IsChecked = false;
            characterCommit.IsEnabled = false;

            try
            {
                await ClassCharacterVoices.FileSave(docFolder);
            }
            catch (Exception ex)
            {
                await ClassMessage.Show("Could not save the character voices", ex.Message);
            }
        }

        void Exercise_CharacterNameChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox item = sender as TextBox;

                // The helper reports whether the name actually changed. Only a real change sets
                // the modified flag and asks ShouldCommit.
                if (CharacterNameChanged(item.Text))
                {
                    ClassCharacterVoices.Modified(true);
                    ShouldCommit();
                }
            }
        }

        void Exercise_CharacterDescriptionChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox item = sender as TextBox;

                // Same rule as the name: the flag and ShouldCommit apply only when the description
                // really changed.
                if (CharacterDescriptionChanged(item.Text))
                {
                    ClassCharacterVoices.Modified(true);
                    ShouldCommit();
                }
            }
        }

        void Exercise_CharacterGenderChanged(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton)
            {
                RadioButton item = sender as RadioButton;

                // The radio button's Content string is what gets stored as the gender. The cast
                // throws if Content is not a string.
                if (CharacterGenderChanged((string)item.Content))
                {
                    ClassCharacterVoices.Modified(true);
                    ShouldCommit();
                }
            }
        }

        /// <summary>
        /// With no character selected, the dropdown is opened so the user picks one first, and no
        /// voice list is built.
        /// </summary>
        void Exercise_EnglishVoice(object sender, TappedRoutedEventArgs e)
        {
            string ID = cbCharacters.SelectedItem as string;
            if (string.IsNullOrWhiteSpace(ID))
            {
                cbCharacters.IsDropDownOpen = true;
                return;
            }

            try
            {
                ListView list = new ListView() { VerticalAlignment = VerticalAlignment.Top };

                // Only voices whose language contains "en-" are listed. Each item is tagged with
                // the current ID and wired to Exercise_VoiceSelected.
                foreach (string voice_name in ClassSpeech.GetAllVoiceNames())
                {
                    VoiceInformation information = ClassSpeech.GetVoice(voice_name);
                    if (information.Language.Contains("en-"))
                    {
                        ListViewItem item = new ListViewItem()
                        {
                            Content = $"{voice_name}-{information.Language}",
                            Foreground = brushBlack,
                            Tag = ID
                        };

                        item.Tapped += Exercise_VoiceSelected;

                        list.Items.Add(item);
                    }
                }

                SelectVoiceList.Content = list;
            }
            catch (Exception ex)
            {
                // Rethrown with the method name prefixed. Only the message is kept, not the
                // original exception.
                throw new Exception($"Exercise_EnglishVoice:\r\n{ex.Message}");
            }

            // Reached only if the list was built without error.
            popupSelectVoice.IsOpen = true;
        }

        async void Exercise_CharacterEnglishSpeak(object sender, TappedRoutedEventArgs e)
        {
            // A second tap while speaking acts as Stop.
            if (bSpeaking)
            {
                ClassSpeech.Stop();
                bSpeaking = false;
                return;
            }

            string ID = cbCharacters.SelectedItem as string;

            ClassCharacterData data = ClassCharacterVoices.GetCharacterData(ID);
            if (data != null)
            {
                // The Spanish button is disabled while English plays. Nothing in this handler
                // enables it again.
                bSpeaking = true;
                bExerciseStopped = false;

                characterSpanishSpeak.IsEnabled = false;

                try
                {
                    await Speak(ID, "E", data.EnglishVoice.Text);
                }
                catch (Exception ex)
                {
                    await ClassMessage.Show("Exercise_CharacterEnglishSpeak failed[1]", ex.Message);
                    return;
                }

                // Repeat mode polls bSpeaking every 100 ms. It waits until the flag is cleared,
                // for example by a Stop tap, a character change or an edit toggle, and then speaks
                // again. Unchecking repeat ends the loop only at the next check.
                while (characterSpeakRepeat.IsChecked.Value)
                {
                    while (bSpeaking)
                    {
                        await Task.Delay(100);
                    }

                    bSpeaking = true;
                    characterSpanishSpeak.IsEnabled = false;

                    try
                    {
                        await Speak(ID, "E", data.EnglishVoice.Text);
                    }
                    catch (Exception ex)
                    {
                        await ClassMessage.Show("Exercise_CharacterEnglishSpeak failed[2]", ex.Message);
                        return;
                    }
                }
            }
        }

        void Exercise_CharacterEnglishSampleChanged(object sender, TextChangedEventArgs e)
        {
            // "E" selects the English sample. Only a real change marks the data as modified.
            if (CharacterSampleTextChanged("E", characterEnglishSample.Text))
            {
                ClassCharacterVoices.Modified(true);
                ShouldCommit();
            }
        }

        void Exercise_SpanishVoice(object sender, TappedRoutedEventArgs e)
        {
            string ID = cbCharacters.SelectedItem as string;

            // Unlike the English handler, a missing selection just returns without opening the
            // dropdown.
            if (string.IsNullOrWhiteSpace(ID))
            {
                return;
            }

            try
            {
                ListView list = new ListView() { VerticalAlignment = VerticalAlignment.Top };

                foreach (string voice_name in ClassSpeech.GetAllVoiceNames())
                {
                    VoiceInformation information = ClassSpeech.GetVoice(voice_name);
                    // Only voices whose language contains "es-" are listed, each tagged with the
                    // current ID.
                    if (information.Language.Contains("es-"))
                    {
                        ListViewItem item = new ListViewItem()
                        {
                            Content = $"{voice_name}-{information.Language}",
                            Foreground = brushBlack,
                            Tag = ID
                        };

                        item.Tapped += Exercise_VoiceSelected;

                        list.Items.Add(item);
                    }
                }

                SelectVoiceList.Content = list;
            }
            catch (Exception ex)
            {
                throw new Exception($"Exercise_SpanishVoice:\r\n{ex.Message}");
            }

            popupSelectVoice.IsOpen = true;
        }

        async void Exercise_CharacterSpanishSpeak(object sender, TappedRoutedEventArgs e)
        {
            if (bSpeaking)
            {
                ClassSpeech.Stop();
                bSpeaking = false;
                return;
            }

            string ID = cbCharacters.SelectedItem as string;

            ClassCharacterData data = ClassCharacterVoices.GetCharacterData(ID);
            if (data != null)
            {
                bSpeaking = true;
                bExerciseStopped = false;

                // Mirrors the English speak handler: the English button is disabled while Spanish
                // plays, and a tap during speech stops it.
                characterEnglishSpeak.IsEnabled = false;

                try
                {
                    await Speak(ID, "S", data.SpanishVoice.Text);
                }
                catch (Exception ex)
                {
                    await ClassMessage.Show("Exercise_CharacterSpanishSpeak failed[1]", ex.Message);
                    return;
                }

                // Same polling repeat as the English handler, still using the ID and data captured
                // before the loop.
                while (characterSpeakRepeat.IsChecked.Value)
                {
                    while (bSpeaking)
                    {
                        await Task.Delay(100);
                    }

                    bSpeaking = true;
                    characterEnglishSpeak.IsEnabled = false;

                    try
                    {
                        await Speak(ID, "S", data.SpanishVoice.Text);
                    }
                    catch (Exception ex)
                    {
                        await ClassMessage.Show("Exercise_CharacterSpanishSpeak failed[2]", ex.Message);
                        return;
                    }
                }
            }
        }

        void Exercise_CharacterSpanishSampleChanged(object sender, TextChangedEventArgs e)
        {
            // "S" selects the Spanish sample. Only a real change marks the data as modified.
            if (CharacterSampleTextChanged("S", characterSpanishSample.Text))
            {
                ClassCharacterVoices.Modified(true);
                ShouldCommit();
            }
        }
    }
}
