/*
 * Runs the exercise commands of the main page. These cover stepping through the groups of the
 * loaded exercise list and speaking them, starting, stopping and resetting a run, the file
 * commands (new, open, edit, save, save as, delete, close, folder change with an app restart), and
 * building exercise text from the checked group boxes. The group commands share groupIndex,
 * groupIndexes and exerciseData: each one stops the run, refreshes groupIndexes, moves groupIndex
 * and calls AnnounceGroup, which selects, scrolls and speaks. The dialog helpers open a popup and
 * poll its IsOpen every 100 ms until a button handler closes it after setting groupData.Okay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using System.Xml.Serialization;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Windows.ApplicationModel.Core;
using Windows.Devices.SerialCommunication;
using Windows.Storage;
using Windows.Storage.BulkAccess;
using Windows.Storage.FileProperties;
using Windows.Storage.Pickers;
using Windows.Storage.Search;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Shapes;

using Windows.Media.SpeechSynthesis;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Media;
using Windows.System.Threading;
using Windows.System.Display;

using Windows.Media.SpeechRecognition;
using Windows.UI.Core;
using Windows.Foundation;
using Windows.Foundation.Collections;

using Windows.System;
using Windows.Graphics.Display;

namespace PhysicalTherapyExercises
    {
	public sealed partial class MainPage : Page
	    {
		/// <summary>
		/// Moves groupIndex to the entry before it in groupIndexes and announces that group.
		/// groupIndex holds a list-view item position, so the loop matches values, not list slots.
		/// With groupIndexes [3, 8, 15] and groupIndex 8, the new group is 3. From 3, or from a
		/// value not in the list, the fallback below announces 3, the first entry. The spoken
		/// message is reached only when the list is empty.
		/// </summary>
		private async Task ExerciseGroupPrior()
		    {
			// Play the prior audible prompt
			//
			await ExerciseStop ();

			// Get the applicable group indexes
			//
			if (! await GetGroupIndexes ())
				return;

			for (int i = 0; i < groupIndexes.Count; i++)
			    {
				if (groupIndex == groupIndexes[i])
				    {
					// Decrementing the loop variable and breaking leaves the loop at the first
					// entry, so the fallback below runs instead of indexing -1.
					if (--i < 0)
						break;
					groupIndex = groupIndexes [i];
					await AnnounceGroup ();
					return;
				    }
			    }

			// Runs when groupIndex was not found or was already the first entry.
			if (groupIndexes.Count > 0)
			    {
				groupIndex = groupIndexes [0];
				await AnnounceGroup ();
				return;
			    }

			await Speak ("PT", "E", "Could not find a prior group.");
		    }

		/// <summary>
		/// Mirrors ExerciseGroupPrior but steps forward and wraps around. With groupIndexes [3, 8,
		/// 15] and groupIndex 15, ++i reaches Count, the loop breaks, and the fallback announces 3.
		/// </summary>
		private async Task ExerciseGroupNext()
		    {
			// Play the next audible prompt
			//
			await ExerciseStop ();
			
			// Get the applicable group indexes
			//
			if (!await GetGroupIndexes ())
				return;

			for (int i = 0; i < groupIndexes.Count; i++)
			    {
				if (groupIndex == groupIndexes [i])
				    {
					if (++i >= groupIndexes.Count)
						break;
					groupIndex = groupIndexes [i];
					await AnnounceGroup ();
					return;
				    }
			    }

			// Covers both the wrap from the last group and a groupIndex that is not in the list.
			// Both cases pick the first group.
			if (groupIndexes.Count > 0)
			    {
				groupIndex = groupIndexes [0];
				await AnnounceGroup ();
				return;
			    }

			await Speak ("PT", "E", "Could not find a next group.");
		    }

		/// <summary>
		/// Re-announces the current group without moving groupIndex. Unlike prior and next, it has
		/// no fallback to the first group. When groupIndex is not in the list, it only speaks the
		/// message.
		/// </summary>
		private async Task ExerciseGroupRepeat()
		    {
			// Repeat the prior audible prompt
			//
			await ExerciseStop ();
			
			// Get the applicable group indexes
			//
			if (!await GetGroupIndexes ())
				return;

			for (int i = 0; i < groupIndexes.Count; i++)
			    {
				if (groupIndex == groupIndexes [i])
				    {
					if (i >= groupIndexes.Count)
						break;
					groupIndex = groupIndexes [i];
					await AnnounceGroup ();
					return;
				    }
			    }

			await Speak ("PT", "E", "Could not find the current group.");
		    }


		/// <summary>
		/// Scrolls the list so that the first non-blank item at or after exerciseData.Int0 ends
		/// just below the status border. It also selects that item and records its trimmed text and
		/// index in exerciseData. The offset starts at minus (border height + 20), capped at -70. A
		/// border of 30 gives -50, which becomes -70; a border of 100 keeps -120. The offset then
		/// adds each item's height up to and including the chosen one. With Int0 = 2 and 40-pixel
		/// items: -70, then -30, then 10, then 50, so the view scrolls to 50.
		/// </summary>
		private async Task SetVerticalOffset()
		    {
			double dOffset = -exerciseWindowStatusBorder.ActualHeight - 20.0;
			if (dOffset > -70.0)
				dOffset = -70.0;

			for (int i = 0; i < exerciseListView.Items.Count; i++)
			    {
				// Items are cast to ListViewItem. A null entry ends the scan without scrolling.
				var item = (ListViewItem) exerciseListView.Items [i];
				if (item == null)
					break;

				dOffset += item.ActualHeight;

				// Every item at or after Int0 is selected in turn. Items with blank text stay
				// selected only until a later item replaces them, so blank lines are passed over.
				if (i >= exerciseData.Int0)
				    {
					exerciseListView.SelectedItem = item;

					var tb = (TextBox) item.Content;
					if (tb != null)
						if (!string.IsNullOrWhiteSpace (tb.Text))
						    {
							exerciseData.Statement = tb.Text.Trim ();
							exerciseData.Int0 = i;
							exerciseListViewScrollViewer.ChangeView (null, dOffset, null);

							// The await hands control back to the UI thread after ChangeView and
							// before AnnounceGroup goes on to speak.
							await Task.Delay (20);
							break;
						    }
				    }
			    }
		    }

		/// <summary>
		/// Speaks only when bUseSpeechRecognizer is set. English wins when both language boxes are
		/// checked, and nothing is said when neither is checked.
		/// </summary>
		private async Task SaySequencerReady()
		    {
			string s;

			if (!bUseSpeechRecognizer)
				return;

			if (xbUseEnglishSpeechSynthesizers.IsChecked.Value)
			    {
				s = "The sequencer exercise is ready.";
				await Speak ("PT", "E", s);
				return;
			    }
			if (xbUseSpanishSpeechSynthesizers.IsChecked.Value)
			    {
				s = "El ejercicio del sequeciador esta listo.";
				await Speak ("PT", "S", s);
				return;
			    }
		    }

		/// <summary>
		/// Follows the same rules as SaySequencerReady, and also writes the spoken sentence to
		/// appStatusBlock in the chosen language.
		/// </summary>
		private async Task SayExerciseReady()
		    {
			string s;

			if (!bUseSpeechRecognizer)
				return;

			if (xbUseEnglishSpeechSynthesizers.IsChecked.Value)
			    {
				s = appStatusBlock.Text = "The exercise is ready.";
				await Speak ("PT", "E", s);
				return;
			    }
			if (xbUseSpanishSpeechSynthesizers.IsChecked.Value)
			    {
				s = appStatusBlock.Text = "El ejercicio esta listo.";
				await Speak ("PT", "S", s);
				return;
			    }
		    }

		/// <summary>
		/// Announces the group at groupIndex. It selects the item, stores its trimmed text as
		/// exerciseData.Statement with Int0 set to groupIndex, and drops the "; [G] " marker from
		/// the stored copy. It scrolls through SetVerticalOffset, then speaks a shortened text. For
		/// "Balance ; [G] End of group 1 .", removing "[G]" and everything through the first ';'
		/// and trimming leaves "End of group 1 .". A negative groupIndex means no group is chosen.
		/// </summary>
		private async Task AnnounceGroup()
		    {
			if (groupIndex < 0)
				return;

			var item = (ListViewItem) exerciseListView.Items [groupIndex];
			if (item == null)
				return;

			exerciseListView.SelectedItem = item;

			var tb = (TextBox) item.Content;
			if (tb == null)
				return;
			if (string.IsNullOrWhiteSpace (tb.Text))
				return;

			var statement = tb.Text.Trim ();

			exerciseData.Statement = statement;
			// Setting Int0 to the group's own position makes SetVerticalOffset start its scan at
			// this item.
			exerciseData.Int0 = groupIndex;
			if (string.IsNullOrWhiteSpace (exerciseData.Statement))
				return;

			if (exerciseData.Statement.Contains ("; [G] "))
				exerciseData.Statement = exerciseData.Statement.Replace ("; [G] ", "; ");

			// Scroll failures are swallowed so that the announcement still plays.
			try
			    {
				await SetVerticalOffset ();
			    }
			catch (Exception e)
			    {
			    }

			// Statements without the [G] marker are spoken whole.
			if (statement.Contains ("[G]"))
			    {
				statement = statement.Replace ("[G]", "");
				var ndxL = statement.IndexOf (';');
				// A marked statement with no ';' after the marker is removed is not spoken at all.
				if (ndxL < 0)
					return;

				// Any '>' characters are removed as well before speaking.
				statement = statement.Substring (ndxL + 1).Replace (">", "").Trim ();
			    }

			try
			    {
				if (xbUseEnglishSpeechSynthesizers.IsChecked.Value)
				    {
					await Speak ("PT", "E", statement);
				    }
				else if (xbUseSpanishSpeechSynthesizers.IsChecked.Value)
				    {
					await Speak ("PT", "S", statement);
				    }

				// Int0 moves past the group header only after speaking finished without an
				// exception. It also moves when neither language is checked and nothing was
				// spoken.
				exerciseData.Int0 = groupIndex + 1;
			    }
			catch (Exception e)
			    {
				// Shows the statement that failed together with the exception text.
				await ClassMessage.Show ("Count not announce the group",
				    string.Format ("AnnounceGroup '{0}' {1}", statement, e.Message));
			    }


		    }

		/// <summary>
		/// Ignores taps while bExerciseStarted is set. The button states and colors are switched to
		/// the running layout, and bExerciseStopped is cleared, all before ExerciseStart is tried.
		/// When starting throws, ExerciseStop is awaited before the message is shown.
		/// </summary>
		private async void Exercise_Start(object sender, TappedRoutedEventArgs e)
		    {
			if (bExerciseStarted)
				return;

			appExercisesRestart.IsEnabled = false;
			appExercisesStart.IsEnabled = false;
			appExercisesStop.IsEnabled = true;
			appExerciseEdit.IsEnabled = false;

			exercisesStart.IsEnabled = false;
			exercisesStop.IsEnabled = true;

			bExerciseStopped = false;

			appExercisesRestart.Background = brushLightGray;
			appExercisesStart.Background = brushLightGray;
			appExerciseEdit.Background = brushLightGray;

			appExercisesStop.Background = brushTomato;

			try
			    {
				await ExerciseStart ();
			    }
			catch (Exception ev)
			    {
				await ExerciseStop ();
				await ClassMessage.Show ("Could not start the exercise", ev.Message);
				return;
			    }
		    }

		private async void Exercise_Stop(object sender, TappedRoutedEventArgs e)
		    {
			await ExerciseStop ();
		    }

		private async void Exercise_Reset(object sender, TappedRoutedEventArgs e)
		    {
			await ExerciseReset ();
		    }

		/// <summary>
		/// Enables restart only when an exercise is open; with nothing open, that is the only
		/// effect. Otherwise it zeroes the start and stop indexes in both the fields and the stored
		/// settings, scrolls to the top and selects the first item. It then runs
		/// SetExerciseSelectedIndexes before ExerciseStartReset.
		/// </summary>
		private async Task ExerciseReset()
		    {
			appExercisesRestart.IsEnabled = exercise.IsOpened;

			if (exercise.IsOpened)
			    {
				Settings.Values ["iStartIndex"] = iStartIndex = 0;
				Settings.Values ["iStopIndex"] = iStopIndex = 0;

				exerciseListViewScrollViewer.ChangeView (null, 0, null);
				exerciseListView.SelectedIndex = 0;
				await SetExerciseSelectedIndexes ();
				await ExerciseStartReset ();
			    }
		    }

		/// <summary>
		/// After a yes answer, the stored folder setting is cleared before the restart request. The
		/// message tells the user that the folder must be chosen again on the next start.
		/// </summary>
		private async void Exercise_Folder(object sender, TappedRoutedEventArgs e)
		    {
			if (await ClassMessage.ShowYesNo ("Select a \"Physical Therapy Exercises\" document folder",
			        "The program will clear the current selection and try to restart. If the program does not restart," +
			        " you will need to close the App. You will then need to restart the program and select the" +
			        " \"Physical Therapy Exercises\" documents folder.\r\n\r\n" +
			        "Do you want to select the folder now?"))
			    {
				Settings.Values ["PhysicalTherapyExercisesFolder"] = null;

				await DoRestartRequest ();
			    }
		    }

		/// <summary>
		/// Passes an empty argument string to the restart request. Any result other than
		/// RestartPending asks whether to exit. Answering no leaves the app running with the folder
		/// setting already cleared.
		/// </summary>
		static async Task DoRestartRequest()
		    {
			var reason = await CoreApplication.RequestRestartAsync ("");
			if (reason != AppRestartFailureReason.RestartPending)
			    {
				var shutDown = await ClassMessage.ShowYesNo ("Could not restart App",
				    "Do you want to shut down the app?" +
				    "If you do, you will need to restart the app manually.");
				if (shutDown)
				    {
					Application.Current.Exit ();
				    }
			    }
		    }

		/// <summary>
		/// Closes the file popup and the current exercise before exercise.New, so the old exercise
		/// is closed first.
		/// </summary>
		private async void Exercise_New(object sender, TappedRoutedEventArgs e)
		    {
			popupExerciseFiles.IsOpen = false;
			await ExerciseClose ();

			exercise.New ();

			exerciseWindowStatus.Text = "Edit new unnamed exercise . . .";
			exerciseEdit.Background = brushLightGreen;
			exerciseNew.Background = brushLightGreen;

			exerciseEdit.Content = "Edit enabled";
			exerciseNew.Content = "New enabled";

			appExerciseEdit.IsEnabled = false;
			exerciseEdit.IsEnabled = false;
			exerciseNew.IsEnabled = false;

			exerciseEditWindow.Text = "";

			// iStartIndex becomes -1 here, whereas ExerciseReset uses 0. Neither index is written
			// to Settings on this path.
			iStartIndex = -1;
			iStopIndex = 0;

			appExerciseEdit.Background = brushLightGray;
			exerciseEditWindow.IsReadOnly = false;
			// IsModified is cleared after the editor is emptied, so the blank start does not count
			// as a change.
			exercise.IsModified = false;

			await EditExercise ();
		    }

		private async void Exercise_Open(object sender, TappedRoutedEventArgs e)
		    {
			await ShowExerciseFiles ();
		    }

		/// <summary>
		/// Toggles the editor between read-only and writable, and refuses while the sequencer is
		/// enabled. The button is disabled and grayed during EditExercise so that a second tap
		/// cannot enter again, then turned green and enabled afterwards. When the button is already
		/// disabled, the handler only recolors it green and leaves it disabled.
		/// </summary>
		private async void Exercise_Edit(object sender, TappedRoutedEventArgs e)
		    {
			if (appExerciseEdit.IsEnabled)
			    {
				if (exerciseSequencerEnabled.IsChecked.Value)
				    {
					await ClassMessage.Show ("Edit exercise", "To edit an exercise, disable the exercise sequencer.");
					return;
				    }

				appExerciseEdit.IsEnabled = false;
				appExerciseEdit.Background = brushLightGray;

				exerciseEditWindow.IsReadOnly = ! exerciseEditWindow.IsReadOnly;

				await EditExercise ();

				appExerciseEdit.Background = brushLightGreen;
				appExerciseEdit.IsEnabled = true;
			    }
			else
			    {
				appExerciseEdit.Background = brushLightGreen;
			    }
		    }

        /// <summary>
        /// New, unnamed exercises go through ExerciseSaveAs. Others write the editor text through
        /// exercise.Save, and any failure is shown in a message.
        /// </summary>
        private async void Exercise_Save(object sender, TappedRoutedEventArgs e)
		    {
			popupExerciseFiles.IsOpen = false;

			if (exercise.IsNew)
			    {
				await ExerciseSaveAs ();
				return;
			    }

			try
			    {
			        await exercise.Save (exerciseEditWindow.Text);
			    }
			catch (Exception ex)
			    {
				await ClassMessage.Show ("Could not save the exercise [Save]", ex.Message);
			    }
		    }

		/// <summary>
		/// The status line is updated with the exercise name only after ExerciseSaveAs returns
		/// without an exception.
		/// </summary>
		private async void Exercise_SaveAs(object sender, TappedRoutedEventArgs e)
		    {
			popupExerciseFiles.IsOpen = false;

			try
			    {
				await ExerciseSaveAs ();

				exerciseWindowStatus.Text = "Exercise: " + exercise.Name;
				await Task.Delay (20);
			    }
			catch (Exception ex)
			    {
				await ClassMessage.Show ("Could save the exercise [SaveAs]", ex.Message);
				return;
			    }
		    }

		/// <summary>
		/// Asks before deleting. The exercise is closed before exercise.Delete runs, so it is
		/// already closed when the delete fails.
		/// </summary>
		private async void Exercise_Delete(object sender, TappedRoutedEventArgs e)
		    {
			if (! await ClassMessage.ShowYesNo ("Confirm delete exercise . . .",
                $"Exercise: '{exercise.Title} is about to be permanently deleted!\r\n\r\nDo you want to do this?"))
				return;

			try 
			    {
				await ExerciseClose();
				await exercise.Delete();
			    }
			catch (Exception ex)
			    {
				await ClassMessage.Show ("Could not delete the exercise [Delete]", ex.Message);
			    }
		    }

		/// <summary>
		/// Clears the stored priorOpenedExercise setting before closing the file popup and the
		/// exercise.
		/// </summary>
		private async void Exercise_Close(object sender, TappedRoutedEventArgs e)
		    {
			Settings.Values ["priorOpenedExercise"] = null;

			popupExerciseFiles.IsOpen = false;
			await ExerciseClose ();
		    }

		/// <summary>
		/// Stores the box state first, then switches to the custom or the installed exercise
		/// source.
		/// </summary>
		private async void Exercise_UseCustomExercises(object sender, RoutedEventArgs e)
		    {
			Settings.Values ["xbUseCustomExercises"] = xbUseCustomExercises.IsChecked.Value;

			if (xbUseCustomExercises.IsChecked.Value)
				await UseCustomExercises ();
			else
				await UseInstalledExercises ();
		    }

		/// <summary>
		/// Swaps the options popup for the create-exercises popup.
		/// </summary>
		private void Exercise_CreateExercisesOpen(object sender, RoutedEventArgs e)
		    {
			popupExerciseOptions.IsOpen = false;
			popupCreateExercises.IsOpen = true;
		    }

		private void Exercise_CreateExercisesClose(object sender, TappedRoutedEventArgs e)
		    {
			popupCreateExercises.IsOpen = false;
		    }

		/// <summary>
		/// Builds exercise text from the checked group boxes and opens it as a new, unnamed
		/// exercise. Each checked box adds one string: a title, then instructions, separated by
		/// ';'. Image fields are optionally stripped, entries with repeated titles are blanked, and
		/// each entry is expanded into a "[G] End of group n" header plus instruction lines. The
		/// text goes into the editor, and then the exercise is closed, created and reset in that
		/// order.
		/// </summary>
		private async void Exercise_CreateExercises(object sender, TappedRoutedEventArgs e)
		    {
			if (!await ClassMessage.ShowYesNo ("Possibly destructive operation", "Do you want to continue?"))
				return;

			popupCreateExercises.IsOpen = false;
			await Task.Delay (20);
			exercise.IsReadOnly = true;

			// The flags pick how instructions are expanded below. Each branch assigns the flags
			// and page, so a later checked branch replaces the values set by an earlier one.
			var bRounds = false;
			var bSteps = false;
			var bHolds = false;
			var bDuration = false;
			var bCustom = false;
			var page = "";
			var bCreateCustomExercise = false;

			// Get the number of exercises, in array format
			//
			var aExercises = new List<string> ();

			// Entries are added in the order the branches appear (B1, B6, B2, B3, B4, B5, B7, S8
			// onward), which becomes the group order in the output.
			if (xbGroupB1.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.1";
				aExercises.Add ("Balance Exercise 1; " +
				    "Stand on the floor for 30 seconds.; " +
				    "Stand with your heels touching the wall at all times.; " +
				    "Perform these exercises slowly and under control.; " +
				    "Stop exercising if you feel faint or dizzy.; " +
				    "Stop exercising if you feel pain.");
			    }

			if (xbGroupB6.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.1";
				aExercises.Add ("Balance Exercise 6; Stand on the floor.; " +
				    "Stand with your heels slightly off the wall.; " +
				    "Use the wall or a counter top for support if you need it as you tip back onto your heels.; " +
				    "Perform these exercises slowly and under control.; " +
				    "Stop exercising if you feel faint or dizzy.; " +
				    "Stop exercising if you feel pain.");

			    }

			if (xbGroupB2.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.1";
				aExercises.Add ("Balance Exercise 2; " +
				    "Stand on the floor for 30 seconds.; " +
				    "Stand with your heels touching the wall at all times.; " +
				    "Perform these exercises slowly and under control.; Stop exercising if you feel faint or dizzy.; " +
				    "Stop exercising if you feel pain.");

			    }

			if (xbGroupB3.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.1";
				aExercises.Add ("Balance Exercise 3; " +
				    "Stand on the floor.; " +
				    "Stand with your heels slightly off the wall.; " +
				    "Use the wall or a counter top for support if you need it as you tip back onto your heels.; " +
				    "Perform these exercises slowly and under control.; " +
				    "Stop exercising if you feel faint or dizzy.; " +
				    "Stop exercising if you feel pain.");

			    }

			if (xbGroupB4.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.1";
				aExercises.Add ("Balance Exercise 4; " +
				    "Stand on the floor.; Stand with your heels touching the wall at all times.; " +
				    "Perform these exercises slowly and under control.; " +
				    "You may hold on to a counter top or the back of a padded chair to prevent falls.; " +
				    "Stop exercising if you feel faint or dizzy.; " +
				    "Stop exercising if you feel pain.");

			    }

			if (xbGroupB5.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.1";
				aExercises.Add ("Balance Exercise 5; " +
				    "Stand on the floor.; " +
				    "Do not hold on to the kitchen counter top or the back of the padded chair.; " +
				    "Perform these exercises slowly and under control.; " +
				    "You may hold on to a counter top or the back of a padded chair to prevent falls.; " +
				    "Stop exercising if you feel faint or dizzy.; " +
				    "Stop exercising if you feel pain.");

			    }

			if (xbGroupB7.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.1";
				aExercises.Add ("Ankle Exercise 7; " +
				    "Stand on the floor.; " +
				    "Tap your toe 10 times, then your heel 10 times.; " +
				    "Perform these exercises slowly and under control.; " +
				    "Stop exercising if you feel faint or dizzy.; " +
				    "Stop exercising if you feel pain.");
			    }

			if (xbGroupS8.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.1";
				aExercises.Add ("Strengthening Exercise 8; " +
				    "Sit in a padded banquet chair.; " +
				    "Spread your legs out and do not touch the opposite chair surface.; " +
				    "Do not press your arms against the seat of the chair.; " +
				    "Press your feet together, so that your legs do not move.; " +
				    "Repeat 10 times."
					);
			    }

			if (xbGroupS9.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.2";
				aExercises.Add ("Strengthening Exercise 9; " +
				    "Sit in a padded chair with your shoulders squeezed back.; " +
				    "Sit so that your shoulders are not touching the back of the chair.; " +
				    "Keep 8 inches between knees.; " +
				    "Lift the weight up so that the weights come as close to your shoulders as possible.; " +
				    "At 85% effort, rest for 4 counts then repeat the 4 counts and 1 REST.; " +
				    "Do not exert yourself too hard.; " +
				    "You should feel the muscle lift the weight, not your back.; " +
				    "Only lift the weight up to shoulder height.; " +
				    "Repeat 10 times with light weight, or 5 times with medium weight, or 2 times with heavy weight."
					);
			    }

			if (xbGroupS10.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.2";
				aExercises.Add ("Strengthening Exercise 10; " +
				    "Sit with something soft under your knees.; " +
				    "Sit so that your shoulders are not touching the back of the chair.; " +
				    "Place the dumbbell across your shoulders.; Square your chest.; " +
				    "Push to 85% effort using 5-10 pounds in each hand to lift your legs.; " +
				    "Keep your abdominal muscles tight.; " +
				    "Do not let your back muscles become part of your effort.; " +
				    "Do not use deltoids to lift with the backs of your arms.; " +
				    "Do not hold your breath; " + "Repeat 10 times. Rest %S seconds between repeats.@2");
			    }

			if (xbGroupS11.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.3";
				aExercises.Add ("Strengthening Exercise 11; " +
				    "Sit in a padded chair.; " +
				    "Place the dumbbell near the top of your knees.; " +
				    "Keep your feet a little bit off the floor.; " +
				    "Point your toes up.; " +
				    "Lift the weight up two inches and back down.; " +
				    "At 85% effort, rest for 4 counts then repeat the 4 counts and 1 REST.; " + "Repeat 10 times.");

			    }

			if (xbGroupS12.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.4";
				aExercises.Add ("Strengthening Exercise 12; " +
				    "Sit in a padded chair with something soft under your knees.; " +
				    "Use something tall so that it is difficult for you to achieve 90 degrees on the bend of your knee.; " +
				    "Make sure your legs do not fall off of the pillow.; " +
				    "Bend your knees as far up as you can.; " +
				    "Keep the muscles tight in the upper part of the backs of your legs.; " +
				    "Tighten your stomach muscles.; " +
				    "Do not allow your stomach to bulge out.; Do not hold your breath.; " + "Repeat 10 times.");

			    }

			if (xbGroupS13.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.5";
				aExercises.Add ("Strengthening Exercise 13; " +
				    "Lie face down on the floor.; " +
				    "Extend one leg at a time.; " +
				    "Lift your leg no higher than 8 inches off the floor.; " +
				    "Do not arch your back.; Lift your entire leg.; " + "Repeat 10 times.");

			    }

			if (xbGroupS14.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "10.5";
				aExercises.Add ("Strengthening Exercise 14; " +
				    "Stand up straight.; " +
				    "Extend one leg at a time.; " +
				    "Lift your leg no higher than 8 inches off the floor.; " +
				    "Do not arch your back.; " +
				    "Lift your entire leg.; " + "Repeat 10 times.");

			    }

			if (xbGroupS15.IsChecked.Value)
			    {
				bRounds = false; bSteps = false; bHolds = false; bCustom = false; page = "G.8";
				aExercises.Add ("Strengthening Exercise 15; " +
				    "Stand up straight.; Extend one leg at a time.; Lift your leg no higher than 8 inches off the floor.; " +
				    "Do not arch your back.; Lift your entire leg.; " + "Repeat 10 times.");

			    }

			// The custom box adds no text here. It marks the run as custom, so the custom popup is
			// closed and EditNewExercise writes the custom status text.
			if (xbGroupS16.IsChecked.Value)
			    {
				bCreateCustomExercise = true;
				bCustom = true;
				page = "custom";
			    }

			// Remove all diagram declarations
			//
			if (!xbEnableDiagrams.IsChecked.Value)
				for (int i = 0; i < aExercises.Count; i++)
				    {
					// Runs only when diagrams are disabled. The entry is split on ';', colons are
					// removed from the title, and a last field ending in .png or .jpg is blanked
					// before rejoining. For example, "Ex: A; Stand.; pic.png" becomes "Ex A;
					// Stand.;", and the expansion loop later skips the empty trailing field.
					var values = aExercises [i].Split (new char[] { ';' });
					values [0] = values [0].Replace (":", "");

					var s = values [values.Length - 1].Trim ();
					if (s.EndsWith (".png", StringComparison.CurrentCultureIgnoreCase) ||
					    s.EndsWith (".jpg", StringComparison.CurrentCultureIgnoreCase))
						values [values.Length - 1] = "";

					if (values.Length < 1)
						continue;

					var sb = new StringBuilder ();

					for (int j = 0; j < values.Length; j++)
					    {
						sb.Append (values [j]);
						if (j + 1 < values.Length)
							sb.Append (";");
					    }

					aExercises [i] = sb.ToString ().Trim ();
				    }

			// Leading and trailing spaces and commas are stripped, so ", 3, 2, 1" becomes "3, 2,
			// 1".
			groupExerciseReps = groupData.Counts.Trim (new char[] { ' ', ',' });

			var results = new StringBuilder ();
			var items = new Dictionary<string, string> ();

			// Remove duplicates
			//
			for (int i = 0; i < aExercises.Count; i++)
			    {
				// Blank entries are left as they are and are not registered as titles.
				if (string.IsNullOrWhiteSpace (aExercises [i]))
					continue;

				// Only the trimmed title, the first field, is compared when finding repeats.
				var values = aExercises [i].Split (new char[] { ';' });
				for (int j = 0; j < values.Length; j++)
				    {
					values [j] = values [j].Trim ();
				    }

				var s = values [0].Trim ();
				var t = values [0].Trim ();

				// An entry whose title is already a key is blanked. Blank entries produce no group
				// in the expansion loop.
				if (items.ContainsKey (s))
					aExercises [i] = "";

				items.Add (s, t);
			    }

			// maximum holds the repeat count of the current entry. Once any entry has set it, two
			// line breaks precede every later entry, including blank ones.
			var maximum = 0;

			for (int i = 0; i < aExercises.Count; i++)
			    {
				if (maximum > 0)
				    {
					results.AppendLine ();
					results.AppendLine ();
				    }

				// Only the first entry's header carries the group title. Later headers begin with
				// " ; [G]". The group number comes from the entry position, so blanked entries
				// still use up a number.
				var groupTitle = groupData.Title.Trim ();
				if (i > 0)
					groupTitle = "";

				var result = aExercises [i].Trim ();
				if (!string.IsNullOrWhiteSpace (result))
				    {
					// The header line is the same in every branch. The branches differ only in
					// maximum: rounds, steps, holds or duration come from groupData, and the plain
					// case uses 1.
					if (bRounds)
					    {
						maximum = groupData.Rounds;
						results.AppendLine ($"{groupTitle} ; [G] End of group {i + 1} .");
					    }
					else
					if (bSteps)
					    {
						maximum = groupData.Steps;
						results.AppendLine ($"{groupTitle} ; [G] End of group {i + 1} .");
					    }
					else
					if (bHolds)
					    {
						results.AppendLine ($"{groupTitle} ; [G] End of group {i + 1} .");
						maximum = groupData.Holds;
					    }
					else
					if (bDuration)
					    {
						results.AppendLine ($"{groupTitle} ; [G] End of group {i + 1} .");
						maximum = groupData.Duration;
					    }
					else
					    {
						results.AppendLine ($"{groupTitle} ; [G] End of group {i + 1} .");
						maximum = 1;
					    }

					// A zero or negative count leaves the header without any instruction lines.
					if (maximum <= 0)
						continue;

					for (int j = 0; j < maximum; j++)
					    {
						// Each repetition splits the entry again and writes its fields joined by "
						// ; ".
						var parse = result.Split (new char[] { ';' });
						for (int k = 0; k < parse.Length; k++)
						    {
							// The separator is written before the blank check, so an empty field
							// still leaves a " ; " in the output.
							if (k > 0)
								results.Append (" ; ");

							parse [k] = parse [k].Trim ();
							if (string.IsNullOrWhiteSpace (parse [k]))
								continue;

							// Image file names are written as they are, with no suffix added.
							if (parse [k].EndsWith (".png", StringComparison.CurrentCultureIgnoreCase) ||
							    parse [k].EndsWith (".jpg", StringComparison.CurrentCultureIgnoreCase))
							    {
								parse [k] = parse [k].Replace (";", "");
								parse [k] = parse [k].Trim ();
								if (string.IsNullOrWhiteSpace (parse [k]))
									continue;

								results.Append ($"{parse [k]}");
							    }
							else
							    {
								// Fields that already end in " ." or ":" are copied unchanged; all
								// others get a mode suffix. In the plain mode, "Balance Exercise
								// 1; Stand.; Stop." becomes "Balance Exercise 1 . ; Stand. . ;
								// Stop. .". In rounds mode with 3 rounds, the first pass writes
								// "Stand. ; [R] Round 1 of 3 .". In holds mode, Counts ", 3, 2, 1"
								// gives "Stand., 3, 2, 1.".
								if (!parse [k].EndsWith (" .") && !parse [k].EndsWith(":"))
								    {
									if (bRounds)
										results.Append ($"{parse [k]} ; [R] Round {j + 1} of {maximum} .");
									else
									if (bSteps)
										results.Append ($"{parse [k]} ; [S] Step {j + 1} of {maximum} .");
									else
									if (bHolds)
										results.Append ($"{parse [k]} {groupData.Counts}.");
									else
									if (bDuration)
										results.Append ($"{parse [k]} ; [D] {groupData.Duration} .");
									else
										results.Append ($"{parse [k]} .");
								    }
								else
									results.Append ($"{parse [k]}");
							    }
						    }
					    }
				    }
			    }

			if (bCustom)
				popupCustomExercise.IsOpen = false;

			exerciseEditWindow.Text = results.ToString ();

			popupExerciseOptions.IsOpen = false;
			popupExerciseFiles.IsOpen = false;

			// EditNewExercise always returns true, so the clean-up and creation steps below always
			// run.
			if (!await EditNewExercise (bCreateCustomExercise))
				return;

			customTitle.Text = "";
			customName.Text = "";
			customInstructions.Text = "";
			customExercises.Text = "";

			// ExerciseClose runs before CreateExercises, and ExerciseReset comes last so that the
			// new list starts at its first item.
			await ExerciseClose ();
			await CreateExercises ();
			await ExerciseReset ();

			appExerciseEdit.IsEnabled = true;
			appExerciseEdit.Background = Resources ["PhysicalTherapyInputControlBrush"] as SolidColorBrush;
		    }

		/// <summary>
		/// Re-checks the custom form on every keystroke, so the okay button tracks the required
		/// fields.
		/// </summary>
		private void Exercise_CustomChanged(object sender, TextChangedEventArgs e)
		    {
			IsCustomGroupDataOkay ();
		    }

		/// <summary>
		/// The popup stays open while the data is invalid. Closing it releases the polling loop in
		/// GetGroupData.
		/// </summary>
		private void Exercise_GroupDataOkay(object sender, TappedRoutedEventArgs e)
		    {
			CheckGroupData ();
			popupGroupData.IsOpen = !groupData.Okay;
		    }

		/// <summary>
		/// Closes the custom popup only when the required fields are filled. groupData.Okay was
		/// already set to true by GetCustomExercise, so this path counts as acceptance.
		/// </summary>
		private void Exercise_CustomOkay(object sender, TappedRoutedEventArgs e)
		    {
			popupCustomExercise.IsOpen = ! IsCustomGroupDataOkay ();
		    }

		/// <summary>
		/// Okay is cleared before closing, so the waiting GetCustomExercise returns false.
		/// </summary>
		private void Exercise_CustomClose(object sender, TappedRoutedEventArgs e)
		    {
			groupData.Okay = false;
			popupCustomExercise.IsOpen = false;
		    }

		/// <summary>
		/// Disables and grays the button first, then enables it only when the title, name and
		/// exercises are all non-blank. Instructions are optional.
		/// </summary>
		private bool IsCustomGroupDataOkay()
		    {
			bnCustomOkay.IsEnabled = false;
			bnCustomOkay.Background = brushLightGray;

			if (string.IsNullOrWhiteSpace (customTitle.Text))
				return false;

			if (string.IsNullOrWhiteSpace (customName.Text))
				return false;

			if (string.IsNullOrWhiteSpace (customExercises.Text))
				return false;

			bnCustomOkay.Background = brushLightGreen;
			bnCustomOkay.IsEnabled = true;
			return true;
		    }

		/// <summary>
		/// Only the count kinds switched on by their Is flags are checked, and each must be
		/// nonzero. For example, IsRounds with Rounds 0 leaves the button gray and Okay false.
		/// Kinds that are switched off are ignored even when they are zero.
		/// </summary>
		private void CheckGroupData()
		    {
			bnGroupOkay.IsEnabled = false;
			bnGroupOkay.Background = brushLightGray;

			if (groupData.IsDuration && groupData.Duration == 0)
			    {
				groupData.Okay = false;
				return;
			    }

			if (groupData.IsRounds && groupData.Rounds == 0)
			    {
				groupData.Okay = false;
				return;
			    }

			if (groupData.IsSteps && groupData.Steps == 0)
			    {
				groupData.Okay = false;
				return;
			    }

			if (groupData.IsHolds && groupData.Holds == 0)
			    {
				groupData.Okay = false;
				return;
			    }

			bnGroupOkay.Background = brushLightGreen;
			bnGroupOkay.IsEnabled = true;

			groupData.Okay = true;
			}

		/// <summary>
		/// Cancelling clears Okay before closing, so the waiting GetGroupData reports failure.
		/// </summary>
		private void Exercise_GroupDataClose(object sender, TappedRoutedEventArgs e)
		    {
			groupData.Okay = false;
			popupGroupData.IsOpen = false;
			}

		/// <summary>
		/// The selected combo item is unboxed straight to int, so the combo items must be int
		/// values.
		/// </summary>
		private void Exercise_DurationChanged(object sender, SelectionChangedEventArgs e)
		    {
			groupData.Duration = (int) cbDuration.SelectedItem;
			CheckGroupData ();
			}

		private void Exercise_RoundsChanged(object sender, SelectionChangedEventArgs e)
		    {
			groupData.Rounds = (int) cbRounds.SelectedItem;
			CheckGroupData ();
		    }

		private void Exercise_StepsChanged(object sender, SelectionChangedEventArgs e)
		    {
			groupData.Steps = (int) cbSteps.SelectedItem;
			CheckGroupData ();
		    }

		private void Exercise_HoldsChanged(object sender, SelectionChangedEventArgs e)
		    {
			groupData.Holds = (int) cbHolds.SelectedItem;
			CheckGroupData ();
		    }

		/// <summary>
		/// Hides the create popup and sets which counts apply: rounds and duration by default. It
		/// enables the matching controls and validates, then polls the group data popup every 100
		/// ms until a handler closes it. On success, Holds 2 to 5 gives a countdown suffix, so
		/// Holds 3 gives ", 3, 2, 1". Holds 1 and other values give an empty suffix. The create
		/// popup reopens when the dialog was cancelled.
		/// </summary>
		private async Task<bool> GetGroupData(bool IsRounds = true, bool IsSteps = false, bool IsHolds = false, bool IsDuration = true)
		{
				popupCreateExercises.IsOpen = false;
				await Task.Delay (20);

				groupData.Okay = false;

				groupData.IsDuration = IsDuration;
				groupData.IsRounds = IsRounds;
				groupData.IsSteps = IsSteps;
				groupData.IsHolds = IsHolds;

				groupDuration.IsEnabled = IsDuration;
				groupRounds.IsEnabled = IsRounds;
				groupSteps.IsEnabled = IsSteps;
				groupHolds.IsEnabled = IsHolds;

				CheckGroupData ();

				popupGroupData.IsOpen = true;
				while (popupGroupData.IsOpen) await Task.Delay (100);

				if (groupData.Okay)
			    {
					// Counts is derived from Holds even when IsHolds is false.
					if (groupData.Holds == 1)
						groupData.Counts = "";
					else
					if (groupData.Holds == 2)
						groupData.Counts = ", 2, 1";
					else
					if (groupData.Holds == 3)
						groupData.Counts = ", 3, 2, 1";
					else
					if (groupData.Holds == 4)
						groupData.Counts = ", 4, 3, 2, 1";
					else
					if (groupData.Holds == 5)
						groupData.Counts = ", 5, 4, 3, 2, 1";
					else
						groupData.Counts = "";
			    }

				popupCreateExercises.IsOpen = ! groupData.Okay;
				return groupData.Okay;
		}
		// Edit the created exercise text as a new, unnamed exercise
		private async Task<bool> EditNewExercise(bool bCustomExercise)
		    {
			exercise.New ();
			// The editor text is copied into the exercise before EditExercise loads it.
			exercise.Text = exerciseEditWindow.Text;
			await EditExercise ();

			if (bCustomExercise)
				exerciseWindowStatus.Text = "Edit new custom exercise . . .";
			return true;
		    }

		/// <summary>
		/// Clears groupData, shows the custom popup under the given heading and polls until it
		/// closes. Okay starts true, so only the close handler, which sets it false, cancels. The
		/// three text boxes are then split into line lists without blank lines: "Stand\r\n\r\nSit"
		/// gives ["Stand", "Sit"]. The method fails when the title or name is blank or there are no
		/// exercise lines, and on success copies the title into groupName.
		/// </summary>
		private async Task<bool> GetCustomExercise(string heading)
		    {
			groupData.Name = "";
			groupData.Title = "";
			groupData.Exercises.Clear ();
			groupData.Instructions.Clear ();
			groupData.StartInstructions.Clear ();
			groupData.Okay = true;

			groupHeading.Text = heading;

			popupCustomExercise.IsOpen = true;
			while (popupCustomExercise.IsOpen) await Task.Delay (100);
			if (! groupData.Okay)
				return false;

			groupData.Title = customTitle.Text.Trim();
			groupData.Name = customName.Text.Trim();

			// Replacing "\r\n" with "\r" makes both forms end a line. A bare "\n" does not split,
			// and only the text as a whole is trimmed, not each line.
			var instructionsString = customInstructions.Text.Trim ().Replace ("\r\n", "\r");
			string instructionString = "";
			foreach (var c in instructionsString)
			    {
				if (c == '\r')
				    {
					if (!string.IsNullOrWhiteSpace (instructionString))
						groupData.Instructions.Add (instructionString);
					instructionString = "";
				    }
				else
					instructionString += c.ToString ();
			    }

			// Keeps the last line, which has no line break after it.
			if (!string.IsNullOrWhiteSpace (instructionString))
				groupData.Instructions.Add (instructionString);

			var startInstructionsString = customStartInstructions.Text.Trim ().Replace ("\r\n", "\r");
			instructionString = "";
			foreach (var c in startInstructionsString)
			    {
				if (c == '\r')
				    {
					if (!string.IsNullOrWhiteSpace (instructionString))
						groupData.StartInstructions.Add (instructionString);
					instructionString = "";
				    }
				else
					instructionString += c.ToString ();
			    }

			if (!string.IsNullOrWhiteSpace (instructionString))
				groupData.StartInstructions.Add (instructionString);

			var exercisesString = customExercises.Text.Trim ().Replace ("\r\n", "\r");
			instructionString = "";
			foreach (var c in exercisesString)
			    {
				if (c == '\r')
				    {
					if (!string.IsNullOrWhiteSpace (instructionString))
						groupData.Exercises.Add (instructionString);
					instructionString = "";
				    }
				else
					instructionString += c.ToString ();
			    }

			if (!string.IsNullOrWhiteSpace (instructionString))
				groupData.Exercises.Add (instructionString);

			if (string.IsNullOrWhiteSpace (groupData.Title))
				return false;

			if (string.IsNullOrWhiteSpace (groupData.Name))
				return false;

			if (groupData.Exercises.Count == 0)
				return false;

			groupName.Text = customTitle.Text.Trim ();
			return true;
		    }

		/// <summary>
		/// Enables the create button when any group box is checked, green when enabled and gray
		/// otherwise.
		/// </summary>
		private void Exercise_GroupChecked(object sender, RoutedEventArgs e)
		    {
			if (xbGroupB1.IsChecked.Value ||
			    xbGroupB2.IsChecked.Value ||
			    xbGroupB3.IsChecked.Value ||
			    xbGroupB4.IsChecked.Value ||
			    xbGroupB5.IsChecked.Value ||
			    xbGroupB6.IsChecked.Value ||
			    xbGroupB7.IsChecked.Value ||
			    xbGroupS7.IsChecked.Value ||
			    xbGroupS8.IsChecked.Value ||
			    xbGroupS9.IsChecked.Value ||
			    xbGroupS10.IsChecked.Value ||
			    xbGroupS11.IsChecked.Value ||
			    xbGroupS12.IsChecked.Value ||
			    xbGroupS13.IsChecked.Value ||
			    xbGroupS14.IsChecked.Value ||
			    xbGroupS15.IsChecked.Value ||
			    xbGroupS16.IsChecked.Value)

				bnCreateExercise.IsEnabled = true;
			else
				bnCreateExercise.IsEnabled = false;

			if (bnCreateExercise.IsEnabled)
				bnCreateExercise.Background = brushLightGreen;
			else
				bnCreateExercise.Background = brushLightGray;
		    }

		/// <summary>
		/// Each call flips toggleBalance and applies it to boxes B1 through B6 only, so B7 keeps
		/// its own state.
		/// </summary>
		private void Exercises_ToggleBalances(object sender, RoutedEventArgs e)
		{
					toggleBalance = !toggleBalance;

					xbGroupB1.IsChecked = toggleBalance;
					xbGroupB2.IsChecked = toggleBalance;
					xbGroupB3.IsChecked = toggleBalance;
					xbGroupB4.IsChecked = toggleBalance;
					xbGroupB5.IsChecked = toggleBalance;
					xbGroupB6.IsChecked = toggleBalance;
			    
		}
		/// <summary>
		/// Flips toggleStrength and applies it to S7 through S15. The custom box S16 is left alone.
		/// </summary>
		private void Exercises_ToggleStrengthening(object sender, RoutedEventArgs e)
		    {
		    toggleStrength = ! toggleStrength;

				xbGroupS7.IsChecked = toggleStrength;
				xbGroupS8.IsChecked = toggleStrength;
				xbGroupS9.IsChecked = toggleStrength;
				xbGroupS10.IsChecked = toggleStrength;
				xbGroupS11.IsChecked = toggleStrength;
				xbGroupS12.IsChecked = toggleStrength;
				xbGroupS13.IsChecked = toggleStrength;
				xbGroupS14.IsChecked = toggleStrength;
				xbGroupS15.IsChecked = toggleStrength;
			    
		    }

		/// <summary>
		/// Ignores selections that are empty or only whitespace. The selected text goes to the
		/// clipboard, is then removed, and the caret is put back at the old selection start. The
		/// exercise is marked modified.
		/// </summary>
		private void Exercise_EditCut(object sender, TappedRoutedEventArgs e)
		    {
			if (string.IsNullOrWhiteSpace (exerciseEditWindow.SelectedText))
				return;

			int iSelectionStart = exerciseEditWindow.SelectionStart;

			var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage ();
			dataPackage.SetText (exerciseEditWindow.SelectedText);

			Windows.ApplicationModel.DataTransfer.Clipboard.SetContent (dataPackage);

			exerciseEditWindow.SelectedText = "";
			exerciseEditWindow.SelectionLength = 0;
			exerciseEditWindow.SelectionStart = iSelectionStart;

			exercise.IsModified = true;
		    }
	    }
    }
