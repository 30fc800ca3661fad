/*
 * Keeps a case-insensitive, sorted table of speaker entries, each holding an English and a Spanish
 * voice setup, and moves it to and from the "Desktop.voices" XML file in the user's Exercises
 * folder. InstallExercises runs first to copy the packaged Exercises files into the document
 * folder, asking the user about each file that cannot be copied. FileOpen then fills the table and
 * two opt-out flags, and FileSave writes them back in the same format. The static table, the
 * opt-out flags and a modified flag are shared by every method, and ShouldSave uses the flag to
 * offer a save before the data is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Windows.ApplicationModel;

using Windows.Storage;
using Windows.Media.SpeechSynthesis;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Windows.Storage.Streams;

namespace PhysicalTherapyExercises
  {
  public static class ClassCharacterVoices
    {
    /// <summary>
    /// Speaker entries keyed by speaker ID. The comparer ignores case, so "Coach" and "COACH" are
    /// one key, and enumeration returns IDs in culture-aware alphabetical order, which is the order
    /// FileSave writes and the combo box lists.
    /// </summary>
    static readonly SortedDictionary<string, ClassCharacterData> CharacterDataList = new SortedDictionary<string, ClassCharacterData>(StringComparer.CurrentCultureIgnoreCase);

    /// <summary>
    /// Set from the file's root attributes; when true, HasEnglishVoices reports success without
    /// checking installed voices. FileOpen only changes it when the attribute is present, so a file
    /// without the attribute leaves the earlier value.
    /// </summary>
    static bool bNoEnglishVoices = false;
    static bool bNoSpanishVoices = false;

    /// <summary>
    /// Cleared after a successful FileOpen or FileSave and set by Delete or by callers through
    /// Modified(bool); ShouldSave only prompts while it is true.
    /// </summary>
    static bool bModified = false;

    /// <summary>
    /// Writes one Voice element whose attribute names FileOpen matches without regard to case. A
    /// missing voice is written with empty culture and name, which FileOpen will not match to
    /// either language, so that voice is dropped on the next load.
    /// </summary>
    static void WriteVoiceData(XmlWriter writer, ClassVoiceData voiceData)
      {
      writer.WriteStartElement("Voice");

      if (voiceData.Voice == null)
          {
          writer.WriteAttributeString("culture", "");
          writer.WriteAttributeString("name", "");
          }
      else
          {
          writer.WriteAttributeString("culture", voiceData.Voice.Language);
          writer.WriteAttributeString("name", voiceData.Voice.DisplayName);
          }

      writer.WriteAttributeString("volume", voiceData.Volume.ToString());
      writer.WriteAttributeString("pitch", voiceData.Pitch.ToString());
      writer.WriteAttributeString("rate", voiceData.Rate.ToString());
      writer.WriteAttributeString("sample", voiceData.Text);

      writer.WriteEndElement();
      }

    /// <summary>
    /// Copies every file of the packaged Exercises folder, then the files of each direct subfolder,
    /// into docFolder\Exercises, creating folders as needed. Only one level of subfolders is
    /// walked, because GetFoldersAsync is not recursive. Any failure outside the per-file prompts
    /// is rethrown with a label naming the stage.
    /// </summary>
    public static async Task InstallExercises(StorageFolder docFolder)
      {
      if (docFolder == null)
          throw new Exception("InstallExercises: Could not find the 'Physical Therapy Exercises' folder");

      StorageFolder installationFolder;

      try
        {
        installationFolder = Package.Current.InstalledLocation;
        }
      catch(Exception e)
        {
        throw new Exception("InstallExercises " + "installationFolder: " + e.Message);
        }

      if (installationFolder == null)
          throw new Exception("InstallExercises: Could not find the program's installed folder");

      // Checked with TryGetItemAsync first so a missing packaged folder gives a readable message
      // instead of the exception GetFolderAsync would throw further down.
      if(await installationFolder.TryGetItemAsync("Exercises") == null)
          throw new Exception("InstallExercises installationFolder: could not find folder: " + installationFolder.Path + @"\Exercises");

      StorageFolder folder;
      // Reuses an existing target folder; the cast yields null if the name is missing or belongs
      // to a file, and in both cases a create is attempted.
      if((folder = await docFolder.TryGetItemAsync("Exercises") as StorageFolder) == null)
        {
        try
          {
          folder = await docFolder.CreateFolderAsync("Exercises");
          }
        catch (Exception e)
          {
          throw new Exception("InstallExercises " + "installationFolder" + " could not create the folder:\r\n" + docFolder.Path + @"\Exercises" + "\r\n" + e.Message);
          }
        }

      StorageFolder exercisesFolder = await installationFolder.GetFolderAsync("Exercises");

      try
        {
        foreach (StorageFile file in await exercisesFolder.GetFilesAsync())
            {
            try
                {
                // The first copy uses the default collision option, so a file already in the
                // target makes it throw; the catch turns that into a question instead of
                // overwriting the user's copy.
                await file.CopyAsync(folder);
                }
            catch(Exception e1)
                {
                string s1;
                // The exception text is the only way the collision is told apart from other
                // failures here, so any other error is shown to the user as it is.
                if (e1.Message.ToLower().Contains("exists"))
                    {
                    s1 = string.Format(@"The file '{0}' already exists. If you have modified the file and want to keep the changes, select 'No'; otherwise, to update the file, please select 'Yes'.", file.Name);
                    }
                else
                    {
                    s1 = e1.Message;
                    }

                ContentDialogResult result = await ClassMessage.ShowYesNoCancel("Updating the 'Exercises' folder files",
                  s1 +"\r\n\r\n" +
                  file.Path + "\r\n\r\n" +
                  " Cancel to stop and close the App.\r\n"+
                  " Yes to replace the current file.\r\n"+
                  " No to keep the current file.");

                // None is what the dialog returns when it is closed or cancelled; the app exits
                // right away, and return stops this method from going on while shutdown proceeds.
                if (ContentDialogResult.None == result)
                  {
                  App.Current.Exit();
                  return;
                  }

                // Anything other than the primary (Yes) answer keeps the existing file and moves
                // on to the next one.
                if (result != ContentDialogResult.Primary)
                    continue;

                try
                    {
                    await file.CopyAsync(folder, file.Name, NameCollisionOption.ReplaceExisting);
                    }
                catch (Exception e2)
                    {
                    // A failed forced replace is not fatal: Yes skips the file, and No exits the
                    // app.
                    if (!await ClassMessage.ShowYesNo("Updating the 'Exercises' folder files",
                        file.Path + "\r\n" +
                        e2.Message + "\r\n\r\n" +
                        " Yes to ignore and continue.\r\n" +
                        " No to stop and exit."))
                        {
                        App.Current.Exit();
                        return;
                        }
                    }
                }
            }
        }
      catch (Exception e)
        {
        throw new Exception("InstallExercises installationFolder files[1]:\r\n" + exercisesFolder + "\r\n" + e.Message);
        }

      //Now copy the other folders:

      IReadOnlyList<StorageFolder> folders = await exercisesFolder.GetFoldersAsync();

      try
        {
        foreach (StorageFolder sourceFolder in folders)
            {
            // Maps the source path onto the target by swapping the packaged Exercises prefix for
            // the document one, e.g. "<install>\Exercises\Legs" becomes "<docs>\Exercises\Legs".
            string path = sourceFolder.Path.Replace(exercisesFolder.Path, folder.Path);
            try
              {
              // CreateDirectory swallows its own failures, so whether the folder really exists is
              // only found out by the lookup that follows.
              await ClassCharacterVoices.CreateDirectory(path);
              }
            catch (Exception e)
              {
              throw new Exception("InstallExercises installationFolder create directory:\r\n" + sourceFolder + "\r\n" + e.Message);
              }

            try
              {
              StorageFolder targetFolder;

              // GetFolderFromPathAsync throws for a missing path, so a folder that could not be
              // created ends up in the catch at the end of this block instead of in the null test.
              if ((targetFolder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(path))!=null)
                  {
                  try
                      {
                      IReadOnlyList<StorageFile> files = await sourceFolder.GetFilesAsync();
                      foreach(var f in files)
                          {
                          try
                              {
                              // Same copy-then-ask sequence as the top-level files: plain copy
                              // first, then a Yes/No/Cancel prompt on failure, with Cancel exiting
                              // the app.
                              await f.CopyAsync(targetFolder);
                              }
                          catch (Exception e1)
                              {
                              string s1;
                              if (e1.Message.ToLower().Contains("exists"))
                                  {
                                  s1 = string.Format(@"The file '{0}' already exists. If you have modified the file and want to keep the changes, select 'No'; otherwise, to update the file, please select 'Yes'.", f.Name);
                                  }
                              else
                                  {
                                  s1 = e1.Message;
                                  }

                              ContentDialogResult result = await ClassMessage.ShowYesNoCancel("Updating the 'Exercises' folder files",
                                s1 + "\r\n\r\n" +
                                f.Path + "\r\n\r\n" +
                                " Cancel to stop and close the App.\r\n" +
                                " Yes to replace the current file.\r\n" +
                                " No to keep the current file.");

                              if (ContentDialogResult.None == result)
                                  {
                                  App.Current.Exit();
                                  return;
                                  }

                              if (result != ContentDialogResult.Primary)
                                  continue;

                              try
                                  {
                                  await f.CopyAsync(targetFolder, f.Name, NameCollisionOption.ReplaceExisting);
                                  }
                              catch (Exception e2)
                                  {
                                  if (!await ClassMessage.ShowYesNo("Updating the 'Exercises' folder files",
                                      f.Path + "\r\n" +
                                      e2.Message + "\r\n\r\n" +
                                      " Yes to ignore and continue.\r\n" +
                                      " No to stop and exit."))
                                      {
                                      App.Current.Exit();
                                      return;
                                      }
                                  }
                              }
                          }
                      }
                  catch (Exception e)
                      {
                      throw new Exception("InstallExercises installationFolder files:\r\n" + sourceFolder + "\r\n" + e.Message);
                      }
                  }
              }
            catch(Exception e)
              {
              throw new Exception("InstallExercises installationFolder folder:\r\n" + sourceFolder + "\r\n" + e.Message);
              }
            }
        }
      catch (Exception e)
        {
        throw new Exception("InstallExercises installationFolder files[2]:\r\n" + exercisesFolder + "\r\n" + e.Message);
        }
      }

    /// <summary>
    /// Makes sure a folder exists, creating missing parents by recursion; folderName is the child
    /// to create inside path once path exists. Every creation error is swallowed, so callers must
    /// check the result themselves.
    /// </summary>
    public static async Task CreateDirectory(string path, string folderName = "")
        {
        //If the folder already exists, it will not be created:

        int i = path.LastIndexOf('\\');

        StorageFolder folder;

        try
            {
            folder = await StorageFolder.GetFolderFromPathAsync(path);
            }
        catch(Exception)
            {
            folder = null;
            }

        // The folder is missing. For "C:\D\Ex\Legs" where only "C:\D\Ex" exists, this recurses
        // with ("C:\D\Ex", "Legs"); that call finds Ex and creates Legs in it. Back in this call
        // folderName is empty, so nothing more is made.
        if (folder == null)
            {
            if (i >= 0)
                {
                try
                    {
                    string subPath = path.Substring(0,i);

                    await ClassCharacterVoices.CreateDirectory(subPath,path.Substring(i + 1));
                    // After the recursive call has created path itself, the requested child is
                    // created inside it.
                    if (folderName != "") await (await StorageFolder.GetFolderFromPathAsync(path)).CreateFolderAsync(folderName);
                    }
                catch (Exception)
                    {
                    }
                }
            return;
            }

        try
            {
            // The path already exists, so only the child is created. With an empty folderName, or
            // a child that already exists, any exception is swallowed.
            await folder.CreateFolderAsync(folderName);
            }
        catch (Exception)
            {
            }
        }

    /// <summary>
    /// Loads "Desktop.voices" from the given folder into the static table and the two opt-out
    /// flags. Each error is rethrown wrapped in a message naming the step, so one failure can
    /// produce a chain of nested prefixes. The table is never cleared here, so entries already in
    /// memory are updated or kept next to the ones read.
    /// </summary>
    public static async Task FileOpen(StorageFolder folder)
      {
      try
        {
        if ((await folder.TryGetItemAsync("Desktop.voices")) == null)
            throw new Exception("ClassCharacterVoices.FileOpen 'Desktop.voices'");

        StorageFile file;
        try
          {
          file = await folder.GetFileAsync("Desktop.voices");
          }
        catch (Exception e)
          {
          throw new Exception(string.Format("ClassCharacterVoices.FileOpen 'Desktop.voices'\r\n{0}", e.Message));
          }

        string s;
        try
          {
          s = await ClassExercise.ReadBytes(file);
          }
        catch (Exception e)
          {
          throw new Exception(string.Format("ClassCharacterVoices.FileOpen ReadBytes'\r\n{0}", e.Message));
          }

        XmlReaderSettings settings = new XmlReaderSettings();

        // Fragment conformance with whitespace, comments and processing instructions ignored lets
        // the reader accept a file that has no XML declaration, which is how FileSave writes it.
        settings.ConformanceLevel = ConformanceLevel.Fragment;
        settings.IgnoreProcessingInstructions = true;
        settings.IgnoreWhitespace = true;
        settings.IgnoreComments = true;

        try
          {
          using (XmlReader reader = XmlReader.Create(new StringReader(s), settings))
            {
            // Skips nameless nodes until the first named one, which must be the root element; a
            // file with no named node at all throws.
            do
              {
              if (!reader.Read())
                  {
                  throw new Exception(string.Format("Could not read the file:\r\n{0}",file.Path));
                  }
              }
            while (string.IsNullOrWhiteSpace(reader.Name));

            if (reader.Name != "PhysicalTherapyExercises_Voices")
              {
              throw new Exception("Invalid file or missing title\r\nExpected: \"PhysicalTherapyExercises_Voices\" in:\r\n" + file.Path);
              }

            if (!reader.HasAttributes)
                {
                throw new Exception("Invalid file or missing title attributes in:\r\n" + file.Path);
                }

            string version = reader.GetAttribute("version");

            int n = 0;
            try
              {
              // A missing version attribute gives null, and Convert.ToInt32(null) returns 0, so it
              // is rejected by the check below rather than here; text that is not a number throws
              // FormatException.
              n = Convert.ToInt32(version);
              }
            catch (Exception e)
              {
              throw new Exception(string.Format("Invalid or missing version number:\r\n{0}\r\n{1}",e.Message,file.Path));
              }

            if(n!=1)
              {
              throw new Exception("Invalid or missing version number (Expected version=1) in:\r\n" + file.Path);
              }

            version = reader.GetAttribute("notUsingEnglishVoices");
            if(version!=null)
              {
              // Only the text "true" in any case counts; "True" sets the flag, while "yes" or "1"
              // clears it.
              bNoEnglishVoices = (version.ToLower() == "true" );
              }

            version = reader.GetAttribute("notUsingSpanishVoices");
            if(version!=null)
              {
              bNoSpanishVoices = (version.ToLower() == "true" );
              }


            // Returns the reader from the root's attributes to the element so the following Read
            // calls move on to its children.
            reader.MoveToElement();

            string id = "", name = "", description = "", gender = "";

            // The loop body always ends in the break below or in a throw, so it runs exactly once
            // and serves to wrap the speaker parsing in one error message.
            while (true)
              {
              try
                {
                while (reader.Read())
                  {
                  if (reader.IsStartElement() && (reader.Name == "Speaker"))
                    {
                    id = name = description = gender = "";
                    // A Speaker with no attributes is skipped. Its child Voice elements are then
                    // read by this outer loop, which looks only for Speaker starts, so they are
                    // ignored.
                    if (reader.HasAttributes)
                      {
                      while (reader.MoveToNextAttribute())
                          {
                          if (reader.Name.ToUpper() == "ID")
                              {
                              id = reader.Value;
                              }
                          else if (reader.Name.ToUpper() == "NAME")
                              {
                              name = reader.Value;
                              }
                          else if(reader.Name.ToUpper() == "DESCRIPTION")
                              {
                              description = reader.Value;
                              }
                          else if(reader.Name.ToUpper() == "GENDER")
                              {
                              gender = reader.Value.ToLower();
                              }
                          }

                      reader.MoveToElement();
                      }
                    else
                      {
                      continue;
                      }

                    ClassCharacterData characterData;

                    // AddCharacter returns the existing entry for a repeated ID, so a later
                    // Speaker with the same ID overwrites the earlier one's fields. It returns
                    // null only for an empty ID, which aborts the whole load with this message.
                    if((characterData = AddCharacter(id))==null)
                      {
                      throw new Exception("Could not add the character voice data (Out of memory?) in:\r\n"+file.Path);
                      }

                    characterData.Description = description;
                    characterData.AliasName = name;
                    characterData.Gender = gender;

                    //english: language="en-US" en-GB
                    //spanish: language="es-ES"

                    string sample = "";
                    string voiceName = "";
                    string language = "";
                    // Defaults used when a Voice omits an attribute. These locals are set once per
                    // Speaker, so a second Voice in the same Speaker starts from the values the
                    // first one left. Rate starts at 3, its highest allowed value.
                    int volume = 6;
                    int pitch = 5;
                    int rate = 6/2;
                    while (reader.Read())
                      {
                      // The end tag of the current Speaker ends its voice list; the outer loop
                      // then looks for the next Speaker.
                      if ((reader.Name.ToUpper() == "SPEAKER") && (reader.NodeType == XmlNodeType.EndElement))
                        {
                        break;
                        }

                      if(reader.IsStartElement())
                        {
                        if ((reader.Name.ToUpper() == "VOICE")  && reader.HasAttributes)
                          {
                          while(reader.MoveToNextAttribute())
                            {
                            if(reader.Name.ToUpper() == "CULTURE")
                              {
                              language = reader.Value;
                              }
                            else if(reader.Name.ToUpper()=="VOLUME")
                              {
                              // Convert.ToInt32 throws on non-numeric text, which ends the load
                              // through the catch below and names the file.
                              volume = Convert.ToInt32(reader.Value);
                              }
                            else if (reader.Name.ToUpper() == "PITCH")
                              {
                              pitch = Convert.ToInt32(reader.Value);
                              }
                            else if (reader.Name.ToUpper() == "RATE")
                              {
                              rate = Convert.ToInt32(reader.Value);
                              }
                            else if (reader.Name.ToUpper() == "NAME")
                              {
                              voiceName = reader.Value;
                              }
                            else if (reader.Name.ToUpper() == "SAMPLE")
                              {
                              sample = reader.Value;
                              }
                            }

                          reader.MoveToElement();
                          }

                          // This part runs for every start element inside the Speaker, not only
                          // for Voice elements, and uses whatever values were parsed most
                          // recently.
                          ClassVoiceData voiceData = null;

                          // Any culture containing "en-" (en-US, en-GB and so on) goes to the
                          // English slot, and any containing "es-" to the Spanish slot. An empty
                          // or other culture matches neither, and the values are dropped.
                          if (language.Contains("en-"))
                            {
                            characterData.EnglishVoice.Text = "Hello world. How are you all?";
                            voiceData = characterData.EnglishVoice;
                            }
                          else if(language.Contains("es-"))
                            {
                            characterData.SpanishVoice.Text = "Hola mundo. ¿Cómo están ustedes?";
                            voiceData = characterData.SpanishVoice;
                            }

                          if (voiceData != null)
                            {
                            // Values from the file are clamped to the ranges used here: volume
                            // 0–6, pitch 0–5, rate 0–3. For example volume="9" becomes 6 and
                            // rate="-2" becomes 0.
                            if (volume < 0)
                                volume = 0;
                            else if (volume > 6)
                                volume = 6;

                            if (pitch < 0)
                                pitch = 0;
                            else if (pitch > 5)
                                pitch = 5;

                            if (rate < 0)
                                rate = 0;
                            else if (rate > 3)
                                rate = 3;

                            // The stored voice is looked up by display name through ClassSpeech,
                            // so the result depends on which voices are installed on this machine.
                            VoiceInformation voice = ClassSpeech.GetVoice(voiceName);

                            voiceData.Voice = voice;
                            voiceData.Text = sample;
                            voiceData.Volume = volume;
                            voiceData.Pitch = pitch;
                            voiceData.Rate = rate;
                            }
                        }
                      }
                    }
                  }
                break;
                }
              catch (Exception e)
                {
                throw new Exception(string.Format("Could not read the character voice data in:\r\n{0}\r\n{1}",file.Path, e.Message));
                }
              }

          // A table that has just been loaded counts as unchanged, so ShouldSave will not prompt
          // right after opening.
          bModified = false;
          }//End XmlReader reader

        }
      catch (Exception e)
        {
        throw new Exception(string.Format("ClassCharacterVoices.FileOpen XmlReader.Create\r\n{0}", e.Message));
        }

        file = null;
        }
      catch (Exception e)
        {
        throw new Exception(string.Format("ClassCharacterVoices.FileOpen\r\n{0}", e.Message));
        }
      }

    /// <summary>
    /// Writes the table and flags back to the existing Exercises\Desktop.voices under docFolder. It
    /// throws if that folder or file is missing, since it never creates them, so FileOpen or
    /// InstallExercises must have provided the file.
    /// </summary>
    public static async Task FileSave(StorageFolder docFolder)
      {
#pragma warning disable IDE0017 // Simplify object initialization
      StorageFolder folder = await docFolder.GetFolderAsync("Exercises");
#pragma warning restore IDE0017 // Simplify object initialization

      if (await folder.TryGetItemAsync("Desktop.voices") == null)
          throw new Exception("ClassCharacterVoices.FileSave 'Desktop.voices'");

      StorageFile file;
      try
        {
        file = await folder.GetFileAsync("Desktop.voices");
        }
      catch (Exception e)
        {
        throw new Exception("ClassCharacterVoices.FileSave 'Desktop.voices': " + e.Message);
        }


      // Fragment conformance and no declaration produce the same shape FileOpen accepts, with
      // one-space indentation.
      XmlWriterSettings settings = new XmlWriterSettings
        {
        ConformanceLevel = ConformanceLevel.Fragment,
        IndentChars = " ",
        Indent = true,
        Async = true
        };

      StringBuilder stringBuilder = new StringBuilder();

      using (XmlWriter writer = XmlWriter.Create(stringBuilder,settings))
        {
        writer.WriteStartElement("PhysicalTherapyExercises_Voices");

        writer.WriteAttributeString("version", "1");
        // Opt-out flags are written only when set. A false flag is left out, which FileOpen then
        // reads as leaving its flag unchanged.
        if(bNoEnglishVoices)
            {
            writer.WriteAttributeString("notUsingEnglishVoices", "True");
            }

        if(bNoSpanishVoices)
            {
            writer.WriteAttributeString("notUsingSpanishVoices", "True");
            }

        foreach (var key in CharacterDataList.Keys)
          {
          ClassCharacterData characterData = CharacterDataList[key];

          writer.WriteStartElement("Speaker");

          writer.WriteAttributeString("ID", characterData.SpeakerID);
          writer.WriteAttributeString("name", characterData.AliasName);
          writer.WriteAttributeString("description", characterData.Description);
          writer.WriteAttributeString("gender", characterData.Gender);

          // Attribute names here differ in case from what FileOpen compares against, which is
          // harmless because FileOpen uppercases names before matching.
          if(characterData.EnglishVoice != null)
            {
            WriteVoiceData(writer, characterData.EnglishVoice);
            }

          if(characterData.SpanishVoice != null)
            {
            WriteVoiceData(writer, characterData.SpanishVoice);
            }

          writer.WriteEndElement();
          }

        writer.WriteEndElement();
        }

      string s = stringBuilder.ToString();

      try
        {
        await FileIO.WriteTextAsync(file, s, Windows.Storage.Streams.UnicodeEncoding.Utf8);

        }
      catch (Exception e)
        {
        throw new Exception("ClassCharacterVoices.SaveFile " + " write text: " + e.Message);
        }

      //...read the file
      try
        {
#pragma warning disable IDE0017 // Simplify object initialization
        // The file is read back after writing; a failure here throws before bModified is cleared,
        // so the data still counts as unsaved.
        s = await FileIO.ReadTextAsync(file, Windows.Storage.Streams.UnicodeEncoding.Utf8);
#pragma warning restore IDE0017 // Simplify object initialization
        }
      catch (Exception e)
        {
        throw new Exception("ClassCharacterVoices.SaveFile " + "read text: " + e.Message);
        }

      bModified = false;
      }

    /// <summary>
    /// Finds a speaker by ID without regard to case, using a linear scan, and returns the display
    /// name of its English voice for voiceID "E" or its Spanish voice for "S" (either case). An
    /// unknown speaker, any other voiceID, or a missing voice returns an empty string.
    /// </summary>
    public static string GetVoiceName(string speakerID, string voiceID)
      {
      foreach (var key in CharacterDataList.Keys)
        {
        ClassCharacterData characterData = CharacterDataList[key];
        if (characterData.SpeakerID.ToUpper() == speakerID.ToUpper())
          {
          if (voiceID.ToUpper() == "E")
            {
            if (characterData.EnglishVoice == null || characterData.EnglishVoice.Voice == null)
                return "";

            return characterData.EnglishVoice.Voice.DisplayName;
            }
          else if (voiceID.ToUpper() == "S")
            {
            if (characterData.SpanishVoice == null || characterData.SpanishVoice.Voice == null)
                return "";

            return characterData.SpanishVoice.Voice.DisplayName;
            }
          }
        }

      return "";
      }

    public static void Modified(bool value)
      {
      bModified = value;
      }

    /// <summary>
    /// Asks before saving only while there are unsaved changes. Answering No returns and leaves the
    /// modified flag set, so the prompt appears again on the next call.
    /// </summary>
    public static async Task ShouldSave(StorageFolder docFolder)
      {
      if(bModified)
          {
          if(false == await ClassMessage.ShowYesNo("Do you want to save the changes?", "The exercise character voice list has changed"))
              return ;

          await ClassCharacterVoices.FileSave(docFolder);
          }
      }
    public static bool Modified()
      {
      return bModified;
      }

    /// <summary>
    /// Hands out the live static dictionary itself, so changes made through it are visible here but
    /// do not set the modified flag.
    /// </summary>
    public static SortedDictionary<string, ClassCharacterData> GetCharacterDataList()
      {
      return CharacterDataList;
      }

    /// <summary>
    /// Returns the existing entry when the ID is already present, in any case, so calling it twice
    /// never throws on a duplicate key. An empty ID returns null.
    /// </summary>
    public static ClassCharacterData AddCharacter(string speakerID)
      {
      if (speakerID == "")
          return null;

      ClassCharacterData characterData = GetCharacterData(speakerID);

      if(characterData == null)
        {
        characterData = new ClassCharacterData();
        if (characterData == null)
            return null;

        characterData.SpeakerID = speakerID;

        // Stored under the ID as given, while GetCharacterData looks it up uppercased; the key
        // comparer ignores case, so both find the same entry.
        CharacterDataList.Add(speakerID, characterData);
        }

      return characterData;
      }

    public static ClassCharacterData GetCharacterData(string speakerID)
      {
      ClassCharacterData characterData ;

      if(CharacterDataList.TryGetValue(speakerID.ToUpper(), out characterData))
          {
          return characterData;
          }
      else
          {
          return null;
          }
      }

    /// <summary>
    /// Removes by the entry's SpeakerID with the table's case-insensitive comparer, and marks the
    /// data modified only when something was really removed.
    /// </summary>
    public static bool Delete(ClassCharacterData characterData)
      {
      if(CharacterDataList.Remove(characterData.SpeakerID))
          {
          bModified = true;
          return true;
          }

      return false;
      }

    /// <summary>
    /// Appends each speaker ID in the table's sorted order without clearing the combo box first, so
    /// calling it again on the same box adds duplicates.
    /// </summary>
    public static void UpdateIdentifierComboBox(ComboBox cb)
      {
      foreach (var key in CharacterDataList.Keys)
        {
        ClassCharacterData characterData = CharacterDataList[key];

        cb.Items.Add(characterData.SpeakerID);
        }
      }

    public static int GetListCount()
      {
      return CharacterDataList.Count;
      }

    /// <summary>
    /// True when the user opted out of English voices, so the check is treated as met, or when
    /// ClassSpeech reports an installed voice whose culture starts with "en-".
    /// </summary>
    public static bool HasEnglishVoices()
      {
      if (bNoEnglishVoices)
          return true;

      //en-US  English (United States) 
      //en-GB  English (United Kingdom) 
      //en-AU  English (Australia) 
      //en-CA  English (Canada) 
      //en-IN  English (India) 

      return ClassSpeech.HasCultureVoice("en-");
      }

    /// <summary>
    /// Same rule as HasEnglishVoices, using the Spanish opt-out flag and the "es-" culture prefix.
    /// </summary>
    public static bool HasSpanishVoices()
      {
      if (bNoSpanishVoices)
          return true;

      //es-ES  Spanish (Spain)
      //es-MX  Spanish (Mexico)
      //es-US  Spanish (United States) 

      return ClassSpeech.HasCultureVoice("es-");
      }
    }
  }
