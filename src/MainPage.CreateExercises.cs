/*
 * Builds a complete exercise script from the ticked exercise checkboxes and saves it as a new
 * .exercise file that the user picks. For each ticked section it writes heading and instruction
 * tags, puts the block's title in groupName and awaits GetGroupData. The answers that call leaves
 * in the shared groupData (Rounds, Steps, Duration, Counts) drive loops that write the numbered
 * step lines. The local AddCustomExercise does the same for user-defined exercises, first awaiting
 * GetCustomExercise for their wording. If any of these calls returns false, the whole method
 * returns and nothing is saved; otherwise the text goes into the edit window, is saved, and the
 * file is reopened with the sequencer switched off.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI.Xaml.Controls;

namespace PhysicalTherapyExercises
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Save a new custom exercise file
        /// </summary>
        private async Task CreateExercises()
        {
            // Both popups are hidden before any work starts, so neither is still showing while the
            // per-section GetGroupData and GetCustomExercise calls below are awaited.
            popupGroupData.IsOpen = false;
            popupCreateExercises.IsOpen = false;

            // ExerciseClose and UseCustomExercises are awaited in this order before any text is
            // built. Every early return below comes after them, so their effects remain even when
            // the user later cancels a form and no file is written.
            await ExerciseClose();

            await UseCustomExercises();

            // results collects the whole script as one string with CR-LF line ends. The local
            // AddCustomExercise captures and appends to this same variable. The string is written
            // out only after every ticked section has been built; a cancelled form discards it.
            string results = "";
            // The title tag is always the first line, and the blank line after it separates it
            // from the first section.
            results += "<Title: Physical Therapy Exercises>\r\n";
            results += "\r\n";

            // Each section runs only if at least one of its boxes is ticked; an unticked box
            // leaves its block out of the file entirely. Blocks are written in the fixed order of
            // the checks below, not in the order the user ticked them.
            try
            {
                //
                // Balance Exercises
                //
                if (xbGroupB1.IsChecked == true
                    || xbGroupB2.IsChecked == true
                    || xbGroupB3.IsChecked == true
                    || xbGroupB4.IsChecked == true
                    || xbGroupB5.IsChecked == true
                    || xbGroupB6.IsChecked == true
                    || xbGroupB7.IsChecked == true)
                {
                    // The balance group heading and the support instruction are written once for
                    // the whole section, ahead of whichever balance blocks follow.
                    results += "\r\n";
                    results += "<PT.E; [G] Balance Exercises>\r\n";
                    results += "<PT.E; [I] To prevent falling, stand near and use a support or an assistant.>\r\n";

                    //
                    // The single leg balance exercise
                    //
                    if (xbGroupB1.IsChecked == true)
                    {
                        results += "\r\n";
                        // Each block opens with a [G] heading line, followed by [I] instruction
                        // lines; the per-round step lines are added only after GetGroupData
                        // succeeds.
                        results += "<PT.E; [G] Left and Right Single Leg Balance Exercise>\r\n";
                        results += "<PT.E; The single leg balance exercise.>\r\n";
                        results += "<PT.E; [I] Standing straight, balance on one leg at a time.>\r\n";
                        results += "<PT.E; [I] For an advanced exercise, while balanced, gently swing the suspended leg.>\r\n";
                        results += "<PT.E; [I] Alternatively, while balanced, turn your head back and forth and look at different things.>\r\n";
                        results += "<PT.E; [I] For an even more advanced exercise, balance with your eyes closed.>\r\n";
                        // groupName.Text is set to the block's title immediately before
                        // GetGroupData in every block, so groupName always names the block
                        // currently being built.
                        groupName.Text = "Single Leg Balance Exercise";
                        // This block and the in-line block call GetGroupData with no arguments and
                        // read only Rounds and Duration. A false result returns from
                        // CreateExercises at once: the text built so far is dropped and no file is
                        // picked or saved.
                        if (await GetGroupData())
                        {
                            // round runs from 1 to Rounds inclusive, so Rounds = 3 gives three
                            // right-then-left pairs. Rounds of zero or less skips the loop,
                            // leaving only the heading and instructions for this block.
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                // The Round heading is written only when there is more than one
                                // round; with Rounds = 1 the block carries no round numbering at
                                // all.
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                results += "<PT.E; Right leg balance:>\r\n";
                                results += "<PT.E; [SayStartNow]>\r\n";
                                // Duration becomes the argument of a Count.E tag, written once per
                                // leg. With Rounds = 2 and Duration = 30 the block holds four
                                // Count.E 30 lines, right and left alternating.
                                results += $"<Count.E {groupData.Duration}>\r\n";
                                results += "\r\n";
                                results += "<PT.E; Left leg balance:>\r\n";
                                results += "<PT.E; [SayStartNow]>\r\n";
                                results += $"<Count.E {groupData.Duration}>\r\n";
                            }

                            // A trailing blank line after the rounds keeps this block apart from
                            // the next one.
                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // The both feet in-line heal-to-toe balance exercise
                    //
                    if (xbGroupB2.IsChecked == true)
                    {
                        results += "\r\n";
                        // The Pause 2 tag comes after the blank line and before the heading,
                        // giving a gap between this block and whatever precedes it.
                        results += "<Pause 2>\r\n";
                        results += "<PT.E; [G] Both Feet In-line Heal-to-Toe Balance Exercise>\r\n";
                        results += "<PT.E; [I] Standing straight, feet in-line, heal-to-toe, balance on both legs.>\r\n";
                        results += "<PT.E; [I] For an advanced exercise, while balanced, turn your head back and forth and look at different things.>\r\n";
                        groupName.Text = "Both Feet In-line Heal-to-Toe Balance Exercise";
                        if (await GetGroupData())
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                // Within each round the right foot goes behind first, then a
                                // Switch line, then the left foot, each with its own Count.E of
                                // the same Duration.
                                results += "<PT.E; Right foot behind the left foot.>\r\n";
                                results += "<PT.E; [SayStartNow]>\r\n";
                                results += $"<Count.E {groupData.Duration}>\r\n";
                                results += "\r\n";
                                results += "<PT.E; Switch>\r\n";
                                results += "<PT.E; Left foot behind the right foot.>\r\n";
                                results += "<PT.E; [SayStartNow]>\r\n";
                                results += $"<Count.E {groupData.Duration}>\r\n";
                            }

                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // The stand, turn-around, and sit down balance exercise
                    // 
                    if (xbGroupB3.IsChecked == true)
                    {
                        // From here on, most blocks start directly with a Pause tag rather than a
                        // blank line; the preceding block's closing blank line, when present,
                        // provides the separation.
                        results += "<Pause 2>\r\n";
                        results += "<PT.E; [G] The Stand, Turn-around, and Sit Down, Balance Exercise>\r\n";
                        results += "<PT.E; [I] Using a chair and from a sitting position, stand up straight, slowly turn completely around, and sit down.>\r\n";
                        // The roughly ten seconds named here match the Pause 10 written after each
                        // turn-around line below.
                        results += "<PT.E; [I] You will have about 10 seconds to complete each turn-around.>\r\n";
                        results += "\r\n";
                        // The sit-down line is written once before GetGroupData and before all
                        // rounds, not at the start of each round.
                        results += "<PT.E; To start, sit down now.>\r\n";
                        groupName.Text = "The Stand, Turn-around, and Sit Down, Balance Exercise";
                        // This flag set, (true, true, false, false), is used by every block that
                        // reads Rounds and Steps but not Counts. The third flag is true in exactly
                        // those blocks whose lines interpolate groupData.Counts.
                        if (await GetGroupData(true, true, false, false))
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}>\r\n";
                                // Each round does all left turn-arounds first, then all right
                                // ones, each half opened by its own SayStart line.
                                results += "<PT.E; Left turn.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                // step runs 1 to Steps inclusive, writing one turn-around line
                                // plus one Pause 10 per step. Steps = 3 gives three left and three
                                // right turn-arounds per round, six Pause 10 tags in total.
                                for (int step = 1; step < groupData.Steps + 1; step++)
                                {
                                    results += "<PT.E; Stand, turn-around to the left, and sit down.>\r\n";
                                    results += "<Pause 10>\r\n";
                                }

                                results += "\r\n";
                                results += "<PT.E; Right turn.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < groupData.Steps + 1; step++)
                                {
                                    results += "<PT.E; Stand, turn-around to the right, and sit down.>\r\n";
                                    results += "<Pause 10>\r\n";
                                }
                            }

                            // The Stand and stop line is written once after all rounds, not per
                            // round, so it appears even when Rounds is zero.
                            results += "<PT.E; Stand and stop.>\r\n";
                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // The march in-place balance exercises
                    //
                    if (xbGroupB4.IsChecked == true)
                    {
                        results += "<Pause 2>\r\n";
                        results += "<PT.E; [G] The March In-place Balance Exercises>\r\n";
                        // The instruction is written before GetGroupData; the March line, by
                        // contrast, is repeated at the start of every round inside the loop.
                        results += "<PT.E; [I] Stand straight on one leg and raise the other leg to hip level, hold, and down.>\r\n";
                        groupName.Text = "The March In-place Balance Exercises";
                        if (await GetGroupData(true, true, false, false))
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                // This March line is inside the round loop, so with Rounds = 2 it
                                // appears twice; the advanced marching block below writes its
                                // equivalent once before all rounds.
                                results += "<PT.E; March the left-right cycles.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                // Numbering rule shared by the counted loops: every step but the
                                // last is written as "n, ..." and the last as "and n, ...", here
                                // ending with "and stop." With Steps = 3 this gives "1, ...", "2,
                                // ...", then "and 3, ..."; with Steps = 1 the only line is "and 1,
                                // ...".
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    // step < Steps selects the ordinary form; the else branch is
                                    // reached only on the final pass, where step equals Steps.
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Left leg up, hold, and down. Right leg up, hold, and down.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Left leg up, hold, and down. Right leg up, hold, and down, and stop.>\r\n";
                                }
                            }

                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // The leg-raise and arm-raise balance and coordination exercise
                    //
                    if (xbGroupB5.IsChecked == true)
                    {
                        // This block reads groupData.Counts in its step lines, which is why its
                        // GetGroupData call sets the third flag.
                        results += "<Pause 2>\r\n";
                        results += "<PT.E; [G] The Leg-raise and Arm-raise Balance and Coordination Exercise>\r\n";
                        results += "<PT.E; [I] Stand straight on one leg, raise the other leg to hip level, hold for count, and down.>\r\n";
                        results += "<PT.E; [I] At the same time, opposite the raised leg, raise the arm above the head.>\r\n";
                        results += "<PT.E; [I] Repeat with left-side near support and then with right-side near support and hold as needed.>\r\n";
                        groupName.Text = "The Leg-raise and Arm-raise Balance and Coordination Exercise";
                        // A false result ends CreateExercises just as in the other blocks, even
                        // when earlier blocks have already been built.
                        if (await GetGroupData(true, true, true, false))
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                // Each round covers the left-side-near-support pass, then a turn,
                                // then the right-side pass, each with its own full Steps loop.
                                results += "<PT.E; Left-side near support.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    // Counts is interpolated directly after the word "hold" with
                                    // no space or separator in the format string, so whatever text
                                    // Counts formats to is joined onto that word.
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Left leg up, hold{groupData.Counts}, and down.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Left leg up, hold{groupData.Counts}, and down, and stop.>\r\n";
                                }

                                results += "\r\n";
                                // This Turn around line sits between the two passes, switching
                                // from the left-side pass to the right-side pass.
                                results += "<PT.E; Turn around.>\r\n";
                                results += "<PT.E; Right-side near the support.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Right leg up, hold{groupData.Counts}, and down.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Right leg up, hold{groupData.Counts}, and down, and stop.>\r\n";
                                }
                                // A second Turn around closes every round, so the next round again
                                // begins with the left side near the support.
                                results += "<PT.E; Turn around.>\r\n";
                                results += "\r\n";
                            }
                        }
                        else
                            return;
                    }

                    //
                    // The advanced marching in-place balance and
                    //     coordination exercise              
                    // 
                    if (xbGroupB6.IsChecked == true)
                    {
                        // Unlike the plain march block, the "March the left-right cycles" line
                        // here is written once, before GetGroupData and before all rounds.
                        results += "<Pause 2>\r\n";
                        results += "<PT.E; [G] The Advanced Marching In-place Balance and Coordination Exercise>\r\n";
                        results += "<PT.E; [I] Stand straight on one leg and raise the other leg to hip level, hold, and down.>\r\n";
                        results += "<PT.E; [I] At the same time, opposite the raised leg, raise the arm above the head.>\r\n";
                        results += "\r\n";
                        results += "<PT.E; March the left-right cycles.>\r\n";
                        groupName.Text = "The Advanced Marching In-place Balance and Coordination Exercise";
                        if (await GetGroupData(true, true, false, false))
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                // Each round opens with a SayStart line and then the numbered
                                // left-right cycles, using the same numbering rule as the plain
                                // march block.
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Left leg up, hold, and down. Right leg up, hold, and down.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Left leg up, hold, and down. Right leg up, hold, and down, and stop.>\r\n";
                                }
                            }

                            // Only a blank line follows the rounds; the "and stop" wording on the
                            // last step marks the end of each round.
                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // A custom balance exercise
                    //
                    if (xbGroupB7.IsChecked == true && !await AddCustomExercise("Create a custom balance exercise"))
                        return;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the balance section is rethrown as a new Exception whose message
                // starts with CreateExercises[1] followed by the original message. Only that
                // message text is carried forward; the original exception object is not attached.
                throw new Exception($"CreateExercises[1]:\r\n{ex.Message}");
            }

            // The strengthening section has its own try block, so failures raised here carry the
            // CreateExercises[2] prefix instead.
            try
            {
                //
                // Strengthening Exercises
                //

                if (xbGroupS7.IsChecked == true
                    || xbGroupS8.IsChecked == true
                    || xbGroupS9.IsChecked == true
                    || xbGroupS10.IsChecked == true
                    || xbGroupS11.IsChecked == true
                    || xbGroupS12.IsChecked == true
                    || xbGroupS13.IsChecked == true
                    || xbGroupS14.IsChecked == true
                    || xbGroupS15.IsChecked == true
                    || xbGroupS16.IsChecked == true)
                {
                    // The group heading and general instructions are written once, only when at
                    // least one of the ten strengthening boxes is ticked.
                    results += "<Pause 2>\r\n";
                    results += "<PT.E; [G] Muscle strengthening Exercises>\r\n";
                    results += "<PT.E; Muscle strengthening exercises.>\r\n";
                    results += "<PT.E; [I] Stand next to a support and hold as needed.>\r\n";
                    results += "<PT.E; [I] For each exercise, use slow and smooth movements.>\r\n";
                    results += "\r\n";

                    //
                    // The heal-lift and toe-lift leg exercises, first time
                    //
                    if (xbGroupS7.IsChecked == true)
                    {
                        // Blocks S7 and S9 write the same heading and the same heels-then-toes
                        // loops, so the routine can include this exercise both early and late in
                        // the strengthening section. Only this first copy adds the extra Pause 1
                        // after its instructions.
                        results += "<Pause 1>\r\n";
                        results += "<PT.E; [G] The Heal-lift and Toe-lift Exercises>\r\n";
                        results += "<PT.E; [I] Standing straight, lift both heals high, hold position, lower heals, and repeat..>\r\n";
                        results += "<PT.E; [I] Then lift all toes and hold while standing on both heals and repeat.>\r\n";
                        results += "<Pause 1>\r\n";
                        groupName.Text = "The Heal-lift and Toe-lift Exercises";
                        if (await GetGroupData(true, true, false, false))
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                // Each round runs a full Steps loop for heels, then another for
                                // toes, both opened by a SayStart line.
                                results += "<PT.E; Both legs, heals exercise.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    // In the heel and toe loops the last step gets the "and"
                                    // prefix but no closing stop phrase.
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Raise heals, hold them, and lower.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Raise heals, hold them, and lower.>\r\n";
                                }

                                results += "\r\n";
                                results += "<PT.E; Both legs, toes exercise.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Raise toes, hold them, and lower.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Raise toes, hold them, and lower.>\r\n";
                                }
                            }

                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // The one-leg heal-lift and toe-lift exercises
                    //
                    if (xbGroupS8.IsChecked == true)
                    {
                        // The one-leg block uses one Steps value for all four of its sub-blocks.
                        results += "<Pause 1>\r\n";
                        results += "<PT.E; [G] The One-leg Heal-lift and Toe-lift Exercises>\r\n";
                        results += "<PT.E; [I] Standing straight on one left leg, lift heal high, hold position, lower heal, and repeat.>\r\n";
                        results += "<PT.E; [I] Then lift all toes and hold while standing on the heal and repeat.>\r\n";
                        groupName.Text = "The One-leg Heal-lift and Toe-lift Exercises";
                        if (await GetGroupData(true, true, false, false))
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                // Each round writes four sub-blocks in fixed order: left heel,
                                // left toes, right heel, right toes, each with its own Steps loop.
                                // Rounds = 2 and Steps = 5 therefore gives 40 numbered lines.
                                results += "<PT.E; Left leg, heal exercise.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Raise heal, hold it, and lower.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Raise heal, hold it, and lower.>\r\n";
                                }

                                results += "\r\n";
                                results += "<PT.E; Left leg, toes exercise.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Raise toes, hold them, and lower.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Raise toes, hold them, and lower.>\r\n";
                                }

                                results += "\r\n";
                                // The right leg repeats the same heel-then-toes pattern only after
                                // both left-leg loops have finished.
                                results += "<PT.E; Right leg, heal exercise.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Raise heal, hold it, and lower.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Raise heal, hold it, and lower.>\r\n";
                                }

                                results += "\r\n";
                                results += "<PT.E; Right leg, toes exercise.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Raise toes, hold them, and lower.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Raise toes, hold them, and lower.>\r\n";
                                }
                            }

                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // The heal-lift and toe-lift leg exercises, second time
                    //
                    if (xbGroupS9.IsChecked == true)
                    {
                        // This second heel-and-toe block matches the S7 block line for line,
                        // except that it has no Pause 1 after its instructions.
                        results += "<Pause 1>\r\n";
                        results += "<PT.E; [G] The Heal-lift and Toe-lift Exercises>\r\n";
                        results += "<PT.E; [I] Standing straight, lift both heals high, hold position, lower heals, and repeat.>\r\n";
                        results += "<PT.E; [I] Then lift all toes and hold while standing on both heals and repeat.>\r\n";
                        groupName.Text = "The Heal-lift and Toe-lift Exercises";
                        if (await GetGroupData(true, true, false, false))
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                results += "<PT.E; Both legs, heals exercise.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Raise heals, hold them, and lower.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Raise heals, hold them, and lower.>\r\n";
                                }

                                results += "\r\n";
                                results += "<PT.E; Both legs, toes exercise.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Raise toes, hold them, and lower.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Raise toes, hold them, and lower.>\r\n";
                                }
                            }

                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // The hip muscle Strengthening
                    //
                    if (xbGroupS10.IsChecked == true)
                    {
                        // The hip, buttocks and hamstring blocks share one shape: a left-side
                        // loop, a Switch line, then a right-side loop, each step holding for
                        // Counts.
                        results += "<Pause 2>\r\n";
                        results += "<PT.E; [G] The Hip Muscle Strengthening Exercises>\r\n";
                        results += "<PT.E; [I] Standing straight and keeping the foot pointing straight, extend the leg to the side, hold position for a three count, and return.>\r\n";
                        results += "<PT.E; [I] For an advanced version, add leg ankle weights.>\r\n";
                        // The "ten times" in this spoken instruction is fixed text; the number of
                        // step lines actually written comes from Steps.
                        results += "<PT.E; [I] Repeat ten times for each leg.>\r\n";
                        groupName.Text = "The Hip Muscle Strengthening Exercises";
                        // The third flag is set because the step lines below interpolate
                        // groupData.Counts.
                        if (await GetGroupData(true, true, true, false))
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                // Left side first within every round; the right side follows after
                                // the Switch line.
                                results += "<PT.E; Left hip, leg exercise>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                            
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Left, extend, hold{groupData.Counts}, and return.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Left, extend, hold{groupData.Counts}, and return, and stop.>\r\n";
                                }

                                results += "\r\n";
                                // Switch separates the left-leg and right-leg loops inside the
                                // same round.
                                results += "<PT.E; Switch>\r\n";
                                results += "<PT.E; Right hip, leg exercise>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Right, extend, hold{groupData.Counts}, and return.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Right, extend, hold{groupData.Counts}, and return, and Stop.>\r\n";
                                }
                            }

                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // The buttocks muscle strengthening
                    //
                    if (xbGroupS11.IsChecked == true)
                    {
                        results += "<Pause 2>\r\n";
                        results += "<PT.E; [G] The Buttocks Muscle Strengthening Exercises>\r\n";
                        results += "<PT.E; [I] Standing straight, extend the straight leg back, hold position for a three count, and return.>\r\n";
                        results += "<PT.E; [I] For an advanced version, add leg ankle weights.>\r\n";
                        results += "<PT.E; [I] Repeat ten times for each leg.>\r\n";
                        groupName.Text = "The Buttocks Muscle Strengthening Exercises";
                        // Same flags as the hip block, since these step lines also read Counts.
                        if (await GetGroupData(true, true, true, false))
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                // The step wording changes to "back" for this exercise; numbering
                                // and the last-step "and ... and stop" form are unchanged.
                                results += "<PT.E; Left buttocks, leg exercise.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Left, back, hold{groupData.Counts}, and return.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Left, back, hold{groupData.Counts}, and return, and stop.>\r\n";
                                }

                                results += "\r\n";
                                results += "<PT.E; Switch>\r\n";
                                results += "<PT.E; Right buttocks, leg exercise.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Right, back, hold{groupData.Counts}, and return.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Right, back, hold{groupData.Counts}, and return, and Stop.>\r\n";
                                }
                            }

                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // The hamstring muscle strengthening
                    //
                    if (xbGroupS12.IsChecked == true)
                    {
                        results += "<Pause 2>\r\n";
                        results += "<PT.E; [G] The Upper-back of Leg (hamstring) Muscle Strengthening Exercise>\r\n";
                        results += "<PT.E; [I] Standing straight, bend the leg slowly back and up, hold position for a three count, and return.>\r\n";
                        results += "<PT.E; [I] For an advanced version, add leg ankle weights.>\r\n";
                        results += "<PT.E; [I] Repeat ten times for each leg.>\r\n";
                        groupName.Text = "The Upper-back of Leg (hamstring) Muscle Strengthening Exercise";
                        // Flags and loop structure match the hip and buttocks blocks; only the
                        // wording of the lines differs.
                        if (await GetGroupData(true, true, true, false))
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                // The left-leg bend loop runs before the right leg in every round.
                                results += "<PT.E; Left leg bend exercise.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Left, bend, hold{groupData.Counts}, and return.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Left, bend, hold{groupData.Counts}, and return, and stop.>\r\n";
                                }

                                results += "\r\n";
                                results += "<PT.E; Switch>\r\n";
                                results += "<PT.E; Right leg bend exercise.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Right, bend, hold{groupData.Counts}, and return.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Right, bend, hold{groupData.Counts}, and return, and Stop.>\r\n";
                                }
                            }

                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // The sitting squats, first muscle strengthening
                    //
                    if (xbGroupS13.IsChecked == true)
                    {
                        // This squat block has a single Steps loop per round, with no left or
                        // right side.
                        results += "<Pause 2>\r\n";
                        results += "<PT.E; [G] The Sitting Squats Muscle Strengthening Warm-up Exercise>\r\n";
                        results += "<PT.E; [I] Stand on both legs, bend the legs and slightly lower body as if sitting, hold position for a two count, and stand.>\r\n";
                        groupName.Text = "The Sitting Squats Muscle Strengthening Warm-up Exercise";
                        if (await GetGroupData(true, true, true, false))
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                // The "ten times" in this line is fixed text; the number of squat
                                // lines comes from Steps.
                                results += "<PT.E; Repeat the sitting squats ten times.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Squat, hold{groupData.Counts}, and stand.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Squat, hold{groupData.Counts}, and stand, and Stop.>\r\n";
                                }

                            }

                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // Single Leg Squats
                    //
                    if (xbGroupS14.IsChecked == true)
                    {
                        // This block names the right leg first in each round, then the left after
                        // a Switch line.
                        results += "<Pause 2>\r\n";
                        results += "<PT.E; [G] The Single Leg Squats Muscle Strengthening Exercises>\r\n";
                        results += "<PT.E; [I] Stand on one leg, bend the leg and slightly lower body as if sitting, hold position for count, and stand.>\r\n";
                        results += "<PT.E; [I] Repeat ten times for the left leg and tens time for the right leg.>\r\n";
                        // The three repetitions named here are fixed text; the sequence is
                        // actually repeated once per round, Rounds times.
                        results += "<PT.E; [I] Repeat each left-leg and right-leg sequence three times.>\r\n";
                        results += "<Pause 1>\r\n";
                        groupName.Text = "The Single Leg Squats Muscle Strengthening Exercises";
                        if (await GetGroupData(true, true, true, false))
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                results += "<PT.E; The right leg squat.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                // The last squat of each leg gets the "and n" prefix but, unlike
                                // the two-leg squat blocks, no "and Stop" ending.
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Squat, hold{groupData.Counts}, and stand.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Squat, hold{groupData.Counts}, and stand.>\r\n";
                                }

                                results += "\r\n";
                                results += "<PT.E; Switch>\r\n";
                                results += "<PT.E; The left leg squat.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Squat, hold{groupData.Counts}, and stand.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Squat, hold{groupData.Counts}, and stand.>\r\n";
                                }
                            }

                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // The sitting squats, second muscle strengthening
                    //
                    if (xbGroupS15.IsChecked == true)
                    {
                        // This second two-leg squat block is built like the S13 block but uses its
                        // own heading and a round line that gives no count.
                        results += "<Pause 2>\r\n";
                        results += "<PT.E; [G] The Sitting Squats Muscle Strengthening Equalization Exercise>\r\n";
                        results += "<PT.E; [I] Stand on both legs, bend the legs and slightly lower body as if sitting, hold position for a two count, and stand.>\r\n";
                        groupName.Text = "The Sitting Squats Muscle Strengthening Equalization Exercise";
                        // Counts is read in the step lines, so the third flag is set.
                        if (await GetGroupData(true, true, true, false))
                        {
                            for (int round = 1; round < groupData.Rounds + 1; round++)
                            {
                                results += "\r\n";
                                if (groupData.Rounds > 1)
                                    results += $"<PT.E; [G] Round {round}.>\r\n";
                                results += "<PT.E; Repeat the sitting squats.>\r\n";
                                results += "<PT.E; [SayStart]>\r\n";
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    if (step < groupData.Steps)
                                        results += $"<PT.E; {step}, Squat, hold{groupData.Counts}, and stand.>\r\n";
                                    else
                                        results += $"<PT.E; and {step}, Squat, hold{groupData.Counts}, and stand, and Stop.>\r\n";
                                }

                            }

                            results += "\r\n";
                        }
                        else
                            return;
                    }

                    //
                    // A custom strength exercise
                    //
                    if (xbGroupS16.IsChecked == true)
                    {
                        // A false result from the custom form ends CreateExercises, discarding
                        // both sections' text.
                        if (!await AddCustomExercise("Create a custom strength exercise"))
                            return;
                    }
                }

                // "The end." is appended whenever this point is reached, even if no strengthening
                // box is ticked. With nothing ticked in either section, the saved file holds only
                // the title and this line.
                results += "\r\n";
                results += "<PT.E; The end.>\r\n";
            }
            catch (Exception ex)
            {
                // Rethrows with the CreateExercises[2] prefix and the original message, keeping
                // only the message text.
                throw new Exception($"CreateExercises[2]:\r\n{ex.Message}");
            }

            // 
            // Create a save file picker
            //
            var savePicker = new FileSavePicker
            {
                SuggestedStartLocation = PickerLocationId.Desktop,
                CommitButtonText = "Save the custom exercise file",
                SuggestedFileName = "c## my exercises",
            };

            // Dropdown of file types the user can save the file as
            savePicker.FileTypeChoices.Add(
                "Exercises", new List<string>() { ".exercise" });

            // Retrieve the selected file.
            StorageFile file;
            // PickSaveFileAsync shows the save dialog for the .exercise file type offered above.
            try
            {
                // A null file means the dialog was closed without a choice; the null check below
                // then skips saving and the built text is dropped.
                file = await savePicker.PickSaveFileAsync();
            }
            catch (Exception ex)
            {
                // A failure to show the picker is reported to the user and the method returns
                // without saving.
                await ClassMessage.Show("Could not pick the save file",
                    $"ExerciseSaveAs: {ex.Message}");
                return;
            }

            // Nothing is saved and no message is shown when the user cancels the picker.
            if (file != null)
            {
                try
                {

                    // The text is placed in the edit window first and then read back from it for
                    // SaveAs, so the window shows exactly what was built.
                    exerciseEditWindow.Text = results;

                    // The saved content is the window text with leading and trailing whitespace
                    // trimmed; otherwise it equals results.
                    await exercise.SaveAs(file, exerciseEditWindow.Text.Trim());
                    try
                    {
                        // The new file is opened right after saving; the sequencer setting is
                        // cleared only if this call succeeds.
                        await OpenExercise(file);

                        // The chained assignment sets the checkbox's IsChecked to false and stores
                        // that same value under exerciseSequencerEnabled in Settings.Values, so
                        // the stored setting and the checkbox agree.
                        Settings.Values["exerciseSequencerEnabled"]
                            = exerciseSequencerEnabled.IsChecked = false;
                    }
                    catch (Exception ex)
                    {
                        // A failure here is reported separately from a save failure; by this point
                        // the file has already been written.
                        await ClassMessage.Show("Could not open the custom exercise",
                            $"{file.Path}\r\n{ex.Message}");
                    }

                    // Returns after a save whether or not opening succeeded, so the save-failure
                    // message below is reached only when something before OpenExercise throws.
                    return;
                }
                catch (Exception ex)
                {
                    // After this message the method ends; the built text stays in the edit window
                    // because it was assigned before SaveAs ran.
                    await ClassMessage.Show("Could not save the exercise [SaveAs]",
                        $"Exercise: {file.DisplayName}\r\n{ex.Message}");
                }
            }

            // A custom exercise: its form, its group data and its statements
            async Task<bool> AddCustomExercise(string heading)
            {
                // GetCustomExercise, given the heading, comes first; the block then reads Title,
                // Name, Instructions and StartInstructions from groupData. A false result makes
                // this function return false, and its caller then returns from CreateExercises.
                if (await GetCustomExercise(heading))
                {
                    results += "<Pause 2>\r\n";
                    // The custom title becomes the [G] heading and the custom name the spoken line
                    // after it, matching the shape of the built-in blocks.
                    results += $"<PT.E; [G] {groupData.Title}>\r\n";
                    results += $"<PT.E; {groupData.Name}>\r\n";
                    // Each instruction is written as its own [I] line, in list order.
                    foreach (var i in groupData.Instructions)
                        results += $"<PT.E; [I] {i}>\r\n";
                    results += "\r\n";
                    // StartInstructions, along with their trailing blank line, are written only
                    // when the list is non-empty.
                    if (groupData.StartInstructions.Count > 0)
                    {
                        foreach (var i in groupData.StartInstructions)
                            results += $"<PT.E; {i}>\r\n";
                        results += "\r\n";
                    }

                    // groupName takes the user's own title, matching the pattern used before
                    // GetGroupData in the built-in blocks.
                    groupName.Text = groupData.Title;

                    // groupData.Exercises is read after this call returns, so the exercise lines
                    // depend on that member still holding the custom list at that point.
                    if (await GetGroupData(true, true, false, false))
                    {
                        for (int round = 1; round < groupData.Rounds + 1; round++)
                        {
                            results += "\r\n";
                            // The round heading is written only when Rounds is greater than one,
                            // as in the built-in blocks.
                            if (groupData.Rounds > 1)
                                results += $"<PT.E; [G] Round {round}>\r\n";

                            // With Steps = 1, each exercise line is written once per round with no
                            // number. Otherwise every step repeats the full Exercises list
                            // numbered by step, so Steps = 2 with exercises A and B gives "1, A",
                            // "1, B", "2, A", "2, B". No "and" is added on the last step.
                            if (groupData.Steps == 1)
                            {
                                // Inside this loop, the loop variable exercise hides the class
                                // member of the same name that is used for SaveAs.
                                foreach (var exercise in groupData.Exercises)
                                {
                                    // A line containing "<" is written as it stands, so a user can
                                    // place a ready-made tag such as a Pause line in the list; any
                                    // other line is wrapped in a PT.E tag.
                                    if (exercise.Contains("<"))
                                        results += $"{exercise}\r\n";
                                    else
                                        results += $"<PT.E; {exercise}>\r\n";
                                }
                            }
                            else
                            {
                                // Tag lines containing "<" are repeated on every step as well,
                                // unnumbered, in their place in the list.
                                for (int step = 1; step < (groupData.Steps + 1); step++)
                                {
                                    foreach (var exercise in groupData.Exercises)
                                    {
                                        if (exercise.Contains("<"))
                                            results += $"{exercise}\r\n";
                                        else
                                            results += $"<PT.E; {step}, {exercise}>\r\n";
                                    }
                                }
                            }
                        }
                    }
                    else
                        return false;

                    // A single Stop line follows all rounds; it is written even when Rounds is
                    // zero.
                    results += "<PT.E; Stop.>\r\n";
                    results += "\r\n";
                }
                else
                    return false;
                // true tells the caller the custom block was added and building can continue.
                return true;
            }
        } // CreateExercises
    }

}
