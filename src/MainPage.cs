/*
 * Rewrites every text file under a folder tree as UTF-8, and reacts to the end of a continuous
 * speech recognition session. ConvertToUTF8 first handles the files in a folder, then calls itself
 * on each subfolder, showing progress in the given TextBlock. It stops at the first failure, shows
 * a message and returns false; true means the whole tree was processed.
 */
using Microsoft.AppCenter.Analytics;
using Windows.ApplicationModel.Resources;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Globalization;
using Windows.Graphics.Display;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.ViewManagement;
using Windows.Media.SpeechRecognition;
using Windows.Media.SpeechSynthesis;

namespace PhysicalTherapyExercises
{
    /// <summary>
    /// Main page of the application.
    /// </summary>
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// The Completed event is not raised on the UI thread, so the handler moves its work onto
        /// the page dispatcher before touching page state.
        /// </summary>
        private async void continuousRecognitionSession_Completed(SpeechContinuousRecognitionSession sender, SpeechContinuousRecognitionCompletedEventArgs args)
        {
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // Only a user cancel clears the flag; any other completion status leaves
                // bDoNotStartRecognizer unchanged.
                if (args.Status == SpeechRecognitionResultStatus.UserCanceled)
                {
                    this.bDoNotStartRecognizer = false;
                }
                return;
            });
        }

        /// <summary>
        /// Convert all excercises to UTF-8 text.
        /// Useful to edit contained files from Windows.
        /// </summary>
        /// <returns>async task</returns>
        private async Task<bool> ConvertToUTF8(StorageFolder folder,TextBlock exerciseWindowStatus)
        {
            try
            {
                foreach (var file in await folder.GetFilesAsync())
                {
                    exerciseWindowStatus.Text = "Converting: " + file.DisplayName;
                    // The short await yields so the UI thread can draw the new status text before
                    // the next read.
                    await Task.Delay(20);
                    string txt;
                    try
                    {
                        // A file that already decodes as UTF-8 is left untouched; only files whose
                        // UTF-8 read throws go on to the ANSI read and rewrite below.
                        txt = await FileIO.ReadTextAsync(file, Windows.Storage.Streams.UnicodeEncoding.Utf8);
                    }
                    catch
                    {
                        try
                        {
                            txt = await ClassExercise.ReadBytesANSI(file);
                        }
                        catch (Exception x)
                        {
                            await ClassMessage.Show(
                                "Could not convert the file",
                                string.Format("File '{0}': {1}", file.DisplayName, x.Message));
                            // A read failure returns without calling ExerciseClose, unlike the
                            // save failure below.
                            return false;
                        }
                        try
                        {
                            await FileIO.WriteTextAsync(file, txt, Windows.Storage.Streams.UnicodeEncoding.Utf8);
                        }
                        catch (Exception x)
                        {
                            await ClassMessage.Show(
                                "Could not save the file", 
                                string.Format("File '{0}': {1}", file.DisplayName, x.Message));
                            await ExerciseClose();
                            return false;
                        }
                        continue;
                    }
                }
                // Subfolders are handled depth-first after the files, and a false from any nested
                // call stops the remaining folders at every level.
                foreach (var sf in await folder.GetFoldersAsync())
                {
                    if (await this.ConvertToUTF8(sf, exerciseWindowStatus) == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                // Errors from listing files or folders end up here; the message is shown and false
                // is returned.
                await ClassMessage.Show("ConvertToUTF8 failed", exc.Message);
            }
            return false;
        }
    }
}
