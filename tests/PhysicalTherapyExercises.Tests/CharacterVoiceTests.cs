/*
 * Drives the program through ProgramRun command lists and checks the printed transcript and the
 * files it leaves behind. It covers the synthesizer options, the installed voice list, the
 * character form and its modify form, the voice test panel and the Desktop.voices file. Most tests
 * make one run right after the first start and a second run as the next start, so the second run
 * shows what the first kept in the settings or in Desktop.voices. Speech shows up as "speaks
 * (voice, prosody): text" lines. Multi-line expectations are matched after the carriage returns
 * are removed.
 */
using System.Text.Json.Nodes;

namespace PhysicalTherapyExercises.Tests;

// Character voices and the speech settings: the synthesizer settings, the installed voices, the character voices
// form with its voice list, prosody, Speak and Commit, the modify form, the voice test panel and Desktop.voices.
public class CharacterVoiceTests
{
    /// <summary>
    /// The English sample of the PT character as spoken at the first start, with the David voice
    /// and no prosody attributes; it serves both as an expectation and as the separator when
    /// counting repeats.
    /// </summary>
    const string Sample = "speaks (Microsoft David): Hello world. How are you all?";

    /// <summary>
    /// At the first start only English speech is expected: Speak on the Spanish sample prints no
    /// Raul line. Tapping both checkboxes then turns English off and Spanish on, and the next start
    /// must show those states and speak only Spanish.
    /// </summary>
    [Fact]
    public void TheSynthesizerCheckBoxesAreKeptAndDecideWhichLanguageIsSpoken()
    {
        using var run = new ProgramRun();
        // The two shows let the speech end before the other language's Speak
        string first = run.RunAfterFirstStart("tap appExercisesCharacters", "tap characterEnglishSpeak", "show cbCharacters", "show cbCharacters",
            "tap characterSpanishSpeak", "tap appExercisesSpeech", "tap xbUseEnglishSpeechSynthesizers", "tap xbUseSpanishSpeechSynthesizers");
        // The next start reads both kept checkbox states before speaking each language, this time
        // in the opposite order.
        string next = run.Run("tap appExercisesSpeech", "show xbUseEnglishSpeechSynthesizers", "show xbUseSpanishSpeechSynthesizers",
            "tap appExercisesCharacters", "tap characterSpanishSpeak", "show cbCharacters", "show cbCharacters", "tap characterEnglishSpeak");

        Assert.Contains(Sample, first);
        Assert.DoesNotContain("speaks (Microsoft Raul)", first);
        Assert.Contains("xbUseEnglishSpeechSynthesizers: [ ] English synthesizers", next);
        Assert.Contains("xbUseSpanishSpeechSynthesizers: [x] Spanish synthesizers", next);
        Assert.Contains("speaks (Microsoft Raul): Hola mundo. ¿Cómo están ustedes?", next);
        Assert.DoesNotContain("speaks (Microsoft David)", next);
    }

    [Fact]
    public void InstalledVoicesListsTheEnglishAndSpanishVoicesWithLanguageAndGender()
    {
        using var run = new ProgramRun();
        string output = run.RunAfterFirstStart("tap appExercisesSpeech", "tap synthesizerInstalledVoices", "show installedVoiceListView");

        // Four voices are expected, two en-US and two es-MX, each listed as name, culture and
        // gender, with none selected.
        Assert.Contains("installedVoiceListView: 4 items, 0 selected\n  0 [ ] Microsoft Zira en-US Female\n  1 [ ] Microsoft David en-US Male\n" +
            "  2 [ ] Microsoft Sabina es-MX Female\n  3 [ ] Microsoft Raul es-MX Male", output.Replace("\r", ""));
    }

    /// <summary>
    /// The character fields start disabled and Edit enables them. Commit stays disabled until a
    /// field differs, and choosing an English voice sets the gender to that voice's own. The
    /// prosody sliders map to named or percent values in both their titles and the spoken line. The
    /// committed speaker is expected in Desktop.voices and back, read-only, at the next start.
    /// </summary>
    [Fact]
    public void TheCharacterFormShowsEditsSpeaksAndCommitsWhatTheNextStartLoads()
    {
        using var run = new ProgramRun();
        string first = run.RunAfterFirstStart("tap appExercisesCharacters", "show characterName", "show characterMale",
            "tap characterEdit", "show characterName", "show characterCommit", "type characterName Coach", "show characterCommit",
            "tap characterCommit", "tap characterEdit", "type characterDescription The coach", "show characterCommit",
            "tap characterEnglish", "show SelectVoiceList", "tap SelectVoiceList[0]", "show characterEnglishVoice", "show characterFemale",
            "tap characterEnglishProsody", "slide prosodyEnglishVolume 2", "slide prosodyEnglishPitch 3", "slide prosodyEnglishRate 1",
            "show prosodyEnglishVolumeTitle", "show prosodyEnglishPitchTitle", "show prosodyEnglishRateTitle", "tap prosodyEnglishClose",
            "type characterEnglishSample Good morning.", "tap characterEnglishSpeak", "tap characterCommit");
        string next = run.Run("tap appExercisesCharacters", "show characterName", "show characterFemale", "tap characterEnglishSpeak");

        Assert.Contains("characterName: PT (disabled)", first);
        Assert.Contains("characterMale: [x] Male (disabled)", first);
        // After Edit, Commit is disabled while the name still reads PT and becomes enabled as soon
        // as Coach is typed.
        Assert.Contains("characterName: PT\n> show characterCommit\ncharacterCommit: Commit (disabled)\n> type characterName Coach\n" +
            "> show characterCommit\ncharacterCommit: Commit\n", first.Replace("\r", ""));
        // The same holds after a first commit: changing only the description enables Commit again.
        Assert.Contains("> type characterDescription The coach\n> show characterCommit\ncharacterCommit: Commit\n", first.Replace("\r", ""));
        // The English voice list holds only the two en-US voices, each shown as name and culture,
        // although four voices are installed.
        Assert.Contains("SelectVoiceList: 2 items, 0 selected\n  0 [ ] Microsoft Zira-en-US\n  1 [ ] Microsoft David-en-US", first.Replace("\r", ""));
        Assert.Contains("characterEnglishVoice: Microsoft Zira", first);
        // Picking Zira checks Female while the form is still editable, hence no "(disabled)"
        // suffix.
        Assert.Contains("characterFemale: [x] Female", first);
        // Slider values are titled with their meaning: volume 2 reads soft, pitch 3 reads 30%
        // higher and rate 1 reads 10% faster. The spoken line repeats them as volume=soft
        // pitch=+30% rate=+10%.
        Assert.Contains("prosodyEnglishVolumeTitle: Volume = soft [2]", first);
        Assert.Contains("prosodyEnglishPitchTitle: Pitch = 30% higher [3]", first);
        Assert.Contains("prosodyEnglishRateTitle: Rate = 10% faster [1]", first);
        Assert.Contains("speaks (Microsoft Zira, volume=soft pitch=+30% rate=+10%): Good morning.", first);
        // The Speaker element carries the ID, the typed name and description and the gender. The
        // Voice element keeps the raw slider numbers 2, 3 and 1 rather than their names.
        Assert.Contains("<Speaker ID=\"PT\" name=\"Coach\" description=\"The coach\" gender=\"Female\">\n" +
            "  <Voice culture=\"en-US\" name=\"Microsoft Zira\" volume=\"2\" pitch=\"3\" rate=\"1\" sample=\"Good morning.\" />",
            File.ReadAllText(Path.Combine(run.Documents, "Exercises", "Desktop.voices")).Replace("\r", ""));
        // At the next start the committed name and gender are shown read-only and the sample is
        // spoken with the saved prosody.
        Assert.Contains("characterName: Coach (disabled)", next);
        Assert.Contains("characterFemale: [x] Female (disabled)", next);
        Assert.Contains("speaks (Microsoft Zira, volume=soft pitch=+30% rate=+10%): Good morning.", next);
    }

    /// <summary>
    /// A second Speak while the sample plays stops it and reports SpeechStatus Stopped. With Repeat
    /// on, Speak keeps saying the sample until Repeat is tapped off.
    /// </summary>
    [Fact]
    public void SpeakingAgainStopsTheSampleAndRepeatSpeaksItUntilTurnedOff()
    {
        using var run = new ProgramRun();
        string output = run.RunAfterFirstStart("tap appExercisesCharacters", "tap characterEnglishSpeak", "tap characterEnglishSpeak",
            "tap characterSpeakRepeat", "tap characterEnglishSpeak", "show characterSpeakRepeat", "show characterSpeakRepeat",
            "tap characterSpeakRepeat").Replace("\r", "");

        // The stop is expected right after the first sample line, with no second sample between
        // the two Speak taps.
        Assert.Contains(Sample + "\n> tap characterEnglishSpeak\nSpeechStatus: Stopped\n> tap characterSpeakRepeat", output);
        // Splitting on the sample gives more than three parts only when it was spoken at least
        // three times: once before the stop and at least twice while repeating.
        Assert.True(output.Split(Sample).Length > 3, output);
        // Nothing is spoken after Repeat is turned off.
        Assert.DoesNotContain("speaks", output.Substring(output.LastIndexOf("> tap characterSpeakRepeat")));
    }

    /// <summary>
    /// Checks the modify form's ID rules and the edits they make in both an exercise file and
    /// Desktop.voices. The custom exercise Duo uses X1 in upper and lower case next to PT. IDs
    /// typed in lower case show up upper-cased in the list (x1 as X1, z9 as Z9). An ID used in an
    /// exercise can't be deleted but can be renamed, and renaming rewrites the exercise file.
    /// </summary>
    [Fact]
    public void TheModifyFormChecksNewIDsAndAddsRenamesAndDeletesCharactersInTheExercisesAndDesktopVoices()
    {
        using var run = new ProgramRun();
        run.Run(run.FirstStart);
        string exercise = Path.Combine(run.Documents, "Exercises", "Custom", "Duo.exercise");
        string voices = Path.Combine(run.Documents, "Exercises", "Desktop.voices");
        // Written before the run so that the modify form finds X1 and x1 in use; the expected
        // rewrite keeps these CRLF line ends.
        File.WriteAllText(exercise, "<Title: Duo>\r\n<X1.E; One.>\r\n<x1.S; Uno.>\r\n<PT.E; Two.>");
        string output = run.Run("tap appExercisesCharacters", "tap characterEdit", "tap characterModify", "show characterOldID",
            "type characterNewID P", "show characterErrorID", "type characterNewID pt", "show characterErrorID",
            "type characterNewID x1", "tap characterAddID", "type characterNewID z9", "tap characterAddID", "show characterErrorID",
            "tap characterModifyClose", "select cbCharacters X1", "tap characterEdit", "tap characterEnglish", "tap SelectVoiceList[1]",
            "tap characterCommit", "tap characterModify", "tap characterDeleteID", "Yes", "Close",
            "type characterNewID Y2", "tap characterRenameID", "Close", "show characterErrorID", "tap characterModifyClose");
        // The rename is not committed: at the next start the renamed exercise speaks with the voice X1 had
        string next = run.Run("tap appExerciseFileFolders", "tap exerciseOpen", exercise, "tap appExercisesStart",
            "show exerciseWindowStatus", "show exerciseWindowStatus", "show exerciseWindowStatus", "tap appExercisesCharacters",
            "select cbCharacters Z9", "tap characterEdit", "tap characterModify", "tap characterDeleteID", "Yes", "show characterErrorID",
            "tap characterModifyClose", "show cbCharacters", "select cbCharacters Y2", "show characterEnglishVoice",
            "tap characterEdit", "type characterName Two", "tap characterCommit");

        // The form opens on the selected character, PT.
        Assert.Contains("characterOldID: PT", output);
        // A one-letter ID is rejected with the L# or LL message, which asks for a letter and a
        // digit or two letters.
        Assert.Contains("> type characterNewID P\n> show characterErrorID\ncharacterErrorID: L# or LL", output.Replace("\r", ""));
        // pt counts as the existing PT, so IDs are compared without regard to case.
        Assert.Contains("> type characterNewID pt\n> show characterErrorID\ncharacterErrorID: exists", output.Replace("\r", ""));
        Assert.Contains("characterErrorID: added", output);
        // Deleting X1 fails because Duo still uses it; the rename to Y2 that follows succeeds.
        Assert.Contains("dialog: Could not delete the character ID | The 'X1' character ID is used in exercise 'Duo'.", output);
        Assert.Contains("characterErrorID: renamed", output);
        // Within these tests pitch 3 and 5 give +30% and +50%, and rate 1 and 3 give +10% and
        // +30%. This line matches the pitch 5 and rate 3 that Desktop.voices holds for David at
        // the end, where volume 6 adds no volume attribute.
        Assert.Contains("speaks (Microsoft David, pitch=+50% rate=+30%): One.", next);
        Assert.Contains("characterErrorID: deleted", next);
        // Only PT and Y2 remain after deleting Z9.
        Assert.Contains("cbCharacters: 2 items, 0 selected\n  0 [ ] PT\n  1 [ ] Y2\n", next.Replace("\r", ""));
        Assert.Contains("characterEnglishVoice: Microsoft David", next);
        // Both X1 and x1 became Y2, and the rest of the file, line ends included, is unchanged.
        Assert.Equal("<Title: Duo>\r\n<Y2.E; One.>\r\n<Y2.S; Uno.>\r\n<PT.E; Two.>", File.ReadAllText(exercise));
        string written = File.ReadAllText(voices);
        // Committing the name Two writes the Y2 speaker with the David voice values, and neither
        // removed ID is left in the file.
        Assert.Contains("<Speaker ID=\"Y2\" name=\"Two\"", written);
        Assert.Contains("name=\"Microsoft David\" volume=\"6\" pitch=\"5\" rate=\"3\"", written);
        Assert.DoesNotContain("X1", written);
        Assert.DoesNotContain("Z9", written);
    }

    /// <summary>
    /// The voice test panel is open with PT selected right after the first start. It is collapsed
    /// at the next start and opened again by the button in the speech settings.
    /// </summary>
    [Fact]
    public void TheVoiceTestPanelListsTheCharactersAtTheFirstStartAndFromItsButton()
    {
        using var run = new ProgramRun();
        string first = run.RunAfterFirstStart("show panelCharacterVoiceTest", "show cbCharacters");
        string next = run.Run("show panelCharacterVoiceTest", "tap appExercisesSpeech", "tap synthesizerCharacterVoiceTest",
            "show panelCharacterVoiceTest", "show cbCharacters");

        Assert.Contains("panelCharacterVoiceTest: StackPanel\n> show cbCharacters\ncbCharacters: 1 items, 1 selected\n  0 [x] PT", first.Replace("\r", ""));
        Assert.Contains("panelCharacterVoiceTest: StackPanel (collapsed)", next);
        Assert.Contains("panelCharacterVoiceTest: StackPanel\n> show cbCharacters\ncbCharacters: 1 items, 1 selected\n  0 [x] PT", next.Replace("\r", ""));
    }

    /// <summary>
    /// Desktop.voices is rejected with a dialog when its root is not
    /// PhysicalTherapyExercises_Voices or its version is not 1. Out-of-range numbers in an accepted
    /// file are limited before speaking.
    /// </summary>
    [Fact]
    public void DesktopVoicesNeedsItsRootNameAndVersionOneAndItsValuesAreClamped()
    {
        using var run = new ProgramRun();
        run.Run(run.FirstStart);
        string voices = Path.Combine(run.Documents, "Exercises", "Desktop.voices");
        File.WriteAllText(voices, "<Voices version=\"1\" />");
        // Each Close dismisses the error dialog of that start.
        string wrongRoot = run.Run("Close");
        File.WriteAllText(voices, "<PhysicalTherapyExercises_Voices version=\"2\" />");
        string wrongVersion = run.Run("Close");
        // The gender is lower case here, and volume 9, pitch -3 and rate 7 lie outside what the
        // form sets. Only rate=+30% is expected in the spoken line, the value that rate 3 gives
        // elsewhere.
        File.WriteAllText(voices, "<PhysicalTherapyExercises_Voices version=\"1\"><Speaker ID=\"PT\" name=\"PT\" description=\"\" gender=\"male\">" +
            "<Voice culture=\"en-US\" name=\"Microsoft David\" volume=\"9\" pitch=\"-3\" rate=\"7\" sample=\"Hi.\" /></Speaker></PhysicalTherapyExercises_Voices>");
        string clamped = run.Run("tap appExercisesCharacters", "tap characterEnglishSpeak");

        Assert.Contains("dialog: Could not open the exercise character voice file: 'Desktop.voices'.", wrongRoot);
        Assert.Contains("Invalid file or missing title\nExpected: \"PhysicalTherapyExercises_Voices\" in:", wrongRoot.Replace("\r", ""));
        Assert.Contains("Invalid or missing version number (Expected version=1) in:", wrongVersion);
        Assert.Contains("speaks (Microsoft David, rate=+30%): Hi.", clamped);
    }

    /// <summary>
    /// The default English prosody in LocalSettings.json is applied over the character's own
    /// values, which for PT speak with no prosody. Volume 1 reads x-soft, while pitch -7 and rate 9
    /// come out as -50% and +50%.
    /// </summary>
    [Fact]
    public void TheDefaultProsodyOverridesTheCharactersAndIsClampedWithNamedVolumes()
    {
        using var run = new ProgramRun();
        run.Run(run.FirstStart);
        string file = Path.Combine(run.AppData, "Settings", "LocalSettings.json");
        // The settings file is edited between starts through System.Text.Json nodes, each setting
        // being an object with a value member.
        JsonNode settings = JsonNode.Parse(File.ReadAllText(file));
        settings["defaultEnglishVolume"]["value"] = 1;
        settings["defaultEnglishPitch"]["value"] = -7;
        settings["defaultEnglishRate"]["value"] = 9;
        File.WriteAllText(file, settings.ToJsonString());
        string output = run.Run("tap appExercisesCharacters", "tap characterEnglishSpeak");

        Assert.Contains("speaks (Microsoft David, volume=x-soft pitch=-50% rate=+50%): Hello world. How are you all?", output);
    }
}
