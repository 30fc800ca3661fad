/*
 * Runs the help system of the main page. It opens help in two popups: a menu popup (popupHelp) and
 * a view popup (popupHelpView) that holds either a web view of the online help or a list of
 * topics. The flag bReopenHelp, set each time the view opens, decides whether closing the view
 * returns to the menu. Back and forward buttons and a status line follow the web view's navigation
 * events. The About dialog builds its text from the packaged version.json and from the date
 * modified of each manifest file it names.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Data.Json;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Foundation.Metadata;
using Windows.Globalization;
using Windows.Graphics.Display;
using Windows.Media.SpeechRecognition;
using Windows.Media.SpeechSynthesis;
using Windows.UI.Core;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Shapes;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Search;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Page
    {
        ClassExercise exercise;
        /// <summary>
        /// True when the help view was opened from the help menu, so Help_ViewClose reopens that
        /// menu; the topic shortcuts elsewhere in the page clear it so closing returns straight to
        /// the page.
        /// </summary>
        bool bReopenHelp;

        /// <summary>
        /// Opens the online help in the web view and hides the topic list; closing the view returns
        /// to the help menu.
        /// </summary>
        private async void Help_Online(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            bReopenHelp = true;
            SetHelpViewHeight();
            popupHelp.IsOpen = false;
            popupHelpView.IsOpen = true;
            helpTopics.Visibility = Visibility.Collapsed;
            // The menu popup is closed and the view popup opened before the 100 ms pause;
            // navigation starts only after it.
            await Task.Delay(100);
            helpWebView.Navigate(new Uri("http://help.example/PhysicalTherapyExercises/PhysicalTherapyExercises-Help/Topics/Content.html"));
        }

        private async void Help_Content(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("Content");
        }

        /// <summary>
        /// Shared by every topic handler: with reopenHelp true the help menu reappears when the
        /// view closes, and with false the view closes back to the page.
        /// </summary>
        private async Task ShowTopic(string topic, bool reopenHelp = true)
        {
            bReopenHelp = reopenHelp;
            SetHelpViewHeight();
            popupHelp.IsOpen = false;
            popupHelpView.IsOpen = true;
            helpTopics.Visibility = Visibility.Visible;
            await Task.Delay(100);
            // The list's items must be strings equal to the topic name for this selection to
            // match; the names passed by the handlers below must stay in step with them.
            helpTopics.SelectedItem = topic;
        }

        // The file's date modified, local time, in ISO 8601
        private static async Task<JsonValue> StorageFileToIso8601LocalTime(StorageFile file)
        {
            var properties = await file.GetBasicPropertiesAsync();
            // The "zzz" specifier writes the UTC offset with a colon, for example +02:00, after
            // the seconds.
            return JsonValue.CreateStringValue(properties.DateModified.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz"));
        }

        private async void Help_About(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            try
            {
                // Shown as the publisher in the dialog.
                var propertyPublisher = "Physical therapy exercises";

                var props = new Dictionary<string, JsonObject>();
                var json = await FileIO.ReadTextAsync(await StorageFile.GetFileFromApplicationUriAsync(new Uri("ms-appx:///version.json")));
                // Wraps in double quotes each run of optional whitespace, a key of word
                // characters, hyphens or plus signs, its colon and any following whitespace, when
                // it comes right after a comma or an opening brace.
                json = Regex.Replace(json, @"(?<=[,\{])(\s*[\w-\+]+:\s*)", "\"$1\"");
                // Wraps in double quotes a bare value of word characters, hyphens or dots that
                // follows a quoted key, its colon and one whitespace character.
                json = Regex.Replace(json, @"(""[\w-\+]+"":\s)([\w-\.]+)", "$1\"$2\"");
                var config = JsonObject.Parse(json).GetNamedObject("version");
                // Each entry under "version" must be an object with a "manifest" string naming a
                // packaged file; its key, lowercased, becomes the lookup name, and a
                // "last-modified" string is added from that file.
                foreach (var prop in config)
                {
                    props[prop.Key.ToLower()] = prop.Value.GetObject();
                    props[prop.Key.ToLower()]["last-modified"] = await StorageFileToIso8601LocalTime(await StorageFile.GetFileFromApplicationUriAsync(new Uri(props[prop.Key.ToLower()].GetNamedString("manifest", ""))));
                }

                var about = new ContentDialog()
                {
                    Title = "Physical therapy exercises",
                    Content = $"Version: {props["app"].GetNamedString("value")}; {props["app"].GetNamedString("last-modified")}{Environment.NewLine}" +
                            $"Manifest version: {props["package"].GetNamedString("value")}; {props["package"].GetNamedString("last-modified")}{Environment.NewLine}" +
                            $"Publisher: {propertyPublisher}{Environment.NewLine}" +
                            $"Copyright: {props["copyright"].GetNamedString("value")}",
                    CloseButtonText = "OK"
                };
                await about.ShowAsync();
            }
            catch(Exception f)
            {
                var about = new ContentDialog()
                {
                    Title = "Physical therapy exercises",
                    Content = f.Message + Environment.NewLine + f.ToString(),
                    CloseButtonText = "OK"
                };
                await about.ShowAsync();
            }
        }
        private void Help_NavigateForward(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            if (helpWebView.CanGoForward)
            {
                helpWebView.GoForward();
            }
        }

        private void Help_NavigateBack(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            if (helpWebView.CanGoBack)
            {
                helpWebView.GoBack();
            }
        }

        /// <summary>
        /// The buttons are set from the history as it stands when Refresh is called; the
        /// navigation-completed handler sets them again once the page finishes.
        /// </summary>
        private void Help_RefreshPage(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            helpWebView.Refresh();
            helpBack.IsEnabled = helpWebView.CanGoBack;
            helpForward.IsEnabled = helpWebView.CanGoForward;
        }

        private void Help_Close(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            popupHelp.IsOpen = false;
        }

        private void Help_ViewClose(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            popupHelpView.IsOpen = false;
            // Returns to the help menu only when the view was opened from it.
            popupHelp.IsOpen = bReopenHelp;
        }

        /// <summary>
        /// This handler and the ones after it only write the latest web view event into the status
        /// line, which the navigation-completed handler later hides.
        /// </summary>
        private void HelpWebView_LoadCompleted(object sender, NavigationEventArgs e)
        {
            helpStatus.Text = "WebView load completed";
        }

        private void HelpWebView_Loaded(object sender, RoutedEventArgs e)
        {
            helpStatus.Text = "WebView loaded";
        }

        private void HelpWebView_Loading(FrameworkElement sender, object args)
        {
            helpStatus.Text = "WebView loading";
        }

        private void HelpWebView_UnviewableContentIdentified(WebView sender, WebViewUnviewableContentIdentifiedEventArgs args)
        {
            helpStatus.Text = "WebView unviewable content identified";
        }

        private void HelpWebView_UnsupportedUriSchemeIdentified(WebView sender, WebViewUnsupportedUriSchemeIdentifiedEventArgs args)
        {
            helpStatus.Text = "WebView unsupported URI scheme identified";
        }

        private void HelpWebView_UnsafeContentWarningDisplaying(WebView sender, object args)
        {
            helpStatus.Text = "WebView unsafe content warning identified";
        }

        private void HelpWebView_Unloaded(object sender, RoutedEventArgs e)
        {
            helpStatus.Text = "WebView unloaded";
        }

        private void HelpWebView_Tapped(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            helpStatus.Text = "WebView tapped";
        }

        private void HelpWebView_ContextCanceled(UIElement sender, RoutedEventArgs args)
        {
            helpStatus.Text = "WebView content cancelled";
        }

        private void HelpWebView_ContentLoading(WebView sender, WebViewContentLoadingEventArgs args)
        {
            helpStatus.Text = "WebView content loading";
        }

        private void HelpWebView_SizeChanged(object sender, Windows.UI.Xaml.SizeChangedEventArgs e)
        {
            helpStatus.Text = "WebView size changed";
        }

        private void HelpWebView_NavigationStarting(WebView sender, WebViewNavigationStartingEventArgs args)
        {
            // Starting a navigation makes the status line visible again after the last completed
            // one hid it.
            helpStatus.Visibility = Visibility.Visible;
            helpStatus.Text = "WebView navigation started: " + helpWebView.DocumentTitle;
        }

        private void HelpWebView_NavigationFailed(object sender, WebViewNavigationFailedEventArgs e)
        {
            helpStatus.Text = "WebView navigation failed: " + e.WebErrorStatus.ToString();
        }

        /// <summary>
        /// Shows "completed" for one second, then the page title for one second, then hides the
        /// status line; the back and forward buttons are updated only after these two seconds.
        /// </summary>
        private async void HelpWebView_NavigationCompleted(WebView sender, WebViewNavigationCompletedEventArgs args)
        {
            helpStatus.Text = "WebView navigation completed";
            await Task.Delay(1000);
            helpStatus.Text = helpWebView.DocumentTitle;
            await Task.Delay(1000);
            helpStatus.Visibility = Visibility.Collapsed;
            helpForward.IsEnabled = helpWebView.CanGoForward;
            helpBack.IsEnabled = helpWebView.CanGoBack;
        }



        /// <summary>
        /// The topic handlers from here on pass false, so closing the view goes back to the page
        /// instead of the help menu.
        /// </summary>
        private async void Help_SynthesizerSettings(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("The text-to-speech settings", false);
        }

        private async void Help_RecognizerSettings(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("The speech recognition settings", false);
        }

        private async void Help_CharacterVoiceProsody(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("The character voice prosody form", false);
        }

        private async void Help_CharacterModify(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("The character modify form", false);
        }
        private async void Help_ExerciseCommands(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("The exercise file commands", false);
        }

        private async void Help_ExerciseOptions(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("The exercise options", false);
        }

        private async void Help_InstalledVoices(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("How to install voices", false);
        }

        private async void Help_SelectVoice(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("The select voice form", false);
        }

        private async void Help_Characters(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("The character voices", false);
        }

        private async void Help_CreateExercises(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("Create exercises", false);
        }

        private async void Help_GroupData(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("Exercise group data", false);
        }

        private async void Help_CustomGroupData(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("Custom exercise data", false);
        }

        private async void Help_ExerciseSequencer(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("The exercise sequencer", false);
        }

        private async void Help_LogFile(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            await ShowTopic("The log-file", false);
        }
    }
}
