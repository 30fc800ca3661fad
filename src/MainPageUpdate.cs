/*
 * Replaces the installed exercise files: it deletes every file under the exercises folder,
 * installs a new set into the documents folder, and records the new sequence file, last-opened
 * exercise and update marker in the app settings. Deletion must succeed before installing starts;
 * if it fails, the app exits.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage 
    {
        /// <summary>
        /// The walk is depth-first: each subfolder is handled before this folder's own files. Only
        /// files are deleted, so the folder tree remains.
        /// </summary>
        private async Task DeleteAllExercises(StorageFolder folder)
        {
            // Navigate all folders and files

            try
            {
                IReadOnlyList<StorageFolder> folders = await folder.GetFoldersAsync();

                foreach (StorageFolder childFolder in folders)
                    await DeleteAllExercises(childFolder);

                IReadOnlyList<StorageFile> files = await folder.GetFilesAsync();

                foreach (StorageFile childFile in files)
                    await childFile.DeleteAsync();
            }
            catch (Exception ex)
            {
              // Each level adds its own folder name, so a failure two levels down reads like
              // "DeleteAllExercises Exercises:\r\nDeleteAllExercises Installed:\r\n..." with the
              // innermost message last.
              throw new Exception("DeleteAllExercises " + folder.Name + ":\r\n" + ex.Message);
            }
        }
   
        /// <summary>
        /// If deletion fails, the user is told and the app exits. If installation fails, only a
        /// message is shown and the settings below stay unchanged.
        /// </summary>
        private async Task InstallExercises()
        {
            // Install the exercises in the AppFolder

            try
            {
                exerciseWindowStatus.Text = "Deleting the old exercises . . .";
                await DeleteAllExercises(exercisesFolder);
            }

            catch (Exception ex)
            {
                exerciseWindowStatus.Text = "Could not delete the old exercises.";
                await ClassMessage.Show("Could not delete the old exercises", ex.Message + "\r\n\r\n" +
                    "Please manually delete the \"Exercises\"folder and then restart the program.\r\n\r\n" +
                    "The program will exit now.");
                // Exit is requested only after the user has dismissed the message.
                Application.Current.Exit();

                return;
            }

            try
            {
                exerciseWindowStatus.Text = "Installing the new exercises . . .";

                await ClassCharacterVoices.InstallExercises(docFolder);

                exerciseWindowStatus.Text = "Installed the new exercises.";

                // Set the new sequence file
                string sequencerFile = string.Format("{0}\\Exercises\\My exercise routine.sequence", docFolder.Path);
                // Both saved paths are built from docFolder.Path, so they point into the newly
                // installed Exercises folder.
                Settings.Values["exerciseSequencerFile"] = sequencerFile;

                // Set the new prior exercise
                string priorExercise = string.Format("{0}\\Exercises\\Installed\\e99 My complete routine.exercise", docFolder.Path);
                Settings.Values["priorOpenedExercise"] = priorExercise;

                // The update marker is written only after this message is dismissed, so a failure
                // before this point leaves the marker unset.
                await ClassMessage.Show("Physical Therapy Exercises Update", "The new exercise files are installed.");

                // Indicate the update installed
                Settings.Values["UpdateExercises-2.2.1.0"] = "The exercises are updated.";

                // Switch the exercises to the 'regular' exercise package
                xbUseCustomExercises.IsChecked = false;
                exerciseWindowStatus.Text = "";
            }

            catch (Exception ex)
            {
                // The status text is cleared before the install error is shown.
                exerciseWindowStatus.Text = "";
                await ClassMessage.Show("Could not install the 'Exercises'", ex.Message);
            }

            return;
        }

        private void App_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
