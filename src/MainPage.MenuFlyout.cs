/*
 * Handles several main-page menu actions and builds the exercise list from the editor text.
 * Choosing no speech recognizer cancels any running continuous recognition, saves the choice in
 * settings and syncs the three recognizer check boxes. The exercise list is rebuilt by calling
 * GetStatement again and again from a moving position in the editor text, wrapping each statement
 * in a read-only TextBox inside a ListViewItem, then adding blank rows. Help topic names come from
 * the package's help\topics folder, are sorted, and fill two list controls.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
using Windows.UI.Text;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Microsoft.AppCenter.Analytics;
using Windows.Storage.Pickers;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.Media.SpeechRecognition;
using Windows.Media.SpeechSynthesis;
using Windows.Media.Capture;
using Microsoft.AppCenter.Crashes;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Storage.FileProperties;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.System.Display;

namespace PhysicalTherapyExercises {
	public sealed partial class MainPage : Page {
		private async void MenuFlyoutUseNoSpeechRecognizer_Click(object sender, RoutedEventArgs e) {
			// Acts only when the click leaves the item checked; unchecking it changes no settings
			// and no recognizer state.
			if (this.xbUseNoSpeechRecognizer.IsChecked.Value) {
				if (this.ContinuousRecognition != null) {
					// Errors from cancelling are swallowed, so the reference is still cleared and
					// the settings below are still written.
					try {
						await this.ContinuousRecognition.CancelAsync();
					} catch (Exception) {
					}
					this.ContinuousRecognition = null;
				}

				// The three recognizer settings are all written, so exactly one of them is true
				// after this runs.
				MainPage.Settings.Values["xbUseEnglishSpeechRecognizer"] = false;
				MainPage.Settings.Values["xbUseSpanishSpeechRecognizer"] = false;
				MainPage.Settings.Values["xbUseNoSpeechRecognizer"] = true;

				this.xbUseEnglishSpeechRecognizer.IsChecked = false;
				this.xbUseSpanishSpeechRecognizer.IsChecked = false;
				this.xbUseNoSpeechRecognizer.IsChecked = true;

				this.appStatus.Visibility = Visibility.Visible;

				this.bUseSpeechRecognizer = false;
				this.bDoNotStartRecognizer = false;
			}
		}

		/// <summary>
		/// Returns true if at least one statement was found. ED carries the scan position: Int0 and
		/// IntN are set to the current index before each GetStatement call. After a match, IntN
		/// becomes the next index. When nothing matches at i, the index moves on by one character,
		/// so a failed match cannot stall the loop.
		/// </summary>
		private async Task<bool> GetExerciseListViewItems() { // Call this method only after loading the exercise file
			bool bFoundTextToSpeak = false;
			this.exerciseListView.Items.Clear();

			// IntE bounds the scan to the full length of the editor text.
			var ED = new ClassExerciseData() {
				IntE = this.exerciseEditWindow.Text.Length
			};
			for (int i = 0; i < this.exerciseEditWindow.Text.Length;) {
				ED.Int0 = i;
				ED.IntN = i;
				if (await this.GetStatement(ED)) bFoundTextToSpeak = true;
				else {
					++i;
					continue;
				}
				var tb = new TextBox() {
					IsReadOnly = true,
					Background = null,
					BorderBrush = null,
					Foreground = this.brushBlack,
					IsDoubleTapEnabled = true,
					TextWrapping = TextWrapping.Wrap,
					Text = ED.Statement.Trim(),
					VerticalContentAlignment = VerticalAlignment.Center
				};
				// The test runs on the upper-cased statement, so "<title: Knee>" becomes "<TITLE:
				// KNEE>" and matches. Title lines get the larger bold font. Lines containing ";
				// [G] " get the smaller bold one only when they are not titles.
				if (ED.Statement.ToUpper().Contains("<TITLE: ")) {
					tb.FontWeight = Windows.UI.Text.FontWeights.Bold;
					tb.FontSize = 24;
				} else if (ED.Statement.ToUpper().Contains("; [G] ")) {
					tb.FontWeight = Windows.UI.Text.FontWeights.Bold;
					tb.FontSize = 18;
				}
				tb.SelectionChanged += this.Exercise_TextBoxSelectionChanged;
				tb.GotFocus += this.TextBox_GotFocus;

				var lvi = new ListViewItem() {
					Content = tb,
					MinHeight = 19,
					IsDoubleTapEnabled = true, // Otherwise the the double-tapped event won't work
					IsTapEnabled = true
				};
				lvi.DoubleTapped += this.Exercise_ListViewItemDoubleTapped;
				lvi.Tapped += this.Exercise_ListViewItemTapped;
				this.exerciseListView.Items.Add(lvi);
				// Resumes after the statement just read; if GetStatement set IntN to 41, the next
				// scan starts at index 41.
				i = ED.IntN;
			}

			// These padding rows get no tap or selection handlers, so tapping them does nothing.
			for (int i = 0; i < 8; ++i) { // A hack to make sure there's enough space to scroll to the last line
				var tb = new TextBox() {
					Text = "",
					IsReadOnly = true,
					Background = null,
					BorderBrush = null
				};
				var lvi = new ListViewItem() {
					Content = tb,
					MinHeight = 19
				};
				this.exerciseListView.Items.Add(lvi);
			}
			return bFoundTextToSpeak;
		}

		private async void MenuFlyoutAbout_Click(object sender, RoutedEventArgs e) {
			// The help popup is closed while the dialog shows. It is reopened once ShowAsync
			// returns, whether or not it was open before.
			this.popupHelp.IsOpen = false;
			TextBlock txtBlock = new TextBlock() {
				Text =
					"Version " + MainPage.kVersion + "\r\n" +
					"\r\n" +
					"Copyright: 2019, Sample Studio\r\n" +
					"Web-site: http://www.sample-studio.example\r\n" +
					"\r\n" +
					"Physical Therapy Exercises that uses text-to-speech and speech recognition for the Microsoft Windows 10 Universal Windows Platform.\r\n" +
					"\r\n" +
					"Contact:\r\n" +
						"email: support@sample-studio.example\r\n" +
						"subject: Physical Therapy Exercises version " + MainPage.kVersion + "\r\n" +
						"contact: Alex\r\n" +
					"",
				FontWeight = FontWeights.SemiBold,
				HorizontalAlignment = HorizontalAlignment.Left,
				TextWrapping = TextWrapping.Wrap,
				FontSize = 14
			};
			var dialog = new ContentDialog() {
				Title = "About Physical Therapy Exercises",
				CloseButtonText = "Close",
				Content = txtBlock
			};
			await dialog.ShowAsync();
			this.popupHelp.IsOpen = true;
		}

		private async Task GetHelpTopics() {
			try {
				// A missing help folder makes GetFolderAsync throw. A missing topics folder makes
				// TryGetItemAsync return null, which is turned into a clearer message.
				var helpFolder = await Package.Current.InstalledLocation.GetFolderAsync("help");
				var topicsFolder = await helpFolder.TryGetItemAsync("topics");
				if (topicsFolder == null) throw new Exception(string.Format("GetHelpTopics: Could not find {0}\\topics", helpFolder.Path));
				var topicsFiles = await (await helpFolder.GetFolderAsync("topics")).GetFilesAsync();

				if (topicsFiles.Count == 0) throw new Exception(string.Format("GetHelpTopics: Could not find {0}\\topics files", helpFolder.Path));
				// The lists are cleared only after files were found, so an earlier failure leaves
				// the old entries in place.
				this.helpTopicNames.Clear();
				this.helpTopics.Items.Clear();
				this.helpTopicList.Items.Clear();
				foreach (var file in topicsFiles) {
					this.helpTopicNames.Add(file.DisplayName);
				}
				// DisplayName is sorted with the default string comparison, so both list controls
				// show the same order.
				this.helpTopicNames.Sort();
				foreach (var n in this.helpTopicNames) {
					this.helpTopicList.Items.Add(n);
					this.helpTopics.Items.Add(n);
				}
			} catch (Exception exc) {
				// Every failure ends here as a message, and the method then returns normally.
				await ClassMessage.Show("Could not load the topic list box", exc.Message);
			}
		}

		private async Task MenuFlyoutCharacterVoiceTest_Click(object sender, RoutedEventArgs e) {
			try {
				StorageFile file;
				// A missing file throws here and is reported by the outer handler with the
				// expected path. Loading failures are caught by the inner handler.
				file = await this.exercisesFolder.GetFileAsync("Character Voice Test.exercise");
				try {
					await OpenExercise(file, true, true);

					// The Exercise Sequencer Checkbox must be unchecked after the exercise is loaded
					//   because it causes a call to OpenExercise, which
					//   checks the Setting, notices that the user wants
					//   to run the Exercise Sequencer, thus setting up
					//   the sequence and loading the first exercise.
					// We want to load up this specific exercise file, not
					//   the first exercise in the sequencer.
					MainPage.Settings.Values["exerciseSequencerEnabled"] = this.exerciseSequencerEnabled.IsChecked = false;
				} catch (Exception exc) {
					await ClassMessage.Show("Could not open the Character Voice Test file",
						string.Format("{0}\r\n{1}", file.Path, exc.Message));
				}
			} catch (Exception exc) {
				await ClassMessage.Show("",
					string.Format("{0}\r\n" +
						"{1}\\Character Voice Test.exercise", exc.Message, exercisesFolder.Path));
			}
		}
	}
}
