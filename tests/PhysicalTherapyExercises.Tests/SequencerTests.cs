/*
 * Tests the exercise sequencer by writing small exercises and a sequence file, then driving the
 * sequencer popup with taps, dialog answers and speech. Asserts read the grid and status text the
 * program shows, and the sequence file's lines afterwards. Each grid row shows its index, a
 * selection box, a completed box and the name. The file holds one
 * "position|completed|name.exercise" line per exercise. Two tests reuse one ProgramRun over
 * several starts, so the sequence opened in one start is back in the next.
 */
namespace PhysicalTherapyExercises.Tests;

// The exercise sequencer: popupExerciseSequencer, its sequence files, its list and the runs it drives.
public class SequencerTests
{
    // Exercises a, b and c in the documents folder, and "mine.sequence" holding them with those completed marks
    private static string Sequence(ProgramRun run, params bool[] completed)
    {
        var lines = new List<string>();
        for (int i = 0; i < completed.Length; i++)
        {
            // Exercise names run a, b, c and on, and positions are 1-based. The bool is written by
            // interpolation as True or False, the form the asserts compare against.
            string name = ((char)('a' + i)).ToString();
            File.WriteAllText(Path.Combine(run.Documents, name + ".exercise"), $"<Title: {name}>\r\n<PT.E; [G] Group {name}>\r\n<PT.E; Hello {name}.>");
            lines.Add($"{i + 1}|{completed[i]}|{name}.exercise");
        }
        File.WriteAllLines(Path.Combine(run.Documents, "mine.sequence"), lines);
        return Path.Combine(run.Documents, "mine.sequence");
    }

    /// <summary>
    /// The last line answers the open dialog with a path. One test passes an empty path so that no
    /// file is opened.
    /// </summary>
    private static string[] Open(string file) => new[] { "tap appExerciseSequencer", "tap exerciseSequencerFiles", "tap exerciseSequencerFileOpen", file };

    // Speech takes time: each "show" waits about a second for the program
    private static string[] Wait(int seconds, string name = "exerciseWindowStatus") => Enumerable.Repeat("show " + name, seconds).ToArray();

    [Fact]
    public void NewAddRemoveAddAndSaveAsWriteTheFileWhichTheNextStartReopensThenDragAddSaveAndCloseAskingToSave()
    {
        using var run = new ProgramRun();
        // Sequence writes exercises a to d, and its sequence file is then deleted so that Save As
        // has to create it.
        string file = Sequence(run, false, false, false, false);
        File.Delete(file);
        // Adds a, b and c in one answer of semicolon-separated paths, then removes row 1 (b) and
        // adds b again at the end. It ticks b's completed box and saves as "mine". The file read
        // back is mine.sequence, so the extension is added on save.
        string first = run.RunAfterFirstStart("tap appExerciseSequencer", "tap exerciseSequencerFiles", "tap exerciseSequencerFileNew",
            "tap exerciseSequencerOptions", "tap exerciseSequencerAdd", string.Join(";", "abc".Select(name => Path.Combine(run.Documents, name + ".exercise"))),
            "select exerciseSequencerListGridView 1", "tap exerciseSequencerOptions", "tap exerciseSequenceFileRemove",
            "tap exerciseSequencerOptions", "tap exerciseSequencerAdd", Path.Combine(run.Documents, "b.exercise"),
            "tap exerciseSequencerListGridView[2][0]", "show exerciseSequencerListTextBlock",
            "tap exerciseSequencerFiles", "tap exerciseSequencerFileSaveAs", Path.Combine(run.Documents, "mine"));

        Assert.Contains("exerciseSequencerListTextBlock: Completed: 1 of 3", first);
        Assert.Equal(new[] { "1|False|a.exercise", "2|False|c.exercise", "3|True|b.exercise" }, File.ReadAllLines(file));

        // The next start shows the reopened list, slides row 2 (b) to the top, adds d and saves.
        // It then ticks row 1 after the save and closes the file, answering No to saving, so the
        // file keeps the saved state.
        string next = run.Run("tap appExerciseSequencer", "show exerciseSequencerListGridView", "slide exerciseSequencerListGridView[2] 0",
            "tap exerciseSequencerOptions", "tap exerciseSequencerAdd", Path.Combine(run.Documents, "d.exercise"),
            "tap exerciseSequencerFiles", "tap exerciseSequencerFileSave", "tap exerciseSequencerListGridView[1][0]",
            "tap exerciseSequencerFiles", "tap exerciseSequencerFileClose", "No", "show exerciseSequencerListGridView");

        Assert.Contains("0 [ ] [ ] a\n  1 [ ] [ ] c\n  2 [ ] [x] b", next);
        Assert.Equal(new[] { "1|True|b.exercise", "2|False|a.exercise", "3|False|c.exercise", "4|False|d.exercise" }, File.ReadAllLines(file));
        Assert.Contains("dialog: The exercise sequence has changed | Do you want to save the changes?", next);
        Assert.Contains("exerciseSequencerListGridView: 0 items", next);
    }

    [Fact]
    public void OpenOpensTheNextUncheckedOfThatFileThenRemoveUncheckAllAndClear()
    {
        using var run = new ProgramRun();
        string file = Sequence(run, false, true, false);
        // The open dialog first gets an empty path, and the label and status then show no sequence
        // and no exercise. Next the file is opened, and row 0 is selected and removed. Finally all
        // rows are unchecked and the list is cleared with Yes.
        string output = run.RunAfterFirstStart(Open("").Concat(new[] { "show appExerciseSequencer", "show exerciseWindowStatus", "tap exerciseSequencerClose" })
            .Concat(Open(file)).Concat(new[] { "show exerciseWindowStatus",
            "tap exerciseSequencerListGridView[0]", "tap exerciseSequencerOptions", "tap exerciseSequenceFileRemove",
            "show exerciseSequencerListGridView", "show exerciseSequencerListTextBlock",
            "tap exerciseSequencerOptions", "tap exerciseSequencerUncheckAll", "show exerciseSequencerListTextBlock",
            "tap exerciseSequencerOptions", "tap exerciseSequencerClear", "Yes", "show exerciseSequencerListGridView", "show exerciseSequencerListTextBlock" }).ToArray());

        Assert.Contains("appExerciseSequencer: Sequencer\n", output);
        Assert.Contains("exerciseWindowStatus: Select an exercise . . .", output);
        Assert.Contains("exerciseWindowStatus: Exercise: a", output);
        Assert.Contains("2 items, 0 selected\n  0 [ ] [x] b\n  1 [ ] [ ] c", output);
        Assert.Contains("exerciseSequencerListTextBlock: Completed: 1 of 2", output);
        Assert.Contains("exerciseSequencerListTextBlock: Completed: 0 of 2", output);
        // The remaining lines keep positions 2 and 3 rather than being renumbered. Uncheck all
        // reaches the file without a save.
        Assert.Equal(new[] { "2|False|b.exercise", "3|False|c.exercise" }, File.ReadAllLines(file));
        Assert.Contains("exerciseSequencerListGridView: 0 items", output);
        Assert.Contains("exerciseSequencerListTextBlock: The excercise sequence list is empty.", output);
    }

    [Fact]
    public void ACheckBoxMarksCompletedAndOpensTheNextUncheckedAndANameOpensThatExercise()
    {
        using var run = new ProgramRun();
        string file = Sequence(run, false, true, false);
        // Ticking row 0's completed box opens the next unchecked exercise, c. Tapping row 1's name
        // asks a question, and answering Yes opens b and closes the popup.
        string output = run.RunAfterFirstStart(Open(file).Concat(new[] { "tap exerciseSequencerListGridView[0][0]",
            "show exerciseWindowStatus", "show exerciseSequencerListTextBlock",
            "tap exerciseSequencerListGridView[1][1]", "Yes", "show exerciseWindowStatus", "show popupExerciseSequencer" }).ToArray());

        Assert.Contains("exerciseWindowStatus: Exercise: c", output);
        Assert.Contains("exerciseSequencerListTextBlock: Completed: 2 of 3", output);
        Assert.Contains("exerciseWindowStatus: Exercise: b", output);
        Assert.Contains("popupExerciseSequencer: closed", output);
        // a is written as True even though no save was tapped.
        Assert.Equal(new[] { "1|True|a.exercise", "2|True|b.exercise", "3|False|c.exercise" }, File.ReadAllLines(file));
    }

    [Fact]
    public void EnablingOpensTheNextUncheckedOrOffersToRestartWhenAllAreDone()
    {
        using var run = new ProgramRun();
        string file = Sequence(run, true, false);
        // Row 0's name opens a, and enabling then moves to the next unchecked, b. Ticking b leaves
        // none unchecked, so disabling and enabling again asks to restart. Yes clears every mark
        // and opens a.
        string output = run.RunAfterFirstStart(Open(file).Concat(new[] { "tap exerciseSequencerListGridView[0][1]",
            "tap appExerciseSequencer", "tap exerciseSequencerEnabled", "show exerciseWindowStatus",
            "tap exerciseSequencerListGridView[1][0]", "tap exerciseSequencerEnabled", "tap exerciseSequencerEnabled", "Yes",
            "show exerciseWindowStatus", "show exerciseSequencerListGridView" }).ToArray());

        Assert.Contains("exerciseWindowStatus: Exercise: b", output);
        Assert.Contains("dialog: The prior session exercise sequence ended | Do you want to restart the sequence?", output);
        Assert.Contains("exerciseWindowStatus: Exercise: a", output);
        Assert.Contains("0 [ ] [ ] a\n  1 [ ] [ ] b", output);
        Assert.Equal(new[] { "1|False|a.exercise", "2|False|b.exercise" }, File.ReadAllLines(file));
    }

    [Fact]
    public void StartWithTheSequencerEnabledRunsEachUncheckedExerciseTicksItOffAndEnds()
    {
        using var run = new ProgramRun();
        string file = Sequence(run, false, true, false);
        // Once enabled, the sequencer runs a, skips b because it is already completed, and runs c.
        // Twelve waits on the edit window give both runs time to finish.
        string output = run.RunAfterFirstStart(Open(file).Concat(new[] { "tap exerciseSequencerEnabled", "tap exerciseSequencerClose",
            "tap appExercisesStart" }).Concat(Wait(12, "exerciseEditWindow")).ToArray());

        Assert.Contains("speaks (Microsoft David): Hello a.", output);
        Assert.DoesNotContain("Hello b.", output);
        Assert.Contains("speaks (Microsoft David): Hello c.", output);
        // Searching from the first release finds the display kept active again, so it is taken
        // again for the next exercise.
        Assert.Contains("display: kept active", output.Substring(output.IndexOf("display: released")));
        Assert.DoesNotContain("dialog:", output.Substring(output.IndexOf("> tap appExercisesStart")));
        Assert.Contains("exerciseEditWindow: The exercise sequence has ended.", output);
        Assert.Equal(new[] { "1|True|a.exercise", "2|True|b.exercise", "3|True|c.exercise" }, File.ReadAllLines(file));
    }

    [Fact]
    public void AnExerciseOpenedFromTheListIsTheOneTickedOffWhenItsRunEnds()
    {
        using var run = new ProgramRun();
        string file = Sequence(run, false, false, false);
        // b is opened by name first, so it runs first. The sequence then goes on with the
        // unchecked a and c.
        string output = run.RunAfterFirstStart(Open(file).Concat(new[] { "tap exerciseSequencerEnabled", "tap exerciseSequencerListGridView[1][1]",
            "tap appExercisesStart" }).Concat(Wait(14, "exerciseEditWindow")).ToArray());

        Assert.Equal(new[] { "Group b", "Hello b.", "Group a", "Hello a.", "Group c", "Hello c." }, ProgramRun.Spoken(output));
        Assert.Equal(new[] { "1|True|a.exercise", "2|True|b.exercise", "3|True|c.exercise" }, File.ReadAllLines(file));
    }

    [Fact]
    public void FirstLastPriorAndNextExerciseOpenThoseOfTheSequenceOrSayWhyNot()
    {
        using var run = new ProgramRun();
        string file = Sequence(run, false, true, false);
        // This Say places any dialog answers right after the phrase, ahead of six status waits.
        string[] Say(string phrase, params string[] answers) => new[] { "say " + phrase }.Concat(answers).Concat(Wait(6)).ToArray();
        // Next exercise is said once before and once after enabling. Ticking a opens c, then
        // Prior, Last and First exercise move through the list, with Prior's two questions
        // answered No. The phrases are said once more after Clear and again after the file is
        // closed.
        string output = run.RunAfterFirstStart(new[] { "tap appExercisesRecognition", "tap xbUseEnglishSpeechRecognizer" }.Concat(Open(file))
            .Concat(Say("Next exercise")).Append("tap exerciseSequencerEnabled").Concat(Say("Next exercise"))
            .Append("tap exerciseSequencerListGridView[0][0]").Concat(Say("Prior exercise", "No", "No")).Concat(Say("Last exercise")).Concat(Say("First exercise"))
            .Concat(new[] { "tap exerciseSequencerOptions", "tap exerciseSequencerClear", "Yes" }).Concat(Say("First exercise"))
            .Concat(new[] { "tap exerciseSequencerFiles", "tap exerciseSequencerFileClose", "No" }).Concat(Say("Last exercise")).ToArray());

        string[] answers = output.Split("> say ").Skip(1).ToArray();
        Assert.Equal(7, answers.Length);
        Assert.Contains("speaks (Microsoft David): The exercise sequencer is not enabled.", answers[0]);
        // Next exercise goes to b even though b is marked completed.
        Assert.Contains("exerciseWindowStatus: Exercise: b", answers[1]);
        Assert.Contains("exerciseWindowStatus: Exercise: b", answers[2]);
        Assert.Contains("exerciseWindowStatus: Exercise: c", answers[3]);
        Assert.Contains("exerciseWindowStatus: Exercise: a", answers[4]);
        Assert.Contains("speaks (Microsoft David): The exercise sequence list is empty.", answers[5]);
        Assert.Contains("speaks (Microsoft David): The exercise sequence file is not open.", answers[6]);
    }

    [Fact]
    public void AStartReadingASequenceWithoutAnExerciseSaysSoLoadsTheRestAndOpensThePriorExerciseAndAMissingSequenceFileIsAMessage()
    {
        using var run = new ProgramRun();
        string file = Sequence(run, false, false, false);
        // The first start opens the file and opens a by name, so the next start reopens both. c is
        // deleted in between.
        run.RunAfterFirstStart(new[] { "tap appExercisesRecognition", "tap xbUseEnglishSpeechRecognizer" }.Concat(Open(file)).Append("tap exerciseSequencerListGridView[0][1]").ToArray());
        File.Delete(Path.Combine(run.Documents, "c.exercise"));
        // The leading "Close" answers the dialog shown at start about the missing c. The grid then
        // lists only a and b, with a selected.
        string second = run.Run(new[] { "Close" }.Concat(Wait(2)).Concat(new[] { "tap appExerciseSequencer", "show exerciseSequencerListGridView" }).ToArray());

        Assert.Contains("dialog: Could not find the sequence exercise | " + Path.Combine(run.Documents, "c.exercise").Replace('/', '\\'), second);
        Assert.Contains("exerciseWindowStatus: Exercise: a", second);
        Assert.Contains("2 items, 1 selected\n  0 [x] [ ] a\n  1 [ ] [ ] b", second);

        File.Delete(file);
        // With the sequence file gone, the first "Close" answers the load failure at start. "say
        // Open sequencer" brings up the same dialog again, answered by the second "Close".
        string third = run.Run(new[] { "Close" }.Concat(Wait(2)).Concat(new[] { "say Open sequencer", "Close", "show exerciseWindowStatus" }).ToArray());

        // Splitting on the message and subtracting one counts its appearances: once at start and
        // once for the phrase.
        Assert.Equal(2, third.Split("dialog: Load the sequencer list failed | The system cannot find the file specified.").Length - 1);
        Assert.Contains("exerciseWindowStatus: Exercise: a", third);
        Assert.Contains("exerciseWindowStatus: Select an exercise . . .", third);
        Assert.DoesNotContain("Unhandled exception", third);
    }
}
