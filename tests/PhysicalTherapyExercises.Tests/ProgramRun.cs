using System.Diagnostics;

namespace PhysicalTherapyExercises.Tests;

// Starts the program as the console does: scripted input lines are the user's hands and voice, the printed
// output is what the program shows and says. Each run has its own app-data folder and documents folder.
public sealed class ProgramRun : IDisposable
{
    /// <summary>
    /// Each run gets fresh, uniquely named folders, and Dispose deletes them. Settings and files
    /// carry over between Run calls on the same instance.
    /// </summary>
    public string AppData { get; } = Directory.CreateTempSubdirectory("pte-appdata-").FullName;
    public string Documents { get; } = Directory.CreateTempSubdirectory("pte-documents-").FullName;

    // The first start: accept the disclaimer, continue past the voices, pick the documents folder, confirm it,
    // create the Exercises folder and close the message that the exercises are installed.
    public string[] FirstStart => new[] { "tap disclaimerAccept", "Continue", "Open...", Documents, "Yes", "Yes", "Close" };

    public string RunAfterFirstStart(params string[] input)
    {
        return Run(FirstStart.Concat(input).ToArray());
    }

    public string Run(params string[] input)
    {
        // The built program is started through dotnet from the test output folder.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "PhysicalTherapyExercises.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        // The program keeps its settings, log and crash reports under this folder's LocalState, so
        // each test has its own.
        start.Environment["LOCALAPPDATA"] = AppData;

        using var process = Process.Start(start);
        // Both streams are read before any input is written, so a full output pipe cannot stall
        // the program while input is still being sent.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        foreach (string line in input)
            process.StandardInput.WriteLine(line);
        // Closing input ends the script, and the program must then end by itself.
        process.StandardInput.Close();

        // After two minutes the whole process tree is killed, and the output so far is put into
        // the failure message.
        if (!process.WaitForExit(120_000))
        {
            process.Kill(true);
            throw new TimeoutException("The program did not end:\n" + output.Result);
        }
        // Error output is appended after standard output, so its place among the output lines is
        // lost.
        return output.Result + error.Result;
    }

    // What the program said, in order: the text of each "speaks (VOICE): TEXT" line
    public static string[] Spoken(string output)
    {
        // The text is everything after the first ": ". The trailing \r of a CRLF line end is
        // removed.
        return output.Split('\n').Where(line => line.StartsWith("speaks (")).Select(line => line.Substring(line.IndexOf(": ") + 2).TrimEnd('\r')).ToArray();
    }

    public void Dispose()
    {
        // Both folders are deleted with everything in them.
        Directory.Delete(AppData, true);
        Directory.Delete(Documents, true);
    }
}
