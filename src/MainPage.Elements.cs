// The page's named elements and their event wiring: the work that the XAML compiler would generate
// from MainPage.xaml (no XAML compiler runs here), in its plainest form.
using System;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Markup;
using Windows.UI.Xaml.Media;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Page
    {
        // The app bars
        AppBarButton appExercisesStart, appExercisesStop, appExercisesRestart, appExerciseEdit, appExerciseSequencer;
        /// <summary>
        /// These buttons sit in the command bar's secondary commands, in the order they are added
        /// there.
        /// </summary>
        AppBarButton appExerciseFileFolders, appExercisesSpeech, appExercisesRecognition, appExercisesCharacters, appExit;
        /// <summary>
        /// The only toggle among the primary commands.
        /// </summary>
        AppBarToggleButton appExercise;

        // The exercise window
        Border appStatus, exerciseWindowStatusBorder, exerciseListViewBorder, exerciseEditWindowBorder;
        /// <summary>
        /// Each TextBlock is the Child of the Border named after it: appStatus and
        /// exerciseWindowStatusBorder.
        /// </summary>
        TextBlock appStatusBlock, exerciseWindowStatus;
        ScrollViewer exerciseListViewScrollViewer, exerciseEditWindowScrollViewer;
        /// <summary>
        /// Extended selection lets several exercises be selected at once with Ctrl or Shift.
        /// </summary>
        ListView exerciseListView;
        /// <summary>
        /// A multi-line, wrapping text box whose border starts collapsed; every change to its text
        /// raises Exercise_TextChanged.
        /// </summary>
        TextBox exerciseEditWindow;
        /// <summary>
        /// Share their Tapped handlers with the app bar's Start and Stop buttons.
        /// </summary>
        Button exercisesStart, exercisesStop;
        /// <summary>
        /// Both start collapsed; panelFileSpeech holds recognizerTestListBox.
        /// </summary>
        StackPanel panelCharacterVoiceTest, panelFileSpeech;
        ListBox recognizerTestListBox;

        // The popups
        Popup popupPermitCrashReport, popupLogFile, popupDisclaimer, popupHelp, popupHelpView, popupExerciseFiles;
        Popup popupExerciseOptions, popupCreateExercises, popupGroupData, popupCustomExercise, popupExerciseSequencer;
        Popup popupRecognizerSettings, popupSynthesizerSettings, popupInstalledVoices, popupCharacterVoices;
        Popup popupCharacterModify, popupSelectVoice, popupProsodyEnglish, popupProsodySpanish, popupWhatCanISay;

        // The log file and the disclaimer
        Border logFileBorder, disclaimerBorder;
        /// <summary>
        /// tbLogFile sits in an unnamed ScrollViewer, tbDisclaimer in disclaimerScrollviewer.
        /// </summary>
        TextBlock tbLogFile, tbDisclaimer;
        ScrollViewer disclaimerScrollviewer;

        // Help
        ComboBox helpTopicList;
        /// <summary>
        /// helpTopicList follows the topic buttons in popupHelp; helpView is the Border that
        /// popupHelpView shows.
        /// </summary>
        Border helpView;
        Button helpBack, helpForward;
        ListView helpTopics;
        TextBlock helpStatus;
        /// <summary>
        /// The WebView is the last element of the help view, below helpTopics and helpStatus.
        /// </summary>
        WebView helpWebView;

        // The exercise files commands and options
        ScrollViewer exerciseCommandScrollViewer;
        /// <summary>
        /// Open, Delete, Install the exercises and Documents folder have no fields but still get
        /// handlers through their names.
        /// </summary>
        Button exerciseNew, exerciseEdit, exerciseSave, exerciseSaveAs, exerciseClose, exerciseEditCut, exerciseEditCopy, exerciseEditPaste;
        CheckBox xbUseCustomExercises, skipInstructions, exerciseRepeatSelection, exerciseRepeatExercise, xbEnableDiagrams;

        // Creating exercises
        StackPanel exerciseCreateStackPanel;
        /// <summary>
        /// Holds the 17 group check boxes: B1 to B7 and S7 to S16.
        /// </summary>
        ScrollViewer exerciseCreateScrollViewer;
        CheckBox xbGroupB1, xbGroupB2, xbGroupB3, xbGroupB4, xbGroupB5, xbGroupB6, xbGroupB7;
        CheckBox xbGroupS7, xbGroupS8, xbGroupS9, xbGroupS10, xbGroupS11, xbGroupS12, xbGroupS13, xbGroupS14, xbGroupS15, xbGroupS16;
        /// <summary>
        /// bnCreateExercise starts disabled.
        /// </summary>
        Button bnCreateExercise, bnGroupOkay, bnCustomOkay;
        TextBlock groupName, groupHeading;
        /// <summary>
        /// Each ContentControl wraps the ComboBox of the same topic, whose Header is its label.
        /// </summary>
        ContentControl groupDuration, groupRounds, groupSteps, groupHolds;
        ComboBox cbDuration, cbRounds, cbSteps, cbHolds;
        Border customBorder;
        /// <summary>
        /// customButtons is a Row whose Name is set directly after it is built, without going
        /// through Named, so it never reaches Connect.
        /// </summary>
        StackPanel customButtons;
        ScrollViewer customScrollViewer;
        /// <summary>
        /// All five share Exercise_CustomChanged for TextChanged.
        /// </summary>
        TextBox customTitle, customName, customInstructions, customStartInstructions, customExercises;

        // The exercise sequencer
        Border exerciseSequencerBorder;
        /// <summary>
        /// Built on its own, then placed above the sequencer's scroll viewer in the popup.
        /// </summary>
        StackPanel exerciseSequencerGroup;
        TextBlock exerciseSequencerListTitle, exerciseSequencerFile, exerciseSequencerListTextBlock;
        CheckBox exerciseSequencerEnabled;
        /// <summary>
        /// These items sit in the Files and Options flyouts of the sequencer.
        /// </summary>
        MenuFlyoutItem exerciseSequencerFileSave, exerciseSequencerFileClose;
        MenuFlyoutItem exerciseSequencerUncheckAll, exerciseSequenceFileRemove, exerciseSequencerClear;
        ScrollViewer exerciseSequencerListScrollViewer;
        /// <summary>
        /// Multiple selection, with CanReorderItems and AllowDrop both set so items can be dragged
        /// into a new order.
        /// </summary>
        GridView exerciseSequencerListGridView;

        // Speech recognizer and synthesizer settings
        CheckBox xbUseEnglishSpeechRecognizer, xbUseSpanishSpeechRecognizer, xbUseNoSpeechRecognizer, xbIgnoreSayStart;
        ComboBox cbSayStartPauseSeconds;
        /// <summary>
        /// Their handlers run on LostFocus, so a typed value is applied when focus leaves the box,
        /// not on each key.
        /// </summary>
        TextBox tbSpeechRecognizerStartSilence, tbSpeechRecognizerEndSilence;
        CheckBox xbUseEnglishSpeechSynthesizers, xbUseSpanishSpeechSynthesizers;
        /// <summary>
        /// tbYouCanSay is the wrapping text of popupWhatCanISay; installedVoicesTextBlock sits
        /// above installedVoiceListView.
        /// </summary>
        TextBlock installedVoicesTextBlock, tbYouCanSay;
        ListView installedVoiceListView;

        // Character voices
        ScrollViewer charactersScrollViewer, SelectVoiceList;
        ComboBox cbCharacters;
        CheckBox characterEdit, characterSpeakRepeat;
        Button characterModify, characterCommit, characterEnglish, characterSpanish, characterEnglishProsody, characterSpanishProsody;
        Button characterEnglishSpeak, characterSpanishSpeak, characterAddID, characterDeleteID, characterRenameID;
        TextBox characterName, characterDescription, characterEnglishSample, characterSpanishSample, characterNewID;
        /// <summary>
        /// Both share GroupName "gender", so checking one unchecks the other, and both raise
        /// Exercise_CharacterGenderChanged.
        /// </summary>
        RadioButton characterFemale, characterMale;
        /// <summary>
        /// characterExerciseScan and characterExerciseName start collapsed.
        /// </summary>
        TextBlock characterEnglishVoice, characterSpanishVoice, characterOldID, characterErrorID, characterExerciseScan, characterExerciseName;
        /// <summary>
        /// The ranges match ClassVoiceData's defaults and bounds: volume 0 to 6, pitch 0 to 5, rate
        /// 0 to 3.
        /// </summary>
        Slider prosodyEnglishVolume, prosodyEnglishPitch, prosodyEnglishRate, prosodySpanishVolume, prosodySpanishPitch, prosodySpanishRate;
        TextBlock prosodyEnglishVolumeTitle, prosodyEnglishPitchTitle, prosodyEnglishRateTitle;
        TextBlock prosodySpanishVolumeTitle, prosodySpanishPitchTitle, prosodySpanishRateTitle;

        /// <summary>
        /// Makes InitializeComponent build the tree and attach handlers only once; a second call
        /// returns at once and so adds no duplicate handlers.
        /// </summary>
        private bool _contentLoaded;
        /// <summary>
        /// Counter that Named increments, so elements get 1, 2, 3 and so on; 0 stays reserved for
        /// the page.
        /// </summary>
        private int connectionId;

        /// <summary>
        /// Creates the page's elements, composes them and connects their events.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;

            Resources["PhysicalTherapyInputControlBrush"] = new SolidColorBrush(Colors.White);
            Connect(0, this);

            // The app bars
            var commands = new CommandBar();
            AddCommands(commands.PrimaryCommands,
                appExercisesStart = Named(new AppBarButton { Label = "Start" }, "appExercisesStart"),
                appExercisesStop = Named(new AppBarButton { Label = "Stop" }, "appExercisesStop"),
                appExercisesRestart = Named(new AppBarButton { Label = "Reset" }, "appExercisesRestart"),
                appExerciseEdit = Named(new AppBarButton { Label = "Edit" }, "appExerciseEdit"),
                appExerciseFileFolders = Named(new AppBarButton { Label = "Files" }, "appExerciseFileFolders"),
                appExerciseSequencer = Named(new AppBarButton { Label = "Sequencer" }, "appExerciseSequencer"),
                appExercise = Named(new AppBarToggleButton { Label = "Exercise" }, "appExercise"));
            var menu = new MenuFlyout();
            AddItems(menu.Items,
                Named(new MenuFlyoutItem { Text = "Reopen the previous exercise" }, "menuReopenExercise"),
                Named(new MenuFlyoutItem { Text = "Speech recognition test" }, "menuSpeechRecognitionTest"),
                Named(new MenuFlyoutItem { Text = "Character voice test" }, "menuCharacterVoiceTest"),
                Named(new MenuFlyoutItem { Text = "Use no speech recognizer" }, "menuUseNoSpeechRecognizer"),
                Named(new MenuFlyoutItem { Text = "About" }, "menuAbout"));
            AddCommands(commands.SecondaryCommands,
                Named(new AppBarButton { Label = "Exercise options" }, "appExerciseOptions"),
                appExercisesSpeech = Named(new AppBarButton { Label = "Speech synthesizers" }, "appExercisesSpeech"),
                appExercisesRecognition = Named(new AppBarButton { Label = "Speech recognizers" }, "appExercisesRecognition"),
                appExercisesCharacters = Named(new AppBarButton { Label = "Character voices" }, "appExercisesCharacters"),
                Named(new AppBarButton { Label = "Help" }, "appHelp"),
                Named(new AppBarButton { Label = "Log file" }, "appLogFile"),
                Named(new AppBarButton { Label = "Disclaimer" }, "appDisclaimer"),
                Named(new AppBarButton { Label = "More", Flyout = menu }, "appMenu"),
                Named(new AppBarButton { Label = "Restart" }, "appRestart"),
                appExit = Named(new AppBarButton { Label = "Exit" }, "appExit"));
            BottomAppBar = commands;
            TopAppBar = Named(new CommandBar(), "topAppBar");

            // The exercise window
            var page = new StackPanel();
            AddChildren(page.Children,
                appStatus = Named(new Border { Child = appStatusBlock = Named(new TextBlock(), "appStatusBlock") }, "appStatus"),
                exerciseWindowStatusBorder = Named(new Border { Child = exerciseWindowStatus = Named(new TextBlock(), "exerciseWindowStatus") }, "exerciseWindowStatusBorder"),
                Row(exercisesStart = Named(new Button { Content = "Start" }, "exercisesStart"),
                    exercisesStop = Named(new Button { Content = "Stop" }, "exercisesStop")),
                exerciseListViewBorder = Named(new Border
                {
                    Child = exerciseListViewScrollViewer = Named(new ScrollViewer
                    {
                        Content = exerciseListView = Named(new ListView { SelectionMode = ListViewSelectionMode.Extended }, "exerciseListView")
                    }, "exerciseListViewScrollViewer")
                }, "exerciseListViewBorder"),
                exerciseEditWindowBorder = Named(new Border
                {
                    Visibility = Visibility.Collapsed,
                    Child = exerciseEditWindowScrollViewer = Named(new ScrollViewer
                    {
                        Content = exerciseEditWindow = Named(new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap }, "exerciseEditWindow")
                    }, "exerciseEditWindowScrollViewer")
                }, "exerciseEditWindowBorder"),
                panelCharacterVoiceTest = Named(new StackPanel { Visibility = Visibility.Collapsed }, "panelCharacterVoiceTest"),
                panelFileSpeech = Named(new StackPanel { Visibility = Visibility.Collapsed }, "panelFileSpeech"));
            panelFileSpeech.Children.Add(recognizerTestListBox = Named(new ListBox(), "recognizerTestListBox"));

            // The crash report, the log file and the disclaimer
            var crashReport = new StackPanel();
            AddChildren(crashReport.Children,
                new TextBlock { Text = "The program ended unexpectedly the last time it ran. May it send the crash report?", TextWrapping = TextWrapping.Wrap },
                Row(Named(new Button { Content = "Show" }, "crashReportShow"),
                    Named(new Button { Content = "Send" }, "crashReportSend"),
                    Named(new Button { Content = "Always send" }, "crashReportAlwaysSend"),
                    Named(new Button { Content = "Don't send" }, "crashReportDoNotSend")));
            popupPermitCrashReport = Named(new Popup { Child = crashReport }, "popupPermitCrashReport");
            var logFile = new StackPanel();
            AddChildren(logFile.Children,
                new ScrollViewer { Content = tbLogFile = Named(new TextBlock { TextWrapping = TextWrapping.Wrap }, "tbLogFile") },
                Named(new Button { Content = "Close" }, "logFileClose"));
            popupLogFile = Named(new Popup { Child = logFileBorder = Named(new Border { Child = logFile }, "logFileBorder") }, "popupLogFile");
            var disclaimer = new StackPanel();
            AddChildren(disclaimer.Children,
                disclaimerScrollviewer = Named(new ScrollViewer { Content = tbDisclaimer = Named(new TextBlock { TextWrapping = TextWrapping.Wrap }, "tbDisclaimer") }, "disclaimerScrollviewer"),
                Row(Named(new Button { Content = "Accept" }, "disclaimerAccept"),
                    Named(new Button { Content = "Reject" }, "disclaimerReject")));
            popupDisclaimer = Named(new Popup { Child = disclaimerBorder = Named(new Border { Child = disclaimer }, "disclaimerBorder") }, "popupDisclaimer");

            // Help
            var help = new StackPanel();
            foreach (var topic in new[] { "Content", "SynthesizerSettings", "RecognizerSettings", "CharacterVoiceProsody", "CharacterModify",
                "ExerciseCommands", "ExerciseOptions", "InstalledVoices", "SelectVoice", "Characters", "CreateExercises", "GroupData",
                "CustomGroupData", "ExerciseSequencer", "LogFile", "About", "Online", "GoToWebSite", "Close" })
                help.Children.Add(Named(new Button { Content = topic }, "help" + topic));
            help.Children.Add(helpTopicList = Named(new ComboBox(), "helpTopicList"));
            popupHelp = Named(new Popup { Child = help }, "popupHelp");
            var helpPanel = new StackPanel();
            AddChildren(helpPanel.Children,
                Row(helpBack = Named(new Button { Content = "Back" }, "helpBack"),
                    helpForward = Named(new Button { Content = "Forward" }, "helpForward"),
                    Named(new Button { Content = "Refresh" }, "helpRefresh"),
                    Named(new Button { Content = "Close" }, "helpViewClose")),
                helpTopics = Named(new ListView(), "helpTopics"),
                helpStatus = Named(new TextBlock(), "helpStatus"),
                helpWebView = Named(new WebView(), "helpWebView"));
            popupHelpView = Named(new Popup { Child = helpView = Named(new Border { Child = helpPanel }, "helpView") }, "popupHelpView");

            // The exercise files commands and options
            var fileCommands = new StackPanel();
            AddChildren(fileCommands.Children,
                exerciseNew = Named(new Button { Content = "New" }, "exerciseNew"),
                Named(new Button { Content = "Open" }, "exerciseOpen"),
                exerciseEdit = Named(new Button { Content = "Edit" }, "exerciseEdit"),
                exerciseSave = Named(new Button { Content = "Save" }, "exerciseSave"),
                exerciseSaveAs = Named(new Button { Content = "Save as" }, "exerciseSaveAs"),
                exerciseClose = Named(new Button { Content = "Close" }, "exerciseClose"),
                Named(new Button { Content = "Delete" }, "exerciseDelete"),
                exerciseEditCut = Named(new Button { Content = "Cut" }, "exerciseEditCut"),
                exerciseEditCopy = Named(new Button { Content = "Copy" }, "exerciseEditCopy"),
                exerciseEditPaste = Named(new Button { Content = "Paste" }, "exerciseEditPaste"),
                Named(new Button { Content = "Install the exercises" }, "exerciseInstall"),
                Named(new Button { Content = "Documents folder" }, "exerciseFolder"),
                Named(new Button { Content = "Close commands" }, "exerciseCommandsClose"));
            popupExerciseFiles = Named(new Popup { Child = exerciseCommandScrollViewer = Named(new ScrollViewer { Content = fileCommands }, "exerciseCommandScrollViewer") }, "popupExerciseFiles");
            var options = new StackPanel();
            AddChildren(options.Children,
                xbUseCustomExercises = Named(new CheckBox { Content = "Use custom exercises" }, "xbUseCustomExercises"),
                skipInstructions = Named(new CheckBox { Content = "Skip instructions" }, "skipInstructions"),
                exerciseRepeatSelection = Named(new CheckBox { Content = "Repeat selection" }, "exerciseRepeatSelection"),
                exerciseRepeatExercise = Named(new CheckBox { Content = "Repeat exercise" }, "exerciseRepeatExercise"),
                xbEnableDiagrams = Named(new CheckBox { Content = "Enable diagrams" }, "xbEnableDiagrams"),
                Named(new Button { Content = "Create exercises" }, "exerciseCreateExercisesOpen"),
                Named(new Button { Content = "Close" }, "exerciseOptionsClose"));
            popupExerciseOptions = Named(new Popup { Child = options }, "popupExerciseOptions");

            // Creating exercises
            var groups = new StackPanel();
            AddChildren(groups.Children,
                xbGroupB1 = Group("B1"), xbGroupB2 = Group("B2"), xbGroupB3 = Group("B3"), xbGroupB4 = Group("B4"),
                xbGroupB5 = Group("B5"), xbGroupB6 = Group("B6"), xbGroupB7 = Group("B7"),
                xbGroupS7 = Group("S7"), xbGroupS8 = Group("S8"), xbGroupS9 = Group("S9"), xbGroupS10 = Group("S10"), xbGroupS11 = Group("S11"),
                xbGroupS12 = Group("S12"), xbGroupS13 = Group("S13"), xbGroupS14 = Group("S14"), xbGroupS15 = Group("S15"), xbGroupS16 = Group("S16"));
            var create = new StackPanel();
            AddChildren(create.Children,
                exerciseCreateStackPanel = Named(new StackPanel(), "exerciseCreateStackPanel"),
                exerciseCreateScrollViewer = Named(new ScrollViewer { Content = groups }, "exerciseCreateScrollViewer"));
            AddChildren(exerciseCreateStackPanel.Children,
                Named(new Button { Content = "Balance" }, "toggleBalances"),
                Named(new Button { Content = "Strengthening" }, "toggleStrengthening"),
                bnCreateExercise = Named(new Button { Content = "Create", IsEnabled = false }, "bnCreateExercise"),
                Named(new Button { Content = "Close" }, "createExercisesClose"));
            popupCreateExercises = Named(new Popup { Child = create }, "popupCreateExercises");
            var groupPanel = new StackPanel();
            AddChildren(groupPanel.Children,
                groupName = Named(new TextBlock(), "groupName"),
                groupDuration = Named(new ContentControl { Content = cbDuration = Named(new ComboBox { Header = "Duration" }, "cbDuration") }, "groupDuration"),
                groupRounds = Named(new ContentControl { Content = cbRounds = Named(new ComboBox { Header = "Rounds" }, "cbRounds") }, "groupRounds"),
                groupSteps = Named(new ContentControl { Content = cbSteps = Named(new ComboBox { Header = "Steps" }, "cbSteps") }, "groupSteps"),
                groupHolds = Named(new ContentControl { Content = cbHolds = Named(new ComboBox { Header = "Holds" }, "cbHolds") }, "groupHolds"),
                Row(bnGroupOkay = Named(new Button { Content = "OK" }, "bnGroupOkay"),
                    Named(new Button { Content = "Close" }, "groupDataClose")));
            popupGroupData = Named(new Popup { Child = groupPanel }, "popupGroupData");
            var customFields = new StackPanel();
            AddChildren(customFields.Children,
                customTitle = Named(new TextBox { Header = "Title" }, "customTitle"),
                customName = Named(new TextBox { Header = "Name" }, "customName"),
                customInstructions = Named(new TextBox { Header = "Instructions", AcceptsReturn = true }, "customInstructions"),
                customStartInstructions = Named(new TextBox { Header = "Start instructions", AcceptsReturn = true }, "customStartInstructions"),
                customExercises = Named(new TextBox { Header = "Exercises", AcceptsReturn = true }, "customExercises"));
            var custom = new StackPanel();
            AddChildren(custom.Children,
                customBorder = Named(new Border { Child = groupHeading = Named(new TextBlock(), "groupHeading") }, "customBorder"),
                customScrollViewer = Named(new ScrollViewer { Content = customFields }, "customScrollViewer"),
                customButtons = Row(bnCustomOkay = Named(new Button { Content = "OK" }, "bnCustomOkay"),
                    Named(new Button { Content = "Close" }, "customClose")));
            customButtons.Name = "customButtons";
            popupCustomExercise = Named(new Popup { Child = custom }, "popupCustomExercise");

            // The exercise sequencer
            var sequencerFiles = new MenuFlyout();
            AddItems(sequencerFiles.Items,
                Named(new MenuFlyoutItem { Text = "New" }, "exerciseSequencerFileNew"),
                Named(new MenuFlyoutItem { Text = "Open" }, "exerciseSequencerFileOpen"),
                exerciseSequencerFileSave = Named(new MenuFlyoutItem { Text = "Save" }, "exerciseSequencerFileSave"),
                Named(new MenuFlyoutItem { Text = "Save as" }, "exerciseSequencerFileSaveAs"),
                exerciseSequencerFileClose = Named(new MenuFlyoutItem { Text = "Close" }, "exerciseSequencerFileClose"));
            var sequencerOptions = new MenuFlyout();
            AddItems(sequencerOptions.Items,
                Named(new MenuFlyoutItem { Text = "Add" }, "exerciseSequencerAdd"),
                exerciseSequenceFileRemove = Named(new MenuFlyoutItem { Text = "Remove" }, "exerciseSequenceFileRemove"),
                exerciseSequencerClear = Named(new MenuFlyoutItem { Text = "Clear" }, "exerciseSequencerClear"),
                exerciseSequencerUncheckAll = Named(new MenuFlyoutItem { Text = "Uncheck all" }, "exerciseSequencerUncheckAll"));
            exerciseSequencerGroup = Named(new StackPanel(), "exerciseSequencerGroup");
            AddChildren(exerciseSequencerGroup.Children,
                Row(exerciseSequencerListTitle = Named(new TextBlock { Text = "Exercise sequencer" }, "exerciseSequencerListTitle"),
                    Named(new Button { Content = "Close" }, "exerciseSequencerClose")),
                exerciseSequencerEnabled = Named(new CheckBox { Content = "Enabled" }, "exerciseSequencerEnabled"),
                exerciseSequencerFile = Named(new TextBlock(), "exerciseSequencerFile"),
                Row(Named(new Button { Content = "Files", Flyout = sequencerFiles }, "exerciseSequencerFiles"),
                    Named(new Button { Content = "Options", Flyout = sequencerOptions }, "exerciseSequencerOptions")),
                exerciseSequencerListTextBlock = Named(new TextBlock(), "exerciseSequencerListTextBlock"));
            var sequencer = new StackPanel();
            AddChildren(sequencer.Children,
                exerciseSequencerGroup,
                exerciseSequencerListScrollViewer = Named(new ScrollViewer
                {
                    Content = exerciseSequencerListGridView = Named(new GridView { SelectionMode = ListViewSelectionMode.Multiple, CanReorderItems = true, AllowDrop = true }, "exerciseSequencerListGridView")
                }, "exerciseSequencerListScrollViewer"));
            popupExerciseSequencer = Named(new Popup { Child = exerciseSequencerBorder = Named(new Border { Child = sequencer }, "exerciseSequencerBorder") }, "popupExerciseSequencer");

            // Speech recognizer and synthesizer settings
            var recognizer = new StackPanel();
            AddChildren(recognizer.Children,
                xbUseEnglishSpeechRecognizer = Named(new CheckBox { Content = "English recognizer" }, "xbUseEnglishSpeechRecognizer"),
                xbUseSpanishSpeechRecognizer = Named(new CheckBox { Content = "Spanish recognizer" }, "xbUseSpanishSpeechRecognizer"),
                xbUseNoSpeechRecognizer = Named(new CheckBox { Content = "No recognizer" }, "xbUseNoSpeechRecognizer"),
                xbIgnoreSayStart = Named(new CheckBox { Content = "Ignore say start" }, "xbIgnoreSayStart"),
                cbSayStartPauseSeconds = Named(new ComboBox { Header = "Say start pause seconds" }, "cbSayStartPauseSeconds"),
                tbSpeechRecognizerStartSilence = Named(new TextBox { Header = "Start silence timeout" }, "tbSpeechRecognizerStartSilence"),
                tbSpeechRecognizerEndSilence = Named(new TextBox { Header = "End silence timeout" }, "tbSpeechRecognizerEndSilence"),
                Named(new Button { Content = "Reset" }, "recognizerReset"),
                Named(new Button { Content = "Recognizer test" }, "recognizerTest"),
                Named(new Button { Content = "Close" }, "recognizerSettingsClose"));
            popupRecognizerSettings = Named(new Popup { Child = recognizer }, "popupRecognizerSettings");
            var synthesizer = new StackPanel();
            AddChildren(synthesizer.Children,
                xbUseEnglishSpeechSynthesizers = Named(new CheckBox { Content = "English synthesizers" }, "xbUseEnglishSpeechSynthesizers"),
                xbUseSpanishSpeechSynthesizers = Named(new CheckBox { Content = "Spanish synthesizers" }, "xbUseSpanishSpeechSynthesizers"),
                Named(new Button { Content = "Installed voices" }, "synthesizerInstalledVoices"),
                Named(new Button { Content = "Character voice test" }, "synthesizerCharacterVoiceTest"),
                Named(new Button { Content = "Close" }, "synthesizerSettingsClose"));
            popupSynthesizerSettings = Named(new Popup { Child = synthesizer }, "popupSynthesizerSettings");
            var voices = new StackPanel();
            AddChildren(voices.Children,
                installedVoicesTextBlock = Named(new TextBlock(), "installedVoicesTextBlock"),
                installedVoiceListView = Named(new ListView(), "installedVoiceListView"),
                Named(new Button { Content = "Close" }, "installedVoicesClose"));
            popupInstalledVoices = Named(new Popup { Child = voices }, "popupInstalledVoices");
            var whatCanISay = new StackPanel();
            AddChildren(whatCanISay.Children,
                tbYouCanSay = Named(new TextBlock { TextWrapping = TextWrapping.Wrap }, "tbYouCanSay"),
                Named(new Button { Content = "Close" }, "whatCanISayClose"));
            popupWhatCanISay = Named(new Popup { Child = whatCanISay }, "popupWhatCanISay");

            // Character voices
            var characters = new StackPanel();
            AddChildren(characters.Children,
                cbCharacters = Named(new ComboBox { Header = "Character" }, "cbCharacters"),
                Row(characterEdit = Named(new CheckBox { Content = "Edit" }, "characterEdit"),
                    characterModify = Named(new Button { Content = "Modify ID" }, "characterModify")),
                characterName = Named(new TextBox { Header = "Name" }, "characterName"),
                characterDescription = Named(new TextBox { Header = "Description" }, "characterDescription"),
                Row(characterFemale = Named(new RadioButton { Content = "Female", GroupName = "gender" }, "characterFemale"),
                    characterMale = Named(new RadioButton { Content = "Male", GroupName = "gender" }, "characterMale")),
                Row(characterEnglish = Named(new Button { Content = "English voice" }, "characterEnglish"),
                    characterEnglishVoice = Named(new TextBlock(), "characterEnglishVoice"),
                    characterEnglishProsody = Named(new Button { Content = "Prosody" }, "characterEnglishProsody")),
                Row(characterEnglishSample = Named(new TextBox(), "characterEnglishSample"),
                    characterEnglishSpeak = Named(new Button { Content = "Speak" }, "characterEnglishSpeak")),
                Row(characterSpanish = Named(new Button { Content = "Spanish voice" }, "characterSpanish"),
                    characterSpanishVoice = Named(new TextBlock(), "characterSpanishVoice"),
                    characterSpanishProsody = Named(new Button { Content = "Prosody" }, "characterSpanishProsody")),
                Row(characterSpanishSample = Named(new TextBox(), "characterSpanishSample"),
                    characterSpanishSpeak = Named(new Button { Content = "Speak" }, "characterSpanishSpeak")),
                characterSpeakRepeat = Named(new CheckBox { Content = "Repeat" }, "characterSpeakRepeat"),
                Row(characterCommit = Named(new Button { Content = "Commit" }, "characterCommit"),
                    Named(new Button { Content = "Close" }, "charactersClose")));
            popupCharacterVoices = Named(new Popup { Child = charactersScrollViewer = Named(new ScrollViewer { Content = characters }, "charactersScrollViewer") }, "popupCharacterVoices");
            var characterID = new StackPanel();
            AddChildren(characterID.Children,
                characterOldID = Named(new TextBlock(), "characterOldID"),
                characterNewID = Named(new TextBox { Header = "New ID" }, "characterNewID"),
                characterErrorID = Named(new TextBlock(), "characterErrorID"),
                Row(characterAddID = Named(new Button { Content = "Add" }, "characterAddID"),
                    characterDeleteID = Named(new Button { Content = "Delete" }, "characterDeleteID"),
                    characterRenameID = Named(new Button { Content = "Rename" }, "characterRenameID"),
                    Named(new Button { Content = "Close" }, "characterModifyClose")),
                characterExerciseScan = Named(new TextBlock { Text = "Scanning the exercises . . .", Visibility = Visibility.Collapsed }, "characterExerciseScan"),
                characterExerciseName = Named(new TextBlock { Visibility = Visibility.Collapsed }, "characterExerciseName"));
            popupCharacterModify = Named(new Popup { Child = characterID }, "popupCharacterModify");
            var selectVoice = new StackPanel();
            AddChildren(selectVoice.Children,
                SelectVoiceList = Named(new ScrollViewer(), "SelectVoiceList"),
                Named(new Button { Content = "Close" }, "selectVoiceClose"));
            popupSelectVoice = Named(new Popup { Child = selectVoice }, "popupSelectVoice");
            var prosodyEnglish = new StackPanel();
            AddChildren(prosodyEnglish.Children,
                prosodyEnglishVolumeTitle = Named(new TextBlock(), "prosodyEnglishVolumeTitle"),
                prosodyEnglishVolume = Named(new Slider { Minimum = 0, Maximum = 6 }, "prosodyEnglishVolume"),
                prosodyEnglishPitchTitle = Named(new TextBlock(), "prosodyEnglishPitchTitle"),
                prosodyEnglishPitch = Named(new Slider { Minimum = 0, Maximum = 5 }, "prosodyEnglishPitch"),
                prosodyEnglishRateTitle = Named(new TextBlock(), "prosodyEnglishRateTitle"),
                prosodyEnglishRate = Named(new Slider { Minimum = 0, Maximum = 3 }, "prosodyEnglishRate"),
                Named(new Button { Content = "Close" }, "prosodyEnglishClose"));
            popupProsodyEnglish = Named(new Popup { Child = prosodyEnglish }, "popupProsodyEnglish");
            var prosodySpanish = new StackPanel();
            AddChildren(prosodySpanish.Children,
                prosodySpanishVolumeTitle = Named(new TextBlock(), "prosodySpanishVolumeTitle"),
                prosodySpanishVolume = Named(new Slider { Minimum = 0, Maximum = 6 }, "prosodySpanishVolume"),
                prosodySpanishPitchTitle = Named(new TextBlock(), "prosodySpanishPitchTitle"),
                prosodySpanishPitch = Named(new Slider { Minimum = 0, Maximum = 5 }, "prosodySpanishPitch"),
                prosodySpanishRateTitle = Named(new TextBlock(), "prosodySpanishRateTitle"),
                prosodySpanishRate = Named(new Slider { Minimum = 0, Maximum = 3 }, "prosodySpanishRate"),
                Named(new Button { Content = "Close" }, "prosodySpanishClose"));
            popupProsodySpanish = Named(new Popup { Child = prosodySpanish }, "popupProsodySpanish");

            var root = new Grid();
            AddChildren(root.Children, page,
                popupPermitCrashReport, popupLogFile, popupDisclaimer, popupHelp, popupHelpView, popupExerciseFiles,
                popupExerciseOptions, popupCreateExercises, popupGroupData, popupCustomExercise, popupExerciseSequencer,
                popupRecognizerSettings, popupSynthesizerSettings, popupInstalledVoices, popupCharacterVoices,
                popupCharacterModify, popupSelectVoice, popupProsodyEnglish, popupProsodySpanish, popupWhatCanISay);
            Content = root;
        }

        /// <summary>
        /// Attaches the handlers of the element that InitializeComponent hands on.
        /// </summary>
        public void Connect(int connectionId, object target)
        {
            // Only InitializeComponent passes 0, with the page itself as target; Named always
            // passes a number from 1 up, so no element reaches this branch.
            if (connectionId == 0)
            {
                Loaded += MainPage_Loaded;
                SizeChanged += App_SizeChanged;
                Unloaded += App_Unloaded;
                return;
            }
            // The switch depends on the Name, which Named sets before calling; the number is not
            // used. A name with no case gets no handler, and the cast holds because Named accepts
            // only FrameworkElements.
            switch (((FrameworkElement)target).Name)
            {
                // The app bars and the menu
                case "appExercisesStart": case "exercisesStart": ((UIElement)target).Tapped += Exercise_Start; break;
                // The app bar Stop button and the page's Stop button share one handler.
                case "appExercisesStop": case "exercisesStop": ((UIElement)target).Tapped += Exercise_Stop; break;
                case "appExercisesRestart": ((UIElement)target).Tapped += Exercise_Reset; break;
                // Both Edit buttons share Exercise_Edit.
                case "appExerciseEdit": case "exerciseEdit": ((UIElement)target).Tapped += Exercise_Edit; break;
                case "appExerciseFileFolders": ((UIElement)target).Tapped += App_ExerciseFilesCommands; break;
                case "appExerciseSequencer": ((UIElement)target).Tapped += App_ExerciseSequencerOpen; break;
                case "appExerciseOptions": ((UIElement)target).Tapped += Exercise_Options; break;
                case "appExercisesSpeech": ((UIElement)target).Tapped += Exercise_SynthesizerSettings; break;
                case "appExercisesRecognition": ((UIElement)target).Tapped += Exercise_RecognizerSettings; break;
                case "appExercisesCharacters": ((UIElement)target).Tapped += Exercise_CharacterSettings; break;
                case "appHelp": ((UIElement)target).Tapped += App_Help; break;
                case "appLogFile": ((UIElement)target).Tapped += App_LogFile; break;
                case "appDisclaimer": ((UIElement)target).Tapped += App_Disclaimer; break;
                // The async lambda awaits the method returning a task; the event source does not
                // wait for it to finish.
                case "appRestart": ((ButtonBase)target).Click += async (sender, e) => await onClickRestartProgram(sender, e); break;
                case "appExit": ((UIElement)target).Tapped += App_Exit; break;
                // The handler takes no arguments, so sender and event data are dropped here.
                case "menuReopenExercise": ((MenuFlyoutItem)target).Click += async (sender, e) => await ResetOpenExerciseClicked(); break;
                // The "Speech recognition test" item runs OpenStandardExercise.
                case "menuSpeechRecognitionTest": ((MenuFlyoutItem)target).Click += async (sender, e) => await OpenStandardExercise(); break;
                case "menuCharacterVoiceTest": ((MenuFlyoutItem)target).Click += async (sender, e) => await MenuFlyoutCharacterVoiceTest_Click(sender, e); break;
                // The same handler is attached to the Click of xbUseNoSpeechRecognizer.
                case "menuUseNoSpeechRecognizer": ((MenuFlyoutItem)target).Click += MenuFlyoutUseNoSpeechRecognizer_Click; break;
                case "menuAbout": ((MenuFlyoutItem)target).Click += MenuFlyoutAbout_Click; break;

                // The crash report, the log file and the disclaimer
                case "crashReportShow": ((ButtonBase)target).Click += Crash_ReportShow; break;
                case "crashReportSend": ((ButtonBase)target).Click += Crash_ReportSend; break;
                case "crashReportAlwaysSend": ((ButtonBase)target).Click += Crash_ReportAlwaysSend; break;
                case "crashReportDoNotSend": ((ButtonBase)target).Click += Crash_ReportDoNotSend; break;
                // The log file's Close button uses Crash_ReportClose.
                case "logFileClose": ((UIElement)target).Tapped += Crash_ReportClose; break;
                case "disclaimerAccept": ((ButtonBase)target).Click += Disclaimer_Accept; break;
                case "disclaimerReject": ((ButtonBase)target).Click += Disclaimer_Reject; break;

                // Help
                case "helpContent": ((UIElement)target).Tapped += Help_Content; break;
                case "helpSynthesizerSettings": ((UIElement)target).Tapped += Help_SynthesizerSettings; break;
                case "helpRecognizerSettings": ((UIElement)target).Tapped += Help_RecognizerSettings; break;
                case "helpCharacterVoiceProsody": ((UIElement)target).Tapped += Help_CharacterVoiceProsody; break;
                case "helpCharacterModify": ((UIElement)target).Tapped += Help_CharacterModify; break;
                case "helpExerciseCommands": ((UIElement)target).Tapped += Help_ExerciseCommands; break;
                case "helpExerciseOptions": ((UIElement)target).Tapped += Help_ExerciseOptions; break;
                case "helpInstalledVoices": ((UIElement)target).Tapped += Help_InstalledVoices; break;
                case "helpSelectVoice": ((UIElement)target).Tapped += Help_SelectVoice; break;
                case "helpCharacters": ((UIElement)target).Tapped += Help_Characters; break;
                case "helpCreateExercises": ((UIElement)target).Tapped += Help_CreateExercises; break;
                case "helpGroupData": ((UIElement)target).Tapped += Help_GroupData; break;
                case "helpCustomGroupData": ((UIElement)target).Tapped += Help_CustomGroupData; break;
                case "helpExerciseSequencer": ((UIElement)target).Tapped += Help_ExerciseSequencer; break;
                case "helpLogFile": ((UIElement)target).Tapped += Help_LogFile; break;
                case "helpAbout": ((UIElement)target).Tapped += Help_About; break;
                case "helpOnline": ((UIElement)target).Tapped += Help_Online; break;
                case "helpGoToWebSite": ((UIElement)target).Tapped += Help_GoToWebSite; break;
                case "helpClose": ((UIElement)target).Tapped += Help_Close; break;
                // DropDownClosed fires whenever the list closes, whether or not the selection
                // changed.
                case "helpTopicList": ((ComboBox)target).DropDownClosed += Help_TopicListDropDownClosed; break;
                case "helpBack": ((UIElement)target).Tapped += Help_NavigateBack; break;
                case "helpForward": ((UIElement)target).Tapped += Help_NavigateForward; break;
                case "helpRefresh": ((UIElement)target).Tapped += Help_RefreshPage; break;
                case "helpViewClose": ((UIElement)target).Tapped += Help_ViewClose; break;
                // Fires for selection changes made in code as well as by the user.
                case "helpTopics": ((Selector)target).SelectionChanged += Help_TopicSelectionChanged; break;

                // The exercise files commands and options
                case "exerciseNew": ((UIElement)target).Tapped += Exercise_New; break;
                case "exerciseOpen": ((UIElement)target).Tapped += Exercise_Open; break;
                case "exerciseSave": ((UIElement)target).Tapped += Exercise_Save; break;
                case "exerciseSaveAs": ((UIElement)target).Tapped += Exercise_SaveAs; break;
                case "exerciseClose": ((UIElement)target).Tapped += Exercise_Close; break;
                case "exerciseDelete": ((UIElement)target).Tapped += Exercise_Delete; break;
                case "exerciseEditCut": ((UIElement)target).Tapped += Exercise_EditCut; break;
                case "exerciseEditCopy": ((UIElement)target).Tapped += Exercise_EditCopy; break;
                case "exerciseEditPaste": ((UIElement)target).Tapped += Exercise_EditPaste; break;
                case "exerciseInstall": ((UIElement)target).Tapped += Exercise_InstallExercises; break;
                case "exerciseFolder": ((UIElement)target).Tapped += Exercise_Folder; break;
                case "exerciseCommandsClose": ((UIElement)target).Tapped += App_ExercisesCommandsClose; break;
                // TextChanged fires for text set in code as well as for typing.
                case "exerciseEditWindow": ((TextBox)target).TextChanged += Exercise_TextChanged; break;
                case "xbUseCustomExercises": ((ButtonBase)target).Click += Exercise_UseCustomExercises; break;
                case "skipInstructions": ((ButtonBase)target).Click += Exercise_SkipInstructions; break;
                case "exerciseCreateExercisesOpen": ((ButtonBase)target).Click += Exercise_CreateExercisesOpen; break;
                case "exerciseOptionsClose": ((UIElement)target).Tapped += Exercise_OptionsClose; break;

                // Creating exercises
                case "xbGroupB1": case "xbGroupB2": case "xbGroupB3": case "xbGroupB4": case "xbGroupB5": case "xbGroupB6": case "xbGroupB7":
                case "xbGroupS7": case "xbGroupS8": case "xbGroupS9": case "xbGroupS10": case "xbGroupS11": case "xbGroupS12":
                case "xbGroupS13": case "xbGroupS14": case "xbGroupS15": case "xbGroupS16":
                    ((ToggleButton)target).Checked += Exercise_GroupChecked;
                    ((ToggleButton)target).Unchecked += Exercise_GroupChecked;
                    break;
                case "toggleBalances": ((ButtonBase)target).Click += Exercises_ToggleBalances; break;
                case "toggleStrengthening": ((ButtonBase)target).Click += Exercises_ToggleStrengthening; break;
                case "bnCreateExercise": ((UIElement)target).Tapped += Exercise_CreateExercises; break;
                case "createExercisesClose": ((UIElement)target).Tapped += Exercise_CreateExercisesClose; break;
                // Each of the four combo boxes has its own SelectionChanged handler.
                case "cbDuration": ((Selector)target).SelectionChanged += Exercise_DurationChanged; break;
                case "cbRounds": ((Selector)target).SelectionChanged += Exercise_RoundsChanged; break;
                case "cbSteps": ((Selector)target).SelectionChanged += Exercise_StepsChanged; break;
                case "cbHolds": ((Selector)target).SelectionChanged += Exercise_HoldsChanged; break;
                case "bnGroupOkay": ((UIElement)target).Tapped += Exercise_GroupDataOkay; break;
                case "groupDataClose": ((UIElement)target).Tapped += Exercise_GroupDataClose; break;
                // The five custom text boxes share one TextChanged handler.
                case "customTitle": case "customName": case "customInstructions": case "customStartInstructions": case "customExercises":
                    ((TextBox)target).TextChanged += Exercise_CustomChanged; break;
                case "bnCustomOkay": ((UIElement)target).Tapped += Exercise_CustomOkay; break;
                case "customClose": ((UIElement)target).Tapped += Exercise_CustomClose; break;

                // The exercise sequencer
                case "popupExerciseSequencer": ((Popup)target).Closed += App_ExerciseSequencerClose; break;
                case "exerciseSequencerClose": ((UIElement)target).Tapped += App_ExerciseSequencerClose; break;
                case "exerciseSequencerEnabled": ((ButtonBase)target).Click += Exercise_SequencerEnabled; break;
                case "exerciseSequencerFiles": ((UIElement)target).Tapped += Exercise_SequencerFiles; break;
                case "exerciseSequencerOptions": ((UIElement)target).Tapped += Exercise_SequencerOptions; break;
                case "exerciseSequencerFileNew": ((MenuFlyoutItem)target).Click += Exercise_SequencerFileNew; break;
                case "exerciseSequencerFileOpen": ((MenuFlyoutItem)target).Click += Exercise_SequencerFileOpen; break;
                case "exerciseSequencerFileSave": ((MenuFlyoutItem)target).Click += Exercise_SequencerFileSave; break;
                case "exerciseSequencerFileSaveAs": ((MenuFlyoutItem)target).Click += Exercise_SequencerFileSaveAs; break;
                case "exerciseSequencerFileClose": ((MenuFlyoutItem)target).Click += Exercise_SequencerFileClose; break;
                case "exerciseSequencerAdd": ((MenuFlyoutItem)target).Click += Exercise_SequencerAdd; break;
                // The case string must match the name given to Named exactly; if either side is
                // renamed alone, the item silently gets no handler.
                case "exerciseSequenceFileRemove": ((MenuFlyoutItem)target).Click += Exercise_SequencerRemove; break;
                case "exerciseSequencerClear": ((MenuFlyoutItem)target).Click += Exercise_SequencerClear; break;
                case "exerciseSequencerUncheckAll": ((MenuFlyoutItem)target).Click += Exercise_SequencerUncheckAll; break;

                // Speech recognizer and synthesizer settings
                case "xbUseEnglishSpeechRecognizer": ((ToggleButton)target).Checked += Exercise_UseEnglishRecognizer; break;
                case "xbUseSpanishSpeechRecognizer": ((ToggleButton)target).Checked += Exercise_UseSpanishRecognizer; break;
                // A click that checks this box raises both handlers; setting IsChecked in code
                // raises only Checked.
                case "xbUseNoSpeechRecognizer":
                    ((ToggleButton)target).Checked += Exercise_UseNoRecognizer;
                    ((ButtonBase)target).Click += MenuFlyoutUseNoSpeechRecognizer_Click;
                    break;
                case "xbIgnoreSayStart": ((ButtonBase)target).Click += Exercise_IgnoreSayStart; break;
                case "cbSayStartPauseSeconds": ((Selector)target).SelectionChanged += Recognizer_SayStartPauseSecondsChanged; break;
                // Runs on LostFocus, so the value takes effect only when focus leaves the box.
                case "tbSpeechRecognizerStartSilence": ((UIElement)target).LostFocus += Exercise_SpeechRecognizerStartSilence; break;
                case "tbSpeechRecognizerEndSilence": ((UIElement)target).LostFocus += Exercise_SpeechRecognizerEndSilence; break;
                case "recognizerReset": ((UIElement)target).Tapped += Recognizer_Reset; break;
                case "recognizerTest": ((UIElement)target).Tapped += Recognizer_OpenRecognizerTest; break;
                case "recognizerSettingsClose": ((UIElement)target).Tapped += Exercise_RecognizerSettingsClose; break;
                case "xbUseEnglishSpeechSynthesizers": ((ButtonBase)target).Click += Exercise_UseEnglishSynthesizers; break;
                case "xbUseSpanishSpeechSynthesizers": ((ButtonBase)target).Click += Exercise_UseSpanishSynthesizers; break;
                case "synthesizerInstalledVoices": ((UIElement)target).Tapped += Synthesizer_ListInstalledVoices; break;
                case "synthesizerCharacterVoiceTest": ((UIElement)target).Tapped += Synthesizer_OpenCharacterVoiceTest; break;
                case "synthesizerSettingsClose": ((UIElement)target).Tapped += Exercise_SynthesizerSettingsClose; break;
                case "installedVoicesClose": ((UIElement)target).Tapped += Synthesizer_ListInstalledVoicesClose; break;
                case "whatCanISayClose": ((UIElement)target).Tapped += Exercise_WhatCanISayClose; break;

                // Character voices
                case "cbCharacters": ((Selector)target).SelectionChanged += Exercise_CharacterSelectChanged; break;
                case "characterEdit": ((ButtonBase)target).Click += Exercise_CharacterEdit; break;
                case "characterModify": ((UIElement)target).Tapped += Exercise_CharacterModify; break;
                case "characterName": ((TextBox)target).TextChanged += Exercise_CharacterNameChanged; break;
                case "characterDescription": ((TextBox)target).TextChanged += Exercise_CharacterDescriptionChanged; break;
                // Both radio buttons raise the same Checked handler; the one that was unchecked
                // raises nothing.
                case "characterFemale": case "characterMale": ((ToggleButton)target).Checked += Exercise_CharacterGenderChanged; break;
                case "characterEnglish": ((UIElement)target).Tapped += Exercise_EnglishVoice; break;
                case "characterSpanish": ((UIElement)target).Tapped += Exercise_SpanishVoice; break;
                case "characterEnglishProsody": ((UIElement)target).Tapped += Exercise_EnglishProsody; break;
                case "characterSpanishProsody": ((UIElement)target).Tapped += Exercise_SpanishProsody; break;
                case "characterEnglishSample": ((TextBox)target).TextChanged += Exercise_CharacterEnglishSampleChanged; break;
                case "characterSpanishSample": ((TextBox)target).TextChanged += Exercise_CharacterSpanishSampleChanged; break;
                case "characterEnglishSpeak": ((UIElement)target).Tapped += Exercise_CharacterEnglishSpeak; break;
                case "characterSpanishSpeak": ((UIElement)target).Tapped += Exercise_CharacterSpanishSpeak; break;
                case "characterCommit": ((UIElement)target).Tapped += Exercise_CharacterCommit; break;
                case "charactersClose": ((UIElement)target).Tapped += Exercise_CharactersClose; break;
                case "characterNewID": ((TextBox)target).TextChanged += Exercise_CharacterNewIDChanged; break;
                case "characterAddID": ((UIElement)target).Tapped += Exercise_CharacterAdd; break;
                case "characterDeleteID": ((UIElement)target).Tapped += Exercise_CharacterDelete; break;
                case "characterRenameID": ((UIElement)target).Tapped += Exercise_CharacterRename; break;
                case "characterModifyClose": ((UIElement)target).Tapped += Exercise_CharacterModifyClose; break;
                case "selectVoiceClose": ((UIElement)target).Tapped += Exercise_SelectVoiceClose; break;
                // ValueChanged fires for each change while the slider is dragged and also when its
                // Value is set in code.
                case "prosodyEnglishVolume": ((RangeBase)target).ValueChanged += Exercise_ProsodyEnglishVolumeChanged; break;
                case "prosodyEnglishPitch": ((RangeBase)target).ValueChanged += Exercise_ProsodyEnglishPitchChanged; break;
                case "prosodyEnglishRate": ((RangeBase)target).ValueChanged += Exercise_ProsodyEnglishRateChanged; break;
                case "prosodySpanishVolume": ((RangeBase)target).ValueChanged += Exercise_ProsodySpanishVolumeChanged; break;
                case "prosodySpanishPitch": ((RangeBase)target).ValueChanged += Exercise_ProsodySpanishPitchChanged; break;
                case "prosodySpanishRate": ((RangeBase)target).ValueChanged += Exercise_ProsodySpanishRateChanged; break;
                // Both prosody popups share one Close handler.
                case "prosodyEnglishClose": case "prosodySpanishClose": ((UIElement)target).Tapped += Exercise_ProsodyClose; break;
            }
        }

        public IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            // No element has a binding connector.
            return null;
        }

        // Sets the element's name, as x:Name does, and hands it to Connect when it has handlers.
        private T Named<T>(T element, string name) where T : FrameworkElement
        {
            // The name must be set before Connect, which chooses handlers by Name.
            element.Name = name;
            // Prefix increment, so the first element gets 1 and never the page's 0.
            Connect(++connectionId, element);
            return element;
        }

        /// <summary>
        /// "B1" becomes a check box showing B1 and named xbGroupB1, the name Connect looks for.
        /// </summary>
        private CheckBox Group(string group)
        {
            return Named(new CheckBox { Content = group }, "xbGroup" + group);
        }

        private static StackPanel Row(params UIElement[] elements)
        {
            // A horizontal StackPanel, so the elements appear side by side in the order given.
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            AddChildren(row.Children, elements);
            return row;
        }

        /// <summary>
        /// Children are added in argument order, which is their order on the screen.
        /// </summary>
        private static void AddChildren(UIElementCollection children, params UIElement[] elements)
        {
            foreach (var element in elements)
                children.Add(element);
        }

        /// <summary>
        /// The order of the commands in the bar is the argument order.
        /// </summary>
        private static void AddCommands(Windows.Foundation.Collections.IObservableVector<ICommandBarElement> commands, params ICommandBarElement[] elements)
        {
            foreach (var element in elements)
                commands.Add(element);
        }

        /// <summary>
        /// Items appear in the flyout in argument order.
        /// </summary>
        private static void AddItems(System.Collections.Generic.IList<MenuFlyoutItemBase> items, params MenuFlyoutItemBase[] elements)
        {
            foreach (var element in elements)
                items.Add(element);
        }
    }
}
