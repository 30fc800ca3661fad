/*
 * Drives the character voice editor and the voice and recognizer test panels. Opening the voice
 * test panel fills the character list and selects its first entry. A selection change enables the
 * editing controls according to the edit toggle and, for a non-empty ID, loads that character's
 * voices, sample texts, gender, description and name through SetCharacterData. ShouldCommit ties
 * the commit button to the same edit toggle.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Windows.Media.SpeechSynthesis;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Text; 

namespace PhysicalTherapyExercises
	{
	public sealed partial class MainPage : Windows.UI.Xaml.Controls.Page
	{
	/// <summary>
	/// Contains no await, so it completes synchronously despite being async.
	/// </summary>
	private async Task OpenCharacterVoiceTest() 					// Open the character voice test panel
		{
		panelCharacterVoiceTest.Visibility = Visibility.Visible;
		cbCharacters.ItemsSource = ClassFileCharacters.GetItemsSource(); 
		cbCharacters.SelectedIndex = 0; 
		}
	//		----------------------------------------------

	private async Task OpenRecognizerTest() 					// Open the recognizer test panel
		{
		// Method will be called from subthread because the await in items source creates a subthread, because IsEnabled true is created in the main thread 

		if (appExercise.IsChecked != true)
			{
			appExercise.IsChecked = true;
			}
		if (appExerciseFileFolders.Visibility == Visibility.Collapsed)
			{
			appExerciseFileFolders.Visibility = Visibility.Visible;
			}
		// The 200 ms pause comes after the exercise view and folder panel are switched on and
		// before the speech panel and recognizer list are filled.
		await Task.Delay(200); 
		panelFileSpeech.Visibility = Visibility.Visible;
		recognizerTestListBox.ItemsSource = await ClassSpeechDevice.GetRecognizerItemsSource(); 
		recognizerTestListBox.SelectedIndex = 0; 
		}
	//		----------------------------------------------

	private void CharacterSelectionChanged ()
		{
		// With no ID every editing control is turned off and only adding a character stays
		// available; with an ID the fields follow the edit toggle.
		characterCommit.IsEnabled = false;
		string ID = (string) cbCharacters.SelectedItem;			// May be a new character ID
		// modify is read before the empty-ID branch unchecks the edit toggle, so characterModify
		// there keeps the toggle's earlier state.
		bool modify = characterEdit.IsChecked.Value;
		if (string.IsNullOrWhiteSpace(ID))
			{
			characterEnglishProsody.IsEnabled = false;
			characterSpanishProsody.IsEnabled = false;
			characterEnglishSample.IsEnabled = false;
			characterSpanishSample.IsEnabled = false;
			characterEnglishSpeak.IsEnabled = false;
			characterSpanishSpeak.IsEnabled = false;
			characterDescription.IsEnabled = false;
			characterEnglish.IsEnabled = false;
			characterSpanish.IsEnabled = false;

			characterFemale.IsEnabled = false;
			characterMale.IsEnabled = false;
			characterName.IsEnabled = false;
			characterEdit.IsChecked = false;
			characterEdit.IsEnabled = false;
			characterModify.IsEnabled = modify;
			characterRenameID.IsEnabled = false;
			characterDeleteID.IsEnabled = false;
			characterAddID.IsEnabled = true;
			}
		else
			{
			characterEnglishProsody.IsEnabled = modify;
			characterSpanishProsody.IsEnabled = modify;
			characterEnglishSample.IsEnabled = modify;
			characterSpanishSample.IsEnabled = modify;
			characterDescription.IsEnabled = modify;
			characterEnglish.IsEnabled = modify;
			characterSpanish.IsEnabled = modify;
			characterModify.IsEnabled = modify;

			characterFemale.IsEnabled = modify;
			characterMale.IsEnabled = modify;
			characterName.IsEnabled = modify;
			characterEdit.IsEnabled = true;

			SetCharacterData(ID);				// Set the control IsEnabled accordingly 
			// Commit is disabled again after the fields are filled, so a freshly loaded character
			// starts with nothing to commit.
			characterCommit.IsEnabled = false; 
			}
		}
	//		----------------------------------------------

	private void SetCharacterData (string ID)
		{
		// A null lookup clears every field and disables both speak buttons.
		ClassCharacterData cd = ClassCharacterVoices.GetCharacterData(ID); 
		if (cd == null)
			{
			characterEnglishSpeak.IsEnabled = false;
			characterSpanishSpeak.IsEnabled = false;

			characterFemale.IsChecked = false;
			characterMale.IsChecked = false;

			characterEnglishSample.Text = ""; 
			characterSpanishSample.Text = ""; 
			characterEnglishVoice.Text = "";
			characterSpanishVoice.Text = "";
			characterDescription.Text = "";
			characterName.Text = "";
			}
		else
			{
			// Each speak button needs both a voice and non-blank sample text; with either missing
			// it stays disabled.
			characterEnglishSpeak.IsEnabled = (cd.EnglishVoice.Voice != null && !string.IsNullOrWhiteSpace(cd.EnglishVoice.Text));
			characterEnglishSample.Text = cd.EnglishVoice.Text; 
			characterSpanishSpeak.IsEnabled = (cd.SpanishVoice.Voice != null && !string.IsNullOrWhiteSpace(cd.SpanishVoice.Text));
			characterSpanishSample.Text = cd.SpanishVoice.Text; 

			if (cd.EnglishVoice.Voice == null) characterEnglishVoice.Text = ""; 
			else characterEnglishVoice.Text = cd.EnglishVoice.Voice.DisplayName;

			if (cd.SpanishVoice.Voice == null) characterSpanishVoice.Text = "";
			else characterSpanishVoice.Text = cd.SpanishVoice.Voice.DisplayName;

			// Gender is matched case-insensitively, so "Female" checks the female box; any other
			// value leaves both unchecked.
			characterFemale.IsChecked = false;
			characterMale.IsChecked = false;
			if (cd.Gender.ToLower() == "female") characterFemale.IsChecked = true; 
			else if (cd.Gender.ToLower() == "male") characterMale.IsChecked = true; 

			characterDescription.Text = cd.Description; 
			characterName.Text = cd.AliasName; 
			}
		}
	//		----------------------------------------------

	private void ShouldCommit ()
		{
		// Commit is enabled and shown green only while the edit toggle is on; otherwise it is grey
		// and disabled.
		if (characterEdit.IsChecked.Value)
			{
			characterCommit.Background = brushLightGreen;
			characterCommit.IsEnabled = true;
			}
		else 
			{
			characterCommit.Background = brushLightGray;
			characterCommit.IsEnabled = false;
			}
		}
	//		----------------------------------------------
		}	// End of class 
	}		// End of namespace 
