/*
 * Exercises the file commands of popupExerciseFiles and the edit window through ProgramRun, on
 * files written by the test or placed by the first start under Documents. Reading accepts UTF-8
 * with or without BOM and Latin-1 text with CR, LF or CRLF line ends. A file opened with a BOM is
 * left in UTF-8 without it, and saving writes UTF-8 without BOM with CRLF between the typed lines.
 * Commands that open a dialog or picker are answered by the next command in the list with a button
 * name, a path or Close.
 */
using System.Text;

namespace PhysicalTherapyExercises.Tests;

// Exercise files: the file commands of popupExerciseFiles and ClassExercise's reading and writing rules.
public class ExerciseFileTests
{
    /// <summary>
    /// The first Save of a new exercise asks for a name through the picker, as Save As does. The
    /// second Save writes to that file without a picker, and the status read afterwards is
    /// Modified: mine.
    /// </summary>
    [Fact]
    public void ANewExerciseIsSavedThroughSaveAsAndThenSavedAgainToTheSameFile()
    {
        using var run = new ProgramRun();
        string file = Path.Combine(run.Documents, "mine");
        // The \n inside the typed text stands for a line break, which the saved file holds as
        // CRLF.
        string output = run.RunAfterFirstStart("tap appExerciseFileFolders", "tap exerciseNew", "type exerciseEditWindow <Title: Mine>\\n<PT.E; Hello.>",
            "tap appExerciseFileFolders", "tap exerciseSave", file,
            "type exerciseEditWindow <Title: Mine>\\n<PT.E; Hello again, 5 €.>",
            "tap appExerciseFileFolders", "tap exerciseSave", "show exerciseWindowStatus");

        Assert.Contains("picker: Specify the file name (.exercise)", output);
        Assert.Contains("exerciseWindowStatus: Modified: mine", output);
        // Encoding.UTF8.GetBytes emits no BOM, so this also requires that none was written; the €
        // sign takes three bytes.
        Assert.Equal(Encoding.UTF8.GetBytes("<Title: Mine>\r\n<PT.E; Hello again, 5 €.>"), File.ReadAllBytes(file + ".exercise"));
    }

    [Fact]
    public void UTF8WithAndWithoutBOMAndANSIFilesAreReadWithAnyLineEnds()
    {
        using var run = new ProgramRun();
        string bom = Path.Combine(run.Documents, "bom.exercise");
        string ansi = Path.Combine(run.Documents, "ansi.exercise");
        // The BOM file uses LF only; the Latin-1 file uses a lone CR between its lines and ends
        // with CRLF.
        File.WriteAllBytes(bom, new byte[] { 0xEF, 0xBB, 0xBF }.Concat(Encoding.UTF8.GetBytes("<Title: Año>\n<PT.S; ¿Sí?>")).ToArray());
        File.WriteAllBytes(ansi, Encoding.Latin1.GetBytes("<Title: Café>\r<PT.E; Olé.>\r\n"));

        // Opening a path that doesn't exist ends in the picker-failed dialog, which Close
        // dismisses, before the two real files are opened.
        string output = run.RunAfterFirstStart("tap appExerciseFileFolders", "tap exerciseOpen", bom + ".missing", "Close",
            "tap appExerciseFileFolders", "tap exerciseOpen", bom, "show exerciseListView",
            "tap appExerciseFileFolders", "tap exerciseOpen", ansi, "show exerciseListView");

        Assert.Contains("dialog: The program's exercise file picker failed | The system cannot find the file specified.", output);
        Assert.Contains("0 [x] <Title: Año>", output);
        Assert.Contains("1 [ ] <PT.S; ¿Sí?>", output);
        // After being opened, the BOM file holds the same text and LF line end in UTF-8 but
        // without its BOM.
        Assert.Equal(Encoding.UTF8.GetBytes("<Title: Año>\n<PT.S; ¿Sí?>"), File.ReadAllBytes(bom));
        Assert.Contains("0 [x] <Title: Café>", output);
        Assert.Contains("1 [ ] <PT.E; Olé.>", output);
    }

    /// <summary>
    /// With the sequencer enabled, Edit shows a dialog instead of the edit window. Save As on an
    /// empty new exercise refuses with a dialog before any picker appears.
    /// </summary>
    [Fact]
    public void EditIsRefusedWhileTheSequencerIsEnabledAndAnEmptyExerciseIsNotSaved()
    {
        using var run = new ProgramRun();
        string output = run.RunAfterFirstStart("tap appExerciseSequencer", "tap exerciseSequencerEnabled", "tap exerciseSequencerClose",
            "tap appExerciseEdit", "Close", "show exerciseEditWindow",
            "tap appExerciseFileFolders", "tap exerciseNew", "tap appExerciseFileFolders", "tap exerciseSaveAs", "Close");

        Assert.Contains("dialog: Edit exercise | To edit an exercise, disable the exercise sequencer.", output);
        Assert.Contains("dialog: Could not save the exercise | The exercise text is empty.", output);
        Assert.DoesNotContain("picker: Specify the file name", output);
    }

    /// <summary>
    /// The Character Voice Test exercise placed by the first start is opened from the menu and
    /// deleted after Yes. Afterwards no exercise is open and the file is gone.
    /// </summary>
    [Fact]
    public void DeleteConfirmsClosesTheExerciseAndDeletesItsFile()
    {
        using var run = new ProgramRun();
        string file = Path.Combine(run.Documents, "Exercises", "Character Voice Test.exercise");
        string output = run.RunAfterFirstStart("tap menuCharacterVoiceTest", "show exerciseWindowStatus",
            "tap appExerciseFileFolders", "tap exerciseDelete", "Yes", "show exerciseWindowStatus", "show exerciseListView");

        Assert.Contains("exerciseWindowStatus: Exercise: Character Voice Test", output);
        Assert.Contains("Exercise: 'Character Voice Test is about to be permanently deleted!", output);
        Assert.Contains("exerciseWindowStatus: Select an exercise . . .", output);
        Assert.False(File.Exists(file));
    }

    /// <summary>
    /// Opens a three-line file in the edit window. The first Paste comes before any Cut or Copy and
    /// is expected to leave the text as loaded. Cutting One. leaves "&lt;PT.E; &gt;", two Pastes at
    /// the caret give One.One., and pasting the copied Two. over the selected "Title: T" gives
    /// &lt;Two.&gt;.
    /// </summary>
    [Fact]
    public void CutCopyAndPasteEditTheExerciseTextAtTheCaretOrTheSelection()
    {
        using var run = new ProgramRun();
        string file = Path.Combine(run.Documents, "edit.exercise");
        File.WriteAllText(file, "<Title: T>\r\n<PT.E; One.>\r\n<PT.E; Two.>");
        string output = run.RunAfterFirstStart("tap appExerciseFileFolders", "tap exerciseOpen", file, "tap appExerciseEdit",
            "tap appExerciseFileFolders", "tap exerciseEditPaste", "show exerciseEditWindow", "show exerciseWindowStatus",
            "select exerciseEditWindow One.", "tap exerciseEditCut", "show exerciseEditWindow",
            "tap exerciseEditPaste", "tap exerciseEditPaste", "show exerciseEditWindow",
            "select exerciseEditWindow Two.", "tap exerciseEditCopy", "select exerciseEditWindow Title: T", "tap exerciseEditPaste",
            "show exerciseEditWindow", "show exerciseWindowStatus");

        // The edit window is printed on one line, with its line breaks shown as \n.
        Assert.Contains("exerciseEditWindow: <Title: T>\\n<PT.E; One.>\\n<PT.E; Two.>", output);
        Assert.Contains("exerciseWindowStatus: Edit: edit", output);
        Assert.Contains("exerciseEditWindow: <Title: T>\\n<PT.E; >\\n<PT.E; Two.>", output);
        Assert.Contains("exerciseEditWindow: <Title: T>\\n<PT.E; One.One.>\\n<PT.E; Two.>", output);
        Assert.Contains("exerciseEditWindow: <Two.>\\n<PT.E; One.One.>\\n<PT.E; Two.>", output);
        Assert.Contains("exerciseWindowStatus: Modified: edit", output);
    }

    /// <summary>
    /// Both test exercises open from the menu. After Close, Reopen finds no previous exercise, says
    /// so aloud and leaves none open.
    /// </summary>
    [Fact]
    public void TheMenuOpensTheTestExercisesAndAfterCloseHasNoPreviousExerciseToReopen()
    {
        using var run = new ProgramRun();
        string output = run.RunAfterFirstStart("tap menuSpeechRecognitionTest", "show exerciseWindowStatus",
            "tap menuCharacterVoiceTest", "show exerciseWindowStatus", "tap appExerciseFileFolders", "tap exerciseClose",
            "show exerciseWindowStatus", "tap menuReopenExercise", "show exerciseWindowStatus");

        Assert.Contains("exerciseWindowStatus: Exercise: Speech Recognition Test", output);
        Assert.Contains("exerciseWindowStatus: Exercise: Character Voice Test", output);
        Assert.Contains("speaks (Microsoft David): Could not find the previously opened exercise.", output);
        Assert.EndsWith("exerciseWindowStatus: Select an exercise . . .", output.Trim());
    }

    /// <summary>
    /// Leaving edit with a change asks to save, and No keeps the changed text in the list but not
    /// on disk. Close then asks again, and Yes writes the text to the file.
    /// </summary>
    [Fact]
    public void LeavingEditAndClosingAskToSaveAModifiedExercise()
    {
        using var run = new ProgramRun();
        string file = Path.Combine(run.Documents, "Exercises", "Character Voice Test.exercise");
        string output = run.RunAfterFirstStart("tap menuCharacterVoiceTest", "tap appExerciseEdit", "type exerciseEditWindow <Title: Changed>",
            "tap appExerciseEdit", "No", "show exerciseListView", "tap appExerciseFileFolders", "tap exerciseClose", "Yes",
            "show exerciseWindowStatus");

        Assert.Contains("dialog: The exercise has changed | Do you want to save the changes?", output);
        // The list now holds the one changed line and an empty second row.
        Assert.Contains("0 [ ] <Title: Changed>\n  1 [ ] \n", output.Replace("\r", ""));
        Assert.Contains("exerciseWindowStatus: Select an exercise . . .", output);
        Assert.Equal("<Title: Changed>", File.ReadAllText(file));
    }

    /// <summary>
    /// The option checkbox and a tap on the top bar label both switch between installed and custom
    /// exercises. The checked option is kept for the next start, where tapping the label switches
    /// back and clears the checkbox.
    /// </summary>
    [Fact]
    public void CustomOrInstalledExercisesAreChosenByTheOptionOrTheTopBarLabelAndKeptForTheNextStart()
    {
        using var run = new ProgramRun();
        string first = run.RunAfterFirstStart("show topAppBar", "tap appExerciseOptions", "tap xbUseCustomExercises", "show topAppBar");
        string next = run.Run("show topAppBar", "tap topAppBar", "show topAppBar", "show xbUseCustomExercises");

        Assert.Contains("topAppBar:  Installed Exercises\n> tap appExerciseOptions", first.Replace("\r", ""));
        Assert.EndsWith("topAppBar:  Custom Exercises", first.Trim());
        Assert.Contains("topAppBar:  Custom Exercises\n> tap topAppBar\n> show topAppBar\ntopAppBar:  Installed Exercises", next.Replace("\r", ""));
        Assert.Contains("xbUseCustomExercises: [ ] Use custom exercises", next);
    }

    /// <summary>
    /// The shipped file is overwritten by hand. No to the first install leaves it, while Yes
    /// reinstalls, reports it and restores a file that starts with a title.
    /// </summary>
    [Fact]
    public void InstallingAgainConfirmsAndCopiesTheShippedExercisesAnew()
    {
        using var run = new ProgramRun();
        run.Run(run.FirstStart);
        string file = Path.Combine(run.Documents, "Exercises", "Installed", "e01 Warm up.exercise");
        File.WriteAllText(file, "changed");
        string output = run.Run("tap appExerciseFileFolders", "tap exerciseInstall", "No",
            "tap appExerciseFileFolders", "tap exerciseInstall", "Yes", "Close");

        Assert.Contains("dialog: Install the deployed 'Exercises' folder", output);
        Assert.Contains("dialog: Physical Therapy Exercises Update | The new exercise files are installed.", output);
        Assert.StartsWith("<Title: ", File.ReadAllText(file));
    }

    /// <summary>
    /// Choosing another documents folder is confirmed twice and ends with a dialog offering to shut
    /// down. Yes ends the program, so the last show prints nothing, and the next start can't find
    /// the document folder.
    /// </summary>
    [Fact]
    public void ChoosingAnotherDocumentsFolderClearsItAndEndsTheProgramAsItCannotRestart()
    {
        using var run = new ProgramRun();
        string output = run.RunAfterFirstStart("tap appExerciseFileFolders", "tap exerciseFolder", "Yes", "Yes", "show exerciseWindowStatus");
        string next = run.Run("Exit");

        Assert.Contains("dialog: Could not restart App | Do you want to shut down the app?", output);
        Assert.DoesNotContain("exerciseWindowStatus:", output.Substring(output.IndexOf("Could not restart App")));
        Assert.Contains("dialog: Could not find the \"Physical Therapy Exercises\" document folder", next);
    }
}
