/*
 * Gives MainPage English and Spanish listening phrases, and a handler for when the recognizer
 * reports audio that is too quiet. The handler shows a prompt to speak louder in the status block
 * and speaks it, in the language set by the synthesizer checkboxes.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using System; // Random
using Windows.ApplicationModel;
using Windows.Media.SpeechSynthesis;
using Windows.Storage;
using Windows.UI.Core;


using Windows.Globalization;
using Windows.Media.SpeechRecognition;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Windows.Media.Audio;
using Windows.Media.Render;
using Windows.Devices.Enumeration;
using Windows.Media.Devices;
using Windows.Media;

using Windows.Media.Core;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Static, so every MainPage instance shares one generator.
        /// </summary>
        private static readonly Random randomHello = new Random();
        private static readonly string[] eHellos = { "Listening.", "I'm here.", "I'm listening.",
            "I'm still here.", "I'm still listening.", "Hello, I am listening.",
            "I am here.", "I am listening.", "I am still here.", "I am still listening.",
            "I can hear you.", "I heard you."
        };

        /// <summary>
        /// Holds twelve phrases, as eHellos does, so an index that is valid for one array is valid
        /// for the other.
        /// </summary>
        private static readonly string[] sHellos = { "Escuchando.", "Estoy aqui.", "Estoy escuchando.",
            "Estoy todavia aqui.", "Estoy todavid escuchando.", "Hola, estoy escuchando.",
            "Yo estoy aqui.", "Te escucho bien.", "Todavia, escuchando bien.", "Todavia, estoy escuchando.",
            "Puedo oírte.", "Te oí."
        };

        private async void OnRecognizerAudioTooQuiet()
        {
            // English wins when both boxes are checked, and with neither checked nothing is shown
            // or spoken. IsChecked.Value throws if a box's state is null.
            if (xbUseEnglishSpeechSynthesizers.IsChecked.Value)
            {
                this.appStatusBlock.Text = "Try speaking louder.";
                // The spoken text is read back from the status block, so what is shown and what is
                // said stay the same.
                await Speak("PT", "E", this.appStatusBlock.Text);
            }
            else if (xbUseSpanishSpeechSynthesizers.IsChecked.Value)
            {
                this.appStatusBlock.Text = "Tratar de hablar más alto.";
                await Speak("PT", "S", this.appStatusBlock.Text);
            }
        }

    }
}
