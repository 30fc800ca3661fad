/*
 * Holds the state of MainPage: the version constant and settings container, the storage folders
 * and exercise sequencer list, the indexes and flags for the exercise being run, the speech
 * recognition and synthesis settings, and the brushes.
 */
using System;
using System.Collections.Generic;
using Windows.Media.SpeechRecognition;
using Windows.Storage;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Page
    {
        public const string kVersion = "2.2.1.0";
        /// <summary>
        /// Static, so one container is shared by every MainPage instance; it stays null until
        /// something assigns it.
        /// </summary>
        public static ApplicationDataContainer Settings;

        // Exercise files and folders
        StorageFolder docFolder;
        StorageFolder exercisesFolder;
        ClassExerciseSequencerList exerciseSequencerList;

        // Exercise processing
        ClassExerciseData exerciseData = new ClassExerciseData();
        /// <summary>
        /// Like exerciseData, this starts as a created object, while groupData, groupIndexes and
        /// helpTopicNames start null until assigned.
        /// </summary>
        ClassExerciseData repeatExerciseData = new ClassExerciseData();
        ClassGroupData groupData;
        List<int> groupIndexes;
        List<String> helpTopicNames;
        string groupExerciseReps = "";
        /// <summary>
        /// This and the other int fields start at 0, and the bool fields below at false, until
        /// assigned.
        /// </summary>
        int groupIndex;
        int iStartIndex;
        int iStopIndex;
        int iRepeatStartIndex;
        int iRepeatStopIndex;
        int iSayStartPauseSeconds;
        bool bExerciseStarted;
        bool bExerciseStopped;
        bool bExerciseCompleted;
        bool bExerciseRestart;
        bool bStartExerciseSequence;
        bool bSayStart;
        bool bSayStartNow;
        bool bSpeaking;
        bool busyCounting;
        bool toggleBalance;
        bool toggleStrength;

        // Speech
        COMMAND command;
        /// <summary>
        /// The recognizer, its session and the result start null; the timeouts and the default
        /// volume, pitch and rate values start at 0 until set.
        /// </summary>
        SpeechRecognizer speechRecognizer;
        SpeechContinuousRecognitionSession ContinuousRecognition;
        SpeechRecognitionResult result;
        bool bUseSpeechRecognizer;
        bool bUseSpeechSynthesizers;
        bool bDoNotStartRecognizer;
        bool bMicrophonePaused;
        bool bRestartMicrophone;
        int startSilenceTimeout;
        int endSilenceTimeout;
        int babbleTimeout;
        int defaultEnglishVolume;
        int defaultEnglishPitch;
        int defaultEnglishRate;
        int defaultSpanishVolume;
        int defaultSpanishPitch;
        int defaultSpanishRate;

        // Brushes
        SolidColorBrush brushLightSalmon;
        SolidColorBrush brushLightYellow;
        SolidColorBrush brushLightGreen;
        SolidColorBrush brushLightBlue;
        SolidColorBrush brushLightGray;
        SolidColorBrush brushTomato;
        SolidColorBrush brushYellow;
        SolidColorBrush brushBlack;
        SolidColorBrush brushWhite;
    }
}
