using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace PhysicalTherapyExercises {
    public sealed partial class MainPage : Windows.UI.Xaml.Controls.Page
    {
        /// <summary>
        /// Asks for a target .exercise file and writes the edit-window text to it. Empty or
        /// whitespace-only text is refused before the picker opens, and cancelling the picker
        /// returns without a message.
        /// </summary>
        private async Task ExerciseSaveAs()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(exerciseEditWindow.Text))
                {
                    await ClassMessage.Show("Could not save the exercise", "The exercise text is empty.");
                    return;
                }

                // Create a file picker
                FileSavePicker savePicker = new()
                {
                    SuggestedStartLocation = PickerLocationId.ComputerFolder,
                    // Default file name if the user does not type one in or select a file to replace
                    SuggestedFileName = "New file",
                    // Button text
                    CommitButtonText = "Specify the file name"
                };

                // Dropdown of file types the user can save the file as
                savePicker.FileTypeChoices.Add("Exercises", new List<string>() { ".exercise" });

                StorageFile exeFile;
                try
                {
                    // Show the file picker.
                    exeFile = await savePicker.PickSaveFileAsync();
                }
                catch (Exception ex)
                {
                    await ClassMessage.Show("Could not pick the save file", "ExerciseSaveAs: " + ex.Message);
                    return;
                }

                // When the picker is cancelled, the chosen file is null
                if (exeFile is null)
                    return;

                // Save
                try
                {
                    // Only the trimmed text is written, so leading and trailing blank lines are
                    // not saved.
                    await exercise.SaveAs(exeFile, exerciseEditWindow.Text.Trim());
                }
                catch (Exception ex)
                {
                    await ClassMessage.Show("Could not save the exercise [SaveAs]", $"Exercise: {exeFile.DisplayName}\r\n{ex.Message}");
                    return;
                }

                // Reached only after a successful write; returns the New button to its idle look.
                exerciseNew.Content = "New";
                exerciseNew.Background = brushLightGray;
            }
            catch (Exception ex)
            {
                // Reports failures from outside the inner try blocks, such as building the picker.
                await ClassMessage.Show("Could not save the exercise [SaveAs]", ex.Message);
            }
        }
    }
}
