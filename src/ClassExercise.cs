using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI.Xaml.Controls;

namespace PhysicalTherapyExercises
{
	/// <summary>
	/// One exercise text file. Text is the edited text, OriginalText is the text as last opened or
	/// saved, and the flags track its state.
	/// </summary>
	public sealed class ClassExercise
	{
		public string OriginalText { get; set; } = "";
		public string Text { get; set; } = "";
		public string Name { get; set; } = "";

		private StorageFile file; // The name of the complete file
		private StorageFile closedFile; // The file of the exercise closed last

		public ClassExercise()
		{
			IsModified = false;
			IsOpened = false;
			IsNew = false;
		}

		public void New()
		{
			Text = "";
			IsNew = true;
			OriginalText = "";
			IsModified = false;
		}

		// Open a text file and trim all whitespace from the ends
		public async Task<string> Open(StorageFile exerciseFile)
		{
			try
			{
				// Check if UTF-8 and remove BOM.
				await ClassTextFileEncodingDetector.DetectTextFileEncoding(exerciseFile);
			}
			catch { }
			try
			{
				Text = (await ReadBytes(exerciseFile)).Trim();
				// Eight CRLF pairs are added after the trim. OriginalText is taken afterwards, so
				// it holds the same padding.
				Text += "\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n";
				Name = exerciseFile.DisplayName;
				file = exerciseFile;
				OriginalText = Text;
				IsModified = false;
				IsOpened = true;
				return Text;
			}
			catch (Exception ex)
			{
				string m = ex.Message;
				// Only the first line of the error is kept, placed after the file name.
				int p = m.IndexOf("\r\n");
				if (p > -1)
				{
					m = m.Substring(0, p);
				}
				throw new Exception(String.Format("{0}\r\n{1}", exerciseFile.Name, m));
			}
		}

		// Read the exercise text file and trim leading and trailing whitespace
		public static async Task<string> ReadBytes(StorageFile file)
		{
			// A null encoding is read byte per character, UTF-8 is read as UTF-8, and any other
			// encoding throws. Line ends come back as lone CR.
			System.Text.Encoding encoding = null;
			try
			{
				// Check if UTF-8 and remove BOM.
				encoding = await ClassTextFileEncodingDetector.DetectTextFileEncoding(file);
			}
			catch { }

			// No encoding detected, read the file as ANSI
			if (encoding == null)
			{
				try
				{
					return (await ReadBytesANSI(file)).Replace("\r\n", "\r").Trim();
				}
				catch
				{
					throw new Exception(String.Format("Could not read the file.\r\nThe file encoding is not ANSI.\r\n{0}", file.DisplayName));
				}
			}
			// Encoding has no == overload, so this compares references: only the Encoding.UTF8
			// instance itself passes.
			if (encoding != System.Text.Encoding.UTF8)
			{
				throw new Exception(String.Format("Could not read the file.\r\nThe file encoding '{0}' is not ANSI or UTF-8.\r\n{1}", encoding.ToString(), file.DisplayName));
			}
			// conversion between Windows format to Unix format.
			try
			{
				return (await FileIO.ReadTextAsync(file, Windows.Storage.Streams.UnicodeEncoding.Utf8)).Replace("\r\n", "\r").Trim();
			}
			catch (ArgumentOutOfRangeException ex)
			{
				throw new Exception(String.Format("Could not read the file.\r\nThe file encoding '{0}' is not ANSI or UTF-8.\r\n{1}", file.DisplayName, ex.Message));
			}
		}

		// Read the exercise text file and split it into lines
		public static async Task<string[]> ReadLines(StorageFile file)
		{
			try
			{
				// Check if UTF-8 and remove BOM.
				await ClassTextFileEncodingDetector.DetectTextFileEncoding(file);
			}
			catch { }
			// Returns null when the file cannot be read, after showing a message, and also when it
			// holds only whitespace.
			string text;
			string[] lines;
			try
			{
				text = await ReadBytes(file);
			}
			catch (Exception ex)
			{
				await ClassMessage.Show("Could not read exercise lines", String.Format("ClassExercise.ReadLines in '{0}':\r\n{1}", file.DisplayName, ex.Message));
				return null;
			}
			if (String.IsNullOrWhiteSpace(text))
			{
				return null;
			}
			if (text.Contains("\r\n"))
			{
				lines = text.Split("\r\n", StringSplitOptions.None);
			}
			else if (text.Contains("\n"))
			{
				lines = text.Split("\n", StringSplitOptions.None);
			}
			else if (text.Contains("\r"))
			{
				lines = text.Split("\r", StringSplitOptions.None);
			}
			else
			{
				lines = new[] { text };
			}
			return lines;
		}

		// Read the exercise text file and trim leading and trailing whitespace
		public static async Task<string> ReadBytesANSI(StorageFile file)
		{
			var output = "";
			try
			{
				// Check if UTF-8 and remove BOM.
				await ClassTextFileEncodingDetector.DetectTextFileEncoding(file);
			}
			catch { }
			try
			{
				// Read bytes to buffer
				var inputBuffer = await FileIO.ReadBufferAsync(file);
				using (var dataReader = Windows.Storage.Streams.DataReader.FromBuffer(inputBuffer))
				{
					try
					{
						while (dataReader.UnconsumedBufferLength > 0) // while Stream has prefetched some data..
						{
							var fileContent = new byte[dataReader.UnconsumedBufferLength];

							// There is no other way to read some typed data from DataReader
							// so we have to use byte[] instead char[] anyway we convert it to char[]
							// https://msdn.microsoft.com/en-us/library/windows/apps/windows.storage.streams.datareader
							dataReader.ReadBytes(fileContent);

							// Each byte becomes the char with the same value, so 0xE9 gives
							// U+00E9, with no code page applied. WriteBytes maps it back the same
							// way.
							var characterArray = new char[fileContent.Length];
							fileContent.CopyTo(characterArray, 0);
							output += new string(characterArray);
						}
					}
					catch (Exception ex)
					{
						output += "\r\n";
						output += String.Format("ClassExercise.Open failed {0}", ex.Message);
						throw new Exception(output);
					}
				}
				return output.Replace("\r\n", "\r").Trim();
			}
			catch (Exception ex)
			{
				output += "\r\n";
				output += String.Format("ClassExercise.Open failed {0}", ex.Message);
				throw new Exception(output);
			}
		}

		// Save the current text to the file
		public async Task Save()
		{
			await WriteBytes(file, Text);
		}

		// Save the replacement text to the filename overwriting the file if it exists
		public async Task Save(string newText)
		{
			await WriteBytes(file, newText);
		}

		// Save the replacement text to the new filename overwriting the file if it exists
		public async Task SaveAs(StorageFile newFile, string newText)
		{
			await WriteBytes(newFile, newText);
			file = newFile;
			Name = newFile.DisplayName;
		}

		// Write the text to the file overwriting the file if it exists
		public async Task WriteBytes(StorageFile file, string newText)
		{
			// Trimming also drops the padding that Open adds. A null file or whitespace-only text
			// writes nothing and leaves the flags as they were.
			newText = newText.Trim();
			// Check if file to save and text to write
			if (file == null || newText.Length == 0)
			{
				return;
			}
			// Replace all newlines with Windows newlines
			string t = newText.Replace("\r", "\r\n");
			// Convert string to byte[], as UTF-8 when a character does not fit in a byte
			byte[] fileBytes = new byte[t.Length];
			// Expects CR line ends, as ReadBytes returns them; each one is now CRLF. Every char is
			// first taken as one byte, but if any char is above 255 the whole text is written as
			// UTF-8 instead. "é" alone is the byte 0xE9; with "€" beside it, "é" becomes two
			// bytes.
			for (int i = 0; i < t.Length; i++)
				fileBytes[i] = (byte)t[i];
			if (t.Any(c => c > 255))
				fileBytes = System.Text.Encoding.UTF8.GetBytes(t);
			try
			{
				await FileIO.WriteBytesAsync(file, fileBytes);
				OriginalText = newText;
				IsModified = false;
				IsOpened = true;
				Text = newText;
				IsNew = false;
			}
			catch (Exception ex)
			{
				throw new Exception(String.Format("ClassExercise.Save(newText): {0}", ex.Message));
			}
			IsModified = false;
		}

		// Clear the variables
		public async Task Close()
		{
			// If saving fails, the exercise stays open with its changes and its file.
			try
			{
				await ShouldSave();
			}
			catch (Exception ex)
			{
				// Keep the changes open
				await ClassMessage.Show("Could not save the exercise", ex.Message);
				return;
			}
			OriginalText = "";
			IsModified = false;
			IsOpened = false;
			IsNew = false;
			// Kept so that Delete can still remove the file after Close.
			closedFile = file;
			file = null;
		}

		// Delete the file of the exercise, which may be closed already
		public async Task Delete()
		{
			// Both fields are cleared before deleting, so a failed delete still forgets the file.
			StorageFile deleteFile = file ?? closedFile;
			file = closedFile = null;
			if (deleteFile != null)
				await deleteFile.DeleteAsync();
		}

		public string Title { get { return Name; } } // The exercise's name

		public bool IsReadOnly { get; set; } // True when the exercise may not be edited

		public bool IsModified { get; set; } // True if the current text is different from the opened text

		public bool IsOpened { get; set; } // True if the filename is not empty

		public bool IsNew { get; set; } // Prevent pressing anything before entering a filename

		private async Task ShouldSave()
		{
			// Check is there is any data to save.
			if (IsModified)
			{
				// Asked only when IsModified is set. "No" leaves the file as it was and lets Close
				// discard the changes. A failed save is rethrown, so Close stops.
				var dialog = new ContentDialog
				{
					Title = "The exercise data has changed",
					Content = "Do you want to save the changes?",
					PrimaryButtonText = "Yes",
					CloseButtonText = "No"
				};
				var result = await dialog.ShowAsync();
				if (result == ContentDialogResult.Primary)
				{
					try
					{
						await Save();
					}
					catch (Exception ex)
					{
						throw new Exception(String.Format("ClassExercise.ShouldSave: {0}", ex.Message));
					}
				}
			}
		}
	}
}
