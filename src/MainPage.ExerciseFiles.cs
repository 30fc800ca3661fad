using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Provider;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.StartScreen;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;

namespace PhysicalTherapyExercises
{
	public sealed partial class MainPage : Page
	{
		#region Exercise Delete
		/// <summary>
		/// Deletes one or more exercise files.
		/// </summary>
		async void ExerciseDelete()
		{
			//Set the exercise delete prompt popup to not visible.
			popupExerciseFiles.IsOpen = false;
			//Create a file picker
			FileOpenPicker p = new FileOpenPicker
			{
				SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
				CommitButtonText = "Select the exercise files",
				ViewMode = PickerViewMode.List
			};
			p.FileTypeFilter.Add(".exercise");

			IReadOnlyList<StorageFile> files;
			// A picker failure is reported and ends the delete without closing the current
			// exercise.
			try { files = await p.PickMultipleFilesAsync(); }
			catch (Exception e)
			{
				await ClassMessage.Show("The program's exercise file picker failed", e.Message);
				return;
			}
			// Cancelling the picker gives no files, and then nothing is asked, closed or deleted.
			if ((files != null) && (files.Count != 0))
			{
				if (files.Count == 1)
				{
					// Declining returns before the current exercise is closed.
					if (!await ClassMessage.ShowYesNo("Delete exercise file", "Do you want to delete the selected file now?")) return;
				}
				else if (!await ClassMessage.ShowYesNo("Delete exercise files", $"Do you want to delete the {files.Count} selected files now?")) return;
				// Runs only after the user confirms and before any file is removed, so the current
				// exercise is closed even when it is one of the picked files.
				await ExerciseClose();

				try
				{
					foreach (var file in files)
					{
						try { await file.DeleteAsync(); }
						catch (Exception e)
						{
							await ClassMessage.Show("Could not delete the file", $"{file.DisplayName} - {e.Message}");
							// Stops at the first file that cannot be deleted, so the files after
							// it stay in place and the status text below keeps its old value.
							return;
						}
					}
				}
				catch (Exception e) { throw new Exception($"ExerciseDelete:\r\n{e.Message}"); }

				// Reached only when every picked file was deleted without error.
				exerciseWindowStatus.Text = "Select an exercise . . .";
			}
		}
		#endregion
		#region Exercise Edit Window Paste
		/// <summary>
		/// Pastes text from the clipboard into the exercise edit window.
		/// </summary>
		async void ExerciseEditWindowPaste()
		{
			//Get the text from the clipboard
			string clipboardText = await Clipboard.GetContent().GetTextAsync();
			//Get the current start position
			int start = exerciseEditWindow.SelectionStart;
			//Paste the clipboard text
			if (exerciseEditWindow.SelectionLength == 0) exerciseEditWindow.Text = exerciseEditWindow.Text.Insert(start, clipboardText);
			else exerciseEditWindow.SelectedText = clipboardText;
			//Move the caret to the end of the pasted text
			exerciseEditWindow.SelectionStart = start + clipboardText.Length;
			exerciseEditWindow.SelectionLength = 0;
			//Set the exercise state to changed
			exercise.IsModified = true;
		}
		#endregion
		#region Install Exercises
		/// <summary>
		/// Installs a copy of the Exercises folder in the storage directory for the current user.
		/// </summary>
		async void InstallCurrentExercises()
		{
			//Present a confirm message
			ContentDialog dialog = new ContentDialog()
			{
				Title = "Install the deployed 'Exercises' folder",
				Content = "Select 'Yes' to replace the existing 'Exercises' folder with the application's currently release 'Exercises' folder.\r\n\r\nSelect 'No' to cancel this option.\r\n\r\nDo you want to install the exercises now?",
				PrimaryButtonText = "Yes",
				CloseButtonText = "No"
			};
			// With no secondary button, anything other than None means 'Yes'; 'No' or dismissing
			// the dialog returns None and nothing is changed.
			if (await dialog.ShowAsync() != ContentDialogResult.None)
			{
				//Set the popups to not visible
				popupExerciseSequencer.IsOpen = false;
				popupExerciseFiles.IsOpen = false;
				//Save and close the current exercise
				await ExerciseClose();
				//Install the exercises
				await InstallExercises();
				//Update the status panel
				appStatus.Visibility = Visibility.Collapsed;
				appStatusBlock.Text = "";
			}
		}
		#endregion
		#region Exercise Open
		/// <summary>
		/// Opens an exercise or exercise sequencer from file.
		/// </summary>
		async Task ShowExerciseFiles()
		{
			//Set the exercise delete prompt popup to not visible.
			popupExerciseFiles.IsOpen = false;
			//Create a file picker
			FileOpenPicker p = new FileOpenPicker
			{
				SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
				CommitButtonText = "Select the exercise file",
				ViewMode = PickerViewMode.List
			};
			p.FileTypeFilter.Add(".exercise");

			StorageFile file;
			try { file = await p.PickSingleFileAsync(); }
			catch (Exception e)
			{
				await ClassMessage.Show("The program's exercise file picker failed", e.Message);
				return;
			}

			// A cancelled picker returns null, which leaves the current exercise and the sequencer
			// setting untouched.
			if (file != null)
			{

				#region <<<<<<<<<<<<<<<<<<<<< open the file >>>>>>>>>>>>>>>>>>>>>>>>
				try
				{
					exerciseWindowStatus.Text = $"Opening: {file.DisplayName}";
					//Briefly delay before opening the file
					await Task.Delay(20);

					//Open the file into the exercise edit window.
					await OpenExercise(file, true, true);

					//Turn off the exercise sequencer start button
					Settings.Values["exerciseSequencerEnabled"] = exerciseSequencerEnabled.IsChecked = false;
				}
				catch (Exception e) { await ClassMessage.Show("Could not open the exercise", $"{file.Path}\r\n{e.Message}"); }
				#endregion

			}
		}

		/// <summary>
		/// Opens more than one exercise sequencer file from file.
		/// </summary>
		async void ExerciseSequencerOpen()
		{
			//Create a file picker
			FileOpenPicker p = new FileOpenPicker
			{
				SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
				CommitButtonText = "Select the exercise files",
				ViewMode = PickerViewMode.List
			};
			p.FileTypeFilter.Add(".exercise");

			try
			{
				IReadOnlyList<StorageFile> files = await p.PickMultipleFilesAsync();
				// A cancelled multi-file picker returns an empty list, so nothing is added or
				// redrawn.
				if (files.Count > 0)
				{
					//Add a sequencer item for each file
					foreach (var file in files)
					{
						ClassExerciseSequencerData data = new ClassExerciseSequencerData(file);
						exerciseSequencerList.Add(data.ExerciseName, data);
					}
					//Initialize the sequencer item indexes
					int count = 0;
					// Renumbers every entry from 1 in dictionary order, including entries added
					// earlier; two existing items plus three picked files end up as 1 to 5.
					foreach (var key in exerciseSequencerList.Dictionary.Keys) exerciseSequencerList.Dictionary[key].Index = ++count;
					//Update the exercise sequencer grid view
					await UpdateSequencerGridView();
				}
			}
			catch (Exception e) { await ClassMessage.Show("The exercise sequencer file picker failed", e.Message); }
		}
		#endregion

	}
}
