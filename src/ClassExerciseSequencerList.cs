/*
 * Keeps an ordered list of exercise files keyed by exercise name, loads and saves it as a
 * pipe-separated text file, and tracks unsaved changes in Modified. The sequence order is the
 * order in which the Dictionary enumerates its entries. That order follows insertion only while
 * nothing has been removed, which is why Remove rebuilds it and FileOpen inserts entries sorted by
 * their stored Index. The prior, next, first and last lookups turn a name into a position in that
 * order and read the value there. FileNew, FileOpen and FileClose call ShouldSave before replacing
 * the contents, so pending changes can still be written to the current file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace PhysicalTherapyExercises
{
    /// <summary>
    /// The exercise sequence: its exercises by name, in order, and its ".sequence" file.
    /// Each line of the file holds an exercise's order, its completed mark and its path
    /// ("1|False|Installed\e01 Balance.exercise"); a relative path is relative to the sequence file's folder.
    /// </summary>
    public sealed class ClassExerciseSequencerList
    {
        /// <summary>
        /// An empty value means no file yet, so FileSave goes to FileSaveAs; FileNew and FileClose
        /// reset it to empty.
        /// </summary>
        public string SequenceFile { get; private set; } = "";
        /// <summary>
        /// Keyed by exercise name, so two exercises with the same name cannot both be listed; the
        /// value order is the sequence order used by the lookups and by Write.
        /// </summary>
        public Dictionary<string, ClassExerciseSequencerData> Dictionary { get; } = new Dictionary<string, ClassExerciseSequencerData>();
        /// <summary>
        /// True after FileNew, a successful FileOpen or FileSaveAs; false again after FileClose.
        /// </summary>
        public bool IsOpened { get; private set; }
        /// <summary>
        /// Set by Add, Remove and a non-empty Clear; cleared by Write, FileNew, FileOpen and
        /// FileClose. The public setter lets callers mark other edits, such as a changed completed
        /// mark.
        /// </summary>
        public bool Modified { get; set; }

        public void Add(string name, ClassExerciseSequencerData data)
        {
            // Through the indexer, an existing name keeps its position and takes the new data,
            // while a new name goes to the end.
            Dictionary[name] = data;
            Modified = true;
        }

        public void Remove(string name)
        {
            // An unknown name changes nothing and leaves Modified as it was.
            if (Dictionary.Remove(name))
            {
                // The Dictionary would put the next Add in the freed place: refill it in order
                var rest = Dictionary.ToList();
                Dictionary.Clear();
                foreach (var pair in rest)
                    Dictionary.Add(pair.Key, pair.Value);
                Modified = true;
            }
        }

        public void Clear()
        {
            // Clearing an already empty list does not mark it as changed.
            Modified = Modified || Dictionary.Count > 0;
            Dictionary.Clear();
        }

        public int GetNumberCompleted()
        {
            return Dictionary.Values.Count(data => data.ExerciseCompleted);
        }

        public ClassExerciseSequencerData GetFirstFile()
        {
            return GetFile(0);
        }

        public ClassExerciseSequencerData GetLastFile()
        {
            // On an empty list this asks for position -1, which GetFile turns into null.
            return GetFile(Dictionary.Count - 1);
        }

        // The file before or after the named exercise (an exercise not in the list is before the first)
        public ClassExerciseSequencerData GetPriorFile(string name)
        {
            // With five exercises, the third (position 2) gives position 1, its prior; the first
            // gives -1, which becomes null.
            return GetFile(Dictionary.Keys.ToList().IndexOf(name) - 1);
        }

        public ClassExerciseSequencerData GetNextFile(string name)
        {
            // The last exercise gives Count, which becomes null; an unknown name gives 0, the
            // first file.
            return GetFile(Dictionary.Keys.ToList().IndexOf(name) + 1);
        }

        private ClassExerciseSequencerData GetFile(int position)
        {
            // Null is the only signal that there is no file at that position.
            if (position < 0 || position >= Dictionary.Count)
                return null;
            return Dictionary.Values.ElementAt(position);
        }

        public async Task FileNew()
        {
            // This runs before the list is emptied, so a changed sequence can still be saved to
            // its current file.
            await ShouldSave();
            Dictionary.Clear();
            SequenceFile = "";
            IsOpened = true;
            Modified = false;
        }

        // Pick a sequence file and open it; returns its path, or "" when none was opened
        public async Task<string> FileOpen()
        {
            var picker = new FileOpenPicker
            {
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
                CommitButtonText = "Open the exercise sequence file",
                ViewMode = PickerViewMode.List
            };
            picker.FileTypeFilter.Add(".sequence");

            StorageFile file = await picker.PickSingleFileAsync();
            // A cancelled picker gives null; a pick that fails to load also returns "".
            if (file == null || !await FileOpen(file.Path))
                return "";
            return file.Path;
        }

        public async Task<bool> FileOpen(string path)
        {
            // The save prompt comes before the new path is checked, so it appears even when that
            // path turns out to be missing.
            await ShouldSave();

            StorageFile file;
            try
            {
                file = await StorageFile.GetFileFromPathAsync(path);
            }
            catch (FileNotFoundException ex)
            {
                await ClassMessage.Show("Load the sequencer list failed", ex.Message);
                return false;
            }
            // When the parent folder is not available, it is null and relative exercise paths are
            // used as they stand.
            StorageFolder folder = await file.GetParentAsync();
            var list = new List<ClassExerciseSequencerData>();

            foreach (string line in await FileIO.ReadLinesAsync(file))
            {
                // A limit of 3 keeps any further '|' inside the path: "1|False|a|b" gives "1",
                // "False" and "a|b". Lines with fewer than two separators, such as blank lines,
                // are skipped.
                string[] parts = line.Split('|', 3);
                if (parts.Length < 3)
                    continue;

                string exercisePath = parts[2].Trim();
                // A path "Installed\e01 Balance.exercise" in a file inside C:\Seq becomes
                // C:\Seq\Installed\e01 Balance.exercise; a rooted path or one that starts with "\"
                // is left as it is.
                if (!Path.IsPathRooted(exercisePath) && !exercisePath.StartsWith("\\") && folder != null)
                    exercisePath = folder.Path + "\\" + exercisePath;

                StorageFile exerciseFile;
                try
                {
                    exerciseFile = await StorageFile.GetFileFromPathAsync(exercisePath);
                }
                catch (FileNotFoundException ex)
                {
                    // A missing exercise is reported and skipped, and the rest of the sequence
                    // still loads.
                    await ClassMessage.Show("Could not find the sequence exercise", $"{exercisePath}\r\n{ex.Message}");
                    continue;
                }

                // The first field must parse as an int and the second as True or False in any
                // case; otherwise Parse throws out of FileOpen before the Dictionary is touched.
                list.Add(new ClassExerciseSequencerData(exerciseFile)
                {
                    Index = int.Parse(parts[0]),
                    ExerciseCompleted = bool.Parse(parts[1])
                });
            }

            // The old contents are replaced only after every line has been read.
            Dictionary.Clear();
            // OrderBy is stable, so equal Index values keep their file order. A repeated name
            // keeps the first one's place and takes the later one's data.
            foreach (var data in list.OrderBy(data => data.Index))
                Dictionary[data.ExerciseName] = data;

            SequenceFile = file.Path;
            IsOpened = true;
            Modified = false;
            return true;
        }

        public async Task FileSave()
        {
            if (string.IsNullOrWhiteSpace(SequenceFile))
            {
                await FileSaveAs();
                return;
            }
            // GetFileFromPathAsync throws when the stored file no longer exists.
            await Write(await StorageFile.GetFileFromPathAsync(SequenceFile));
        }

        // Pick the file to save the sequence in; returns its path, or "" when cancelled
        public async Task<string> FileSaveAs()
        {
            var picker = new FileSavePicker
            {
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
                CommitButtonText = "Save the exercise sequence file",
                SuggestedFileName = "My exercise routine"
            };
            // The picker adds the ".sequence" extension that FileOpen's filter looks for.
            picker.FileTypeChoices.Add("Exercise sequence", new List<string>() { ".sequence" });

            StorageFile file = await picker.PickSaveFileAsync();
            if (file == null)
                return "";

            await Write(file);
            // Set after writing so later FileSave calls go to this file; Write has already cleared
            // Modified.
            SequenceFile = file.Path;
            IsOpened = true;
            return SequenceFile;
        }

        private async Task Write(StorageFile file)
        {
            // Null when the parent folder is not available; every path is then written in full.
            string folder = (await file.GetParentAsync())?.Path;
            var lines = new List<string>();

            foreach (var data in Dictionary.Values)
            {
                string path = data.ExerciseFile.Path;
                // Shortened only inside the folder: with folder C:\Seq,
                // C:\Seq\Installed\a.exercise becomes Installed\a.exercise, but
                // C:\Sequences\a.exercise stays whole because the character after "C:\Seq" is 'u',
                // not a separator.
                if (!string.IsNullOrEmpty(folder) && path.Length > folder.Length + 1 && path.StartsWith(folder)
                    && (path[folder.Length] == '\\' || path[folder.Length] == '/'))
                    path = path.Substring(folder.Length + 1);
                // Index is written as stored; Add and Remove do not renumber it, and FileOpen
                // sorts by it on the next load.
                lines.Add($"{data.Index}|{data.ExerciseCompleted}|{path}");
            }

            // The file's contents are replaced by these lines.
            await FileIO.WriteLinesAsync(file, lines);
            Modified = false;
        }

        public async Task FileClose()
        {
            await ShouldSave();
            Dictionary.Clear();
            SequenceFile = "";
            IsOpened = false;
            Modified = false;
        }

        // Ask to save a changed sequence
        public async Task ShouldSave()
        {
            // The prompt appears only for a changed sequence; answering no leaves the changes to
            // be dropped by the caller that follows.
            if (Modified && await ClassMessage.ShowYesNo("The exercise sequence has changed", "Do you want to save the changes?"))
                await FileSave();
        }
    }
}
