/*
 * Runs the create-exercises flow end to end through ProgramRun. Checking template groups enables
 * Create, and Create asks for confirmation. It then asks each checked group for its data, with a
 * custom strength group also opening the custom form, and finally the save picker names the file
 * that is written. The written file is read back as text and also opened and started, so both its
 * format and its speech are checked. Cancelling at any step must leave no file.
 */
namespace PhysicalTherapyExercises.Tests;

// Creating exercises from templates: the create-exercises form (popupCreateExercises), the group-data popup, the
// custom-exercise form, the save picker and the file that CreateExercises writes.
public class CreateExercisesTests
{
    /// <summary>
    /// The two taps that open popupCreateExercises, put before each command list.
    /// </summary>
    private static readonly string[] OpenForm = { "tap appExerciseOptions", "tap exerciseCreateExercisesOpen" };

    /// <summary>
    /// Returns, in output order, every line that reports the named control, trimmed so the carriage
    /// return and list indentation drop off. Matching the name plus ": " keeps a longer control
    /// name that starts the same from being counted.
    /// </summary>
    private static string[] Shown(string output, string name)
    {
        return output.Split('\n').Where(line => line.StartsWith(name + ": ")).Select(line => line.Trim()).ToArray();
    }

    /// <summary>
    /// Checking S7 enables Create and clearing it disables it again. toggleBalances checks the
    /// balance column (B1 and B6 are sampled) and a second tap clears it, while toggleStrengthening
    /// checks S7 and S15.
    /// </summary>
    [Fact]
    public void CreateIsEnabledOnlyWhileAGroupIsCheckedAndTheTogglesCheckOrClearAColumn()
    {
        using var run = new ProgramRun();
        string output = run.RunAfterFirstStart(OpenForm.Concat(new[] { "show bnCreateExercise",
            "tap xbGroupS7", "show bnCreateExercise", "tap xbGroupS7", "show bnCreateExercise",
            "tap toggleBalances", "show xbGroupB1", "show xbGroupB6", "show bnCreateExercise",
            "tap toggleBalances", "show xbGroupB6", "show bnCreateExercise", "tap toggleStrengthening", "show xbGroupS7", "show xbGroupS15" }).ToArray());

        Assert.Equal(new[] { "bnCreateExercise: Create (disabled)", "bnCreateExercise: Create", "bnCreateExercise: Create (disabled)",
            "bnCreateExercise: Create", "bnCreateExercise: Create (disabled)" }, Shown(output, "bnCreateExercise"));
        Assert.Equal(new[] { "xbGroupB1: [x] B1", "xbGroupB6: [x] B6", "xbGroupB6: [ ] B6", "xbGroupS7: [x] S7", "xbGroupS15: [x] S15" },
            Shown(output, "xbGroupB1").Concat(Shown(output, "xbGroupB6")).Concat(Shown(output, "xbGroupS7")).Concat(Shown(output, "xbGroupS15")));
    }

    /// <summary>
    /// S13 is a template group and S16 a custom one. The data popup therefore appears for S13, then
    /// the custom form, then the data popup for the custom group, and only then the picker.
    /// </summary>
    [Fact]
    public void CreateAsksEachGroupsDataAndTheCustomFormThenWritesAFileThatOpensAndRuns()
    {
        using var run = new ProgramRun();
        string file = Path.Combine(run.Documents, "created");
        string output = run.RunAfterFirstStart(OpenForm.Concat(new[] { "tap xbGroupS13", "tap xbGroupS16", "tap bnCreateExercise", "Yes",
            "show groupName", "select cbRounds 1", "select cbSteps 2", "show bnGroupOkay", "select cbHolds 3", "tap bnGroupOkay",
            "show groupHeading", "type customTitle My strength", "type customName Wall push", "show bnCustomOkay",
            "type customStartInstructions Face the wall.", "type customExercises Push the wall", "tap bnCustomOkay",
            "show groupName", "select cbRounds 2", "select cbSteps 1", "tap bnGroupOkay", file, "show exerciseListView",
            "tap appExerciseOptions", "tap skipInstructions", "tap exerciseOptionsClose", "tap appExercisesStart" }).ToArray());

        // groupName is shown twice: first for the template, then for the custom group under its
        // typed title.
        Assert.Equal(new[] { "groupName: The Sitting Squats Muscle Strengthening Warm-up Exercise", "groupName: My strength" }, Shown(output, "groupName"));
        // OK in the group data popup is still disabled after rounds and steps are chosen but
        // before holds. The custom form's OK is disabled with only the title and name filled.
        Assert.Contains("bnGroupOkay: OK (disabled)", output);
        Assert.Contains("groupHeading: Create a custom strength exercise", output);
        Assert.Contains("bnCustomOkay: OK (disabled)", output);
        Assert.Contains("picker: Save the custom exercise file (.exercise)", output);

        // The picker answer has no extension and .exercise is added to it.
        string text = File.ReadAllText(file + ".exercise");
        // Each CRLF-separated line is either empty or holds exactly one angle-bracketed statement.
        Assert.All(text.Split("\r\n"), line => Assert.Matches("^(<[^<>]+>)?$", line));
        Assert.Contains("<PT.E; [G] Muscle strengthening Exercises>\r\n<PT.E; Muscle strengthening exercises.>\r\n<PT.E; [I] Stand next to", text);
        // With steps 2 and holds 3 the counted lines run 1 and 2, each holding for 3, 2, 1, and
        // the last adds "and Stop."; a blank line and Pause 2 follow.
        Assert.Contains("<PT.E; Repeat the sitting squats ten times.>\r\n<PT.E; [SayStart]>\r\n"
            + "<PT.E; 1, Squat, hold, 3, 2, 1, and stand.>\r\n<PT.E; and 2, Squat, hold, 3, 2, 1, and stand, and Stop.>\r\n\r\n<Pause 2>", text);
        Assert.Contains("<PT.E; [G] My strength>\r\n<PT.E; Wall push>\r\n\r\n<PT.E; Face the wall.>", text);
        // Rounds 2 with steps 1 repeats the exercise line under a Round heading per round, and
        // Stop. ends the last round.
        Assert.Contains("<PT.E; [G] Round 1>\r\n<PT.E; Push the wall>\r\n\r\n<PT.E; [G] Round 2>\r\n<PT.E; Push the wall>\r\n<PT.E; Stop.>", text);

        // The opened exercise has its title row selected. It runs with the instructions skipped,
        // without any statement format error, and ends with The end.
        Assert.Contains("0 [x] <Title: Physical Therapy Exercises>", output);
        Assert.Contains("] <PT.E; [G] My strength>", output);
        Assert.DoesNotContain("statement format error", output);
        Assert.Contains("speaks (Microsoft David): and 2, Squat, hold, 3, 2, 1, and stand, and Stop.", output);
        Assert.Contains("speaks (Microsoft David): The end.", output);

        // At the next start, a balance exercise made with the shortest duration offered runs its counts
        string balance = run.Run(OpenForm.Concat(new[] { "tap xbGroupB1", "tap bnCreateExercise", "Yes", "show cbDuration",
            "select cbDuration 10", "select cbRounds 1", "tap bnGroupOkay", Path.Combine(run.Documents, "balance"), "tap appExercisesStart" }).ToArray());
        Assert.Contains("cbDuration: 10 items, 0 selected\n  0 [ ] 10\n", balance.Replace("\r", ""));
        Assert.DoesNotContain("statement format error", balance);
        Assert.Equal(new[] { "Start now.", "0", "5", "10", "Left leg balance:", "Get ready.", "Start now.", "0", "5", "10", "The end." },
            ProgramRun.Spoken(balance).Skip(5));
    }

    /// <summary>
    /// Cancels at each step in turn: No at the confirmation, closing the custom form, closing the
    /// group data popup (which returns to popupCreateExercises) and an empty picker answer. After
    /// all of them no .exercise file must appear.
    /// </summary>
    [Fact]
    public void CancellingAtTheConfirmationAGroupsDataTheCustomFormOrThePickerWritesNoFile()
    {
        using var run = new ProgramRun();
        string[] custom = { "type customTitle My strength", "type customName Wall push", "type customExercises Push the wall" };
        string output = run.RunAfterFirstStart(OpenForm.Concat(new[] { "tap xbGroupS16", "tap bnCreateExercise", "No", "tap bnCreateExercise", "Yes",
                "show groupHeading" }).Concat(custom).Concat(new[] { "tap customClose", "show popupGroupData" }).Concat(OpenForm)
            .Concat(new[] { "tap xbGroupB1", "tap bnCreateExercise", "Yes", "show groupName", "select cbDuration 10", "show bnGroupOkay",
                "tap groupDataClose", "show popupCreateExercises", "tap bnCreateExercise", "Yes", "select cbRounds 1", "tap bnGroupOkay" })
            .Concat(custom).Concat(new[] { "tap bnCustomOkay", "select cbSteps 1", "tap bnGroupOkay", "", "show exerciseWindowStatus" }).ToArray());

        // Four confirmations are expected: the refused one and three accepted Create taps.
        Assert.Equal(4, output.Split("dialog: Possibly destructive operation").Length - 1);
        Assert.Contains("groupHeading: Create a custom strength exercise", output);
        Assert.Contains("groupName: Single Leg Balance Exercise", output);
        Assert.Contains("bnGroupOkay: OK (disabled)", output);
        Assert.Contains("popupCreateExercises: open", output);
        Assert.Contains("popupGroupData: closed", output);
        // Only the last attempt gets as far as the picker, and the empty answer that follows it
        // cancels the save.
        Assert.Equal(1, output.Split("picker: Save the custom exercise file").Length - 1);
        // After the cancelled picker no exercise is open.
        Assert.Contains("exerciseWindowStatus: Select an exercise . . .", output);
        Assert.DoesNotContain("is not enabled", output);
        Assert.Empty(Directory.GetFiles(run.Documents, "*.exercise"));
    }
}
