/*
 * Represents one exercise entry: its file, name, completion flag and position, with a change event
 * for data binding.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Windows.Storage;

namespace PhysicalTherapyExercises
{
    public sealed class ClassExerciseSequencerData : INotifyPropertyChanged 
    {
        /// <summary>
        /// The empty delegate keeps the event non-null, so OnPropertyChanged needs no null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate {};
        public string ExerciseName { get; set; } = "";
        /// <summary>
        /// Leaves ExerciseFile null and ExerciseName empty.
        /// </summary>
        public ClassExerciseSequencerData() {}
        public ClassExerciseSequencerData(StorageFile exerciseFile)
        {
            ExerciseFile = exerciseFile;
            ExerciseName = exerciseFile.DisplayName;
        }
        /// <summary>
        /// CallerMemberName supplies the calling member's name.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        
        public StorageFile ExerciseFile { get; private set; }
        public bool ExerciseCompleted { get; set; }
        public int Index { get; set; }
    }
}
