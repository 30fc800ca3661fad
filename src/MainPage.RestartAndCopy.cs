using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Asks Windows to restart the app. If the restart is refused for one of the listed
        /// reasons, or the request throws, the user is told why and the program exits instead of
        /// staying open.
        /// </summary>
        async Task onClickRestartProgram(object sender, RoutedEventArgs e)
        {
            try
            {
                // Call directly into Windows for restart.
                //
                // This does not give any feedback BEFORE shutdown.

                var reason = await CoreApplication.RequestRestartAsync("");

                // A successful restart never returns here. Only these three failure reasons show
                // the message and exit; any other returned value falls through with the program
                // still running.
                if (reason == Windows.ApplicationModel.Core.AppRestartFailureReason.RestartPending ||
                    reason == Windows.ApplicationModel.Core.AppRestartFailureReason.NotInForeground ||
                    reason == Windows.ApplicationModel.Core.AppRestartFailureReason.Other)
                {
                    await ClassMessage.Show("Could not restart the program",
                        "Reason: " + reason.ToString());

                    Application.Current.Exit();
                }
            }
            catch (Exception error)
            {
                await ClassMessage.Show("Could not restart the program", error.Message);
                Application.Current.Exit();
            }
        }

        /// <summary>
        /// Copies every file, then every subfolder, from srcFolder into dstFolder, recursing into
        /// each level. Returns false at the first file that fails to copy, after showing which one.
        /// Returns true only when the whole tree is copied.
        /// </summary>
        async Task<bool> CopyFoldersAndFiles(string title, StorageFolder srcFolder, StorageFolder dstFolder)
        {
            try
            {
                //Must await, because copy files is called in loop
                await Task.Delay(0);

                ClassExercise exerciseObject = new ClassExercise();

                // Set the folder path to the selected folder
                exerciseWindowStatus.Text = title + srcFolder.DisplayName;

                // Get all the names of the target folder's files
                // Copy them to the selected folder
                foreach (StorageFile file in await srcFolder.GetFilesAsync())
                {
                    try
                    {
                        // Overwrite the src to dst storage folder
                        StorageFile dstFile = await dstFolder.CreateFileAsync(file.Name, CreationCollisionOption.ReplaceExisting);
                        // The content goes through ClassExercise as text rather than as a raw file
                        // copy.
                        string fileText = await ClassExercise.ReadBytes(file);
                        await exerciseObject.WriteBytes(dstFile, fileText);
                    }
                    catch (Exception e)
                    {
                        await ClassMessage.Show("Could not copy the exercise file",
                                $"From:\r\n{file.Path}\r\n\r\n" +
                                $"To:\r\n{dstFolder.Path}\\{file.Name}\r\n\r\n" +
                            e.Message);
                        // A false here also ends every caller up the recursion, without further
                        // messages.
                        return false;
                    }
                }

                // Get all the names of the target folder's folders
                foreach (StorageFolder folder in await srcFolder.GetFoldersAsync())
                {
                    // OpenIfExists merges into an existing subfolder. Files already there survive
                    // unless a source file has the same name.
                    StorageFolder dstSubfolder = await dstFolder.CreateFolderAsync(folder.Name, CreationCollisionOption.OpenIfExists);
                    // Make a recursive call to CopyFolder method to copy the subfolder along with its files and subfolders to the Destination folder
                    if (!await this.CopyFoldersAndFiles(title, folder, dstSubfolder))
                    {
                        return false;
                    }
                }

                exerciseObject = null;
            }
            catch (Exception e)
            {
                // A failure deep in the tree gains one "CopyFolderAndFiles:" prefix for each
                // recursion level it passes back through.
                throw new Exception($"CopyFolderAndFiles:\r\n{e.Message}");
            }

            return true;
        }
    }
}
