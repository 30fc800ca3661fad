/*
 * Runs a scripted exercise whose statements are the rows of exerciseListView. ProcessExercise
 * picks the row range, ProcessStatements walks the rows and selects and scrolls to each one, and
 * ProcessStatement sends each statement to a keyword handler or, by default, to speech. The
 * handlers share page fields: bExerciseStopped, checked before most steps so a stop ends the run
 * quickly; busyCounting, which makes later statements wait during a count; and repeatExerciseData,
 * which nested REPEAT passes use. Format errors go through ReportError, which shows the message
 * and stops the exercise. The file also has helpers that copy edited values into the selected
 * character's voice data, popup toggles, and code to open and save exercise files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Globalization;
using Windows.Globalization.DateTimeFormatting;
using Windows.Media.SpeechRecognition;
using Windows.Media.SpeechSynthesis;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;

namespace PhysicalTherapyExercises {
   public sealed partial class MainPage : Page {

      /// <summary>
      /// Compare the character voice property value with the next value
      /// </summary>
      /// <param name="voiceID">E(nglish) or S(panish)</param>
      /// <param name="vpr">'V'olume or 'P'itch or 'R'ate</param>
      /// <param name="value">The next value</param>
      /// <returns>True when the value changed</returns>
      private bool CharacterVoiceChanged(string voiceID, string vpr, int value) {
         // Looks up the character chosen in cbCharacters. If no character is found, or voiceID or
         // vpr is not one of the listed letters, nothing is written and the result is false. A
         // write happens only when the value differs, so true means a real change. Example: an
         // English volume of 50 with value 50 returns false; with value 60 it stores 60 and
         // returns true.
         var data = ClassCharacterVoices.GetCharacterData((string)cbCharacters.SelectedItem);
         if(data != null) {
            if(voiceID == "E") {
               if(vpr == "V") {
                  if(data.EnglishVoice.Volume != value) {
                     data.EnglishVoice.Volume = value;
                     return true;
                  }
               } else if(vpr == "P") {
                  if(data.EnglishVoice.Pitch != value) {
                     data.EnglishVoice.Pitch = value;
                     return true;
                  }
               } else if(vpr == "R") {
                  if(data.EnglishVoice.Rate != value) {
                     data.EnglishVoice.Rate = value;
                     return true;
                  }
               }
            } else if(voiceID == "S") {
               if(vpr == "V") {
                  if(data.SpanishVoice.Volume != value) {
                     data.SpanishVoice.Volume = value;
                     return true;
                  }
               } else if(vpr == "P") {
                  if(data.SpanishVoice.Pitch != value) {
                     data.SpanishVoice.Pitch = value;
                     return true;
                  }
               } else if(vpr == "R") {
                  if(data.SpanishVoice.Rate != value) {
                     data.SpanishVoice.Rate = value;
                     return true;
                  }
               }
            }
         }
         return false;
      }

      /// <summary>
      /// Uses the same lookup and the same compare-then-write rule as CharacterVoiceChanged, but
      /// for the English or Spanish sample text. Any other voiceID leaves the data unchanged and
      /// returns false.
      /// </summary>
      private bool CharacterSampleTextChanged(string voiceID, string value) {
         var data = ClassCharacterVoices.GetCharacterData((string)cbCharacters.SelectedItem);
         if(data != null) {
            if(voiceID == "E") {
               if(data.EnglishVoice.Text != value) {
                  data.EnglishVoice.Text = value;
                  return true;
               }
            } else if(voiceID == "S") {
               if(data.SpanishVoice.Text != value) {
                  data.SpanishVoice.Text = value;
                  return true;
               }
            }
         }
         return false;
      }

      private bool CharacterDescriptionChanged(string value) {
         var data = ClassCharacterVoices.GetCharacterData((string)cbCharacters.SelectedItem);
         if(data != null) {
            // Unlike the voice and sample-text helpers, this does not compare with the old value,
            // so it returns true whenever a character is selected, even if the description is the
            // same. The gender and name helpers below follow the same rule.
            data.Description = value;
            return true;
         }
         return false;
      }

      private bool CharacterGenderChanged(string value) {
         var data = ClassCharacterVoices.GetCharacterData((string)cbCharacters.SelectedItem);
         if(data != null) {
            data.Gender = value;
            return true;
         }
         return false;
      }

      private bool CharacterNameChanged(string value) {
         var data = ClassCharacterVoices.GetCharacterData((string)cbCharacters.SelectedItem);
         if(data != null) {
            data.AliasName = value;
            return true;
         }
         return false;
      }

      private void Exercise_RecognizerSettings(object sender, TappedRoutedEventArgs e) {
         // These four tap handlers only set IsOpen on the recognizer and synthesizer settings
         // popups.
         popupRecognizerSettings.IsOpen = true;
      }

      private void Exercise_RecognizerSettingsClose(object sender, TappedRoutedEventArgs e) {
         popupRecognizerSettings.IsOpen = false;
      }

      private void Exercise_SynthesizerSettings(object sender, TappedRoutedEventArgs e) {
         popupSynthesizerSettings.IsOpen = true;
      }

      private void Exercise_SynthesizerSettingsClose(object sender, TappedRoutedEventArgs e) {
         popupSynthesizerSettings.IsOpen = false;
      }

      /// <summary>
      /// Process and repeat the exercise sentence selection
      /// </summary>
      /// <param name="exerciseData"></param>
      private async Task<bool> ProcessExercise(ClassExerciseData exerciseData) {
         // The result is the stop flag read at the end. A pass that finishes with neither repeat
         // box checked returns false. A stop seen at the top of the loop breaks out and returns
         // true. A failure inside ProcessStatements returns false straight away.
         if(bExerciseStopped) { return false; }

         bool bRepeatSelection;
         do {
            if(bExerciseStopped) { break; }

            // A negative iRepeatStartIndex means no repeat selection, so the whole start-to-stop
            // range is run. Otherwise only the repeat selection is run.
            if(iRepeatStartIndex < 0) {
               exerciseData.Int0 = iStartIndex;
               exerciseData.IntN = iStopIndex;
            } else {
               exerciseData.Int0 = iRepeatStartIndex;
               exerciseData.IntN = iRepeatStopIndex;
            }

            try {
               if(!await ProcessStatements(exerciseData)) {
                  return false;
               }
            } catch(Exception ex) {
               await ClassMessage.Show("ProcessStatements: Could not process the exercise statements",
                  ex.Message);
               return false;
            }

            // Both boxes are read again after every pass. Unchecking them during a run lets the
            // current pass finish and then ends the loop.
            bRepeatSelection = exerciseRepeatExercise.IsChecked.Value
                             || exerciseRepeatSelection.IsChecked.Value;
         } while(bRepeatSelection);

         return bExerciseStopped;
      }

      private async Task<bool> ProcessStatements(ClassExerciseData exerciseData) {
         // Cleared at entry and set again only when the row loop finishes without an early return.
         bExerciseCompleted = false;
         if(bExerciseStopped) { return false; }

         int idx = 0;

         // Scroll offset for the current row. It starts above the list by the status border's
         // height plus 20 and is capped at -70 at most, so the selected row stays clear of the
         // status area. Example: a border height of 30 gives -50, which is raised to -70; a height
         // of 100 gives -120, which is kept.
         double offset = -exerciseWindowStatusBorder.ActualHeight - 20;
         if(offset > -70) { offset = -70; }

         // The upper bound is the page-wide iStopIndex, not exerciseData.IntN. A nested repeat
         // pass therefore ends when ProcessEnd sets IsEnd on reaching the block's <END> row, not
         // at IntN.
         while(idx <= iStopIndex && idx < exerciseListView.Items.Count && !exerciseData.IsEnd) {
            if(bExerciseStopped) { return false; }

            ListViewItem item = (ListViewItem)exerciseListView.Items[idx];
            if(item is null) { ++idx; continue; }
            // The height is added before the Int0 test, so skipped rows still count toward the
            // scroll offset of later rows.
            offset += item.ActualHeight;

            // Rows below Int0 are skipped. ProcessRepeat relies on this: after its passes it moves
            // Int0 past <END>, so the outer loop does not run the block rows once more.
            if(idx < exerciseData.Int0) { ++idx; continue; }

            exerciseListView.SelectedItem = item;
            TextBox text = (TextBox)item.Content;

            if(text is null) { ++idx; continue; }
            if(string.IsNullOrWhiteSpace(text.Text)) { ++idx; continue; }

            exerciseData.Statement = text.Text.Trim();
            // Int0 becomes the row being run, so handlers such as ProcessRepeat and ProcessEnd see
            // this statement's row index.
            exerciseData.Int0 = idx;

            // Group description statement
            if(exerciseData.Statement.Contains("; [G] ")) {
               // Removes the group marker so the rest is spoken as a normal statement, and records
               // the row in groupIndex. Example: "PT.E; [G] Warm up" becomes "PT.E; Warm up".
               exerciseData.Statement = exerciseData.Statement.Replace("; [G] ", "; ");
               groupIndex = idx;
            }

            exerciseListViewScrollViewer.ChangeView(null, offset, null);
            // A short delay after scrolling gives the list time to show the selected row before
            // the statement runs.
            await Task.Delay(20);

            try {
               if(!string.IsNullOrWhiteSpace(exerciseData.Statement)) {
                  if(bExerciseStopped) { return false; }
                  if(!await ProcessStatement(exerciseData)) {
                     // A handler that failed through ReportError has already shown its message,
                     // and ReportError clears Message. Only a failure whose message was not yet
                     // shown is reported here.
                     if(exerciseData.Message != "") {
                        await ReportError(exerciseData);
                     }
                     return false;
                  }
               }
            } catch(Exception ex) {
               // An exception from a statement is shown, but the loop goes on with the next row
               // instead of stopping.
               await ClassMessage.Show("ProcessStatement: Could not process the exercise statement",
                                       string.Format("{0}\r\n{1}", exerciseData.Statement, ex.Message));
            }
            // When Repeat Selection is checked and the repeat stop row has just run, the walk
            // restarts inside this same call. Int0 goes back to iStartIndex, and idx is set to -1
            // so the increment below makes it 0. The rows before the start are then skipped by the
            // Int0 test. This wraps until the box is unchecked or the exercise is stopped.
            if(iRepeatStartIndex <= iRepeatStopIndex && idx == iRepeatStopIndex) {
               if(exerciseRepeatSelection.IsChecked.Value) {
                  exerciseData.Int0 = iStartIndex;
                  offset = -50;
                  idx = -1; // plus one is auto at continue 
               }
            }
            ++idx;
         }

         bExerciseCompleted = true;
         return !bExerciseStopped;
      }

      private async Task<bool> ProcessStatement(ClassExerciseData exerciseData) {
         /**
          * Wait if counting
          * 
          * Statement types
          *    Comment
          *    Repeat
          *    Command
          *    Sentence
          */
         while(busyCounting && !bExerciseStopped) { await Task.Delay(100); }
         if(bExerciseStopped) { return false; }

         var statement = exerciseData.Statement;

         // Instruction statements are skipped entirely when skipInstructions is checked. Otherwise
         // the marker is removed only from the local copy used for keyword detection;
         // exerciseData.Statement, which the handlers receive, still contains it.
         if(statement.Contains("[I]")) { // don't call 'Contains' for all speech
            if(skipInstructions.IsChecked.Value) { return true; }
            statement = statement.Replace("[I]", "");
         }

         int iStatementKeyword = GetKeyword(statement);

         // GetKeyword's number is cast to the keyword enum. Any value not listed here is treated
         // as speech. A speech exception is shown, the exercise is stopped, and the result is
         // false.
         switch((EnumExerciseKeyWord)iStatementKeyword) {
            case EnumExerciseKeyWord.COMMENT: return await ProcessComment(exerciseData);
            case EnumExerciseKeyWord.REPEAT: return await ProcessRepeat(exerciseData);
            case EnumExerciseKeyWord.TITLE: return await ProcessTitle(exerciseData);
            case EnumExerciseKeyWord.GROUP: return await ProcessGroup(exerciseData);
            case EnumExerciseKeyWord.COUNT: return await ProcessCount(exerciseData);
            case EnumExerciseKeyWord.PAUSE: return await ProcessPause(exerciseData);
            case EnumExerciseKeyWord.END: return await ProcessEnd(exerciseData);
            default:
               try {
                  return await ProcessSpeech(exerciseData);
               } catch(Exception ex) {
                  await ClassMessage.Show("ProcessSpeech: Could not process the exerciseData",
                     string.Format("{0}\r\n{1}", exerciseData.Statement, ex.Message));
                  await ExerciseStop();
               }
               return false;
         }
      }

      private async Task<bool> ProcessComment(ClassExerciseData exerciseData) {
         try {
            if(bExerciseStopped) { return false; }

            // COMMENT rows are no-ops, except inside a REPEAT block, where they count as a format
            // error that stops the exercise.
            if(exerciseData.IsRepeat) {
               exerciseData.Message = "Invalid COMMENT statement within a REPEAT statement.";
               return await ReportError(exerciseData);
            }
            return true;
         } catch(Exception ex) {
            await ClassMessage.Show("ProcessComment: Could not process the comment", string.Format("{0}\r\n{1}", exerciseData.Statement, ex.Message));
            return false;
         }
      }

      private async Task<bool> ProcessRepeat(ClassExerciseData exerciseData) {
         try {
            if(bExerciseStopped) { return false; }

            if(exerciseData.IsRepeat) {
               exerciseData.Message = "Invalid REPEAT statement within a REPEAT statement.";
               return await ReportError(exerciseData);
            }

            // Substring(8) drops the leading eight characters of the statement, and GetDigits
            // extracts the count from the rest. A statement shorter than eight characters throws,
            // and the outer catch handles it.
            string digits = GetDigits(exerciseData.Statement.Substring(8));
            if(string.IsNullOrWhiteSpace(digits)) {
               exerciseData.Message = "Missing repeat count:\n\n<Repeat #>\n\n# = 2-to-9";
               return await ReportError(exerciseData);
            }

            int repeatCounts;
            try {
               repeatCounts = Convert.ToInt32(digits);
            } catch(Exception ex) {
               exerciseData.Message = string.Format("Invalid repeat count '{0}'\n\n<Repeat #>\n\n# = 2-to-9" + ex.Message, digits);
               return await ReportError(exerciseData);
            }
            // The range accepted here is 2 through 90. Example: 1 or 91 is reported as a format
            // error.
            if(repeatCounts < 2 || 90 < repeatCounts) {
               exerciseData.Message = "Invalid repeat count:\n\n<Repeat #>\n\n# = 2-to-90";
               return await ReportError(exerciseData);
            }

            // IntN becomes the row index of the matching <END>. FindRepeatEnd reports its own
            // errors, so -1 just ends the run.
            exerciseData.IntN = await FindRepeatEnd();
            if(exerciseData.IntN < 0) { return false; }

            // This is the number of rows strictly between REPEAT and END. Example: REPEAT at row 4
            // with END at row 5 gives 0 and is rejected; END at row 7 gives rows 5 and 6, a count
            // of 2.
            if(exerciseData.IntN - 1 - exerciseData.Int0 + 1 < 1) {
               await ClassMessage.Show("Could not repeat the exercise statements", "Could not find any statements to repeat.");
               return false;
            }

            for(int repeatCount = 0; repeatCount < repeatCounts; ++repeatCount) {
               // The repeat count is announced once, before the first pass. If speech fails, Int0
               // and IntN are moved past the block and the run fails.
               if(repeatCount == 0) {
                  try {
                     await Speak("PT", "E", string.Format("Repeating {0} times", repeatCounts));
                  } catch(Exception ex) {
                     await ClassMessage.Show("ProcessRepeat failed", ex.Message);
                     exerciseData.Int0 = exerciseData.IntN + 1;
                     exerciseData.IntN = iStopIndex;
                     return false;
                  }
               }

               // Every pass reuses the page-level repeatExerciseData and resets all of its flags,
               // because ProcessEnd sets IsEnd and clears IsRepeat at the end of each pass. Int0
               // points at the first row after REPEAT. IsBlock and IsRepeat make ProcessEnd end
               // the pass at <END>, and a nested REPEAT or COMMENT is rejected.
               repeatExerciseData.Int0 = exerciseData.Int0 + 1;
               repeatExerciseData.IntN = exerciseData.IntN - 1;
               repeatExerciseData.Statement = "";
               repeatExerciseData.IsRepeat = true;
               repeatExerciseData.IsBlock = true;
               repeatExerciseData.IsEnd = false;
               repeatExerciseData.Message = "";
               if(!await ProcessStatements(repeatExerciseData)) {
                  return false;
               }
            }

            // After the last pass, Int0 moves past <END>. The calling ProcessStatements loop then
            // skips the block rows, and IntN returns to the full range end.
            exerciseData.Int0 = exerciseData.IntN + 1;
            exerciseData.IntN = iStopIndex;
            return true;
         } catch(Exception ex) {
            await ClassMessage.Show("ProcessRepeat: Could not repeat the selection", string.Format("{0}\r\n{1}", exerciseData.Statement, ex.Message));
            return false;
         }
      }

      private async Task<bool> ProcessCount(ClassExerciseData exerciseData) {
         try {
            if(bExerciseStopped) { return false; }

            // Set before parsing so that later statements wait in ProcessStatement. Each
            // validation failure below clears it before reporting, and a completed count clears it
            // at the end.
            busyCounting = true;

            var statement = exerciseData.Statement;
            string voiceID;

            // ".S" is tested before ".E", and the suffix is removed before parsing. That keeps the
            // fixed offset right: "<Count.E 30>" becomes "<Count 30>", and Substring(7) leaves
            // "30>" for GetDigits.
            if(statement.Contains(".S")) {
               statement = statement.Replace(".S", "");
               voiceID = "S";
            } else if(statement.Contains(".E")) {
               statement = statement.Replace(".E", "");
               voiceID = "E";
            } else {
               busyCounting = false;
               exerciseData.Message = "Missing count voice ID (i.e., Count.E or Count.S)";
               return await ReportError(exerciseData);
            }

            string digits = GetDigits(statement.Substring(7));
            if(string.IsNullOrWhiteSpace(digits)) {
               busyCounting = false;
               exerciseData.Message = "Missing count seconds:\n\n<Count.E #>\n\n# = 10-to-90";
               return await ReportError(exerciseData);
            }

            int seconds;
            try {
               seconds = Convert.ToInt32(digits);
            } catch(Exception ex) {
               busyCounting = false;
               exerciseData.Message = string.Format("Invalid count '{0}' seconds\n\n<Count.E #>\n\n# = 2-to-9" + ex.Message, digits);
               return await ReportError(exerciseData);
            }

            var backwards = false;
            // A negative count selects counting down. Its absolute value must still fall between
            // 10 and 90.
            if(seconds < 0) {
               seconds = -seconds;
               backwards = true;
            }

            if(seconds < 10 || 90 < seconds) {
               busyCounting = false;
               exerciseData.Message = "Invalid count seconds:\n\n<Count.E #>\n\n# = 10-to-90";
               return await ReportError(exerciseData);
            }

            // Time is polled every 100 ms, so the same whole second is seen several times.
            // secondsSpoken makes sure each multiple of five is spoken only once.
            int secondsSpoken = -1; // each number is announced once
            if(backwards) {
               // Counting down works from wall-clock time. Remaining seconds equal the total minus
               // whole seconds elapsed. Example with 30: it speaks 30 at once, then 25, 20, 15, 10
               // and 5, and leaves the loop at 0 without speaking.
               int secondsCounting = seconds;
               DateTime time = DateTime.Now;
               while(secondsCounting > 0 && !bExerciseStopped) {
                  secondsCounting = seconds - (int)(DateTime.Now - time).TotalSeconds;
                  if(secondsCounting == 0) { break; }
                  if(secondsCounting % 5 == 0 && secondsCounting != secondsSpoken) {
                     secondsSpoken = secondsCounting;
                     if(voiceID == "E") {
                        await Speak("PT", voiceID, string.Format("{0}", secondsCounting));
                     } else {
                        await Speak("PT", voiceID, string.Format("{0}", secondsCounting));
                     }
                  } else {
                     await Task.Delay(100);
                  }
               }
            } else {
               // Counting up speaks elapsed whole seconds on multiples of five, starting with 0.
               // Example with 12: it speaks 0, 5 and 10, and the loop ends once 12 seconds have
               // elapsed.
               int secondsCounting = 0;
               DateTime time = DateTime.Now;
               while(secondsCounting < seconds && !bExerciseStopped) {
                  secondsCounting = (int)(DateTime.Now - time).TotalSeconds;
                  if(secondsCounting % 5 == 0 && secondsCounting != secondsSpoken) {
                     secondsSpoken = secondsCounting;
                     if(voiceID == "E") {
                        await Speak("PT", voiceID, string.Format("{0}", secondsCounting));
                     } else {
                        await Speak("PT", voiceID, string.Format("{0}", secondsCounting));
                     }
                  } else {
                     await Task.Delay(100);
                  }
               }
            }

            busyCounting = false;
            return true;
         } catch(Exception ex) {
            await ClassMessage.Show("ProcessCount: Could not count", string.Format("{0}\r\n{1}", exerciseData.Statement, ex.Message));
            return false;
         }
      }

      private async Task<bool> ProcessPause(ClassExerciseData exerciseData) {
         try {
            if(bExerciseStopped) { return false; }

            var statement = exerciseData.Statement;

            // "<Pause " is seven characters, so Substring(7) leaves the number and the closing
            // bracket for GetDigits.
            string digits = GetDigits(statement.Substring(7));
            if(string.IsNullOrWhiteSpace(digits)) {
               exerciseData.Message = "Missing pause seconds:\n\n<Pause #>\n\n# = 1-to-30";
               return await ReportError(exerciseData);
            }

            int seconds, time;
            try {
               seconds = Convert.ToInt32(digits);
            } catch(Exception ex) {
               exerciseData.Message = string.Format("Invalid pause '{0}' seconds\n\n<Pause #>\n\n# = 1-to-30" + ex.Message, digits);
               return await ReportError(exerciseData);
            }

            if(seconds < 1 || 30 < seconds) {
               exerciseData.Message = string.Format("Invalid pause '{0}' seconds:\n\n<Pause #>\n\n# = 1-to-30", digits);
               return await ReportError(exerciseData);
            }

            // One second is added, and the loop runs until that many whole seconds have elapsed,
            // polling every 100 ms. Example: Pause 5 waits until elapsed time reaches 6 seconds. A
            // stop ends the wait early.
            seconds = seconds + 1;
            time = 0;

            DateTime t0 = DateTime.Now;
            while(time < seconds && !bExerciseStopped) {
               time = (int)(DateTime.Now - t0).TotalSeconds;
               await Task.Delay(100);
            }

            return true;
         } catch(Exception ex) {
            await ClassMessage.Show("ProcessPause: Could not pause", string.Format("{0}\r\n{1}", exerciseData.Statement, ex.Message));
            return false;
         }
      }

      private async Task<bool> ProcessTitle(ClassExerciseData exerciseData) {
         try {
            if(bExerciseStopped) { return false; }

            // Title statements only pass this non-blank check; nothing is spoken or displayed
            // here.
            if(string.IsNullOrWhiteSpace(exerciseData.Statement)) {
               exerciseData.Message = "Missing group title:\n\n<Title: title-text>";
               return await ReportError(exerciseData);
            }
            return true;
         } catch(Exception ex) {
            await ClassMessage.Show("ProcessTitle: ", string.Format("{0}\r\n{1}", exerciseData.Statement, ex.Message));
            return false;
         }
      }

      private async Task<bool> ProcessGroup(ClassExerciseData exerciseData) {
         try {
            if(bExerciseStopped) { return false; }

            // Group statements are checked only for being non-blank. ProcessStatements has already
            // removed the group marker and recorded groupIndex.
            if(string.IsNullOrWhiteSpace(exerciseData.Statement)) {
               exerciseData.Message = "Missing group description:\n\n<PT.E; [G] description-text>";
               return await ReportError(exerciseData);
            }
            return true;
         } catch(Exception ex) {
            await ClassMessage.Show("ProcessGroup: ", string.Format("{0}\r\n{1}", exerciseData.Statement, ex.Message));
            return false;
         }
      }

      private async Task<bool> ProcessEnd(ClassExerciseData exerciseData) {
         try {
            if(bExerciseStopped) { return false; }

            // Outside a repeat block, the row index Int0 is used as a character position in the
            // upper-cased edit text for a backward search for "<END>". A result before that
            // position is accepted. Otherwise the statement is reported as an END with no repeat
            // block.
            if(!exerciseData.IsBlock) {
               int blockEnd = exerciseData.Int0;
               var text = exerciseEditWindow.Text;
               text = text.ToUpper();
               int end = text.LastIndexOf("<END>", blockEnd);
               if(end < blockEnd) {
                  return true;
               }
               exerciseData.Message = "Invalid <END> statement! No repeat block!";
               return await ReportError(exerciseData);
            }

            // Inside a block that is no longer repeating, END is a no-op.
            if(!exerciseData.IsRepeat) {
               return true;
            }

            // At the end of a repeat pass, the end row is recorded in IntE, IsRepeat is cleared,
            // and IsEnd is set, which makes the ProcessStatements loop end this pass.
            exerciseData.IntE = exerciseData.IntN;
            exerciseData.IsRepeat = false;
            exerciseData.IsEnd = true;
            return true;
         } catch(Exception ex) {
            await ClassMessage.Show("ProcessEnd Could not process the block end", string.Format("{0}\r\n{1}", exerciseData.Statement, ex.Message));
            return false;
         }
      }

      private async Task<bool> ReportError(ClassExerciseData exerciseData) {
         // When the exercise is already stopped, nothing is shown and Message is left as it is.
         if(bExerciseStopped) { return false; }

         string statement = exerciseData.Statement;
         statement = statement.Trim();
         if(exerciseData.Message != "") {
            // The statement and its message are shown together, then Message is cleared so callers
            // do not report it twice, and the exercise is stopped. The result is always false, so
            // handlers can return it directly.
            statement = statement + "\n\n" + exerciseData.Message;
         }
         await ClassMessage.Show("Encountered an exercise statement format error", statement);

         exerciseData.Message = "";
         await ExerciseStop();
         return false;
      }

      private async Task<int> FindRepeatEnd() {
         // This reads the page-level exerciseData field, not a parameter. It scans the rows after
         // that field's Int0, up to iStopIndex. Each row's text is compared whole and upper-cased,
         // with no trimming, against "<END>" and "<REPEAT>".
         for(int index = exerciseData.Int0 + 1; index <= iStopIndex && index < exerciseListView.Items.Count; ++index) {
            string text = ((TextBox)((ListViewItem)exerciseListView.Items[index]).Content).Text;
            if(text.ToUpper() == "<END>") { return index; }

            if(text.ToUpper() == "<REPEAT>") {
               exerciseData.Message = "Invalid REPEAT. A repeat statement cannot contain another repeat statement.";
               await ReportError(exerciseData);
               return -1;
            }
         }

         // Reaching the end of the range without an END row is reported, and -1 tells
         // ProcessRepeat that the error has already been shown.
         exerciseData.Message = "Invalid REPEAT. Could not find the END statement.";
         await ReportError(exerciseData);
         return -1;
      }

      private async Task ExerciseStartReset() {
         ListViewItem item;
         // Accumulates the heights of rows before iStartIndex, so the scroll puts the start row at
         // the top.
         double offset = 0;

         exerciseListView.SelectedItem = null;
         for(int idx = 0; idx <= iStopIndex; idx++) {
            item = (ListViewItem)exerciseListView.Items[idx];
            if(item is object) {
               if(idx == iStartIndex) {
                  item.IsSelected = true;
                  exerciseData.IntN = iStopIndex;
                  exerciseData.Int0 = iStartIndex;
                  exerciseListViewScrollViewer.ChangeView(null, offset, null);
                  // A repeat range of more than one row is also highlighted with SelectRange. This
                  // runs after the start row is selected and the page range is reset.
                  if(iRepeatStartIndex < iRepeatStopIndex) {
                     uint rangeLength = (uint)(1 + iRepeatStopIndex - iRepeatStartIndex);
                     exerciseListView.SelectRange(new ItemIndexRange(iRepeatStartIndex, rangeLength));
                  }
                  // When the speech recognizer is in use, "Ready." or "Listo." is spoken in the
                  // first checked synthesizer language. After the start row is handled, the method
                  // returns without visiting later rows.
                  if(bUseSpeechRecognizer) {
                     if(xbUseEnglishSpeechSynthesizers.IsChecked.Value) {
                        await Speak("PT", "E", "Ready.");
                     } else if(xbUseSpanishSpeechSynthesizers.IsChecked.Value) {
                        await Speak("PT", "S", "Listo.");
                     }
                  }

                  return;
               } else {
                  offset += item.ActualHeight;
               }
            }
         }
      }

      private async Task<bool> GetStatement(ClassExerciseData exerciseData) {
         /**
		    * Each statement begins with '<' and ends with '>'
		    */
         exerciseData.Statement = "";

         // Here Int0, IntN and IntE are character positions in the edit text, not row indexes.
         // Int0 at or past IntE means the range is used up, and the result is false with an empty
         // statement.
         if(exerciseData.Int0 >= exerciseData.IntE) { return false; }  // eof

         int beg = exerciseEditWindow.Text.IndexOf('<', exerciseData.Int0);
         if(beg < 0) { return false; }

         int end = exerciseEditWindow.Text.IndexOf('>', beg + 1);
         if(end < 0) {
            exerciseData.Message = "The statement is missing the ending character '>'";
            return await ReportError(exerciseData);
         }

         // Example: with text "  <Pause 5> x" and Int0 0, beg is 2, end is 10, and the statement
         // is "<Pause 5>". Substring(1) skips the opening '<', so any other '<' means nesting or a
         // missing '>'.
         exerciseData.Statement = exerciseEditWindow.Text.Substring(beg, end - beg + 1).Trim();
         if(exerciseData.Statement.Substring(1).IndexOf('<') > -1) {
            exerciseData.Message = "The statement contains a nested starting character '<' \nor is missing the statement ending character '>'";
            return await ReportError(exerciseData);
         }

         // Int0 is left at the statement's '<', not past its '>'. IntN marks the '>'.
         exerciseData.Int0 = beg;
         exerciseData.IntN = end;

         return true;
      }

      // Exercise

      private async Task OpenExercise(StorageFile file, bool saveFilePath = true, bool canEdit = true) {
         // Stops and closes any current exercise before loading. With canEdit false the file is
         // still opened, but the edit window text is not replaced. On success it builds the list
         // rows, resets the run, and clears IsModified after a 500 ms delay. It then enables Start
         // and disables Stop, and saves the path under "priorOpenedExercise" when saveFilePath is
         // true. Finally it makes the editor read-only before calling EditExercise.
         if(file == null) { return; }

         try {
            await ExerciseStop();
            await ExerciseClose();

            exerciseWindowStatus.Text = string.Format("Opening: {0}", file.DisplayName);
            await Task.Delay(20);

            if(canEdit) {
               exerciseEditWindow.Text = await exercise.Open(file);
            } else {
               await exercise.Open(file);
            }

            if(exercise.IsOpened) {
               await GetExerciseListViewItems();
               await ExerciseReset();
               await Task.Delay(500);
               exercise.IsModified = false;
               UpdateExerciseCommands();
               ResizeExerciseWindows();

               exerciseWindowStatus.Text = "Loading: " + file.DisplayName;
               await Task.Delay(20);

               appExercisesRestart.IsEnabled = exercise.IsOpened;
               appExercisesStart.IsEnabled = true;
               exercisesStart.IsEnabled = true;
               appExercisesStop.IsEnabled = false;
               exercisesStop.IsEnabled = false;

               appExercisesRestart.Background = brushLightGray;
               appExercisesStart.Background = brushLightGreen;
               appExercisesStop.Background = brushLightGray;

               if(saveFilePath) { Settings.Values["priorOpenedExercise"] = file.Path; }

               exerciseEditWindow.IsReadOnly = true;
               await EditExercise();

               UpdateSequencerStatus();
            } else {
               exerciseWindowStatus.Text = "Open failed: " + file.DisplayName;
               await Task.Delay(10);
            }
         } catch(Exception ex) {
            await ClassMessage.Show("Could not open the exercise", ex.Message);
         }
      }

      private async Task SaveExercise() {
         // Only runs after the user confirms saving a modified exercise. An opened exercise is
         // saved from the edit window text, and a new one goes through ExerciseSaveAs. Save errors
         // are shown and not rethrown.
         if(exercise.IsModified) {
            if(await ClassMessage.ShowYesNo("The exercise has changed", "Do you want to save the changes?")) {
               if(exercise.IsOpened) {
                  exerciseWindowStatus.Text = ("Saving: ") + exercise.Name;
                  try {
                     await exercise.Save(exerciseEditWindow.Text);
                  } catch(Exception ex) {
                     await ClassMessage.Show("Could not save the exercise", ex.Message);
                  }
               } else if(exercise.IsNew) {
                  await ExerciseSaveAs();
               }
            }
         }
      }
   }
}
