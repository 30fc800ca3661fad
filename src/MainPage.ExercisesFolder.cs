/*
 * Points the page at either the custom or the installed exercise set, both found under an
 * "Exercises" folder inside docFolder. Each path looks up its subfolder, stores the choice in
 * Settings and the xbUseCustomExercises check box, and replaces the top app bar content with a
 * tappable label. A failed custom lookup falls back to the installed set, while a failed installed
 * lookup only shows a message and changes nothing.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Data.Json;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Values are numbered in declaration order from zero, so inserting or reordering a member
        /// changes the number of every member after it.
        /// </summary>
        private enum COMMAND
        {
            Commands = 0,
            Hello, ResetExercise,
            OpenExercise, CloseExercise, 
            OpenSequencer, CloseSequencer,
            EnableSequencer, DisableSequencer,
            FirstExercise, LastExercise, PriorExercise, NextExercise,
            FirstGroup, LastGroup, PriorGroup, NextGroup, RepeatGroup,
            Start, Stop, ExitProgram, None
        }

        private async Task UseCustomExercises()
        {
            StorageFolder exercisesFolder = null;

            try { exercisesFolder = await docFolder.GetFolderAsync("Exercises"); }
            catch (Exception ex) { await ClassMessage.Show("Could not access the 'Exercises' folder", ex.Message); return; }

            // A missing "Custom" subfolder is the expected failure here, so it leads to the
            // installed fallback instead of a plain return.
            try { exercisesFolder = await exercisesFolder.GetFolderAsync("Custom"); }
            catch (Exception ex) 
            {
                // The fallback runs before the message so the page already shows the installed
                // set, and then the stored choice is forced back to false.
                await UseInstalledExercises();
                Settings.Values["xbUseCustomExercises"] = xbUseCustomExercises.IsChecked = false;

                await ClassMessage.Show("Could not access the 'Custom'' exercises folder", "Refer to the 'how to create custom exercises' help topic.\r\n\r\n" + ex.Message);

                return;
            }

            // This catches a lookup that returns no folder without throwing, and it takes the same
            // fallback as the exception path.
            if (exercisesFolder == null)
            {
                await UseInstalledExercises();

                Settings.Values["xbUseCustomExercises"] = xbUseCustomExercises.IsChecked = false;

                await ClassMessage.Show("Could not access the 'Custom exercises' folder", "Refer to the help topic: 'how to create custom exercises'.");
            }

            else
            {
                // The chained assignment gives the check box and the stored setting the same
                // value.
                Settings.Values["xbUseCustomExercises"] = xbUseCustomExercises.IsChecked = true;

                // A new label and Border are built on every call, and the light yellow background
                // tells it apart from the installed label.
                TextBlock tbSetting = new TextBlock() { Text = " Custom Exercises", Width = 120 };

                tbSetting.Tapped += UseCustomExercises_Tapped;
                TopAppBar.Content = new Border() { Child = tbSetting, BorderBrush = brushBlack, Background = brushLightYellow, Margin = new Thickness(2, 4, 2, 0), BorderThickness = new Thickness(1, 1, 1, 1) };
            }
        }

        /// <summary>
        /// Unlike the custom path, this has no fallback, so on any failure the setting and the app
        /// bar keep their current state.
        /// </summary>
        private async Task UseInstalledExercises()
        {
            StorageFolder exercisesFolder = null;
            StorageFolder installedFolder = null;

            try { exercisesFolder = await docFolder.GetFolderAsync("Exercises"); }
            catch (Exception ex) { await ClassMessage.Show("Could not access the 'Exercises' folder", ex.Message); return; }

            try { installedFolder = await exercisesFolder.GetFolderAsync("Installed"); }
            catch (Exception ex) { await ClassMessage.Show("Could not access the 'Installed' exercises folder", ex.Message); return; }

            if (installedFolder == null)
            {
                await ClassMessage.Show("Could not access the 'Exercises' folder", "The folder is undefined.");
            }

            else
            {
                Settings.Values["xbUseCustomExercises"] = xbUseCustomExercises.IsChecked = false;

                TextBlock tbSetting = new TextBlock() { Text = " Installed Exercises", Width = 125 };

                tbSetting.Tapped += UseInstalledExercises_Tapped;
                // The light green background marks the installed set.
                TopAppBar.Content = new Border() { Child = tbSetting, BorderBrush = brushBlack, Background = brushLightGreen, Margin = new Thickness(2, 4, 2, 0), BorderThickness = new Thickness(1, 1, 1, 1) };
            }
        }
    }
}
