/*
 * Runs exercise files written into the documents folder and checks what is spoken, in what order,
 * and which dialogs, list selections and display states follow. Write builds each file from its
 * statements, and Open gives the input lines that load it. Tests that chain several runs in one
 * start split the output on the echoed start lines, so each part holds the speech of one run.
 */
namespace PhysicalTherapyExercises.Tests;

// Running an exercise: Start, Stop, Reset and the statements of ProcessExercise/ProcessStatements/ProcessStatement.
public class RunningTests
{
    private static string[] Open(string file)
    {
        return new[] { "tap appExerciseFileFolders", "tap exerciseOpen", file };
    }

    /// <summary>
    /// Statements are joined by CRLF with no trailing line break, and the name gets the .exercise
    /// extension.
    /// </summary>
    private static string Write(ProgramRun run, string name, params string[] statements)
    {
        string file = Path.Combine(run.Documents, name + ".exercise");
        File.WriteAllText(file, string.Join("\r\n", statements));
        return file;
    }

    [Fact]
    public void EachStatementTypeRunsInOrderWithTheDisplayKeptActiveUntilTheEnd()
    {
        using var run = new ProgramRun();
        string file = Write(run, "all", "<Title: All>", "<PT.E; [G] Group one>", "<PT.E; [I] An instruction.>", "<Comment: not spoken>",
            "<PT.E; Hello there.>", "<PT.E; Salt & pepper.>", "<PT.S; ¿Hola?>", "<Pause 1>", "<Repeat 2>", "<PT.E; Again.>", "<End>",
            "<PT.E; [SayStart 1]>", "<PT.E; [SayStartNow 1]>", "<Count.E 10>", "<PT.E; [Stop]>", "<PT.E; Not spoken.>");
        // Spanish synthesizers are turned on first, so the PT.S line is spoken by a Spanish voice,
        // as the assert on Microsoft Raul checks.
        string output = run.RunAfterFirstStart(new[] { "tap appExercisesSpeech", "tap xbUseSpanishSpeechSynthesizers", "tap synthesizerSettingsClose" }
            .Concat(Open(file)).Append("tap appExercisesStart").ToArray());

        // Title and Comment are not spoken. Repeat 2 announces itself and speaks its body twice,
        // and Count.E 10 is spoken as 0, 5 and 10. [Stop] ends the run, so "Not spoken." never is.
        Assert.Equal(new[] { "Group one", "An instruction.", "Hello there.", "Salt & pepper.", "¿Hola?", "Repeating 2 times", "Again.", "Again.",
            "Get ready.", "Get ready.", "Start now.", "0", "5", "10" }, ProgramRun.Spoken(output));
        Assert.Contains("speaks (Microsoft Raul): ¿Hola?", output);
        int start = output.IndexOf("> tap appExercisesStart");
        // The display must be kept active before the first speech after Start, and released only
        // after the last.
        Assert.True(output.IndexOf("display: kept active", start) < output.IndexOf("speaks (", start));
        Assert.True(output.LastIndexOf("display: released") > output.LastIndexOf("speaks ("));
    }

    [Fact]
    public void SkippedInstructionsAndACountDown()
    {
        using var run = new ProgramRun();
        string file = Write(run, "down", "<Title: Down>", "<PT.E; [G] Down>", "<PT.E; [I] An instruction.>", "<Count.E -10>");
        string output = run.RunAfterFirstStart(Open(file).Concat(new[] { "tap appExerciseOptions", "tap skipInstructions",
            "tap exerciseOptionsClose", "tap appExercisesStart" }).ToArray());

        // With skip instructions on, the [I] line is left out but the group is still spoken.
        // Count.E -10 gives only 10 and 5.
        Assert.Equal(new[] { "Down", "10", "5" }, ProgramRun.Spoken(output));
    }

    [Fact]
    public void AFormatErrorStopsTheRunWithItsDialogAndTheStatement()
    {
        // Each case holds the bad statement, the dialog as "title | message", and a text the part
        // must also contain. That text is empty where the dialog already says everything.
        var cases = new (string Statement, string Dialog, string Message)[]
        {
            ("<PT.E; <Hello.>", "Encountered an exercise statement format error | <Hello.>", "Expected a speaker ';' delimiter"),
            ("<PT Hello.>", "Encountered an exercise statement format error | <PT Hello.>", "Expected a speaker ';' delimiter"),
            ("<PT; Hello.>", "Encountered an exercise statement format error | <PT; Hello.>", "Invalid speaker:  'PT'"),
            ("<ZZ.E; Hello.>", "Could not speak the text | SpeakEnglish: Could not find the 'ZZ' voice", ""),
            ("<PT.S; ¿Hola.>", "The statement contains an invalid question syntax. | at PT.S ¿Hola.", "Expected: ¿text?"),
            ("<PT.S; Hola!>", "The statement contains an invalid exclamation syntax. | at PT.S Hola!", "Expected: ¡text!"),
            ("<PT.E; ¿Hello?>", "The English statement contains a Spanish '¿' or '¡'. | at PT.E ¿Hello?", ""),
            ("<PT.E; []>", "Encountered an exercise statement format error | <PT.E; []>", "Empty speech option []"),
            ("<PT.E; [Jump]>", "Encountered an exercise statement format error | <PT.E; [Jump]>", "Invalid speech option [Jump]"),
            ("<Count.E 5>", "Encountered an exercise statement format error | <Count.E 5>", "# = 10-to-90"),
            ("<Count.E ten>", "Encountered an exercise statement format error | <Count.E ten>", "Missing count seconds"),
            ("<Pause 31>", "Encountered an exercise statement format error | <Pause 31>", "Invalid pause '31' seconds"),
            ("<Pause one>", "Encountered an exercise statement format error | <Pause one>", "Missing pause seconds"),
            ("<Repeat 91>", "Encountered an exercise statement format error | <Repeat 91>", "# = 2-to-90"),
            ("<Repeat many>", "Encountered an exercise statement format error | <Repeat many>", "Missing repeat count"),
            ("<Repeat 2>", "Encountered an exercise statement format error | <Repeat 2>", "Could not find the END statement."),
        };
        using var run = new ProgramRun();
        var input = new List<string>();
        // Each case gets its own file with the bad statement between a group and "After.". The
        // file is opened and started, then its dialog is closed and the Start button shown.
        for (int i = 0; i < cases.Length; i++)
            input.AddRange(Open(Write(run, "error" + i, "<Title: Error>", "<PT.E; [G] Group>", cases[i].Statement, "<PT.E; After.>"))
                .Concat(new[] { "tap appExercisesStart", "Close", "show exercisesStart" }));
        string output = run.RunAfterFirstStart(input.ToArray()).Replace("\r", "");

        // Skip(1) drops the text before the first start, leaving one part per case in case order.
        string[] parts = output.Split("> tap appExercisesStart").Skip(1).ToArray();
        Assert.Equal(cases.Length, parts.Length);
        for (int i = 0; i < cases.Length; i++)
        {
            Assert.Contains("dialog: " + cases[i].Dialog, parts[i]);
            Assert.Contains(cases[i].Message, parts[i]);
            // With '\r' removed, "\n" ends the match, so the button must read exactly "Start"
            // again after the error.
            Assert.Contains("exercisesStart: Start\n", parts[i]);
        }
        Assert.DoesNotContain("After.", output);
    }

    [Fact]
    public void StopDuringAPauseACountAndSpeechThenResetAndStartAgain()
    {
        using var run = new ProgramRun();
        string file = Write(run, "stops", "<Title: Stops>", "<PT.E; [G] One>", "<Pause 30>", "<PT.E; [G] Two>", "<Count.E 90>",
            "<PT.E; [G] Three>", "<PT.E; A long sentence that takes a while to say, about four seconds in all.>", "<PT.E; End.>");
        // The first run is stopped in the pause. Row 3 (the Two group) is started and stopped in
        // the count, then row 5 is started and stopped in the long sentence. Finally the exercise
        // is reset, started once more and stopped after "One".
        string output = run.RunAfterFirstStart(Open(file).Concat(new[] {
            "tap appExercisesStart", "show exerciseWindowStatus", "show exerciseListView", "tap appExercisesStop",
            "select exerciseListView 3", "tap appExercisesStart", "show exerciseWindowStatus", "show exerciseWindowStatus", "show exerciseListView", "tap appExercisesStop",
            "select exerciseListView 5", "tap appExercisesStart", "show exerciseWindowStatus", "show exerciseWindowStatus", "tap appExercisesStop",
            "tap appExercisesRestart", "show exerciseListView", "tap appExercisesStart", "show exerciseWindowStatus", "tap appExercisesStop" }).ToArray());

        Assert.Equal(new[] { "One", "Two", "0", "Three", "A long sentence that takes a while to say, about four seconds in all.", "One" },
            ProgramRun.Spoken(output));
        // The first two list shows come while a run is stopped, so the checked row is the
        // statement it stopped on. The third, after the reset, is back on the title.
        string[] lists = output.Split("exerciseListView: ").Skip(1).ToArray();
        Assert.Contains("2 [x] <Pause 30>", lists[0]);
        Assert.Contains("4 [x] <Count.E 90>", lists[1]);
        Assert.Contains("0 [x] <Title: Stops>", lists[2]);
        // Each of the four stops releases the display exactly once.
        Assert.Equal(4, output.Split("display: released").Length - 1);
    }

    [Fact]
    public void ASelectedRangeRunsAloneAndTheRepeatOptionsAndADoubleTapStartWhereAsked()
    {
        using var run = new ProgramRun();
        string file = Write(run, "range", "<Title: Range>", "<PT.E; [G] One>", "<PT.E; Two.>", "<PT.E; Three.>", "<PT.E; Four.>");
        string repeat = Write(run, "repeat", "<Title: Repeat>", "<PT.E; [G] One>", "<Repeat 2>", "<PT.E; Again.>", "<End>", "<PT.E; After.>");
        string[] wait = { "show exerciseWindowStatus", "show exerciseWindowStatus", "show exerciseWindowStatus" };
        // Five runs in order: rows 2..3 alone, then the same rows with Repeat selection on, then
        // the whole exercise with Repeat exercise on after a reset. Next comes a double tap on row
        // 3 with both repeat options off, and last rows 2..4 of the repeat file.
        string output = run.RunAfterFirstStart(Open(file)
            .Concat(new[] { "select exerciseListView 2..3", "tap appExercisesStart" }).Concat(wait)
            .Concat(new[] { "tap appExerciseOptions", "tap exerciseRepeatSelection", "tap exerciseOptionsClose", "select exerciseListView 2..3", "tap appExercisesStart" })
            .Concat(wait).Concat(new[] { "tap appExercisesStop", "tap appExerciseOptions", "tap exerciseRepeatSelection", "tap exerciseRepeatExercise",
                "tap exerciseOptionsClose", "tap appExercisesRestart", "tap appExercisesStart" }).Concat(wait).Concat(wait)
            .Concat(new[] { "tap appExercisesStop", "tap appExerciseOptions", "tap exerciseRepeatExercise", "tap exerciseOptionsClose", "doubletap exerciseListView[3]" }).Concat(wait).Concat(wait)
            .Concat(Open(repeat)).Concat(new[] { "select exerciseListView 2..4", "tap appExercisesStart" }).Concat(wait).ToArray());

        // The double tap starts a run without a start tap, so both echoes split the output. Each
        // part becomes its spoken lines joined by spaces.
        string[] runs = output.Split(new[] { "> tap appExercisesStart", "> doubletap" }, StringSplitOptions.None).Skip(1)
            .Select(part => string.Join(" ", ProgramRun.Spoken(part))).ToArray();
        Assert.Equal("Two. Three.", runs[0]);
        // With a repeat option on, the run loops until stopped, so only its beginning is compared.
        Assert.StartsWith("Two. Three. Two.", runs[1]);
        Assert.StartsWith("One Two. Three. Four. One", runs[2]);
        Assert.Equal("Three. Four.", runs[3]);
        Assert.Equal("Repeating 2 times Again. Again.", runs[4]);
    }
}
