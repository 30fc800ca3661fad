/*
 * Handles the exercise page's events for editing, playback, speech settings and the exercise
 * sequencer list. Edit-window handlers copy and paste through the system clipboard and compare the
 * edit text with the exercise's original text to set its modified flag and status line.
 * Voice-prosody popups load a character's English or Spanish volume, pitch and rate into sliders,
 * and slider changes feed back into the character voice data. Speech settings are written to
 * Settings.Values as they change. Sequencer handlers enable menu items from the list's state, and
 * after changing the list they refresh its grid view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage.Pickers;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media;
using System.Linq;
using Windows.Storage.AccessCache;
using Windows.Media.SpeechSynthesis;
using Windows.Foundation.Collections;
using System.Threading.Tasks.Sources;
using Windows.ApplicationModel.DataTransfer;
using Windows.UI.Text;
using Windows.UI;
using System.Security.Cryptography;


namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Copies the edit window's current selection to the clipboard as plain text.
        /// </summary>
        private void Exercise_EditCopy(object sender, TappedRoutedEventArgs e)
        {
            // A selection that is empty or only whitespace leaves the clipboard as it is.
            if (String.IsNullOrWhiteSpace(exerciseEditWindow.SelectedText)) return;

            DataPackage _package = new DataPackage();
            _package.SetText(exerciseEditWindow.SelectedText);
            Clipboard.SetContent(_package);
        }
        /// <summary>
        /// Pastes only when the edit window can be edited and the clipboard holds text; the paste
        /// itself is left to ExerciseEditWindowPaste.
        /// </summary>
        private async void Exercise_EditPaste(object sender, TappedRoutedEventArgs e)
        {
            if (exerciseEditWindow.IsReadOnly)
            {
                return;
            }

            // Clipboard content that has no text format, such as an image alone, is ignored.
            if (!Clipboard.GetContent().Contains(StandardDataFormats.Text))
            {
                return;
            }

            ExerciseEditWindowPaste();
        }
        /// <summary>
        /// Opens the English prosody popup for the character picked in cbCharacters, with its
        /// sliders preset to that character's stored English voice values.
        /// </summary>
        private void Exercise_EnglishProsody(object sender, TappedRoutedEventArgs e)
        {
       /*  return if no character name selected  */

            string name = (string)cbCharacters.SelectedItem;

            // With no character selected there is nothing to load, so the popup stays closed.
            if (String.IsNullOrWhiteSpace(name)) { return; }

            // If no data is found for the name, the null check below keeps the popup closed.
            ClassCharacterData cd = ClassCharacterVoices.GetCharacterData(name);

            if (cd != null)
            {
/*              set english sliders                                                 */

                prosodyEnglishVolume.Value = (double)cd.EnglishVoice.Volume;
                prosodyEnglishPitch.Value = (double)cd.EnglishVoice.Pitch;
                prosodyEnglishRate.Value = (double)cd.EnglishVoice.Rate;

                // The popup opens only after all three sliders are loaded, so it never shows
                // values from a previously selected character.
                this.popupProsodyEnglish.IsOpen = true;
            }
        }

        /// <summary>
        /// Works like Exercise_EnglishProsody, but reads the character's Spanish voice and opens
        /// the Spanish popup.
        /// </summary>
        private void Exercise_SpanishProsody(object sender, TappedRoutedEventArgs e)
        {
        /*  return if no character name selected  */

            string name = (string)cbCharacters.SelectedItem;

            if (String.IsNullOrWhiteSpace(name)) { return; }

            ClassCharacterData cd = ClassCharacterVoices.GetCharacterData(name);

            if (cd != null)
            {
                // set spanish sliders

                prosodySpanishVolume.Value = (double)cd.SpanishVoice.Volume;
                prosodySpanishPitch.Value = (double)cd.SpanishVoice.Pitch;
                prosodySpanishRate.Value = (double)cd.SpanishVoice.Rate;

                // Opened after the sliders are set, as on the English side.
                this.popupProsodySpanish.IsOpen = true;
            }
        }
/*      Exercise_ProsodyClose                                                           */

        private void Exercise_ProsodyClose(object sender, TappedRoutedEventArgs e)
        {
            // Closing either prosody popup returns to the character voices popup; both prosody
            // popups are closed, so one handler serves both.
            this.popupCharacterVoices.IsOpen = true;
            this.popupProsodyEnglish.IsOpen = false;
            this.popupProsodySpanish.IsOpen = false;
        }

/*      Exercise_ProsodyEnglishVolumeChanged                                            */

        private void Exercise_ProsodyEnglishVolumeChanged(object sender,
                    RangeBaseValueChangedEventArgs e)
        {
            // The slider's double value is truncated to an int before it is shown and stored.
            int volume = (int)prosodyEnglishVolume.Value;

            // Shows both the value from ClassSpeech.Volume and the raw slider number; a slider at
            // 50 shows ClassSpeech.Volume(50) followed by [50].
            prosodyEnglishVolumeTitle.Text = String.Format("Volume = {0} [{1}]",
                    ClassSpeech.Volume(volume), volume);

            // The title changes on every move, but the voice data is marked modified and
            // ShouldCommit is called only when CharacterVoiceChanged returns true. The "E"/"S" and
            // "V"/"P"/"R" codes pick the language and the setting.
            if (this.CharacterVoiceChanged("E", "V", volume))
            {
                ClassCharacterVoices.Modified(true);
                this.ShouldCommit();
            }
        }

/*      Exercise_ProsodyEnglishPitchChanged                                            */

        private void Exercise_ProsodyEnglishPitchChanged(object sender,
                RangeBaseValueChangedEventArgs e)
        {
            // Same steps as the English volume handler, for pitch: truncate, show the
            // ClassSpeech.Pitch value and the raw number, and commit only on a reported change.
            int pitch = (int)prosodyEnglishPitch.Value;

            prosodyEnglishPitchTitle.Text = String.Format("Pitch = {0} [{1}]",
                ClassSpeech.Pitch(pitch), pitch);

            if (this.CharacterVoiceChanged("E", "P", pitch))
            {
                ClassCharacterVoices.Modified(true);
                this.ShouldCommit();
            }
        }

/*      Exercise_ProsodyEnglishRateChanged                                            */

        private void Exercise_ProsodyEnglishRateChanged(object sender,
                RangeBaseValueChangedEventArgs e)
        {
            // Same steps for English rate, with the displayed value taken from ClassSpeech.Rate.
            int rate = (int)prosodyEnglishRate.Value;

            prosodyEnglishRateTitle.Text = String.Format("Rate = {0} [{1}]",
                ClassSpeech.Rate(rate), rate);

            if (this.CharacterVoiceChanged("E", "R", rate))
            {
                ClassCharacterVoices.Modified(true);
                this.ShouldCommit();
            }
        }

/*      Exercise_ProsodySpanishVolumeChanged                                            */

        private void Exercise_ProsodySpanishVolumeChanged(object sender,
                RangeBaseValueChangedEventArgs e)
        {

            // Mirrors the English volume handler, passing "S" so the Spanish voice is updated.
            int volume = (int)prosodySpanishVolume.Value;

            prosodySpanishVolumeTitle.Text = String.Format("Volume = {0} [{1}]",
                    ClassSpeech.Volume(volume), volume);

            if (this.CharacterVoiceChanged("S", "V", volume))
            {
                ClassCharacterVoices.Modified(true);
                this.ShouldCommit();
            }
        }

/*      Exercise_ProsodySpanishPitchChanged                                            */

        private void Exercise_ProsodySpanishPitchChanged(object sender,
                RangeBaseValueChangedEventArgs e)
        {
            // Spanish pitch, handled the same way as English pitch.
            int pitch = (int)prosodySpanishPitch.Value;

            prosodySpanishPitchTitle.Text = String.Format("Pitch = {0} [{1}]",
                ClassSpeech.Pitch(pitch), pitch);

            if (this.CharacterVoiceChanged("S", "P", pitch))
            {
                ClassCharacterVoices.Modified(true);
                this.ShouldCommit();
            }
        }

/*      Exercise_ProsodySpanishRateChanged                                            */

        private void Exercise_ProsodySpanishRateChanged(object sender,
                RangeBaseValueChangedEventArgs e)
        {
            // Spanish rate, handled the same way as English rate.
            int rate = (int)prosodySpanishRate.Value;

            prosodySpanishRateTitle.Text = String.Format("Rate = {0} [{1}]",
                ClassSpeech.Rate(rate), rate);

            if (this.CharacterVoiceChanged("S", "R", rate))
            {
                ClassCharacterVoices.Modified(true);

                this.ShouldCommit();
            }
        }
/*      TextBox_GotFocus                                                            */

        /// <summary>
        /// Executed when an exercise voice text box get the focus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="_"></param>
        private async void TextBox_GotFocus(object sender, RoutedEventArgs _)
        {
            // The text box's parent ListViewItem becomes the only selected item in the list, and
            // any running exercise is stopped.
            TextBox tb = (TextBox)sender;

            // The selection is cleared first, so focusing a box leaves exactly one item selected
            // instead of adding to the earlier selection.
            exerciseListView.SelectedItems.Clear();

            (tb.Parent as ListViewItem).IsSelected = true;

            // Selected indexes are refreshed from the new ListView selection before playback is
            // stopped.
            await SetExerciseSelectedIndexes();

            await ExerciseStop();
        }

/*      Exercise_TextBoxSelectionChanged                                                */

        /// <summary>
        /// Executed when the selection in an exercise text box changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="_"></param>
        private async void Exercise_TextBoxSelectionChanged(object sender, RoutedEventArgs _)
        {
            // Same steps as TextBox_GotFocus, run when the caret or selection inside a box moves.
            TextBox tb = (TextBox)sender;

            exerciseListView.SelectedItems.Clear();

            (tb.Parent as ListViewItem).IsSelected = true;

            await SetExerciseSelectedIndexes();

            await ExerciseStop();
        }

/*      Exercise_ListViewItemDoubleTapped                                               */

        /// <summary>
        /// Execute when a double tap was executed on an exercise ListView element.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Exercise_ListViewItemDoubleTapped(object sender, Windows.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
        {
            // Marked handled so the double tap does not also reach other handlers up the tree.
            e.Handled = true;

            // Only a ListViewItem whose content is a TextBox starts playback; any other sender
            // does nothing.
            if (sender is ListViewItem)
            {
                ListViewItem listviewitem = sender as ListViewItem;

                if (listviewitem.Content is TextBox)
                {
                    TextBox textbox = listviewitem.Content as TextBox;

                    // Playback is started by matching the box's text against the list items, not
                    // by the item's position.
                    await ExerciseStartAtStatement(textbox.Text);
                }
            }
        }

/*      Exercise_ListViewItemTapped                                                     */

        /// <summary>
        /// Executed when an exercise text box is tapped.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Exercise_ListViewItemTapped(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // Marked handled, then the tapped selection is recorded and playback is stopped.
            e.Handled = true;

            await SetExerciseSelectedIndexes();

            await ExerciseStop();
        }
/*      Exercise_TextChanged                                                            */

        /// <summary>
        /// Executed when the exercise edit window text is modified or loaded by code.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exercise_TextChanged(object sender, Windows.UI.Xaml.Controls.TextChangedEventArgs e)
        {
            // The exercise counts as modified only while the edit window is visible and its text
            // differs from exercise.OriginalText; a hidden edit window always yields false.
            bool modified = false;

            if (exerciseEditWindow.Visibility == Visibility.Visible)
            {
                // When lengths differ the text is modified at once; when they match, the
                // characters are compared one by one.
                if (exercise.OriginalText.Length == exerciseEditWindow.Text.Length)
                {
                    // Example: OriginalText "abc" and edit text "abd" have equal length 3, the
                    // loop finds a mismatch at j = 2, so modified becomes true. Identical text
                    // runs the whole loop and stays false.
                    for (int i = exerciseEditWindow.Text.Length, j = 0; j < i; j++)
                    {
                        if (exerciseEditWindow.Text[j] != exercise.OriginalText[j])
                        {
                            modified = true;
                            break;
                        }
                    }
                }
                else
                {
                    modified = true;
                }
            }

            // Written on every text change, so undoing an edit back to the original text clears
            // the flag again.
            exercise.IsModified = modified;

            if (modified)
            {
                // Copy, cut and paste are refreshed only when the text differs from the original.
                this.EnableClipboardEdits();
            }

            // The status line is chosen in order: a new exercise, then an opened one (read-only or
            // editable), then no exercise.
            if (exercise.IsNew)
            {
                exerciseWindowStatus.Text = "Modified new unnamed exercise . . .";
            }
            else if (exercise.IsOpened)
            {
                // A read-only opened exercise shows its name plainly; an editable one is shown as
                // modified.
                if (exerciseEditWindow.IsReadOnly)
                {
                    exerciseWindowStatus.Text = "Exercise: " + exercise.Name;
                }
                else
                {
                    exerciseWindowStatus.Text = "Modified: " + exercise.Name;
                }
            }
            else
            {
                exerciseWindowStatus.Text = "Select an exercise . . .";
            }
        }
        /// <summary>
        /// Starts playback at the first list item whose text equals the statement. Duplicate texts
        /// always resolve to the earliest item, and a statement matching no item starts nothing.
        /// </summary>
        private async Task ExerciseStartAtStatement(string statement)
        {
            int index = 0;

            // Without repeat-selection the current playback is stopped and the repeat range is
            // reset; with it checked, the existing repeat range is kept.
            if (!exerciseRepeatSelection.IsChecked.Value)  // r2.1
            {
                await ExerciseStop();

                // -1 marks both repeat bounds as unset before the selection indexes are
                // recomputed.
                iRepeatStopIndex = iRepeatStartIndex = -1;
                await SetExerciseSelectedIndexes();
            }

            // Every item is assumed to hold a TextBox, because the content is cast directly.
            foreach (ListViewItem listViewItem in exerciseListView.Items.Cast<ListViewItem>())
            {
                TextBox textBoxElement = (TextBox)listViewItem.Content;

                if (statement == textBoxElement.Text)
                {
                    // iStartIndex is the zero-based position of the match; a match on the third
                    // item gives 2.
                    iStartIndex = index;
                    // Exercise_Start is called directly with null sender and args, so it must not
                    // depend on them.
                    Exercise_Start(null, null);
                    return;
                }

                index++;
            }
        }
        /// <summary>
        /// Copy, cut and paste are all shown or all hidden together, following the edit window's
        /// read-only state.
        /// </summary>
        private void EnableClipboardEdits()
        {
            if (exerciseEditWindow.IsReadOnly)
            {
                exerciseEditPaste.Visibility = Visibility.Collapsed;
                exerciseEditCopy.Visibility = Visibility.Collapsed;
                exerciseEditCut.Visibility = Visibility.Collapsed;
            }
            else
            {
                exerciseEditPaste.Visibility = Visibility.Visible;
                exerciseEditCopy.Visibility = Visibility.Visible;
                exerciseEditCut.Visibility = Visibility.Visible;
            }
        }
        private void Exercise_UseEnglishSynthesizers(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // The checkbox's nullable value is stored as is, then the synthesizer choice is
            // applied.
            Settings.Values["xbUseEnglishSpeechSynthesizers"] = xbUseEnglishSpeechSynthesizers.IsChecked;
            this.ShouldUseSynthesizers();
        }
        private void Exercise_UseSpanishSynthesizers(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            Settings.Values["xbUseSpanishSpeechSynthesizers"] = xbUseSpanishSpeechSynthesizers.IsChecked;
            this.ShouldUseSynthesizers();
        }
        private async void Exercise_UseEnglishRecognizer(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // The three recognizer choices are kept mutually exclusive, in both Settings.Values
            // and the checkboxes. This handler acts only when English becomes checked, so
            // unchecking it changes nothing.
            if (xbUseEnglishSpeechRecognizer.IsChecked.Value)
            {
                Settings.Values["xbUseEnglishSpeechRecognizer"] = true;
                Settings.Values["xbUseSpanishSpeechRecognizer"] = false;
                Settings.Values["xbUseNoSpeechRecognizer"] = false;

                // Unchecking the other boxes from code can raise their own handlers; the Spanish
                // handler returns at once because its box is now unchecked.
                xbUseSpanishSpeechRecognizer.IsChecked = false;
                xbUseNoSpeechRecognizer.IsChecked = false;

                await this.ShouldUseRecognizers();
            }
        }
        private async void Exercise_UseSpanishRecognizer(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // Mirrors the English handler with the languages swapped.
            if (xbUseSpanishSpeechRecognizer.IsChecked.Value)
            {
                Settings.Values["xbUseSpanishSpeechRecognizer"] = true;
                Settings.Values["xbUseEnglishSpeechRecognizer"] = false;
                Settings.Values["xbUseNoSpeechRecognizer"] = false;

                xbUseEnglishSpeechRecognizer.IsChecked = false;
                xbUseNoSpeechRecognizer.IsChecked = false;

                await this.ShouldUseRecognizers();
            }
        }
        /// <summary>
        /// Unlike the two language handlers, this one runs with no check of its own box and always
        /// turns both recognizers off.
        /// </summary>
        private async void Exercise_UseNoRecognizer(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            Settings.Values["xbUseEnglishSpeechRecognizer"] = false;
            Settings.Values["xbUseSpanishSpeechRecognizer"] = false;
            Settings.Values["xbUseNoSpeechRecognizer"] = true;

            xbUseEnglishSpeechRecognizer.IsChecked = false;
            xbUseSpanishSpeechRecognizer.IsChecked = false;

            await this.ShouldUseRecognizers();
        }
        private void Exercise_IgnoreSayStart(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // The setting is only stored here; nothing else changes at once.
            Settings.Values["xbIgnoreSayStart"] = xbIgnoreSayStart.IsChecked.Value;
        }
        private void Exercise_SkipInstructions(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            this.ShouldSkipInstructions();
        }
        private void Exercise_SpeechRecognizerStartSilence(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // The background is reset first, so an earlier error colour clears as soon as the
            // value is valid again.
            tbSpeechRecognizerStartSilence.Background = brushWhite;

            // A blank box falls back to 5000, which is written to the box, the setting and the
            // field.
            if (String.IsNullOrWhiteSpace(tbSpeechRecognizerStartSilence.Text))
            {
                Settings.Values["tbSpeechRecognizerStartSilence"] = tbSpeechRecognizerStartSilence.Text = @"5000";
                startSilenceTimeout = 5000;
            }
            else
            {
                uint starttimeout;

                try
                {
                    // Non-numeric text such as "abc" throws FormatException, and a negative value
                    // such as "-5" throws OverflowException; either way the box turns tomato and
                    // the old timeout and setting stay.
                    starttimeout = Convert.ToUInt32(tbSpeechRecognizerStartSilence.Text);
                }
                catch (Exception)
                {
                    tbSpeechRecognizerStartSilence.Background = brushTomato;
                    return;
                }

                // Values above 10000 are rejected the same way: 12000 turns the box tomato and is
                // neither applied nor saved.
                if (starttimeout > 10000)
                {
                    tbSpeechRecognizerStartSilence.Background = brushTomato;
                }
                else
                {
                    // A value of 10000 or less fits in an int, so the cast keeps it exactly; it is
                    // applied and saved together.
                    startSilenceTimeout = (int)starttimeout;
                    Settings.Values["tbSpeechRecognizerStartSilence"] = tbSpeechRecognizerStartSilence.Text;
                }
            }
        }
        private void Exercise_SpeechRecognizerEndSilence(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // Same validation as the start silence, with a blank box falling back to 150 and the
            // same 0 to 10000 accepted range.
            tbSpeechRecognizerEndSilence.Background = brushWhite;

            if (String.IsNullOrWhiteSpace(tbSpeechRecognizerEndSilence.Text))
            {
                Settings.Values["tbSpeechRecognizerEndSilence"] = tbSpeechRecognizerEndSilence.Text = @"150";
                endSilenceTimeout = 150;
            }
            else
            {
                uint endtimeout;

                try
                {
                    endtimeout = Convert.ToUInt32(tbSpeechRecognizerEndSilence.Text);
                }
                catch (Exception)
                {
                    tbSpeechRecognizerEndSilence.Background = brushTomato;
                    return;
                }

                if (endtimeout > 10000)
                {
                    tbSpeechRecognizerEndSilence.Background = brushTomato;
                }
                else
                {
                    endSilenceTimeout = (int)endtimeout;
                    Settings.Values["tbSpeechRecognizerEndSilence"] = tbSpeechRecognizerEndSilence.Text;
                }
            }
        }
        private void Exercise_WhatCanISayClose(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // Closing the popup also stops any speech that is still playing.
            popupWhatCanISay.IsOpen = false;
            ClassSpeech.Stop();
        }
        private void Exercise_SequencerFiles(object _, TappedRoutedEventArgs e)
        {
            // While a sequencer file is open, Save is enabled only if the list was modified, and
            // both repeat options are switched off and disabled. With no file open, Save and Close
            // are disabled and the repeat options can be used again.
            if (exerciseSequencerList.IsOpened)
            {
                exerciseSequencerFileSave.IsEnabled = exerciseSequencerList.Modified;
                exerciseSequencerFileClose.IsEnabled = true;

                exerciseRepeatSelection.IsEnabled = false;
                exerciseRepeatSelection.IsChecked = false;

                exerciseRepeatExercise.IsEnabled = false;
                exerciseRepeatExercise.IsChecked = false;
            }
            else
            {
                exerciseSequencerFileSave.IsEnabled = false;
                exerciseSequencerFileClose.IsEnabled = false;

                exerciseRepeatSelection.IsEnabled = true;
                exerciseRepeatExercise.IsEnabled = true;
            }

            // Marked handled once the menu items have been set.
            e.Handled = true;
        }
/*      Exercise_SequencerOptions                                                           */

        private void Exercise_SequencerOptions(object _, TappedRoutedEventArgs e)
        {
            try
            {
                // The items are evaluated when a file is open or the list holds entries, so an
                // unsaved list still gets correct items.
                if (exerciseSequencerList.IsOpened || (exerciseSequencerList.Dictionary.Count > 0))
                {
                    exerciseSequencerUncheckAll.IsEnabled = false;

                    // Uncheck-all is enabled as soon as one exercise is found completed; the loop
                    // stops at the first.
                    foreach (string exerciseName in exerciseSequencerList.Dictionary.Keys)
                    {
                        if (exerciseSequencerList.Dictionary[exerciseName].ExerciseCompleted)
                        {
                            exerciseSequencerUncheckAll.IsEnabled = true;

                            break;
                        }
                    }

                    // Remove is enabled only with a grid selection, and Clear only with a
                    // non-empty list.
                    exerciseSequenceFileRemove.IsEnabled = exerciseSequencerListGridView.SelectedItems.Count > 0;

                    exerciseSequencerClear.IsEnabled = exerciseSequencerList.Dictionary.Count > 0;
                }
                else
                {
                    exerciseSequencerUncheckAll.IsEnabled = false;
                    exerciseSequenceFileRemove.IsEnabled = false;
                    exerciseSequencerClear.IsEnabled = false;
                }

                // Left unhandled so the tap keeps routing after the items are set.
                e.Handled = false;
            }
            catch (Exception error)
            {
                // Any failure is rethrown with the method name put in front of the message.
                throw new Exception("Exercise_SequencerOptions:\r\n"+error.Message);
            }
        }
/*      Exercise_SequencerFileNew                                                   */

/// <summary>
/// Called when a new exercise sequence file is created.
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
        private async void Exercise_SequencerFileNew(object sender, RoutedEventArgs e)
        {
            // The list is reset before the text and setting change; the stored file name is set to
            // empty until Save As gives one.
            await exerciseSequencerList.FileNew();

            exerciseSequencerFile.Text = "New exercise sequencer list.\r\nAdd exercises . . .";
            Settings.Values["exerciseSequencerFile"] = "";               // no sequencer file defined yet ...

            await UpdateSequencerGridView();
        }
/*      Exercise_SequencerFileOpen                                                  */

        /// <summary>
        /// Called when an exercise sequence file is opened.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Exercise_SequencerFileOpen(object sender, RoutedEventArgs e)
        {
            // Opening, with its own UI updates, is left to OpenExerciseSequencerList.
            await OpenExerciseSequencerList();
        }
/*      Exercise_SequencerFileSave                                                  */

        /// <summary>
        /// Called when an exercise sequence file is saved.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Exercise_SequencerFileSave(object sender, RoutedEventArgs e)
        {
            await exerciseSequencerList.FileSave();
        }
/*      Exercise_SequencerFileSaveAs                                                */

        /// <summary>
        /// Called when an exercise sequence file is saved under a new name.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Exercise_SequencerFileSaveAs(object sender, RoutedEventArgs e)
        {
            // The file name returned by FileSaveAs is stored so the same list can be reopened
            // later.
            Settings.Values["exerciseSequencerFile"] = await exerciseSequencerList.FileSaveAs();
        }
/*      Exercise_SequencerFileClose                                                 */

/// <summary>
/// <param name="sender"></param>
/// Called when an exercise sequence file is closed.
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
        private async void Exercise_SequencerFileClose(object sender, RoutedEventArgs e)
        {
            // The modified flag is read before closing and written back afterwards, so the value
            // from before the close is kept even if the close or the grid refresh changes it.
            bool modified = exerciseSequencerList.Modified;

            await exerciseSequencerList.FileClose();

            exerciseSequencerFile.Text = "The sequencer file is not defined.";

            await UpdateSequencerGridView();

            exerciseSequencerList.Modified = modified;

            // The sequencer button and text are set to the empty-list look once the close is done.
            appExerciseSequencer.Background = brushLightYellow;
            exerciseSequencerListTextBlock.Text = "The excercise sequence list is empty.";
        }
/*      Exercise_SequencerUncheckAll                                                */

        /// <summary>
        /// <param name="sender"></param>
        /// Called when the check box items in the exercise sequence file are unchecked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Exercise_SequencerUncheckAll(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only grid items built as a StackPanel of exactly two children with a CheckBox
                // first are unchecked; other items are skipped.
                foreach (GridViewItem gvi in exerciseSequencerListGridView.Items.Cast<GridViewItem>())
                {
                    if (gvi.Content is StackPanel)
                    {
                        StackPanel sp = gvi.Content as StackPanel;

                        if ((sp.Children.Count == 2) && (sp.Children[0] is CheckBox))
                        {
                            (sp.Children[0] as CheckBox).IsChecked = false;
                        }
                    }
                }

                // The completed flags in the data are cleared as well, so the data agrees with the
                // unchecked boxes.
                foreach (string s in exerciseSequencerList.Dictionary.Keys)
                {
                    exerciseSequencerList.Dictionary[s].ExerciseCompleted = false;
                }

                // Set to modified so FileSave writes the reset flags to the file.
                exerciseSequencerList.Modified = true;
                await exerciseSequencerList.FileSave();

                // With every exercise unfinished, the next exercise is opened before the grid is
                // refreshed.
                await this.OpenNextSequencerExercise();

                await this.UpdateSequencerGridView();
            }
            catch (Exception error)
            {
                throw new Exception("Exercise_UncheckAll:\r\n"+error.Message);
            }
        }
/*      Exercise_SequencerAdd                                                       */

        /// <summary>
        /// <param name="sender"></param>
        /// Called when a new exercise has to be added in the exercise file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exercise_SequencerAdd(object sender, RoutedEventArgs e)
        {
            // Adding is left to ExerciseSequencerOpen.
            ExerciseSequencerOpen();
        }
/*      Exercise_SequencerRemove                                                    */

        /// <summary>
        /// <param name="sender"></param>
        /// Called when an exercise is removed from the exercise sequence file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Exercise_SequencerRemove(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selected items are copied first, because removing from Items while looping
                // over SelectedItems would change the collection being looped over.
                List<GridViewItem> list = new List<GridViewItem>();

                foreach (GridViewItem gridviewitem in exerciseSequencerListGridView.SelectedItems.Cast<GridViewItem>())
                {
                    list.Add(gridviewitem);
                }

                foreach (GridViewItem item in list)
                {
                    exerciseSequencerListGridView.Items.Remove(item);

                    // The exercise name is read from the CheckBox's Tag, so each item is expected
                    // to be a StackPanel whose first child is a tagged CheckBox.
                    string name = ((item.Content as StackPanel).Children[0] as CheckBox).Tag as string;

                    exerciseSequencerList.Remove(name);
                }

                await UpdateSequencerGridView();

                // Once the last item is removed, the empty-list look is set, as in Clear and
                // Close.
                if (exerciseSequencerListGridView.Items.Count == 0)
                {
                    appExerciseSequencer.Background = brushLightYellow;
                    exerciseSequencerListTextBlock.Text = "The excercise sequence list is empty.";
                }
            }
            catch (Exception error)
            {
                throw new Exception("Exercise_SequencerRemove:\r\n"+error.Message);
            }
        }
/*      Exercise_SequencerClear                                                     */

/// <summary>
/// <param name="sender"></param>
/// Called when all the exercises are cleared from the exercise sequence file.
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
        private async void Exercise_SequencerClear(object sender, RoutedEventArgs e)
        {
            // The list is cleared only after the user answers yes; a no leaves the list and grid
            // unchanged.
            if (await ClassMessage.ShowYesNo("Clear the exercise sequencer list", "Do you really want to remove all exercises?"))
            {
                exerciseSequencerList.Clear();

                await UpdateSequencerGridView();

                appExerciseSequencer.Background = brushLightYellow;
                exerciseSequencerListTextBlock.Text = "The excercise sequence list is empty.";
            }
        }
    }
}
