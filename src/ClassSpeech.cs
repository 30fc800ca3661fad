/*
 * Turns text into spoken English or Spanish through Windows speech synthesis, wrapping it in SSML
 * whose prosody comes from per-character voice data, overridden by settings read from the page.
 * Initialize must run first: it stores the MainPage that supplies those settings and receives
 * status, and it hooks the shared MediaElement's events. GetInstalledVoices fills the voices
 * dictionary, which GetVoice, GetAllVoiceNames and HasCultureVoice read; until it runs they see an
 * empty set. The speak and test methods look up a character's voice data and build markup with
 * GetXmlMarkup; Speak then synthesizes a stream into the single shared MediaElement, optionally
 * plays it and polls until playback stops, recording elapsed time in SpeechTimeSpan. Each layer
 * catches errors and rethrows them with more context in the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Media.SpeechSynthesis;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
namespace PhysicalTherapyExercises
{
    public static class ClassSpeech
    {
        /// <summary>
        /// Indexed directly by Volume, so valid values are 0 to 6. In GetXmlMarkup, index 6
        /// ("default") is the one level that produces no volume attribute.
        /// </summary>
        static readonly string[] volumes = {"silent","x-soft","soft","medium", "loud", "x-loud", "default"};
        /// <summary>
        /// Pitch adds 5 to its argument, so -5..5 maps onto 0..10 and 0 lands on "default". For
        /// example, Pitch(-2) returns pitches[3], "20% lower".
        /// </summary>
        static readonly string[] pitches = {"50% lower","40% lower","30% lower","20% lower","10% lower","default","10% higher","20% higher","30% higher","40% higher","50% higher"};
        /// <summary>
        /// Uses the same offset as pitches: Rate(3) returns rates[8], "30% faster".
        /// </summary>
        static readonly string[] rates = {"50% slower","40% slower","30% slower","20% slower","10% slower","default","10% faster","20% faster","30% faster","40% faster","50% faster"};

        /// <summary>
        /// Keyed by display name. When two installed voices share a name, only the first one
        /// enumerated is kept.
        /// </summary>
        private static readonly Dictionary<string, VoiceInformation> voices = new();
        /// <summary>
        /// One element is shared by every call, so each SetSource in Speak replaces whatever was
        /// loaded before.
        /// </summary>
        private static readonly MediaElement mediaElement = new();
        /// <summary>
        /// Stays zero until a Speak call completes without error.
        /// </summary>
        private static TimeSpan speechTimeSpan = new(0, 0, 0);

        /// <summary>
        /// Null until Initialize runs. GetXmlMarkup, Speak and all three event handlers dereference
        /// it.
        /// </summary>
        private static MainPage mainPage = null;

        /// <summary>
        /// Each call adds another set of event subscriptions, so calling it once keeps each media
        /// event reported once.
        /// </summary>
        public static void Initialize(MainPage appMainPage)
        {
            mainPage = appMainPage;

            mediaElement.CurrentStateChanged += MediaElement_CurrentStateChanged;
            mediaElement.MediaFailed += MediaElement_MediaFailed;
            mediaElement.MediaEnded += MediaElement_MediaEnded;
        }

        /// <summary>
        /// Finds the character by ID and speaks the text with its English voice data. A character
        /// with no English voice data makes SpeakVoice return without speaking.
        /// </summary>
        public static async Task SpeakEnglish(string ID, string text)
        {
            try
            {
                ClassCharacterData cd = ClassCharacterVoices.GetCharacterData(ID);

                if (cd == null)
                {
                    // This is caught by the catch below and wrapped again, so the final message
                    // carries the ID, the text and this message.
                    throw new Exception($"SpeakEnglish: Could not find the '{ID}' data for: \"{text}\".");
                }

                await SpeakVoice(cd.EnglishVoice, text);
            }
            catch (Exception e)
            {
                throw new Exception($"ClassSpeech.SpeakEnglish {ID} {text}\r\n{e.Message}");
            }
        }

        /// <summary>
        /// Mirrors SpeakEnglish but uses the character's Spanish voice data.
        /// </summary>
        public static async Task SpeakSpanish(string ID, string text)
        {
            try
            {
                ClassCharacterData cd = ClassCharacterVoices.GetCharacterData(ID);

                if (cd == null)
                {
                    throw new Exception($"SpeakSpanish: Could not find the '{ID}' data for: \"{text}\".");
                }

                await SpeakVoice(cd.SpanishVoice, text);
            }
            catch (Exception e)
            {
                throw new Exception($"ClassSpeech.SpeakSpanish {ID} {text}\r\n{e.Message}");
            }
        }

        /// <summary>
        /// Same lookup as SpeakEnglish, but it only synthesizes and never plays. The outer message
        /// here omits the ID and text.
        /// </summary>
        public static async Task TestEnglish(string ID, string text)
        {
            try
            {
                ClassCharacterData cd = ClassCharacterVoices.GetCharacterData(ID);

                if (cd == null)
                {
                    throw new Exception($"SpeakEnglish: Could not find the '{ID}' data for: \"{text}\".");
                }

                await TestVoice(cd.EnglishVoice, text);
            }
            catch (Exception e)
            {
                throw new Exception($"ClassSpeech.TestEnglish: {e.Message}");
            }
        }

        /// <summary>
        /// Spanish counterpart of TestEnglish, synthesizing without playback.
        /// </summary>
        public static async Task TestSpanish(string ID, string text)
        {
            try
            {
                ClassCharacterData cd = ClassCharacterVoices.GetCharacterData(ID);

                if (cd == null)
                {
                    throw new Exception($"SpeakSpanish: Could not find the '{ID}' data for: \"{text}\".");
                }

                await TestVoice(cd.SpanishVoice, text);
            }
            catch (Exception e)
            {
                throw new Exception($"ClassSpeech.TestSpanish: {e.Message}");
            }
        }

        /// <summary>
        /// Once stopped, the element's state is none of Playing, Opening or Buffering, so the
        /// polling loop in Speak exits and the awaited speak call finishes.
        /// </summary>
        public static void Stop()
        {
            mediaElement.Stop();
        }

        /// <summary>
        /// Rebuilds the voice dictionary from every installed voice whose language tag contains
        /// "en-" or "es-", then refills listView with one wrapped line per voice showing name,
        /// language and gender. If enumeration throws after the Clear, the dictionary keeps only
        /// the voices added before the failure.
        /// </summary>
        public static void GetInstalledVoices(ListView listView)
        {
            voices.Clear();

            try
            {
                foreach (VoiceInformation vi in SpeechSynthesizer.AllVoices)
                {
                    // A substring test, so tags such as "en-US" or "es-MX" both qualify. The
                    // ContainsKey check keeps the first voice for a repeated display name and
                    // stops Add from throwing.
                    if ((vi.Language.Contains("en-") || vi.Language.Contains("es-")) && !voices.ContainsKey(vi.DisplayName))
                    {
                        voices.Add(vi.DisplayName, vi);
                    }
                }
            }
            catch (Exception ioe)
            {
                throw new Exception("GetInstalledVoices: SpeechSynthesizer.AllVoices " + ioe.Message + "\r\n" + ioe.StackTrace);
            }

            // The list is rebuilt from the dictionary, so a second call does not duplicate rows.
            listView.Items.Clear();

            try
            {
                foreach (string name in voices.Keys)
                {
                    VoiceInformation vi = voices[name];
                    string txt = vi.DisplayName + " " + vi.Language + " " + vi.Gender;

                    TextBlock tb = new()
                    {
                        Text = txt,
                        FontSize = 12,
                        Padding = new Thickness(2, 2, 2, 2),
                        TextWrapping = TextWrapping.Wrap
                    };
                    ListViewItem lvi = new()
                    {
                        Content = tb,
                        MinHeight = 19
                    };
                    listView.Items.Add(lvi);

                }
            }
            catch (Exception ioe)
            {
                throw new Exception("GetInstalledVoices: " + ioe.Message);
            }
        }

        /// <summary>
        /// Returns a new list of the keys, so callers can change it without touching the
        /// dictionary.
        /// </summary>
        public static List<string> GetAllVoiceNames()
        {
            try
            {
                List<string> names = new();

                foreach (string name in voices.Keys)
                {
                    names.Add(name);
                }
                return names;
            }
            catch (Exception e)
            {
                throw new Exception("ClassSpeech.GetAllVoiceNames:\r\n" + e.Message + "\r\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Exposes the live dictionary itself, not a copy.
        /// </summary>
        public static Dictionary<string, VoiceInformation> Voices { get { return voices; } }

        /// <summary>
        /// Removes every "Desktop" occurrence and then trims, so "Microsoft David Desktop" becomes
        /// "Microsoft David". The lookup is an exact key match, and it returns null when no voice
        /// matches.
        /// </summary>
        public static VoiceInformation GetVoice(string voiceName)
        {
            // in case originally defined as "Microsoft David Desktop" and the new Windows Version doesn't have "Desktop"
            voiceName = voiceName.Replace("Desktop", "").Trim();

            // Check to see if voice exists and return the voiceInformation.
            if (voices.TryGetValue(voiceName, out VoiceInformation voiceInformation))
            {
                return voiceInformation;
            }

            return null;
        }

        /// <summary>
        /// Returns true when any voice's language tag or display name contains name as a
        /// case-sensitive substring; for example, "es" matches a voice tagged "es-MX". It returns
        /// false when the dictionary is empty.
        /// </summary>
        public static bool HasCultureVoice(string name)
        {
            try
            {
                foreach (string vname in voices.Keys)
                {
                    VoiceInformation vi = voices[vname];

                    if (vi.Language.Contains(name))
                    {
                        return true;
                    }
                    if (vi.DisplayName.Contains(name))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("ClassSpeech.HasCultureVoice:\r\n" + e.Message);
            }
            return false;
        }

        /// <summary>
        /// A value outside 0..6 throws IndexOutOfRangeException.
        /// </summary>
        public static string Volume(int value)
        {
            return volumes[value];
        }

        /// <summary>
        /// Expects -5..5; values outside that range fall outside the array.
        /// </summary>
        public static string Pitch(int value)
        {
            return pitches[value + 5];
        }

        public static string Rate(int value)
        {
            return rates[value + 5];
        }

        /// <summary>
        /// Wall-clock time of the last completed Speak, covering both synthesis and playback.
        /// </summary>
        public static TimeSpan SpeechTimeSpan { get { return speechTimeSpan; } }
      
        /// <summary>
        /// Rate and pitch start from vd and are replaced by the page's per-language value when that
        /// value is nonzero. They are then clamped to -5..5 and written as signed tens of percent:
        /// rate 3 gives rate="+30%", and pitch -7 clamps to -5, giving pitch="-50%". Zero writes no
        /// attribute.
        /// </summary>
        private static string GetXmlMarkup(ClassVoiceData vd, string text)
        {
            string r = "";
            string p = "";
            string v = "";
            int rate = vd.Rate;
            int pitch = vd.Pitch;
            int volume = vd.Volume;

            int speechVolume = 0;
            int speechPitch = 0;
            int speechRate = 0;

            string language = vd.Voice.Language;

            // Escapes characters such as <, & and quotes so the spoken text cannot break the
            // surrounding SSML.
            text = System.Security.SecurityElement.Escape(text);

            // SSML Speech Synthesis Markup Language used by speech synthesizer
            // SSML <Prosody> https://www.w3.org/TR/speech-synthesis/#S3.2.4
            //  SSML <prosody>           https://www.w3.org/TR/speech-synthesis/#S3.2.4
            //  <rate>           xml:lang="es-MX" rate="20.00%" />  
            //  <pitch>          xml:lang="es-MX" pitch="20%" />
            //  <volume>         volume="loud" xml:lang="es-MX" />
            //  <duration>       says the empty-element contains key value pairs (KVP) of prosodic attribute names and their corresponding user-preferred values
            //  <contour>        xml:lang="es-MX" style="raised"

            if (language.Contains("en-"))
            {
                speechRate = mainPage.GetEnglishSpeechRate();
                speechPitch = mainPage.GetEnglishSpeechPitch();
                speechVolume = mainPage.GetEnglishSpeechVolume();
            }
            else if (language.Contains("es-"))
            {
                speechRate = mainPage.GetSpanishSpeechRate();
                speechPitch = mainPage.GetSpanishSpeechPitch();
                speechVolume = mainPage.GetSpanishSpeechVolume();
            }

            // Zero means no override, so a page rate of 0 cannot reset a nonzero vd.Rate back to
            // default.
            if (speechRate != 0) { rate = speechRate; }

            if (rate < -5)
            {
                rate = -5;
            }
            else if (rate > 5)
            {
                rate = 5;
            }

            // A positive rate needs an explicit plus sign to be read as relative. Zero leaves r
            // empty.
            if (rate < 0)
            {
                r = " rate=\"" + 10 * rate + "%\"";
            }
            else if (rate > 0)
            {
                r = " rate=\"+" + 10 * rate + "%\"";
            }

            if (speechPitch != 0) { pitch = speechPitch; }
            if (pitch < -5)
            {
                pitch = -5;
            }
            else if (pitch > 5)
            {
                pitch = 5;
            }

            if (pitch < 0)
            {
                p = " pitch=\"" + 10 * pitch + "%\"";
            }
            else if (pitch > 0)
            {
                p = " pitch=\"+" + 10 * pitch + "%\"";
            }

            // Volume uses a different override rule: any page value below 6, including 0
            // ("silent"), replaces vd.Volume, while 6 keeps it. For example, volume 4 gives
            // volume="loud", and 6 adds no attribute.
            if (speechVolume < 6) { volume = speechVolume; }
            if (volume < 6)
            {
                v = " volume=\"" + volumes[volume] + "\"";
            }

            string sSsmlText = "<speak version=\"1.0\" xml:lang=\"" + language + "\">";

            // When everything is at its default (volume 6, pitch 0, rate 0), "Hello" becomes just
            // <speak version="1.0" xml:lang="en-US">Hello</speak>, with no prosody element.
            if ((volume != 6) || (pitch != 0) || (rate != 0))
            {
                sSsmlText += "<prosody " + v + p + r + " >" + text + "</prosody>";
            }
            else
            {
                sSsmlText += text;
            }
            sSsmlText += "</speak>";
            return sSsmlText;
        }

        /// <summary>
        /// Uses the SpeechSynthesizer to speak some SSML out loud.
        /// </summary>
        /// <param name="voiceInformation">The voice that the text is going to be given.</param>
        /// <param name="ssml">The SSML language text that is going to be spoken.</param>
        /// <param name="speak">Passed a false bool it will just produce the text stream and not actually be spoken.</param>
        static async Task Speak(VoiceInformation voiceInformation, string ssml, bool speak = true)
        {
            // A new synthesizer is created for each call and disposed in the finally block.
            SpeechSynthesizer synth = new();

            // Taken before synthesis, so SpeechTimeSpan includes synthesis time as well as
            // playback.
            DateTime startSpeechTime = DateTime.Now;
            synth.Voice = voiceInformation;

            SpeechSynthesisStream stream = null;

            try
            {
                try
                {
                    // Create a stream from the text. This will be played using a media element.
                    stream = await synth.SynthesizeSsmlToStreamAsync(ssml);
                }
                catch (Exception x)
                {
                    // The page receives the full message. The rethrown exception keeps only the
                    // first line and is caught by the outer catch, which reports to the page again
                    // and wraps it.
                    mainPage.SpeechFailed(x.Message);
                    string errorMsg = x.Message;
                    int i = errorMsg.IndexOf("\r\n");

                    if (i > -1)
                    {
                        // Keeps the text before the first CRLF.
                        errorMsg = errorMsg[0..i];
                    }

                    throw new Exception($"Could not speak the text [tts.SynthesizeSsmlToStreamAsync]\r\n{ssml}\r\n{errorMsg}");
                }

                // Set the source and start playing the synthesized audio stream.
                mediaElement.SetSource(stream, stream.ContentType);

                // With speak false, the source is still set but not played. The elapsed time is
                // still recorded and SpeechEnded is still called.
                if (speak)
                {
                    mediaElement.Play();
                    // Polls every 20 ms while the element is opening, buffering or playing, so the
                    // awaited call returns once playback pauses, stops or ends.
                    while (mediaElement.CurrentState == Windows.UI.Xaml.Media.MediaElementState.Playing || mediaElement.CurrentState == Windows.UI.Xaml.Media.MediaElementState.Opening || mediaElement.CurrentState == Windows.UI.Xaml.Media.MediaElementState.Buffering)
                    {
                        await Task.Delay(20);
                    }
                }

                speechTimeSpan = DateTime.Now- startSpeechTime;
                // The MediaEnded handler also calls SpeechEnded when playback reaches its end.
                mainPage.SpeechEnded();
            }
            catch (Exception e)
            {
                mainPage.SpeechFailed(e.Message);
                throw new Exception("Could not speak the text!\r\n" + ssml + "\r\n\r\n" + e.Message);
            }
            finally
            {
                // We're done - release the synthesizer and its stream.
                stream?.Dispose();
                synth.Dispose();
                synth = null;
            }
        }

        /// <summary>
        /// A null vd is a silent no-op, and a null Voice throws. Only an exception whose message
        /// equals "Async operation canceled." is swallowed; any other is rewrapped.
        /// </summary>
        private static async Task SpeakVoice(ClassVoiceData vd, string text)
        {
            if (vd == null)
            {
                return;
            }

            if (vd.Voice == null)
            {
                throw new Exception("SpeakVoice: the Voice is undefined for: " + text);
            }

            string SSMLtext = GetXmlMarkup(vd, text);

            try
            {
                await Speak(vd.Voice, SSMLtext);
            }
            catch(Exception e)
            {
                if (e.Message.CompareTo("Async operation canceled.") != 0)
                {
                    throw new Exception($"An unexpected text-to-speech synthesizer error occurred!\r\n{e.Message}");
                }
            }
        }

        /// <summary>
        /// Same checks and error handling as SpeakVoice, but it passes speak false, so only
        /// synthesis and source setup run.
        /// </summary>
        private static async Task TestVoice(ClassVoiceData vd, string text)
        {
            if (vd == null)
            {
                return;
            }

            if (vd.Voice == null)
            {
                throw new Exception("SpeakVoice: the Voice is undefined for: " + text);
            }

            string SSMLtext = GetXmlMarkup(vd, text);

            try
            {
                await Speak(vd.Voice, SSMLtext, false);
            }
            catch (Exception e)
            {
                if (e.Message.CompareTo("Async operation canceled.") != 0)
                {
                    throw new Exception($"An unexpected text-to-speech synthesizer error occurred!\r\n{e.Message}");
                }
            }
        }

        /// <summary>
        /// Forwards the state name, such as "Playing" or "Stopped", to the page on every state
        /// change.
        /// </summary>
        private static void MediaElement_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            mainPage.SpeechStatus(mediaElement.CurrentState.ToString());
        }

        /// <summary>
        /// Reports playback errors raised by the element itself, separately from exceptions thrown
        /// in Speak.
        /// </summary>
        private static void MediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            mainPage.SpeechFailed(e.ErrorMessage);
        }

        /// <summary>
        /// Fires when playback reaches its natural end.
        /// </summary>
        private static void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            mainPage.SpeechEnded();
        }
    }
}
