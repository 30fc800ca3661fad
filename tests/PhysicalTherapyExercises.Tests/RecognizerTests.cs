/*
 * Checks speech recognition by feeding "say" lines as heard phrases and reading back what the
 * program speaks and shows. Each test starts a fresh ProgramRun, picks a recognizer and queues
 * phrases through Say, whose waits give the program time to act. Spoken lines are joined with " |
 * " and matched as one string, so their order is checked as well as their text. The settings test
 * starts the program three times on one ProgramRun, so its app-data folder carries the choices
 * from one start to the next.
 */
namespace PhysicalTherapyExercises.Tests;

// Speech recognition: the recognizer settings, and each phrase of the English and Spanish lists reaching its action
// through ContinuousRecognition_ResultGenerated, CommandRecognitionRetry and UpdateProcessingDisplay.
public class RecognizerTests
{
    // A phrase the microphone hears, then time for the program to answer it
    private static IEnumerable<string> Say(string phrase, int seconds)
    {
        // Say("Start", 6) gives seven input lines: "say Start" followed by six "show
        // appStatusBlock" waits. With an empty phrase the first line is just "say ".
        return new[] { "say " + phrase }.Concat(Enumerable.Repeat("show appStatusBlock", seconds));
    }

    /// <summary>
    /// The two [G] statements are the targets of the group phrases, and their names appear in the
    /// spoken asserts.
    /// </summary>
    private static string WriteExercise(ProgramRun run)
    {
        string file = Path.Combine(run.Documents, "voice.exercise");
        File.WriteAllText(file, "<Title: Voice>\r\n<PT.E; [G] Group one>\r\n<PT.E; One.>\r\n<PT.E; [G] Group two>\r\n<PT.E; Two.>");
        return file;
    }

    [Fact]
    public void TheSettingsChooseTheRecognizerCheckTheTimeoutsAndAreRestoredAtTheNextStart()
    {
        using var run = new ProgramRun();
        // Types 20000 and "x" into the silence fields to see both marked red, then empties the end
        // silence to see it fall back to 150. It also sets the options that the second start reads
        // back.
        string first = run.RunAfterFirstStart(new[] { "tap appExercisesRecognition", "tap xbUseEnglishSpeechRecognizer", "show appStatusBlock",
            "tap appExercisesRecognition", "type tbSpeechRecognizerStartSilence 20000", "type tbSpeechRecognizerEndSilence x", "show tbSpeechRecognizerStartSilence",
            "show tbSpeechRecognizerEndSilence", "type tbSpeechRecognizerEndSilence", "show tbSpeechRecognizerEndSilence",
            "select cbSayStartPauseSeconds 5", "tap xbIgnoreSayStart", "tap recognizerReset", "show appStatusBlock", "show appStatusBlock",
            "tap appExercisesRecognition", "tap recognizerTest", "show recognizerTestListBox" });
        // The second start uses the same app data and shows the kept choices. It then switches to
        // no recognizer and says "Hello?", which gets no reply.
        string next = run.Run(new[] { "show xbUseEnglishSpeechRecognizer", "show xbIgnoreSayStart", "show cbSayStartPauseSeconds",
            "tap appExercisesRecognition", "tap xbUseNoSpeechRecognizer" }.Concat(Say("Hello?", 1)).ToArray());
        string last = run.Run("show xbUseNoSpeechRecognizer");

        // Counting starts at the English tap. Two "Listening." are expected across that choice and
        // the recognizer reset that follows it.
        Assert.Equal(new[] { "Listening.", "Listening." }, ProgramRun.Spoken(first.Substring(first.IndexOf("> tap xbUseEnglishSpeechRecognizer"))));
        Assert.Contains("appStatusBlock: Recognizer state: Capturing", first);
        Assert.Contains("tbSpeechRecognizerStartSilence: 20000 (red)", first);
        Assert.Contains("tbSpeechRecognizerEndSilence: x (red)", first);
        // With '\r' removed, "\n" ends the match, so the value must be exactly 150 and not a
        // longer number.
        Assert.Contains("tbSpeechRecognizerEndSilence: 150\n", first.Replace("\r", ""));
        Assert.Contains("0 [x] English (United States) (en-US)", first);
        Assert.Contains("1 [ ] Spanish (Mexico) (es-MX)", first);
        Assert.Equal(new[] { "Listening." }, ProgramRun.Spoken(next));
        Assert.Contains("xbUseEnglishSpeechRecognizer: [x] English recognizer", next);
        Assert.Contains("xbIgnoreSayStart: [x] Ignore say start", next);
        Assert.Contains("4 [x] 5", next);
        Assert.Contains("xbUseNoSpeechRecognizer: [x] No recognizer", last);
        Assert.Empty(ProgramRun.Spoken(last));
    }

    [Fact]
    public void TheEnglishExerciseAndGroupPhrasesReachTheirActionsAndAnotherPhraseIsRejected()
    {
        using var run = new ProgramRun();
        string file = WriteExercise(run);
        var input = new List<string> { "tap appExerciseFileFolders", "tap exerciseOpen", file, "tap appExercisesRecognition",
            "tap xbUseEnglishSpeechRecognizer", "show appStatusBlock", "show appStatusBlock" };
        // "Blah" is not a known phrase. The line after "say Open exercise" is the path that
        // answers the open dialog, and "say Start" runs the reopened exercise.
        input.AddRange(Say("Hello?", 2).Concat(Say("Blah", 1)).Concat(Say("First group", 4)).Concat(Say("Next group", 4))
            .Concat(Say("Last group", 4)).Concat(Say("Prior group", 4)).Concat(Say("Repeat group", 4)).Concat(Say("Reset exercise", 4))
            .Concat(Say("Close exercise", 3)).Append("say Open exercise").Append(file).Append("show appStatusBlock").Append("say Start"));
        string output = run.RunAfterFirstStart(input.ToArray());

        string spoken = string.Join(" | ", ProgramRun.Spoken(output));
        // Last group stays on Group two, Prior group steps back to Group one, and Repeat group
        // speaks Group one again. Reset exercise answers without an echo.
        Assert.Contains("I heard you say: First group | Group one | I heard you say: Next group. | Group two | I heard you say: Last group | Group two | " +
            "I heard you say: Prior group | Group one | I heard you say: Repeat group. | Group one | Ready. | The exercise is reset. | " +
            "I heard you say: Close exercise. | I heard you say: Open exercise. | Ready. | Starting. | Group one | One. | Group two | Two.", spoken);
        // The output echoes each input line after "> ", so this slice holds only the program's
        // answer to "Blah". No speech in it means the phrase was rejected.
        string rejected = output.Substring(output.IndexOf("> say Blah"), output.IndexOf("> say First group") - output.IndexOf("> say Blah"));
        Assert.DoesNotContain("speaks (", rejected);
    }

    [Fact]
    public void TheEnglishSequencerPhrasesWhatCanISayAndExitReachTheirActions()
    {
        using var run = new ProgramRun();
        var input = new List<string> { "tap appExercisesRecognition", "tap xbUseEnglishSpeechRecognizer", "show appStatusBlock", "show appStatusBlock" };
        // Say("", 13).Skip(1) leaves thirteen status waits without a say line. They follow the
        // popup show so the long list can be spoken before "Exit program".
        input.AddRange(Say("Open sequencer", 4).Concat(Say("Enable sequencer", 3)).Concat(Say("First exercise", 6)).Concat(Say("Next exercise", 6))
            .Concat(Say("Last exercise", 6)).Concat(Say("Prior exercise", 6)).Concat(Say("Disable sequencer", 3)).Concat(Say("Close sequencer", 3))
            .Append("say What can I say?").Concat(Say("", 13).Skip(1).Prepend("show popupWhatCanISay")).Append("say Exit program"));
        string output = run.RunAfterFirstStart(input.ToArray());

        string spoken = string.Join(" | ", ProgramRun.Spoken(output));
        Assert.Contains("I heard you say: Open sequencer. | Ready. | I heard you say: Enable sequencer. | " +
            "I heard you say: First exercise. | Ready. | The sequencer exercise is ready. | I heard you say: Next exercise. | Ready. | The sequencer exercise is ready. | " +
            "I heard you say: Last exercise. | Ready. | The sequencer exercise is ready. | I heard you say: Prior exercise. | Ready. | The sequencer exercise is ready. | " +
            "I heard you say: Disable sequencer. | I heard you say: Close sequencer. | You can say: Hello? Reset exercise, Start, Stop,", spoken);
        Assert.Contains("popupWhatCanISay: open", output);
        Assert.EndsWith("I heard you say: Exit program.", spoken);
    }

    [Fact]
    public void WithTheRecognizerSayStartWaitsForStartAndStopEndsTheExercise()
    {
        using var run = new ProgramRun();
        string file = Path.Combine(run.Documents, "saystart.exercise");
        // The 30-second pause after [SayStartNow 1] keeps the run busy, so Stop arrives before
        // "Never." is reached.
        File.WriteAllText(file, "<Title: S>\r\n<PT.E; [G] Go>\r\n<PT.E; [SayStartNow 1]>\r\n<Pause 30>\r\n<PT.E; Never.>");
        // The first Start begins the run and reaches the prompt, and the second Start answers it.
        // Stop then ends the run during the pause.
        string output = run.RunAfterFirstStart(new[] { "tap appExerciseFileFolders", "tap exerciseOpen", file, "tap appExercisesRecognition",
            "tap xbUseEnglishSpeechRecognizer", "show appStatusBlock", "show appStatusBlock" }.Concat(Say("Start", 6)).Concat(Say("Start", 3)).Concat(Say("Stop", 3)).ToArray());

        // The stopped run's own ExerciseStop may cut "Exercise stopped." short: the run ends when Stop is heard
        Assert.Equal(new[] { "Listening.", "Starting.", "Go", "When ready, say: Start", "Start now." }, ProgramRun.Spoken(output).Take(5));
        // Only output after "> say Stop" is searched, so the release must come after the stop.
        Assert.Contains("display: released", output.Substring(output.IndexOf("> say Stop")));
        Assert.Contains("appStatusBlock: Say: Start", output);
    }

    [Fact]
    public void TheSpanishExerciseGroupAndStartPhrasesReachTheirActions()
    {
        using var run = new ProgramRun();
        string file = WriteExercise(run);
        string sayStart = Path.Combine(run.Documents, "empiece.exercise");
        File.WriteAllText(sayStart, "<Title: E>\r\n<PT.S; [G] Vamos>\r\n<PT.S; [SayStart 1]>\r\n<Pause 30>\r\n<PT.S; Nunca.>");
        var input = new List<string> { "tap appExercisesSpeech", "tap xbUseSpanishSpeechSynthesizers", "tap synthesizerSettingsClose",
            "tap appExerciseFileFolders", "tap exerciseOpen", file, "tap appExercisesRecognition", "tap xbUseSpanishSpeechRecognizer", "show appStatusBlock" };
        // This file uses [SayStart 1]. The first "Empiece" gets seven seconds to start the run and
        // reach the prompt, and the second answers it. "Pare" then stops the run during the pause.
        input.AddRange(Say("¿Hola?", 2).Concat(Say("Primer grupo", 4)).Concat(Say("Próximo grupo", 4)).Concat(Say("Último grupo", 4))
            .Concat(Say("Grupo anterior", 4)).Concat(Say("Repetir grupo", 4)).Concat(Say("Reinicia ejercicio", 4)).Concat(Say("Cerrar ejercicio", 3))
            .Append("say Abrir ejercicio").Append(sayStart).Concat(new[] { "show appStatusBlock", "show appStatusBlock" })
            .Concat(Say("Empiece", 7)).Concat(Say("Empiece", 2)).Concat(Say("Pare", 3)));
        string output = run.RunAfterFirstStart(input.ToArray());

        string spoken = string.Join(" | ", ProgramRun.Spoken(output));
        // Two of the group echoes are the English phrase text, and "Cerrar ejercicio" is echoed
        // with the English prefix. The reset message comes before "Ready.", the reverse of the
        // English order.
        Assert.Contains("Te oí decir: First group | Group one | Te oí decir: Próximo grupo. | Group two | Te oí decir: Last group | Group two | " +
            "Te oí decir: Grupo anterior. | Group one | Te oí decir: Repetir grupo. | Group one | El ejercicio se restablece. | Ready. | " +
            "I heard you say: Cerrar ejercicio. | Te oí decir: Abrir ejercicio. | Ready. | Comenzando. | Vamos | Quándo listo, diga: Empiece", spoken);
        Assert.Contains("display: released", output.Substring(output.IndexOf("> say Pare")));
        Assert.Contains("appStatusBlock: Diga: Empiece", output);
        // After the second "Empiece" is heard, the status no longer shows the prompt.
        Assert.DoesNotContain("Diga: Empiece", output.Substring(output.LastIndexOf("> say Empiece")));
        Assert.DoesNotContain("Nunca.", spoken);
    }

    [Fact]
    public void TheSpanishSequencerPhrasesWhatCanISayAndExitReachTheirActions()
    {
        using var run = new ProgramRun();
        var input = new List<string> { "tap appExercisesSpeech", "tap xbUseSpanishSpeechSynthesizers", "tap synthesizerSettingsClose",
            "tap appExercisesRecognition", "tap xbUseSpanishSpeechRecognizer", "show appStatusBlock" };
        input.AddRange(Say("Abrir secuenciador", 4).Concat(Say("Activar secuenciador", 3)).Concat(Say("Primer ejercicio", 6))
            .Concat(Say("Próximo ejercicio", 6)).Concat(Say("Último ejercicio", 6)).Concat(Say("Ejercicio anterior", 6))
            .Concat(Say("Desactivar secuenciador", 3)).Concat(Say("Cerrar secuenciador", 3)).Concat(Say("¿Qué puedo decir?", 14)).Append("say Salir programa"));
        string output = run.RunAfterFirstStart(input.ToArray());

        string spoken = string.Join(" | ", ProgramRun.Spoken(output));
        Assert.Contains("Te oí decir: Abrir secuenciador. | ", spoken);
        // Each acknowledgement is checked on its own rather than as one joined sequence. The last
        // one must be followed by the start of the "Se puede decir:" list.
        foreach (string heard in new[] { "Activar secuenciador.", "Primer ejercicio.", "Próximo ejercicio.", "Último ejercicio.",
            "Ejercicio anterior.", "Desactivar secuenciador.", "Cerrar secuenciador. | Se puede decir: Hola" })
            Assert.Contains("Te oí decir: " + heard, spoken);
        Assert.EndsWith("Te oí decir: Salir programa", spoken);
    }
}
