// Stand-in for the Windows Runtime's speech devices (Windows.Media.SpeechSynthesis and
// Windows.Media.SpeechRecognition), written for this project: no Windows runtime exists on Linux.
// Only what the project calls. The synthesizer turns SSML into a stream of its text, which MediaElement
// "plays" by printing it; the recognizer hears the console's "say PHRASE" lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Windows.Foundation;
using Windows.Globalization;
using Windows.Media.SpeechSynthesis;
using Windows.Storage.Streams;

namespace StandIn
{
    // The installed voices
    internal static class Voices
    {
        /// <summary>
        /// A fixed set of four voices, whereas Windows lists the voices installed on the machine.
        /// </summary>
        public static readonly VoiceInformation[] Installed =
        {
            new VoiceInformation("Microsoft Zira", "en-US", VoiceGender.Female),
            new VoiceInformation("Microsoft David", "en-US", VoiceGender.Male),
            new VoiceInformation("Microsoft Sabina", "es-MX", VoiceGender.Female),
            new VoiceInformation("Microsoft Raul", "es-MX", VoiceGender.Male),
        };
    }
}

namespace Windows.Media.SpeechSynthesis
{
    public enum VoiceGender { Male = 0, Female = 1 }

    public sealed class VoiceInformation
    {
        internal VoiceInformation(string displayName, string language, VoiceGender gender)
        {
            DisplayName = displayName;
            Language = language;
            Gender = gender;
        }

        public string DisplayName { get; }
        public string Language { get; }
        public VoiceGender Gender { get; }
    }

    // The synthesized speech: the voice's name and the text it speaks
    public sealed class SpeechSynthesisStream : IRandomAccessStream
    {
        internal SpeechSynthesisStream(string voice, string text)
        {
            Voice = voice;
            Text = text;
        }

        public string ContentType => "audio/wav";

        internal string Voice { get; }
        internal string Text { get; }

        public void Dispose()
        {
        }
    }

    public sealed class SpeechSynthesizer : IDisposable
    {
        public static IReadOnlyList<VoiceInformation> AllVoices => StandIn.Voices.Installed;

        /// <summary>
        /// Starts as the first voice of that set, not the system's default voice.
        /// </summary>
        public VoiceInformation Voice { get; set; } = StandIn.Voices.Installed[0];

        // Parses the SSML (malformed XML throws) and yields its text, spoken by its <voice> or this Voice,
        // with the attributes of its <prosody> after the voice's name
        public IAsyncOperation<SpeechSynthesisStream> SynthesizeSsmlToStreamAsync(string Ssml)
        {
            return StandIn.Async.Operation(() =>
            {
                var document = new XmlDocument();
                try
                {
                    document.LoadXml(Ssml);
                }
                catch (XmlException exception)
                {
                    throw new Exception("The SSML is not well-formed XML: " + exception.Message);
                }
                var voice = document.GetElementsByTagName("voice").OfType<XmlElement>().FirstOrDefault(element => element.HasAttribute("name"));
                string text = Regex.Replace(document.DocumentElement.InnerText, @"\s+", " ").Trim();
                var prosody = document.GetElementsByTagName("prosody").OfType<XmlElement>().FirstOrDefault();
                string how = prosody == null ? "" : ", " + string.Join(" ", prosody.Attributes.OfType<XmlAttribute>().Select(attribute => $"{attribute.Name}={attribute.Value}"));
                // The stream holds no audio, only a label and the text. For example, a voice
                // element named A wrapping a prosody element with rate slow and the text "Hi
                // there" gives voice "A, rate=slow" and text "Hi there".
                return new SpeechSynthesisStream((voice?.GetAttribute("name") ?? Voice?.DisplayName) + how, text);
            });
        }

        public void Dispose()
        {
        }
    }
}

namespace Windows.Media.SpeechRecognition
{
    public enum SpeechRecognizerState { Idle = 0, Capturing = 1, Processing = 2, SoundStarted = 3, SpeechDetected = 5, Paused = 6 }

    public enum SpeechRecognitionResultStatus
    {
        Success = 0,
        UserCanceled = 5,
        Unknown = 6,
        TimeoutExceeded = 7,
        PauseLimitExceeded = 8,
        NetworkFailure = 9,
        MicrophoneUnavailable = 10,
    }

    public enum SpeechRecognitionConfidence { High = 0, Low = 2, Rejected = 3 }

    public enum SpeechRecognitionAudioProblem { TooQuiet = 4 }

    public interface ISpeechRecognitionConstraint
    {
    }

    public sealed class SpeechRecognitionListConstraint : ISpeechRecognitionConstraint
    {
        public SpeechRecognitionListConstraint(IEnumerable<string> commands)
        {
            Commands = commands.ToList();
        }

        internal List<string> Commands { get; }
    }

    public sealed class SpeechRecognitionCompilationResult
    {
        internal SpeechRecognitionCompilationResult(SpeechRecognitionResultStatus status)
        {
            Status = status;
        }

        public SpeechRecognitionResultStatus Status { get; }
    }

    public sealed class SpeechRecognizerTimeouts
    {
        internal SpeechRecognizerTimeouts()
        {
        }

        public TimeSpan InitialSilenceTimeout { get; set; } = TimeSpan.FromSeconds(5);
        public TimeSpan EndSilenceTimeout { get; set; } = TimeSpan.FromMilliseconds(150);
        public TimeSpan BabbleTimeout { get; set; }
    }

    public sealed class SpeechRecognitionResult
    {
        internal SpeechRecognitionResult(SpeechRecognitionConfidence confidence, string text)
        {
            Confidence = confidence;
            Text = text;
        }

        /// <summary>
        /// Always Success here, while Windows can report other statuses on a result.
        /// </summary>
        public SpeechRecognitionResultStatus Status => SpeechRecognitionResultStatus.Success;
        public SpeechRecognitionConfidence Confidence { get; }
        public string Text { get; }
    }

    public sealed class SpeechRecognitionHypothesis
    {
        internal SpeechRecognitionHypothesis(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public sealed class SpeechRecognitionHypothesisGeneratedEventArgs
    {
        internal SpeechRecognitionHypothesisGeneratedEventArgs(string text)
        {
            Hypothesis = new SpeechRecognitionHypothesis(text);
        }

        public SpeechRecognitionHypothesis Hypothesis { get; }
    }

    // Never raised: the stand-in's microphone hears well
    public sealed class SpeechRecognitionQualityDegradingEventArgs
    {
        private SpeechRecognitionQualityDegradingEventArgs()
        {
        }

        public SpeechRecognitionAudioProblem Problem { get; }
    }

    public sealed class SpeechRecognizerStateChangedEventArgs
    {
        internal SpeechRecognizerStateChangedEventArgs(SpeechRecognizerState state)
        {
            State = state;
        }

        public SpeechRecognizerState State { get; }
    }

    public sealed class SpeechContinuousRecognitionResultGeneratedEventArgs
    {
        internal SpeechContinuousRecognitionResultGeneratedEventArgs(SpeechRecognitionResult result)
        {
            Result = result;
        }

        public SpeechRecognitionResult Result { get; }
    }

    public sealed class SpeechContinuousRecognitionCompletedEventArgs
    {
        internal SpeechContinuousRecognitionCompletedEventArgs(SpeechRecognitionResultStatus status)
        {
            Status = status;
        }

        public SpeechRecognitionResultStatus Status { get; }
    }

    public sealed class SpeechRecognizer : IDisposable
    {
        /// <summary>
        /// The language is ignored, and matching does not depend on it.
        /// </summary>
        public SpeechRecognizer(Language language)
        {
            ContinuousRecognitionSession = new SpeechContinuousRecognitionSession(this);
        }

        public event TypedEventHandler<SpeechRecognizer, SpeechRecognitionHypothesisGeneratedEventArgs> HypothesisGenerated;
        /// <summary>
        /// Handlers are dropped, so this stub never raises the event.
        /// </summary>
        public event TypedEventHandler<SpeechRecognizer, SpeechRecognitionQualityDegradingEventArgs> RecognitionQualityDegrading { add { } remove { } }
        public event TypedEventHandler<SpeechRecognizer, SpeechRecognizerStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Fixed to two languages, whereas Windows lists those installed.
        /// </summary>
        public static IReadOnlyList<Language> SupportedGrammarLanguages => new[] { new Language("en-US"), new Language("es-MX") };

        public IList<ISpeechRecognitionConstraint> Constraints { get; } = new List<ISpeechRecognitionConstraint>();
        public SpeechContinuousRecognitionSession ContinuousRecognitionSession { get; }
        public SpeechRecognizerState State { get; private set; }
        public SpeechRecognizerTimeouts Timeouts { get; } = new SpeechRecognizerTimeouts();

        public IAsyncOperation<SpeechRecognitionCompilationResult> CompileConstraintsAsync()
        {
            // Always reports Success without looking at the constraints, while Windows compiles
            // them and can report a failure.
            return StandIn.Async.Operation(() => new SpeechRecognitionCompilationResult(SpeechRecognitionResultStatus.Success));
        }

        public void Dispose()
        {
            ContinuousRecognitionSession.StopListening();
        }

        internal void ChangeState(SpeechRecognizerState state)
        {
            if (State == state)
                return;
            State = state;
            StateChanged?.Invoke(this, new SpeechRecognizerStateChangedEventArgs(state));
        }

        // What the microphone heard: the first command of the list constraints that it matches, or Rejected
        internal SpeechRecognitionResult Recognize(string heard)
        {
            ChangeState(SpeechRecognizerState.SoundStarted);
            ChangeState(SpeechRecognizerState.SpeechDetected);
            // The hypothesis is the whole heard phrase, raised once, whereas Windows raises
            // partial hypotheses while speech goes on.
            HypothesisGenerated?.Invoke(this, new SpeechRecognitionHypothesisGeneratedEventArgs(heard));
            ChangeState(SpeechRecognizerState.Processing);

            // Only list constraints count. A phrase matches after trimming, ignoring case, and the
            // first match in constraint order wins and is returned untrimmed: with commands " Open
            // " and "close", hearing "OPEN" gives " Open ".
            string command = Constraints.OfType<SpeechRecognitionListConstraint>()
                .SelectMany(constraint => constraint.Commands)
                .FirstOrDefault(phrase => string.Equals(phrase.Trim(), heard, StringComparison.OrdinalIgnoreCase));
            if (command == null)
                return new SpeechRecognitionResult(SpeechRecognitionConfidence.Rejected, heard);
            return new SpeechRecognitionResult(SpeechRecognitionConfidence.High, command);
        }
    }

    // Listens to the console's "say PHRASE" lines while started and not paused
    public sealed class SpeechContinuousRecognitionSession
    {
        private readonly SpeechRecognizer recognizer;
        private bool started;
        private bool paused;

        internal SpeechContinuousRecognitionSession(SpeechRecognizer recognizer)
        {
            this.recognizer = recognizer;
        }

        public event TypedEventHandler<SpeechContinuousRecognitionSession, SpeechContinuousRecognitionCompletedEventArgs> Completed;
        public event TypedEventHandler<SpeechContinuousRecognitionSession, SpeechContinuousRecognitionResultGeneratedEventArgs> ResultGenerated;

        /// <summary>
        /// Never enforced here, so the session does not stop after silence.
        /// </summary>
        public TimeSpan AutoStopSilenceTimeout { get; set; } = TimeSpan.FromSeconds(20);

        public IAsyncAction StartAsync()
        {
            return StandIn.Async.Action(() =>
            {
                if (started)
                    throw new InvalidOperationException("A method was called at an unexpected time.");
                started = true;
                paused = false;
                StandIn.Console.Heard += Hear;
                recognizer.ChangeState(SpeechRecognizerState.Capturing);
            });
        }

        public IAsyncAction PauseAsync()
        {
            return StandIn.Async.Action(() =>
            {
                if (!started || paused)
                    return;
                paused = true;
                recognizer.ChangeState(SpeechRecognizerState.Paused);
            });
        }

        public void Resume()
        {
            if (!started || !paused)
                return;
            paused = false;
            recognizer.ChangeState(SpeechRecognizerState.Capturing);
        }

        public IAsyncAction CancelAsync()
        {
            return StandIn.Async.Action(() =>
            {
                if (!started)
                    return;
                StopListening();
                recognizer.ChangeState(SpeechRecognizerState.Idle);
                Completed?.Invoke(this, new SpeechContinuousRecognitionCompletedEventArgs(SpeechRecognitionResultStatus.UserCanceled));
            });
        }

        internal void StopListening()
        {
            if (started)
                StandIn.Console.Heard -= Hear;
            started = false;
            paused = false;
        }

        private void Hear(string phrase)
        {
            if (paused)
                return;
            SpeechRecognitionResult result = recognizer.Recognize(phrase.Trim());
            ResultGenerated?.Invoke(this, new SpeechContinuousRecognitionResultGeneratedEventArgs(result));
            if (started && !paused)
                recognizer.ChangeState(SpeechRecognizerState.Capturing);
        }
    }
}
