/*
 * Drives the program through scripted start-ups with ProgramRun and checks its printed output and
 * the files it leaves. Each test calls Run more than once on one ProgramRun, so each later start
 * is expected to see the folders the earlier one left, which is how the disclaimer answer and the
 * reopened exercise carry over.
 */
namespace PhysicalTherapyExercises.Tests;

// Start-up: MainPage_Loaded with its disclaimer, voices, documents folder, installing the shipped
// exercises, the settings, and at the next start the previously opened exercise.
public class StartUpTests
{
    [Fact]
    public void FirstStartInstallsTheExercisesAndTheNextStartReopensThePriorExercise()
    {
        using var run = new ProgramRun();
        string first = run.RunAfterFirstStart("show exerciseWindowStatus");

        Assert.Contains("dialog: Installed Desktop Voices", first);
        Assert.Contains("Successfully installed the exercise files.", first);
        Assert.Contains("exerciseWindowStatus: Select an exercise . . .", first);
        foreach (string file in new[] { "Desktop.voices", "Speech Recognition Test.exercise", "Character Voice Test.exercise",
            "My exercise routine.sequence", "Installed/e99 My complete routine.exercise" })
            Assert.True(File.Exists(Path.Combine(run.Documents, "Exercises", file)), file);
        Assert.Contains("App loaded.", File.ReadAllText(Path.Combine(run.AppData, "LocalState", "PTE.log")));

        // A second start on the same folders, with no disclaimer or picker answers in its script.
        string next = run.Run("show exerciseWindowStatus", "show exerciseListView", "tap exerciseOpen");

        Assert.DoesNotContain("dialog:", next);
        // With a prior exercise on record, the button is hidden and e99, installed by the first
        // start, is reopened instead.
        Assert.Contains("exerciseOpen is not shown.", next);
        Assert.DoesNotContain("picker:", next);
        Assert.Contains("exerciseWindowStatus: Exercise: e99 My complete routine", next);
        Assert.Contains("0 [x] <Title: My complete routine>", next);
    }

    [Fact]
    public void RejectingTheDisclaimerEndsTheProgramAndAsksAgainAtTheNextStart()
    {
        using var run = new ProgramRun();
        string first = run.Run("tap disclaimerReject", "show exerciseWindowStatus");

        // Rejecting stops start-up before the status line is shown or the voices are installed.
        Assert.DoesNotContain("exerciseWindowStatus:", first);
        Assert.DoesNotContain("Installed Desktop Voices", first);

        string next = run.Run("show popupDisclaimer", "tap disclaimerReject");
        // The rejection is not remembered, so the disclaimer opens again.
        Assert.Contains("popupDisclaimer: open", next);
    }

    [Fact]
    public void NotChoosingADocumentsFolderEndsTheProgram()
    {
        using var run = new ProgramRun();
        string output = run.Run("tap disclaimerAccept", "Continue", "Open...", "", "show exerciseWindowStatus");

        Assert.Contains("picker: Select the \"Physical Therapy Exercises\" document folder", output);
        Assert.DoesNotContain("exerciseWindowStatus:", output);
        // Without a chosen folder nothing is installed, so the documents folder stays empty.
        Assert.Empty(Directory.GetFileSystemEntries(run.Documents));
    }
}
