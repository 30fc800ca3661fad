/*
 * Lists each installed speech recognition language as its display name followed by its language
 * tag in parentheses, returned as an already completed task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Media.SpeechRecognition;

namespace PhysicalTherapyExercises
{
    public static class ClassSpeechDevice
    {
        // The languages of the installed speech recognizers
        public static Task<List<string>> GetRecognizerItemsSource()
        {
            return Task.FromResult(SpeechRecognizer.SupportedGrammarLanguages.Select(language => $"{language.DisplayName} ({language.LanguageTag})").ToList());
        }
    }
}
