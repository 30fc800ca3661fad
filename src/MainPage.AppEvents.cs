/*
 * Sets up the main page's starting state and handles page-wide events: window resizing, app
 * suspension, exiting, and the exercise-files commands popup. The constructor fills in defaults
 * and subscribes to application-level events before the XAML tree is built. On every size change,
 * ResizeExerciseWindows sizes each panel from the page's ActualHeight and ActualWidth minus
 * GetWorkingHeight. Exiting asks the user to confirm, then awaits ExerciseStop before closing the
 * app.
 */
using System;
using System.Collections.Generic;

using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Input;
using Windows.Media.SpeechSynthesis;
using Microsoft.AppCenter.Crashes;
using Windows.UI;
using Windows.ApplicationModel;
using Windows.UI.Popups;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Page
    {
        public MainPage()
        {
            exerciseSequencerList = new ClassExerciseSequencerList();
            command = COMMAND.None;

            brushLightSalmon = new SolidColorBrush(Colors.LightSalmon);
            brushLightYellow = new SolidColorBrush(Colors.LightYellow);
            brushLightGreen = new SolidColorBrush(Colors.LightGreen);
            brushLightBlue = new SolidColorBrush(Colors.LightBlue);
            brushLightGray = new SolidColorBrush(Colors.LightGray);
            brushTomato = new SolidColorBrush(Colors.Tomato);
            brushYellow = new SolidColorBrush(Colors.Yellow);
            brushBlack = new SolidColorBrush(Colors.Black);
            brushWhite = new SolidColorBrush(Colors.White);

            helpTopicNames = new List<String>();
            groupIndexes = new List<int>();

            // Starts at -1, which is outside any valid list index.
            groupIndex = -1;

            bStartExerciseSequence = true;
            bUseSpeechSynthesizers = true;

            // This default is replaced when the user picks a value in
            // Recognizer_SayStartPauseSecondsChanged.
            iSayStartPauseSeconds = 3;
            // Both repeat bounds start at -1, which is outside any valid index.
            iRepeatStartIndex = -1;
            iRepeatStopIndex = -1;

            startSilenceTimeout = 5000;          // Wait this long at the start of a recognition for speech
            endSilenceTimeout = 150;             // Wait this long at the end of a recognition for speech
            babbleTimeout = 4000;                // Wait this long at the mic start up

            groupData = new ClassGroupData();

            // These are subscribed on the application object, so unhandled exceptions from
            // anywhere in the app reach Current_UnhandledException.
            Windows.UI.Xaml.Application.Current.UnhandledException += Current_UnhandledException;
            Windows.UI.Xaml.Application.Current.Suspending += App_Suspending;
            Windows.UI.Xaml.Application.Current.Resuming += App_Resuming;

            // Fields are assigned before this call, so handlers raised while the markup loads see
            // the defaults set above.
            InitializeComponent();
        }

        /// <summary>
        /// The deferral is taken and completed at once, so nothing is saved between the two calls;
        /// the null-conditional skips Complete if no deferral came back.
        /// </summary>
        private void App_Suspending(object sender, Windows.ApplicationModel.SuspendingEventArgs e)
        {
            // Ensure that required application state is persisted here.

            var deferral = e.SuspendingOperation.GetDeferral();
            deferral?.Complete();
        }

        private void App_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeExerciseWindows();
        }

        /// <summary>
        /// Most heights are ActualHeight minus the working height; for example, with ActualHeight
        /// 900 and working height 100, the edit and list scroll viewers get 800 and the disclaimer
        /// gets 770.
        /// </summary>
        private void ResizeExerciseWindows()
        {
            double workingHeight = GetWorkingHeight();

            // Resize the Exercise Edit
            exerciseEditWindowScrollViewer.Height = ActualHeight - workingHeight;

            // Resize the Exercise File list page
            exerciseListViewScrollViewer.Height = ActualHeight - workingHeight;

            // Resize the Disclaimer page; should be the same as the list page
            disclaimerBorder.Width = ActualWidth - 4;
            // The disclaimer scroll viewer is kept 30 less than the list page, so it must be set
            // after the list scroll viewer.
            disclaimerScrollviewer.Height = exerciseListViewScrollViewer.Height - 30;

            // Resize the Log File page
            if (ActualWidth < 600)
                logFileBorder.Width = ActualWidth;
            else
                logFileBorder.Width = 600;

            // Resize the custom page
            double heightBelowWorking;

            // For example, a working height of 100, a border of 200 and buttons of 50 give 350, so
            // a 700-high window sets the scroll viewer to 350.
            heightBelowWorking = workingHeight + customBorder.ActualHeight + customButtons.ActualHeight;

            // The height is only changed when the window is taller than the fixed parts and under
            // 800; otherwise the scroll viewer keeps its previous height.
            if (ActualHeight > heightBelowWorking && ActualHeight < 800)
            {
                customScrollViewer.Height = ActualHeight - heightBelowWorking;
            }

            // Resize the exercise creeater page
            heightBelowWorking = workingHeight + exerciseCreateStackPanel.ActualHeight;

            if (ActualHeight > heightBelowWorking && ActualHeight < 800)
            {
                exerciseCreateScrollViewer.Height = ActualHeight - heightBelowWorking;
            }

            // Resize the sequence editor
            double sequenceHeight = workingHeight;

            // The extra 18 is added on top of the sequencer group's own height.
            sequenceHeight += exerciseSequencerGroup.ActualHeight + 18;

            if (ActualHeight > sequenceHeight)
                exerciseSequencerListScrollViewer.Height = ActualHeight - sequenceHeight;

            // The border is capped at 500; at 500 the title becomes 412, the scroll viewer 492 and
            // the grid view 474.
            if (ActualWidth < 500)
                exerciseSequencerBorder.Width = ActualWidth;
            else
                exerciseSequencerBorder.Width = 500;

            exerciseSequencerListTitle.Width = exerciseSequencerBorder.Width - 88;
            exerciseSequencerListScrollViewer.Width = exerciseSequencerBorder.Width - 8;
            exerciseSequencerListGridView.Width = exerciseSequencerListScrollViewer.Width - 18;

            // Resize the exercise files listing (use the Version sized editbox for scaling)
            ListViewSizeChanged(exerciseListView);
        }

        /// <summary>
        /// Each item's content is cast to TextBox, and its width is set from the page's ActualWidth
        /// minus 40, not from the list's own width.
        /// </summary>
        private void ListViewSizeChanged(ListView listView)
        {
            // Resize all textboxes based on the ListView width

            try
            {
                foreach (ListViewItem item in listView.Items)
                {
                    var textBox = (TextBox)item.Content;
                    textBox.Width = ActualWidth - 40;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an item whose content is not a TextBox, is rethrown as a
                // plain Exception that carries only the original message text.
                throw new Exception(string.Format("ListViewSizeChangede:\r\n{0}", ex.Message));
            }
        }

        private void App_Resuming(object sender, object e)
        {
        }

        private async void App_ExerciseSequencerClose(object sender, object e)
        {
            // Triggered whenever the user closes the popup

            await exerciseSequencerList.ShouldSave();
        }

        /// <summary>
        /// Nothing happens unless the user answers yes.
        /// </summary>
        private async void App_Exit(object sender, TappedRoutedEventArgs e)
        {
            // Exit the application
            if (await ClassMessage.ShowYesNo("Exit \"Physical Therapy Exercises\"", "Do you want to exit?"))
            {
                // Running exercises are stopped and awaited before the application is asked to
                // exit.
                await ExerciseStop();
                Windows.UI.Xaml.Application.Current.Exit();
            }
            return;
        }

        private void App_ExerciseFilesCommands(object sender, TappedRoutedEventArgs e)
        {
            // Allows running commands on the exercise files

            UpdateExerciseCommands();

            // Resize the editor
            double workingHeight = GetWorkingHeight();
            // The popup's scroll viewer gets the same working-height subtraction as the other
            // pages, plus 44.
            exerciseCommandScrollViewer.Height = ActualHeight - workingHeight - 44;

            // The popup opens only after the commands are updated and the viewer is sized.
            popupExerciseFiles.IsOpen = true;
        }

        private void App_ExercisesCommandsClose(object sender, TappedRoutedEventArgs e)
        {
            popupExerciseFiles.IsOpen = false;
        }
    }
}
