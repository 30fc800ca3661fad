/*
 * Runs the main page's whole startup sequence when the page loads. It reports a crash from the
 * previous session, then opens the app's local settings and shows the disclaimer. It wires the
 * help WebView events, initializes speech, offers a one-time voice check and loads the help
 * topics. It then resolves the document folder through a saved most-recently-used token and
 * creates or updates the Exercises folder. Last, it restores saved choices into the page controls,
 * reopens the prior exercise or sequencer and enables the app bars. Each stage has its own
 * try/catch that shows a message or sends the error to App Center Crashes, so one failure does not
 * stop later stages; several paths exit the application instead. The stages share Settings,
 * docFolder, exercisesFolder and exercise, so their order matters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Windows.UI.Xaml.Controls.Page
    {
        /// <summary>
        /// Because this handler is async void, the page keeps pumping UI events while it awaits.
        /// That is why the app bars are disabled early and enabled again only at the end. An
        /// exception that escapes every try/catch here cannot be caught by the caller, so each
        /// stage guards itself.
        /// </summary>
        private async void MainPage_Loaded(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // App Center's HasCrashedInLastSessionAsync is true only when the SDK recorded a crash
            // in the previous session, so the report and permission popup appear just after a
            // crash.
            if (await Microsoft.AppCenter.Crashes.Crashes.HasCrashedInLastSessionAsync())
            {
                try
                {
                    // Get report from crash.
                    Microsoft.AppCenter.Crashes.ErrorReport errorReport = await Microsoft.AppCenter.Crashes.Crashes.GetLastSessionCrashReportAsync();
                    // The report is built by chaining ToString calls on the report and its Device
                    // fields. A null report or field throws a NullReferenceException here, and the
                    // catch below logs and tracks that exception instead of the report.
                    await App.Log
                    (
                        "" +
                        "The crash report follows as:\r\n" +
                        "Started: " + errorReport.AppStartTime.ToString() + "\r\n" +
                        "Crashed: " + errorReport.AppErrorTime.ToString() + "\r\n" +
                        "Device: " + errorReport.Device.ToString() + "\r\n" +
                        " - " + errorReport.Device.AppNamespace.ToString() + "\r\n" +
                        " - " + errorReport.Device.AppVersion.ToString() + "\r\n" +
                        " - " + errorReport.Device.Locale.ToString() + "\r\n" +
                        " - " + errorReport.Device.Model.ToString() + "\r\n" +
                        " - " + errorReport.Device.ScreenSize.ToString() + "\r\n" +
                        " - " + errorReport.Device.OsName.ToString() + "\r\n" +
                        " - " + errorReport.Device.OsBuild.ToString() + "\r\n" +
                        "ID: " + errorReport.Id.ToString() + "\r\n\r\n" +
                        "Stack trace: " + errorReport.StackTrace.ToString() + "\r\n\r\n"
                    );
                }
                catch (Exception exception)
                {
                    // The App Center property key names the call that was being handled, so the
                    // tracked error can be told apart from the ChkPnt-n errors tracked later.
                    await App.Log("App_Loading Crashes.HasCrashedInLastSessionAsync: " + exception.Message);
                    // Send exception to crash report site.
                    Crashes.TrackError(exception, new Dictionary<string, string> { { "HasCrashedInLastSessionAsync", exception.Message } });
                }
                // The permission popup opens whether or not the report was logged, so the user is
                // asked even when reading the report failed.
                popupPermitCrashReport.IsOpen = true;
                // The flag is raised before polling starts. Nothing in this method lowers it, so
                // startup stays here until other code sets App.WaitForPermission to false.
                App.WaitForPermission = true;
                // The loop awaits Task.Delay(100) on each pass, not a blocking wait. This keeps
                // the UI thread free so the popup's buttons can run while startup waits.
                while (App.WaitForPermission)
                {
                    await Task.Delay(100);
                }
            }
            // This marks the first normal checkpoint. Later "ChkPnt-n" entries let the log show
            // how far startup got before a failure.
            await App.Log("App_Loading.");

            // Try setup the application environment.
            try
            {
                // Every later stage reads and writes Settings.Values, so a failure to get
                // LocalSettings ends the app instead of continuing without settings.
                Settings = Windows.Storage.ApplicationData.Current.LocalSettings;
            }
            catch (Exception exception)
            {
                // The message is awaited before Exit, so the user sees the reason before the app
                // closes.
                await ClassMessage.Show
                (
                    "The program could not restore your prior settings",
                    "If a retry fails, you might need to re-install the \"Physical Therapy Exercises\" App.\r\n\r\n" +
                    exception.Message
                );
                await App.Log("App.Exit: Could not find the PTE settings.");
                // Exit is followed by return so that no later stage runs in the closing app.
                Windows.UI.Xaml.Application.Current.Exit();
                return;
            }
            // This null check and the Values check below guard every later Settings.Values lookup;
            // each reports the problem, logs it and exits.
            if (Settings == null)
            {
                await ClassMessage.Show
                (
                    "An unexpected error occurred",
                    "The PTE settings object is null." +
                    "\r\n\r\nPlease try to restart the App. If the problem repeats, please unstall " +
                    "and then restall the App. Uninstalling the program will remove a possibly bad " +
                    "installation file."
                );
                Settings.Values["PhysicalTherapyExercisesFolder"] = null;
                await App.Log("App.Exit: The PTE settings is undefined.");

                Windows.UI.Xaml.Application.Current.Exit();
                return;
            }
            // If the values container is missing, each later key lookup would fail, so the app
            // exits here too.
            if (Settings.Values == null)
            {
                await ClassMessage.Show
                (
                    "An unexpected error occurred",
                    "The PTE settings values are undefined." +
                    "\r\n\r\nPlease try to restart the App. If the problem repeats, please unstall " +
                    "and then restall the App. Uninstalling the program will remove a possibly bad " +
                    "installation file."
                );
                Settings.Values["PhysicalTherapyExercisesFolder"] = null;
                await App.Log("App.Exit: The PTE setting values are undefined.");

                Windows.UI.Xaml.Application.Current.Exit();
                return;
            }
            // Each ChkPnt-n log entry matches the App Center property key used in the next stage's
            // catch, so the log and the crash report point to the same stage.
            await App.Log("ChkPnt-1");

            // The disclaimer appears only while the showDisclaimer setting has no value. Once any
            // value is stored, later launches skip it.
            try
            {
                // Show the disclaimer until the user accepts or rejects it.
                if (Settings.Values["showDisclaimer"] == null)
                {
                    // The popup opens and its text is set before the first await, so the text is
                    // already in place when the popup first renders.
                    popupDisclaimer.IsOpen = true;
                    tbDisclaimer.Text =
                        "The Physycal Therapy Exercises application and sample exercises are made available free of charge in the event the exercises might be useful to someone other than the author.\r\n\r\n" +
                        "If your are a \"Fall Risk\" and to prevent you from falling or incurring some injuring, you must not use this application or sample exercises without the assistance of a physical therapist or responsible person.\r\n\r\n" +
                        "Should you physically advance to not needing an assistant, you should still exercise with caution.\r\n\r\n" +
                        "NO WARRANTIES.\r\n" +
                        "EvleTro Software expressly disclaims any warranty for the SOFTWARE PRODUCT. The SOFTWARE PRODUCT and any related documentation is provided \"as is\" without warranty of any kind, either expressed or implied, including, without limitation, the implied warranties or merchantability, fitness for a particular purpose, or noninfringement. The entire risk arising out of use or performance of the SOFTWARE PRODUCT remains with you.\r\n\r\n" +
                        "NO LIABILITY FOR CONSEQUENTIAL DAMAGES.\r\n" +
                        "To the full extent allowed by law, neither EVLETRO SOFTWARE, nor its retailers are liable for any special,  incidental, punitive, indirect or consequntial damage arising from the possession,  use or malfunction of this software.  The foregoing applies even if any remedy fails of its essential purpose.  Some states / jurisdictions do not allow exclusions or limitations of incidental or consequential damages,  so the above limitations and / or exclusions of liability may not apply to you.";
                    // Startup polls every 100 ms until the popup closes. Closing the popup does
                    // not by itself count as accepting.
                    while (popupDisclaimer.IsOpen)
                    {
                        await Task.Delay(100);
                    }
                    // Acceptance is judged only by whether showDisclaimer got a value while the
                    // popup was open. If it is still null, the disclaimer counts as rejected and
                    // the app exits.
                    if (Settings.Values["showDisclaimer"] == null)
                    {
                        await App.Log("Disclaimer rejected.");
                        Windows.UI.Xaml.Application.Current.Exit();
                        return;
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure in the disclaimer stage is shown and tracked, but startup goes on to
                // the help setup.
                await ClassMessage.Show("App_Loading: An un-expected error occurred[1]", exception.Message);
                // Send exception to crash report site.
                Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-1", exception.Message } });
            }
            await App.Log("ChkPnt-2");

            try
            {
                // The help WebView handlers are attached before GetHelpTopics runs at ChkPnt-6, so
                // navigation and loading events from the help content reach the HelpWebView_*
                // methods.
                Windows.UI.Xaml.Controls.WebView webView = helpWebView;
                webView.UnsafeContentWarningDisplaying += HelpWebView_UnsafeContentWarningDisplaying;
                webView.UnsupportedUriSchemeIdentified += HelpWebView_UnsupportedUriSchemeIdentified;
                webView.UnviewableContentIdentified += HelpWebView_UnviewableContentIdentified;
                webView.NavigationCompleted += HelpWebView_NavigationCompleted;
                webView.NavigationStarting += HelpWebView_NavigationStarting;
                webView.NavigationFailed += HelpWebView_NavigationFailed;
                webView.ContextCanceled += HelpWebView_ContextCanceled;
                webView.ContentLoading += HelpWebView_ContentLoading;
                webView.LoadCompleted += HelpWebView_LoadCompleted;
                webView.SizeChanged += HelpWebView_SizeChanged;
                webView.Unloaded += HelpWebView_Unloaded;
                webView.Loading += HelpWebView_Loading;
                webView.Loaded += HelpWebView_Loaded;
                webView.Tapped += HelpWebView_Tapped;
            }
            catch (Exception exception)
            {
                // A failure while attaching handlers stops the remaining subscriptions in this
                // block, but startup continues without them.
                await ClassMessage.Show("Initialize Help Events", exception.Message);
                // Send exception to crash report site.
                Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-2", exception.Message } });
            }
            await App.Log("ChkPnt-3");
            try
            {
                // The page instance is passed in, and this runs before
                // ClassSpeech.GetInstalledVoices in the voice stage below.
                ClassSpeech.Initialize(this);
            }
            catch (Exception exception)
            {
                // A speech initialization failure is reported but does not stop startup.
                await ClassMessage.Show("Initialize Speech", exception.Message);
                // Send exception to crash report site.
                Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-3", exception.Message } });
            }
            // Perform startup tasks.
            await App.Log("ChkPnt-4");
            try
            {
                // Show start up screen.
                Visibility = Windows.UI.Xaml.Visibility.Visible;
                // Setting the status text and then awaiting a 20 ms delay gives the UI thread a
                // chance to draw the text before the next stage runs. The same pattern repeats
                // before each slow stage below.
                exerciseWindowStatus.Text = "Initializing . . .";
                await Task.Delay(20); // Equivalent of DoEvents()

                // Configuring controls that can present a problem if not setup correctly.
                TopAppBar.IsEnabled = false;
                // Both app bars are disabled and Exit is hidden until the end of this method, so
                // the user cannot use commands against a half-loaded page. They are enabled again
                // after ChkPnt-22.
                BottomAppBar.IsEnabled = false;
                appExit.Visibility = Windows.UI.Xaml.Visibility.Collapsed;

                // Restore then hide the app bar.
                BottomAppBar.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                // The three exercise command buttons are made visible here while the bottom bar
                // itself stays collapsed until startup finishes.
                appExercisesSpeech.Visibility = Windows.UI.Xaml.Visibility.Visible;
                appExercisesCharacters.Visibility = Windows.UI.Xaml.Visibility.Visible;
                appExercisesRecognition.Visibility = Windows.UI.Xaml.Visibility.Visible;
            }
            catch (Exception exception)
            {
                // This stage reuses the "[1]" suffix of the disclaimer stage's title; the App
                // Center key ChkPnt-4 is what tells the two apart.
                await ClassMessage.Show("App_Loading: An un-expected error occurred[1]", exception.Message);
                // Send exception to crash report site.
                Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-4", exception.Message } });
            }
            await App.Log("ChkPnt-5");

            // Update the user interface controls.
            try
            {
                string header = "Installed Voices";
                try
                {
                    // The voice list is filled into installedVoiceListView before the first-run
                    // dialog below uses that same control.
                    exerciseWindowStatus.Text = "Installing the voices . . .";
                    await Task.Delay(20); // Equivalent of DoEvents()

                    // Listing voices has its own try so that a failure is tracked quietly, with no
                    // message, and the voice check below still runs.
                    try
                    {
                        // May fail if user does not have local admin permissions; so, let this program go on.
                        ClassSpeech.GetInstalledVoices(installedVoiceListView);
                    }
                    catch (Exception exception)
                    {
                        // The failure is wrapped in a new Exception with a prefix and tracked
                        // without properties, unlike the other stages.
                        Crashes.TrackError(new Exception("Installing voices: " + exception.Message));
                    }

                    // The check is stored as false as soon as it starts, so the voice dialog
                    // appears only on the first run, even if the user picks Download and the app
                    // exits.
                    if (Settings.Values["checkForNeededVoices"] == null)
                    {
                        Settings.Values["checkForNeededVoices"] = false;
                        // The dialog content stacks the instructions above the installed voice
                        // list inside a light-themed yellow border. That border has a fixed height
                        // of 500 and sits inside a ScrollViewer.
                        Windows.UI.Xaml.Controls.StackPanel listVoices = new Windows.UI.Xaml.Controls.StackPanel();
                        header = "Installed Desktop Voices";
                        string instructions = "In the list below, if you do not see the US English male David; then, you should tap the 'Download' button and" +
                            " obtain the voice from Microsoft. The program has assigned the exercise speaking character 'PT.E' with the David English" +
                            " text-to-speech voice. Optionally,  you can assign any other English voice to the 'PT' character. If you create" +
                            " Spanish voiced exercises, you will need to download a Spanish voice and assign the voice to your 'PT.S' equivalent" +
                            " character.";
                        Windows.UI.Xaml.Controls.TextBlock textBlock = new Windows.UI.Xaml.Controls.TextBlock
                        {
                            Text = instructions,
                            Foreground = this.brushBlack,
                            TextWrapping = Windows.UI.Xaml.TextWrapping.Wrap,
                            Padding = new Windows.UI.Xaml.Thickness(2, 2, 2, 2)
                        };
                        listVoices.Children.Add(textBlock);
                        // The same list view that GetInstalledVoices filled is placed into the
                        // dialog, so the user sees the voices found on this device.
                        listVoices.Children.Add(installedVoiceListView);
                        var border = new Windows.UI.Xaml.Controls.Border
                        {
                            Child = listVoices,
                            RequestedTheme = Windows.UI.Xaml.ElementTheme.Light,
                            Background = brushYellow,
                            BorderBrush = brushBlack,
                            Padding = new Windows.UI.Xaml.Thickness(4, 4, 4, 4),
                            Height = 500
                        };
                        var scrollViewer = new Windows.UI.Xaml.Controls.ScrollViewer
                        {
                            Content = border
                        };

                        Windows.UI.Xaml.Controls.ContentDialog contentDialog = new Windows.UI.Xaml.Controls.ContentDialog
                        {
                            Title = header,
                            Content = scrollViewer,
                            PrimaryButtonText = "Download",
                            CloseButtonText = "Continue"
                        };

                        // The Primary button (Download) leads to download instructions and exit.
                        // Continue, or any other close, goes on with startup.
                        Windows.UI.Xaml.Controls.ContentDialogResult result =
                            await contentDialog.ShowAsync();

                        // User wants to download voices.
                        if (result == Windows.UI.Xaml.Controls.ContentDialogResult.Primary)
                        {
                            // The app exits after the instructions, since the new voices are only
                            // picked up on a restart.
                            await ClassMessage.Show
                                (
                                    "The \"Physical Therapy Exercises\" app will now exit",
                                    "To download a missing voice,\r\n" +
                                    " - Open Windows 'Settings' from the 'Start' page or from" +
                                    " Cortana.\r\n" +
                                    " - In 'Settings', tap 'Time and Language'.\r\n" +
                                    " - In 'Time and Language', tap 'Language'\r\n" +
                                    " - In 'Language', tap 'Add a preferred language.'\r\n" +
                                    " - In 'Choose a language to install', select the missing" +
                                    " language.\r\n" +
                                    " - Then, select 'Next',\r\n" +
                                    " - In 'Install language features', check 'Install language" +
                                    " pack'.\r\n" +
                                    " - Then, tap the 'Install' button and repeat as needed.\r\n" +
                                    " - Restart the \"Physical Therapy Exercises\" app."
                                );
                            await App.Log("Exit to install voices.");
                            Windows.UI.Xaml.Application.Current.Exit();
                            return; // Exit.
                        }
                    }
                }
                catch (Exception exception)
                {
                    // The inner catch handles failures from the dialog and settings work. The
                    // outer catch below only sees exceptions thrown outside this inner try.
                    await ClassMessage.Show("Could not get the installed voices", exception.Message);
                    // Send exception to crash report site.
                    Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-5", exception.Message } });
                }
            }
            catch (Exception exception)
            {
                // This message also tells the user how to add language voices, because startup
                // continues without them.
                await ClassMessage.Show
                (
                    "Could not get the installed voices.",
                    string.Format("{0}\r\n\r\n", exception.Message) +
                    "To install voices, type 'Language settings' in the 'Cortana' search box. In the Language settings form, tap the 'Add a preferred language' button. Ideally, you should have English and Spanish male voices and Englist and Spanish femal voices.\r\n\r\n" +
                    "You will need at least one English and one Spanish voice. Refer to the Help topics."
                );
            }
            await App.Log("ChkPnt-6");

            try
            {
                // Help topics load only after the help WebView events are wired at ChkPnt-2.
                exerciseWindowStatus.Text = "Loading the help topics . . .";
                await Task.Delay(20); // Equivalent of DoEvents()
                await GetHelpTopics();
            }
            catch (Exception exception)
            {
                // A help loading failure is reported and startup continues to the document folder
                // stage.
                await ClassMessage.Show("App_Loading: An un-expected error occurred[3]", exception.Message);
                // Send exception to crash report site.
                Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-6", exception.Message } });
            }
            // The loop below runs once and ends at its final break. The only way it repeats is a
            // continue, and every continue first clears PhysicalTherapyExercisesFolder (or finds
            // it already empty), so the next pass asks for the folder again.
            await App.Log("ChkPnt-7");

            // Repeat until the document folder is known.
            while (true)
            {
                try
                {
                    // Two paths follow: with no stored token the user picks a folder, and with a
                    // stored token the folder is reopened from the most-recently-used list.
                    await App.Log("ChkPnt-7.1");
                    // Get exercises directory; but
                    // Did the user providing an exercises directory?
                    if (Settings.Values["PhysicalTherapyExercisesFolder"] == null)
                    {
                        // On the folder dialog, the Close button (Exit) returns None, which exits.
                        // Open returns Primary, which shows the folder picker.
                        exerciseWindowStatus.Text = "Select the document folder";
                        Windows.UI.Xaml.Controls.ContentDialog contentDialog = new Windows.UI.Xaml.Controls.ContentDialog
                        {
                            Title = "Could not find the \"Physical Therapy Exercises\" document folder. Please select:",
                            Content = "Open - to select your existing document folder. The program will open the folder browser. In the folder browser, search for and select your \"Physical Therapy Exercises\" documents folder.\r\n\r\n" +
                            "If you do not have the document folder, then open the folder browser and in the browser, create and select the folder with a name and location as desired.\r\n\r\n" +
                            "If you do not select the document folder, the program will exit.\r\n\r\n" +
                            "Exit - to exit this App.\r\n\r\n",
                            PrimaryButtonText = "Open...",
                            CloseButtonText = "Exit"
                        };

                        // The picker only opens after this dialog returns something other than
                        // None.
                        var dialogResult = await contentDialog.ShowAsync();
                        // Clearing the setting before Exit makes the next launch start again at
                        // this dialog.
                        if (dialogResult == Windows.UI.Xaml.Controls.ContentDialogResult.None)
                        {
                            Settings.Values["PhysicalTherapyExercisesFolder"] = null;
                            Windows.UI.Xaml.Application.Current.Exit();
                            return;
                        }

                        // Ask user for the "Physical Therapy Exercises" document folder; then,
                        // try get permission to save the document folder name to a files.
                        try
                        {
                            // The picker starts at the computer root. The "*" filter is added
                            // because a FolderPicker needs at least one file type filter before
                            // PickSingleFolderAsync can run.
                            Windows.Storage.Pickers.FolderPicker folderPicker = new Windows.Storage.Pickers.FolderPicker();
                            folderPicker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.ComputerFolder;
                            folderPicker.CommitButtonText = "Select the \"Physical Therapy Exercises\" document folder";
                            folderPicker.FileTypeFilter.Add("*");
                            // PickSingleFolderAsync returns null when the user cancels the picker.
                            // That case clears the setting and exits below.
                            docFolder = await folderPicker.PickSingleFolderAsync();

                            // FolderPicker folder name will be saved to Settings; so, the user is not
                            // asked for the document folder name location again.
                            if (docFolder == null)
                            {
                                Settings.Values["PhysicalTherapyExercisesFolder"] = null;
                                Windows.UI.Xaml.Application.Current.Exit();
                                return;
                            }
                            // Is this your Physical Therapy Exercises document folder?
                            dialogResult = await ClassMessage.ShowYesNoCancel
                            (
                                "Verify your document folder location",
                                $"Is this your 'Physical Therapy Exercises' document folder:\r\n\r\n{docFolder.Path}\r\n\r\n"
                            );
                            // None (Cancel) exits. Secondary (No) starts the loop again so another
                            // folder can be picked. Any other result stores the folder.
                            if (dialogResult == Windows.UI.Xaml.Controls.ContentDialogResult.None)
                            {
                                Settings.Values["PhysicalTherapyExercisesFolder"] = null;
                                Windows.UI.Xaml.Application.Current.Exit();
                                return;
                            }
                            // continue goes back to the top of the while loop. The folder setting
                            // is still null here, so the folder dialog is shown again.
                            if (dialogResult == Windows.UI.Xaml.Controls.ContentDialogResult.Secondary)
                            {
                                // Reselect the folder
                                continue;
                            }
                            // Adding the folder to the app's MostRecentlyUsedList keeps access to
                            // it across launches. The returned token is what gets saved, not the
                            // path, and the later branch uses that token to get the folder back
                            // without the picker.
                            string token =
                            Windows.Storage.AccessCache.StorageApplicationPermissions.
                                MostRecentlyUsedList.Add
                                (
                                    docFolder,
                                    "PhysicalTherapyExercisesFolder"
                                );
                            Settings.Values["PhysicalTherapyExercisesFolder"] = token;
                        }
                        catch (Exception exception)
                        {
                            // After this message, startup leaves the folder block and goes on to
                            // ChkPnt-8 with whatever value docFolder holds.
                            await ClassMessage.Show
                            (
                                "Could not pick the \"Physical Therapy Exercises\" document folder",
                                "You will need to select the folder from the 'Exercise files' button on the command bar.\r\n" +
                                exception.Message
                            );
                        }
                    }
                    else
                    {
                        // From here on, a stored token reopens the folder without asking the user.
                        await App.Log("ChkPnt-7.2");
                        // Has the "Physical Therapy Exercises" folder been renamed ?
                        string folderToken = ((string)Settings.Values["PhysicalTherapyExercisesFolder"]); // Could fail.
                        // An empty or whitespace token is cleared, and the loop restarts at the
                        // folder dialog.
                        if (string.IsNullOrWhiteSpace(folderToken))
                        {
                            Settings.Values["PhysicalTherapyExercisesFolder"] = null;
                            await ClassMessage.Show
                                (
                                    "The \"Physical Therapy Exercises\" documents folder is undefined",
                                    $"Please select the folder's location."
                                );
                            continue; // Reselect the folder
                        }
                        // mru.GetFolderAsync throws when the token no longer resolves, for example
                        // after the folder was renamed, moved or deleted. That case clears the
                        // setting, explains it and loops back to the picker.
                        Windows.Storage.AccessCache.StorageItemMostRecentlyUsedList mru =
                            Windows.Storage.AccessCache.StorageApplicationPermissions.MostRecentlyUsedList;
                        if (mru != null)
                        {
                            try
                            {
                                docFolder = await mru.GetFolderAsync(folderToken);
                            }
                            catch (Exception)
                            {
                                Settings.Values["PhysicalTherapyExercisesFolder"] = null;
                                await ClassMessage.Show
                                    (
                                        "Could not find the \"Physical Therapy Exercises\" documents folder",
                                        "The previous reference has become invalid. You might have renamed, moved, or delete the folder.\r\n\r\n" +
                                        "After closing this message, the program will open the folder browser.\r\n\r\n" +
                                        "Please re-select the folder's location."
                                    );
                                continue; // Reselect the folder.
                            }
                            // Shouldn't get here; but exit out.
                            if (docFolder == null)
                            {
                                Settings.Values["PhysicalTherapyExercisesFolder"] = null;
                                Windows.UI.Xaml.Application.Current.Exit();
                                return;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // An unexpected error anywhere in the folder block is reported, and startup
                    // continues to the Exercises stage instead of looping.
                    await ClassMessage.Show("App_Loading: An un-expected error occurred[4]", exception.Message);
                    // Send exception to crash report site.
                    Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-7", exception.Message } });
                }
                await App.Log("ChkPnt-8");

                // create required/useful objects.
                exerciseData = new ClassExerciseData();
                // The exercise data objects are created again on each pass through the loop,
                // including after a reselect.
                repeatExerciseData = new ClassExerciseData();

                await App.Log("ChkPnt-9");
                try
                {
                    try
                    {
                        // Create exercise list.
                        exercise = new ClassExercise();
                    }
                    catch (Exception exception)
                    {
                        // If the exercise object cannot be created, this is reported and the
                        // Exercises folder check still runs.
                        await ClassMessage.Show("Could not create the exercise data object", exception.Message);
                        // Send exception to crash report site.
                        Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-9", exception.Message } });
                    }
                    // TryGetItemAsync returns null instead of throwing when "Exercises" is
                    // missing. A missing folder is treated as a possible new installation.
                    Windows.Storage.IStorageItem item = await docFolder.TryGetItemAsync("Exercises");
                    if (item == null)
                    {
                        await App.Log("ChkPnt-9.1");
                        // ShowYesNo returns a bool. false clears the folder setting and loops back
                        // to pick a different document folder.
                        bool createFolder = await ClassMessage.ShowYesNo
                        (
                            "WARNING: Could not find your 'Exercises' folder",
                            $"\"{docFolder.Path}\\Exercises\"\r\n\r\n" +
                            "If this is a new installation, the program will create the 'Exercises' folder and will copy the packaged exercises into the folder.\r\n\r\n" +
                            "If this is not a new installation, the folder might not be valid.\r\n\r\n" +
                            "Tap 'Yes' to create your 'Exercises' folder.\r\n" +
                            "Tap 'No' to reselect the document folder."
                        );
                        if (!createFolder)
                        {
                            // Reselect the document folder.
                            Settings.Values["PhysicalTherapyExercisesFolder"] = null;
                            continue; // Reselect the document folder
                        }
                        // The exercise files popup is closed before the new Exercises folder is
                        // created and filled.
                        popupExerciseFiles.IsOpen = false;
                        exerciseWindowStatus.Text = "Installing exercises . . .";
                        // FailIfExists makes creation throw if an "Exercises" item now exists.
                        // That exception lands in the catch at ChkPnt-9 and skips the settings
                        // below.
                        exercisesFolder = await docFolder.CreateFolderAsync
                        (
                            "Exercises",
                            Windows.Storage.CreationCollisionOption.FailIfExists
                        );
                        // InstallExercises receives the document folder, not the new Exercises
                        // folder. A copy failure clears the status, shows a message, and the
                        // default settings below are still written.
                        try
                        {
                            // Copy exercises; but do not overwrite the exercises.
                            await ClassCharacterVoices.InstallExercises(docFolder);
                        }
                        catch (Exception exception)
                        {
                            exerciseWindowStatus.Text = "";
                            await ClassMessage.Show("Could not install the installation's 'Exercises'", exception.Message);
                        }

                        // Initialize the settings.
                        Settings.Values["exerciseSequencerFile"] = string.Format("{0}\\Exercises\\My exercise routine.sequence", docFolder.Path);
                        Settings.Values["priorOpenedExercise"] = string.Format("{0}\\Exercises\\Installed\\e99 My complete routine.exercise", docFolder.Path);
                        Settings.Values["UpdateExercises-2.2.1.0"] = false;
                        // A new installation starts on the installed exercises. The checkbox value
                        // is read at ChkPnt-10, but only when no saved choice exists there.
                        xbUseCustomExercises.IsChecked = false;

                        // Success is shown in the status bar and in a message before the status
                        // asks the user to choose an exercise.
                        exerciseWindowStatus.Text = "Successfully installed the exercise files.";
                        await ClassMessage.Show("Physical Therapy Exercises", "Successfully installed the exercise files.");
                        exerciseWindowStatus.Text = "Select an exercise . . .";
                    }
                    else
                    {
                        try
                        {
                            await App.Log("ChkPnt-9.2");
                            // An existing Exercises folder is opened and kept in exercisesFolder
                            // for the character voice stage at ChkPnt-11.
                            exercisesFolder = await docFolder.GetFolderAsync("Exercises");

                            // User upgrading.
                            string version =
                            string.Format
                            (
                                "{0}.{1}.{2}.{3}",
                                Windows.ApplicationModel.Package.Current.Id.Version.Major,
                                Windows.ApplicationModel.Package.Current.Id.Version.Minor,
                                Windows.ApplicationModel.Package.Current.Id.Version.Build,
                                Windows.ApplicationModel.Package.Current.Id.Version.Revision
                            );
                            if ((Settings.Values["UpdateExercises-2.2.1.0"] == null) && (version == "2.2.1.0"))
                            {
                                Windows.UI.Xaml.Controls.ContentDialogResult install =
                                    await ClassMessage.ShowYesNoCancel
                                    (
                                        "Physical Therapy Exercises Update 2.2.1.0",
                                        "Warning: Backup any exercise files you want to retain.\r\n\r\n" +
                                        "The program will delete the current exercise files and\r\n" +
                                        "the program will install new exercise files.\r\n\r\n" +
                                        "If you already have the version 2.2.1.0 update, select 'No'.\r\n\r\n" +
                                        "Select:\r\n" +
                                        " - Cancel, to close and exit the program.\r\n" +
                                        " - Yes, to update the exercises now.\r\n" +
                                        " - No, to skip the update."
                                    );
                                // Cancel, close and exit the program.
                                if (install == Windows.UI.Xaml.Controls.ContentDialogResult.None)
                                {
                                    // Cancel clears the folder setting and exits, so the next
                                    // launch asks for the document folder again.
                                    Settings.Values["PhysicalTherapyExercisesFolder"] = null;
                                    Windows.UI.Xaml.Application.Current.Exit();
                                    return;
                                }
                                // Yes, install the new exercises.
                                if (install == Windows.UI.Xaml.Controls.ContentDialogResult.Primary)
                                    await InstallExercises();
                                // User decides to skip updating the exercises.
                                else
                                {
                                    // Any non-null value stops the prompt on later launches,
                                    // because the check above only tests for null.
                                    Settings.Values["UpdateExercises-2.2.1.0"] = "Do not update the exercises.";
                                    xbUseCustomExercises.IsChecked = false;
                                    exerciseWindowStatus.Text = "";
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failure here keeps startup going with the existing exercises and
                            // tracks it under ChkPnt-9.2.
                            await ClassMessage.Show("Install updated exercises failed", exception.Message);
                            // Send exception to crash report site.
                            Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-9.2", exception.Message } });
                        }
                    }
                }
                catch (Exception exception)
                {
                    // This catch also covers folder creation and the missing-folder prompt. It is
                    // tracked under ChkPnt-9, the same key used for a failure to create the
                    // exercise object.
                    await ClassMessage.Show("App_Loading: An un-expected error occurred[5]", exception.Message);
                    // Send exception to crash report site.
                    Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-9", exception.Message } });
                }
                // Exit loop.
                break;
            } // while (true)
            // When startup reaches this point, the loop has ended and exercisesFolder holds
            // whatever the folder stage set.
            await App.Log("ChkPnt-10");

            /*
             * This program provides two exercises folders: installed and custom. The user can switch
             * between the two exercise folders.
             */
            try
            {
                // On the first run the choice is saved as false and the checkbox is left as it is.
                // After that, the saved bool sets the checkbox, and the checkbox decides which
                // exercises folder is used.
                if (Settings.Values["xbUseCustomExercises"] == null)
                    Settings.Values["xbUseCustomExercises"] = false;
                else xbUseCustomExercises.IsChecked = (bool)Settings.Values["xbUseCustomExercises"];
                if ((bool)xbUseCustomExercises.IsChecked)
                    await UseCustomExercises();
                else await UseInstalledExercises();
            }
            catch (Exception exception)
            {
                await ClassMessage.Show("App_Loading: An un-expected error occurred[5]", exception.Message);
                // Send exception to crash report site.
                Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-10", exception.Message } });
            }
            await App.Log("ChkPnt-11");
            try
            {
                // This stage reads the character voices from the Exercises folder set in the loop
                // above. It must run before the character list is filled at ChkPnt-12.
                exerciseWindowStatus.Text = "Loading the character voices";
                await Task.Delay(20); // Equivalent of DoEvents()

                // Read character voices from file
                try
                {
                    // A failure to open the voices file is shown with a hint to assign voices, and
                    // is tracked under its own key, ChkPnt-10.1.
                    await ClassCharacterVoices.FileOpen(exercisesFolder);
                }
                catch (Exception exception)
                {
                    await ClassMessage.Show
                        (
                            "Could not open the exercise character voice file: 'Desktop.voices'.",
                            $"You need to assign the voices to the characters.\r\n{exception.Message}\r\n\r\nRefer to the Help topics."
                        );
                    Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-10.1", exception.Message } });
                }
            }
            catch (Exception exception)
            {
                await ClassMessage.Show("App_Loading: An un-expected error occurred[6]", exception.Message);
                // Send exception to crash report site.
                Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-11", exception.Message } });
            }
            await App.Log("ChkPnt-12");
            try
            {
                // Clearing first lets the list be rebuilt from scratch. The Contains check then
                // skips any ID already added.
                cbCharacters.Items.Clear();
                exerciseWindowStatus.Text = "Initializing your setting choices";
                await Task.Delay(20); // Equivalent of DoEvents()
                {
                    // Initialize conversation character list box.
                    var characterDataList = ClassCharacterVoices.GetCharacterDataList();
                    // "PT" is selected only when at least one character was loaded. With an empty
                    // list, nothing is selected.
                    if (characterDataList.Count > 0)
                    {
                        foreach (string characterID in characterDataList.Keys)
                        {
                            if (!cbCharacters.Items.Contains(characterID))
                                cbCharacters.Items.Add(characterID);
                        }
                        cbCharacters.SelectedItem = "PT"; // The Help character's name is "PT".
                    }
                }
            }
            catch (Exception exception)
            {
                await ClassMessage.Show("App_Loading: An un-expected error occurred[7]", exception.Message);
                // Send exception to crash report site.
                Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-12", exception.Message } });
            }
            await App.Log("ChkPnt-13");
            try
            {
                exerciseWindowStatus.Text = "Restoring your settings";
                await Task.Delay(20); // Equivalent of DoEvents()

                // The choice lists are fixed: durations 10 to 90, rounds 1 to 5, steps 1 to 5 then
                // 10, 15 and 20, holds 1 to 5, and start pauses 1 to 8.
                cbDuration.Items.Clear();
                cbDuration.Items.Add(10); cbDuration.Items.Add(15);
                cbDuration.Items.Add(20); cbDuration.Items.Add(30); cbDuration.Items.Add(40);
                cbDuration.Items.Add(50); cbDuration.Items.Add(60); cbDuration.Items.Add(70);
                cbDuration.Items.Add(80); cbDuration.Items.Add(90);

                cbRounds.Items.Clear();
                for (int c = 1; c < 6; c++) cbRounds.Items.Add(c);

                cbSteps.Items.Clear();
                cbSteps.Items.Add(1); cbSteps.Items.Add(2); cbSteps.Items.Add(3);
                cbSteps.Items.Add(4); cbSteps.Items.Add(5); cbSteps.Items.Add(10);
                cbSteps.Items.Add(15); cbSteps.Items.Add(20);

                cbHolds.Items.Clear();
                for (int c = 1; c < 6; c++) cbHolds.Items.Add(c);

                cbSayStartPauseSeconds.Items.Clear();
                for (int c = 1; c < 9; c++)
                    cbSayStartPauseSeconds.Items.Add(c);
                // When no pause is saved, the current iSayStartPauseSeconds is stored first. The
                // value is then read back as an int, so the saved and shown values always come
                // from the setting.
                if (Settings.Values["cbSayStartPauseSeconds"] == null)
                    Settings.Values["cbSayStartPauseSeconds"] = iSayStartPauseSeconds;
                iSayStartPauseSeconds = (int)Settings.Values["cbSayStartPauseSeconds"];
                cbSayStartPauseSeconds.SelectedItem = iSayStartPauseSeconds;
            }
            catch (Exception exception)
            {
                // From this stage on, failures are only tracked in App Center. The user sees no
                // message and startup continues.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-13", exception.Message } });
            }
            await App.Log("ChkPnt-14");
            try
            {
                // In the chained assignment, the checkbox gets the default and the same value is
                // saved. Later launches unbox it with a (bool) cast.
                if (Settings.Values["xbUseEnglishSpeechSynthesizers"] == null)
                    Settings.Values["xbUseEnglishSpeechSynthesizers"] = xbUseEnglishSpeechSynthesizers.IsChecked = true;
                else
                    xbUseEnglishSpeechSynthesizers.IsChecked = (bool)Settings.Values["xbUseEnglishSpeechSynthesizers"];
                if (Settings.Values["xbUseSpanishSpeechSynthesizers"] == null)
                    Settings.Values["xbUseSpanishSpeechSynthesizers"] = xbUseSpanishSpeechSynthesizers.IsChecked = false;
                else
                    xbUseSpanishSpeechSynthesizers.IsChecked = (bool)Settings.Values["xbUseSpanishSpeechSynthesizers"];
            }
            catch (Exception exception)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-14", exception.Message } });
            }
            await App.Log("ChkPnt-15");
            // Speech recognizer choice and start/end silences.
            try
            {
                // Disable speech recognizer event handlers to stop loop.
                bDoNotStartRecognizer = true;

                // Each recognizer choice uses the same pattern: save the default false if it is
                // missing, or else restore the saved bool.
                if (Settings.Values["xbUseEnglishSpeechRecognizer"] == null)
                    Settings.Values["xbUseEnglishSpeechRecognizer"] = xbUseEnglishSpeechRecognizer.IsChecked = false;
                else xbUseEnglishSpeechRecognizer.IsChecked = (bool)Settings.Values["xbUseEnglishSpeechRecognizer"];

                if (Settings.Values["xbUseSpanishSpeechRecognizer"] == null)
                    Settings.Values["xbUseSpanishSpeechRecognizer"] = xbUseSpanishSpeechRecognizer.IsChecked = false;
                else xbUseSpanishSpeechRecognizer.IsChecked = (bool)Settings.Values["xbUseSpanishSpeechRecognizer"];

                if (Settings.Values["xbUseNoSpeechRecognizer"] == null)
                    Settings.Values["xbUseNoSpeechRecognizer"] = xbUseNoSpeechRecognizer.IsChecked = false;
                else xbUseNoSpeechRecognizer.IsChecked = (bool)Settings.Values["xbUseNoSpeechRecognizer"];

                // If no recognizer option ends up checked, "no recognizer" is turned on and saved.
                // For example, English false, Spanish false and none false become none true.
                if (!(bool)xbUseNoSpeechRecognizer.IsChecked)
                {
                    if (!(bool)xbUseEnglishSpeechRecognizer.IsChecked)
                        if (!(bool)xbUseSpanishSpeechRecognizer.IsChecked)
                            Settings.Values["xbUseNoSpeechRecognizer"] = xbUseNoSpeechRecognizer.IsChecked = true;
                }

                // The silence values are saved and restored as text, with defaults "5000" for the
                // start and "150" for the end. They are read back with a (string) cast.
                if (Settings.Values["tbSpeechRecognizerStartSilence"] == null)
                    Settings.Values["tbSpeechRecognizerStartSilence"] = tbSpeechRecognizerStartSilence.Text = "5000";
                else tbSpeechRecognizerStartSilence.Text = (string)Settings.Values["tbSpeechRecognizerStartSilence"];

                if (Settings.Values["tbSpeechRecognizerEndSilence"] == null)
                    Settings.Values["tbSpeechRecognizerEndSilence"] = tbSpeechRecognizerEndSilence.Text = "150";
                else tbSpeechRecognizerEndSilence.Text = (string)Settings.Values["tbSpeechRecognizerEndSilence"];

                if (Settings.Values["xbIgnoreSayStart"] == null)
                    Settings.Values["xbIgnoreSayStart"] = xbIgnoreSayStart.IsChecked = false;
                else xbIgnoreSayStart.IsChecked = (bool)Settings.Values["xbIgnoreSayStart"];

                // The flag is cleared only after every recognizer control has been restored.
                bDoNotStartRecognizer = false;
            }
            catch (Exception exception)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-15", exception.Message } });
            }
            await App.Log("ChkPnt-16");
            // Default speech volume, pitch, and rate.
            try
            {
                // Defaults are volume 6, pitch 0 and rate 0 for each language. They are saved as
                // ints and read back with (int) casts into the page fields.
                if (Settings.Values["defaultEnglishVolume"] == null)
                    Settings.Values["defaultEnglishVolume"] = defaultEnglishVolume = 6;
                else defaultEnglishVolume = (int)Settings.Values["defaultEnglishVolume"];

                if (Settings.Values["defaultSpanishVolume"] == null)
                    Settings.Values["defaultSpanishVolume"] = defaultSpanishVolume = 6;
                else defaultSpanishVolume = (int)Settings.Values["defaultSpanishVolume"];

                if (Settings.Values["defaultEnglishPitch"] == null)
                    Settings.Values["defaultEnglishPitch"] = defaultEnglishPitch = 0;
                else defaultEnglishPitch = (int)Settings.Values["defaultEnglishPitch"];

                if (Settings.Values["defaultSpanishPitch"] == null)
                    Settings.Values["defaultSpanishPitch"] = defaultSpanishPitch = 0;
                else defaultSpanishPitch = (int)Settings.Values["defaultSpanishPitch"];

                if (Settings.Values["defaultEnglishRate"] == null)
                    Settings.Values["defaultEnglishRate"] = defaultEnglishRate = 0;
                else defaultEnglishRate = (int)Settings.Values["defaultEnglishRate"];

                if (Settings.Values["defaultSpanishRate"] == null)
                    Settings.Values["defaultSpanishRate"] = defaultSpanishRate = 0;
                else defaultSpanishRate = (int)Settings.Values["defaultSpanishRate"];
            }
            catch (Exception exception)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-16", exception.Message } });
            }
            await App.Log("ChkPnt-17");
            // Reset the use saved exercise settings.
            try
            {
                // exerciseOpenFirst is only seeded to true here. skipInstructions is restored only
                // when a value is saved, and the two repeat checkboxes are always cleared at
                // startup.
                if (Settings.Values["exerciseOpenFirst"] == null)
                    Settings.Values["exerciseOpenFirst"] = true;
                if (Settings.Values["skipInstructions"] == null)
                    Settings.Values["skipInstructions"] = false;
                else skipInstructions.IsChecked = (bool)Settings.Values["skipInstructions"];
                // Using saved exercise disabled.
                exerciseRepeatSelection.IsChecked = false;
                exerciseRepeatExercise.IsChecked = false;
            }
            catch (Exception exception)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-17", exception.Message } });
            }
            await App.Log("ChkPnt-18");

            try
            {
                // The status and edit areas are cleared before the saved sequencer and exercise
                // are reopened.
                exerciseWindowStatus.Text = "";
                exerciseEditWindow.Text = "";
                await Task.Delay(20); // Equivalent of DoEvents()
                // The grid view is refreshed only when a sequencer path is saved, is not blank,
                // and exerciseSequencerList.FileOpen returns true.
                if (Settings.Values["exerciseSequencerFile"] != null)
                {
                    string fileName = (string)Settings.Values["exerciseSequencerFile"];
                    if (!string.IsNullOrWhiteSpace(fileName) && await exerciseSequencerList.FileOpen(fileName))
                    {
                        await UpdateSequencerGridView();
                    }
                }
                // The sequencer checkbox is restored here, before it decides below whether the
                // prior exercise is reopened.
                if (Settings.Values["exerciseSequencerEnabled"] == null)
                    Settings.Values["exerciseSequencerEnabled"] = false;
                else
                    exerciseSequencerEnabled.IsChecked = (bool)Settings.Values["exerciseSequencerEnabled"];

                // On the first run, the voice test opens in place of a prior exercise, and the
                // setting becomes false. Later launches reopen the prior exercise, but only when
                // the sequencer is disabled.
                if (Settings.Values["showCharacterVoiceTest"] == null)
                {
                    Settings.Values["showCharacterVoiceTest"] = false;
                    await OpenCharacterVoiceTest();
                }
                else
                {
                    if (!(bool)exerciseSequencerEnabled.IsChecked)
                    {
                        string priorOpenedExercise = (string)Settings.Values["priorOpenedExercise"];
                        if (!string.IsNullOrWhiteSpace(priorOpenedExercise))
                        {
                            try
                            {
                                // GetFileFromPathAsync throws when the saved path can no longer be
                                // opened. The catch below clears priorOpenedExercise, so later
                                // launches stop trying that path.
                                Windows.Storage.StorageFile file = await Windows.Storage.StorageFile.GetFileFromPathAsync(priorOpenedExercise);
                                if (file == null)
                                {
                                    Settings.Values["priorOpenedExercise"] = null;
                                }
                                else
                                {
                                    try
                                    {
                                        exerciseWindowStatus.Text = string.Format("Opening: {0}", file.DisplayName);
                                        await Task.Delay(20); // Equivalent of DoEvents()
                                        // If opening the exercise fails, the path stays saved and
                                        // the error is shown with the file path.
                                        await OpenExercise(file, true, true);
                                        if (exercise.IsOpened)
                                        {
                                            await SayExerciseReady();
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        await ClassMessage.Show("OpenFirstExercise failed", string.Format("{0}\r\n{1}", file.Path, exception.Message));
                                        Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-18.1", exception.Message } });
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                Settings.Values["priorOpenedExercise"] = null;
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-18.2", exception.Message } });
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-18", exception.Message } });
            }
            await App.Log("ChkPnt-19");

            try
            {
                // The final status and spoken prompt depend on state: sequencer readiness when the
                // sequencer list is open and enabled, exercise readiness when only an exercise is
                // open, or a prompt to choose an exercise.
                if (exercise.IsOpened)
                {
                    exerciseWindowStatus.Text = "Exercise: " + exercise.Name;
                    if (exerciseSequencerList.IsOpened && (bool)exerciseSequencerEnabled.IsChecked)
                    {
                        await SaySequencerReady();
                    }
                    else
                    {
                        await SayExerciseReady();
                    }
                }
                else exerciseWindowStatus.Text = "Select an exercise . . .";
            }
            catch (Exception exception)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, new Dictionary<string, string> { { "ChkPnt-19", exception.Message } });
            }
            await App.Log("ChkPnt-20");
            // The sequencer status is updated after the exercise and sequencer are restored. The
            // recognizer check runs last, after the recognizer settings from ChkPnt-15 are in
            // place.
            UpdateSequencerStatus();
            await Task.Delay(20);
            await App.Log("ChkPnt-21");
            await ShouldUseRecognizers();
            await App.Log("ChkPnt-22");
            // This enables the exercise list and turns the app bars and Exit back on, undoing what
            // was disabled at ChkPnt-4, now that startup is complete.
            exerciseListView.IsEnabled = true;
            BottomAppBar.IsEnabled = true;
            BottomAppBar.Visibility = Windows.UI.Xaml.Visibility.Visible;
            appExit.Visibility = Windows.UI.Xaml.Visibility.Visible;
            TopAppBar.IsEnabled = true;
            // App.LogClear runs only after every stage has finished, before the final "App
            // loaded." entry.
            await App.LogClear();
            await App.Log("App loaded.");
        }
    }
}
