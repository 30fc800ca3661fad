// Stand-in for the Windows Runtime's file and folder pickers (Windows.Storage.Pickers), written for this
// project: no Windows runtime exists on Linux. Only what the project calls. The user is the console: a
// picker prints its commit button text and takes the next input line as the path ('\' or '/'; several
// files separated by ';'); an empty line or the end of input cancels it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace Windows.Storage.Pickers
{
    public enum PickerLocationId { DocumentsLibrary = 0, ComputerFolder = 1, Desktop = 2 }

    public enum PickerViewMode { List = 0 }

    public sealed class FileOpenPicker
    {
        public string CommitButtonText { get; set; } = "";

        public IList<string> FileTypeFilter { get; } = new List<string>();

        public PickerLocationId SuggestedStartLocation { get; set; }

        public PickerViewMode ViewMode { get; set; }

        public IAsyncOperation<StorageFile> PickSingleFileAsync()
        {
            return StandIn.Async.Operation(PickAsync());
        }

        public IAsyncOperation<IReadOnlyList<StorageFile>> PickMultipleFilesAsync()
        {
            return StandIn.Async.Operation(PickMultipleAsync());
        }

        private async Task<StorageFile> PickAsync()
        {
            string path = await StandIn.Picker.AskAsync(CommitButtonText, "Open", FileTypeFilter);
            return path == null ? null : StandIn.Paths.ExistingFile(path);
        }

        private async Task<IReadOnlyList<StorageFile>> PickMultipleAsync()
        {
            string answer = await StandIn.Picker.AnswerAsync(CommitButtonText, "Open", FileTypeFilter);
            var files = new List<StorageFile>();
            foreach (string path in (answer ?? "").Split(';').Select(part => part.Trim()).Where(part => part.Length > 0))
                files.Add(StandIn.Paths.ExistingFile(StandIn.Picker.FullPath(path)));
            return files;
        }
    }

    public sealed class FileSavePicker
    {
        public string CommitButtonText { get; set; } = "";

        public string SuggestedFileName { get; set; } = "";

        public IDictionary<string, IList<string>> FileTypeChoices { get; } = new Dictionary<string, IList<string>>();

        public PickerLocationId SuggestedStartLocation { get; set; }

        // The file is created when missing; a name without extension gets the first choice's
        public IAsyncOperation<StorageFile> PickSaveFileAsync()
        {
            return StandIn.Async.Operation(PickAsync());
        }

        private async Task<StorageFile> PickAsync()
        {
            IList<string> extensions = FileTypeChoices.Values.SelectMany(list => list).ToList();
            string path = await StandIn.Picker.AskAsync(CommitButtonText, "Save", extensions);
            if (path == null)
                return null;
            if (Path.GetExtension(path).Length == 0 && extensions.Count > 0)
                path += extensions[0];
            if (!File.Exists(path))
                File.WriteAllBytes(path, Array.Empty<byte>());
            return StandIn.Paths.ExistingFile(path);
        }
    }

    public sealed class FolderPicker
    {
        public string CommitButtonText { get; set; } = "";

        public IList<string> FileTypeFilter { get; } = new List<string>();

        public PickerLocationId SuggestedStartLocation { get; set; }

        public IAsyncOperation<StorageFolder> PickSingleFolderAsync()
        {
            return StandIn.Async.Operation(PickAsync());
        }

        private async Task<StorageFolder> PickAsync()
        {
            string path = await StandIn.Picker.AskAsync(CommitButtonText, "Select Folder", null);
            return path == null ? null : StandIn.Paths.ExistingFolder(path);
        }
    }
}

namespace StandIn
{
    internal static class Picker
    {
        // Prints "picker: TEXT (.ext, ...)" and returns the user's answer line; null at the end of input
        public static Task<string> AnswerAsync(string commitButtonText, string defaultText, IEnumerable<string> extensions)
        {
            string text = string.IsNullOrEmpty(commitButtonText) ? defaultText : commitButtonText;
            if (extensions != null && extensions.Any())
                text += " (" + string.Join(", ", extensions) + ")";
            Output.WriteLine("picker: " + text);
            return Console.ReadAnswerAsync();
        }

        // The real full path answered; null when cancelled
        public static async Task<string> AskAsync(string commitButtonText, string defaultText, IEnumerable<string> extensions)
        {
            string answer = (await AnswerAsync(commitButtonText, defaultText, extensions))?.Trim();
            return string.IsNullOrEmpty(answer) ? null : FullPath(answer);
        }

        // A path given with '\' or '/', relative to the current folder or absolute
        public static string FullPath(string path)
        {
            return Path.TrimEndingDirectorySeparator(Path.GetFullPath(path.Replace('\\', '/')));
        }
    }
}
