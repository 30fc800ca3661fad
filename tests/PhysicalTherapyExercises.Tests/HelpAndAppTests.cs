/*
 * Checks the help viewer, About, the log file, the crash report flow, the disclaimer, Exit and
 * window resizing through ProgramRun transcripts. Most checks go through InOrder, which only needs
 * the given lines to appear in that order with anything between them. A run that ends the program
 * is recognized by commands after the ending step that leave no trace.
 */
using System.Text.RegularExpressions;

namespace PhysicalTherapyExercises.Tests;

// Help, About, the log file, the crash report, the disclaimer from its app bar button, Exit and a size change.
public class HelpAndAppTests
{
    // The lines appear in this order in the output
    private static void InOrder(string output, params string[] lines)
    {
        // Joins the escaped lines with the lazy .*? and uses Singleline so that the dot also
        // matches line breaks. For example, InOrder(output, "a", "b") builds a.*?b, which matches
        // when b appears anywhere after a.
        Assert.Matches(new Regex(string.Join(".*?", lines.Select(Regex.Escape)), RegexOptions.Singleline), output);
    }

    /// <summary>
    /// Content and the log file page open as local pages in the help web view, and the log page
    /// closes popupHelp. Choosing topics builds a history that Back and Forward walk. The online
    /// help and the web site are expected to fail with HostNameNotResolved, leaving the site's
    /// address with an empty title.
    /// </summary>
    [Fact]
    public void HelpShowsTheTopicPagesFollowsTheHistoryAndFailsToReachOutsideTheMachine()
    {
        using var run = new ProgramRun();
        string output = run.RunAfterFirstStart("tap appHelp", "tap helpContent", "show helpWebView", "show helpStatus", "tap helpViewClose", "show popupHelp",
            "tap helpLogFile", "show helpWebView", "show helpStatus", "tap helpViewClose", "show popupHelp",
            "tap appHelp", "select helpTopicList The exercise options", "show helpWebView", "select helpTopics Exercise group data", "show helpWebView", "show helpStatus",
            "tap helpBack", "show helpWebView", "show helpStatus", "show popupHelpView", "tap helpForward", "show helpWebView", "tap helpViewClose",
            "tap appHelp", "tap helpOnline", "show helpStatus", "tap helpViewClose", "tap appHelp", "tap helpGoToWebSite", "show helpStatus", "show helpWebView");

        InOrder(output, "helpWebView: ms-appx-web:///help/topics/Content.html (Content)", "helpStatus: Content", "popupHelp: open",
            "helpWebView: ms-appx-web:///help/topics/The log-file.html (The log-file)", "helpStatus: The log-file", "popupHelp: closed",
            "helpWebView: ms-appx-web:///help/topics/The exercise options.html", "helpStatus: Exercise group data",
            "> tap helpBack", "helpWebView: ms-appx-web:///help/topics/The exercise options.html", "> tap helpForward", "helpWebView: ms-appx-web:///help/topics/Exercise group data.html",
            "> tap helpOnline", "helpStatus: WebView navigation failed: HostNameNotResolved",
            "> tap helpGoToWebSite", "helpStatus: WebView navigation failed: HostNameNotResolved", "helpWebView: http://www.help-site.example/ ()");
    }

    [Fact]
    public void AboutShowsTheVersionsWithTheirFilesDatesThePublisherAndTheCopyright()
    {
        using var run = new ProgramRun();
        // About from the help popup and About from the menu give two different dialogs. The menu
        // one is followed by a subject line naming the version, and popupHelp is open afterwards.
        string output = run.RunAfterFirstStart("tap appHelp", "tap helpAbout", "OK", "tap menuAbout", "Close", "show popupHelp");

        // The expected dates are the last write times of the built dll and the manifest next to
        // the test binaries, in ISO form with the UTC offset.
        string Date(string file) => File.GetLastWriteTime(Path.Combine(AppContext.BaseDirectory, file)).ToString("yyyy-MM-ddTHH:mm:sszzz");
        Assert.Contains($"dialog: Physical therapy exercises | Version: 2.2.1.0; {Date("PhysicalTherapyExercises.dll")}\n" +
            $"Manifest version: 2.2.1.0; {Date("Package.appxmanifest")}\nPublisher: Physical therapy exercises\nCopyright: 2019, Sample Studio | buttons: OK", output);
        InOrder(output, "dialog: About Physical Therapy Exercises | Version 2.2.1.0", "subject: Physical Therapy Exercises version 2.2.1.0", "popupHelp: open");
    }

    [Fact]
    public void TheLogFileIsStartedAfreshAtEachStartAndShown()
    {
        using var run = new ProgramRun();
        // One start creates the log, so a line from that start can be appended to it.
        run.RunAfterFirstStart();
        File.AppendAllText(Path.Combine(run.AppData, "LocalState", "PTE.log"), "A line of the last start\r\n");

        string output = run.Run("tap appLogFile", "show popupLogFile", "show tbLogFile", "tap logFileClose", "show popupLogFile");

        // In the verbatim pattern, \\n matches the two characters the text box shows for a line
        // break, and the final \n needs a real line break right after App loaded. The appended
        // line must therefore be gone.
        Assert.Matches(@"tbLogFile: Physical Therapy Exercises Log\\nStarted: [0-9/: ]+\\nApp loaded.\\n\n", output);
        InOrder(output, "popupLogFile: open", "popupLogFile: closed");
    }

    /// <summary>
    /// A sequence line marked "maybe" makes the spoken Open sequencer command throw an unhandled
    /// FormatException, leaving one pending report and the message in PTE.log. The next start asks
    /// to send it: Do not send removes it unsent, and a second crash leaves a new report. At the
    /// following start, Always send sends that report with the crash log and stores the always-send
    /// marker.
    /// </summary>
    [Fact]
    public void AfterACrashTheNextStartAsksToSendTheReportWithTheCrashLog()
    {
        using var run = new ProgramRun();
        string pending = Path.Combine(run.AppData, "LocalState", "AppCenter", "pending");
        string sent = Path.Combine(run.AppData, "LocalState", "AppCenter", "sent");
        // The sequence marks an exercise neither completed nor not; "Open sequencer" then reads the sequence
        run.RunAfterFirstStart();
        File.WriteAllText(Path.Combine(run.Documents, "Exercises", "My exercise routine.sequence"), "1|maybe|Installed\\e01 Warm up.exercise\r\n");
        // Voice commands need the English recognizer switched on first.
        string crash = run.Run("tap appExercisesRecognition", "tap xbUseEnglishSpeechRecognizer", "say Open sequencer");

        Assert.Contains("Unhandled exception. System.FormatException", crash);
        string first = Assert.Single(Directory.GetFiles(pending));
        Assert.Contains("App Unhandled Exception:\r\nString 'maybe' was not recognized as a valid Boolean.", File.ReadAllText(Path.Combine(run.AppData, "LocalState", "PTE.log")));

        string output = run.Run("show popupPermitCrashReport", "tap crashReportShow", "show tbLogFile", "tap logFileClose", "show popupPermitCrashReport",
            "tap crashReportDoNotSend", "show popupPermitCrashReport", "show exerciseWindowStatus", "say Open sequencer");

        InOrder(output, "popupPermitCrashReport: open", "tbLogFile: The crash report follows as:", "FormatException", "popupPermitCrashReport: open",
            "> tap crashReportDoNotSend", "popupPermitCrashReport: closed", "exerciseWindowStatus: Select an exercise . . .", "Unhandled exception.");
        Assert.False(File.Exists(first));
        // No folder in sent belongs to the refused report, matched by its file name without
        // extension.
        Assert.DoesNotContain(Directory.GetDirectories(sent), folder => folder.EndsWith(Path.GetFileNameWithoutExtension(first)));
        string second = Assert.Single(Directory.GetFiles(pending));

        run.Run("tap crashReportAlwaysSend", "show exerciseWindowStatus");

        Assert.Empty(Directory.GetFiles(pending));
        Assert.True(File.Exists(Path.Combine(run.AppData, "LocalState", "AppCenter", "always-send")));
        // A sent report is a folder named after the pending file, holding one crash log text file.
        string log = Assert.Single(Directory.GetFiles(Path.Combine(sent, Path.GetFileNameWithoutExtension(second)), "PTE crash log *.txt"));
        Assert.Contains("FormatException", File.ReadAllText(log));
    }

    [Fact]
    public void TheDisclaimerFromItsButtonClosesOnAcceptAndEndsTheProgramOnReject()
    {
        using var run = new ProgramRun();
        // Accept closes the disclaimer. Reject ends the program, so the show after it prints
        // nothing, and the next start shows the disclaimer again.
        string output = run.RunAfterFirstStart("tap appDisclaimer", "show popupDisclaimer", "tap disclaimerAccept", "show popupDisclaimer",
            "tap appDisclaimer", "tap disclaimerReject", "show exerciseWindowStatus");

        InOrder(output, "> tap appDisclaimer", "popupDisclaimer: open", "popupDisclaimer: closed", "> tap disclaimerReject");
        Assert.DoesNotContain("> show exerciseWindowStatus", output);
        Assert.Contains("popupDisclaimer: open", run.Run("show popupDisclaimer", "tap disclaimerReject"));
    }

    [Fact]
    public void ExitAsksThenStopsTheRunningExerciseAndEndsTheProgram()
    {
        using var run = new ProgramRun();
        string file = Path.Combine(run.Documents, "long.exercise");
        File.WriteAllText(file, "<Title: Long>\r\n<PT.E; Ready.>\r\n<Pause 30>\r\n<PT.E; Done.>\r\n");
        // A 30-second pause keeps the exercise running while Exit is answered. No keeps it running
        // with Stop shown, and Yes ends the program before Done. would be spoken.
        string output = run.RunAfterFirstStart("tap appExerciseFileFolders", "tap exerciseOpen", file, "tap appExercisesStart",
            "tap appExit", "No", "show appExercisesStop", "tap appExit", "Yes", "show exerciseWindowStatus");

        InOrder(output, "dialog: Exit \"Physical Therapy Exercises\" | Do you want to exit? | buttons: Yes, No", "> No",
            "appExercisesStop: Stop\n", "> tap appExit", "> Yes");
        Assert.DoesNotContain("> show exerciseWindowStatus", output);
        Assert.DoesNotContain("Done.", output);
    }

    [Fact]
    public void ASizeChangeLaysTheWindowsOutAgain()
    {
        using var run = new ProgramRun();
        // Each resize lays the borders out again. At 500 by 700 the log file and sequencer borders
        // are 500 wide and the disclaimer border 496; at 1000 by 800 the log file border is 600.
        string output = run.RunAfterFirstStart("resize 500 700", "show logFileBorder", "show disclaimerBorder", "show exerciseSequencerBorder",
            "resize 1000 800", "show logFileBorder");

        InOrder(output, "logFileBorder: Border width 500", "disclaimerBorder: Border width 496", "exerciseSequencerBorder: Border width 500",
            "logFileBorder: Border width 600");
    }
}
