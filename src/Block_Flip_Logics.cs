/*
 * Flips blocks between a paired suffix, such as Door_R becoming Door_L, by renaming through a
 * regex and swapping in the renamed block from a library folder. The pattern, the two values and
 * the library folder all live in user settings. Each property setter saves at once, so keyword
 * edits made during selection persist and are read by later steps. Init fills blank settings with
 * defaults before a run. FlipBlocks passes each selected id through TestBlock, then StringFlip,
 * then Helper.ReplaceBlock, and prints failures ahead of successes.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.EditorInput;
using File_Functions;
using Autodesk.AutoCAD.ApplicationServices;
using Block_Functions;
using Autodesk.AutoCAD.Geometry;
using Xrecord_Functions;
using Entity_Functions;
using System.IO;

namespace Block_Flip
{
    using User_Functions = User_Functions.User_Handler;
    internal static class Block_Flip_Logics
    {
        /// <summary>
        /// The lookbehind keeps the underscore out of the match, so for "Door_R" the match value is
        /// just "R". The $ anchor limits it to the end of the name, so "R_Door" does not match.
        /// </summary>
        internal static string DefaultPattern = "(?<=_)(R|L)$";

        /// <summary>
        /// Writes defaults only into settings that are blank. Each assignment goes through a
        /// property setter and therefore saves settings. Call it before PrintParameters and
        /// selection so both see filled values.
        /// </summary>
        internal static void Init()
        {
            string pattern = Properties.Settings.Default.CaptureRegex;
            string v1 = Properties.Settings.Default.Value1;
            string v2 = Properties.Settings.Default.Value2;
            string dir = Properties.Settings.Default.FlipBlockPath;

            if (pattern == null || string.IsNullOrWhiteSpace(pattern))
            {
                CapturePattern = DefaultPattern;
            }

            // If either value is blank, both are reset together, so a lone saved value is never
            // paired with a default. With Value1 "A" and Value2 blank, the pair becomes "L" and
            // "R".
            if (v1 == null || string.IsNullOrWhiteSpace(v1))
            {
                Value1 = "L";
                Value2 = "R";
            }
            else if (v2 == null || string.IsNullOrWhiteSpace(v2))
            {
                Value1 = "L";
                Value2 = "R";
            }

            // A saved folder that no longer exists on disk is also replaced, not only an empty
            // one.
            if (dir == null || string.IsNullOrWhiteSpace(dir) || !Directory.Exists(dir))
            {
                FlipBlockPath = "P:\\Acad-Data\\Airport_Symbols\\Standard\\CrisBag\\Block library\\CB6-3\\CrisBagModule";
            }

        }
        #region Properties
        /// <summary>
        /// Reads and writes the user setting directly with no cached copy; the setter saves on
        /// every assignment.
        /// </summary>
        internal static string Value1 {
            get { return Properties.Settings.Default.Value1; }
            set
            {
                Properties.Settings.Default.Value1 = value;
                Properties.Settings.Default.Save();
            }
        }


        /// <summary>
        /// Same persistence as Value1; StringFlip turns a match of Value2 back into Value1.
        /// </summary>
        internal static string Value2
        {
            get { return Properties.Settings.Default.Value2; }
            set
            {
                Properties.Settings.Default.Value2 = value;
                Properties.Settings.Default.Save();
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Each id is handled on its own, so one failure does not stop the rest. An id that fails
        /// the pattern test or the flip is reported and skipped before any drawing change.
        /// </summary>
        internal static void FlipBlocks(ObjectId[] ids)
        {
            var summary = new StringBuilder();
            var skip = new StringBuilder();
            foreach (var id in ids)
            {
                string originalBlock = TestBlock(id, out string message);
                if (string.IsNullOrWhiteSpace(originalBlock))
                {
                    skip.AppendLine(string.Format("Fails : {0}", message));
                    continue;
                }
                if (!StringFlip(originalBlock, out string newBlock, out message))
                {
                    skip.AppendLine(string.Format("Fails : {0}", message));
                    continue;
                }

                // Reached only when a new name was produced. ReplaceBlock loads newBlock from
                // FlipBlockPath and erases the original reference only when placement succeeds.
                bool is_successful = Helper.ReplaceBlock(id, newBlock, FlipBlockPath);
                if (is_successful)
                {
                    summary.AppendLine(string.Format("Success : {0} is Fliped to {1}", originalBlock, newBlock));
                }
                else
                {
                    skip.AppendLine(string.Format("Fails : {0} is Failed to flip ", originalBlock));
                }

            }
            // Failures print before successes, and each group keeps selection order.
            User_Functions.WriteLine("\nFlip Summary : \n");
            User_Functions.WriteLine(skip.ToString());
            User_Functions.WriteLine(summary.ToString());
        }

        #endregion


        /// <summary>
        /// Returns the block name when it is non-blank and matches CapturePattern. Otherwise it
        /// returns null with a reason in message, which FlipBlocks treats as a skip.
        /// </summary>
        internal static string TestBlock(ObjectId id, out string message)
        {
            message = "";
            string blockName = Block_Handler.GetBlockName(id, checkdynamicBlock: true);
            if (string.IsNullOrWhiteSpace(blockName))
            {
                message = "block does not have valid name";
                return null;
            }
            if (!Regex.IsMatch(blockName, CapturePattern))
            {
                message = string.Format("{0} does not match pattern '{1}' ", blockName, CapturePattern);
                return null;
            }
            return blockName;
        }

        #region UI
        /// <summary>
        /// Read on every use, so a pattern changed through the Pattern keyword applies to blocks
        /// tested afterwards.
        /// </summary>
        internal static string CapturePattern
        {
            get { return Properties.Settings.Default.CaptureRegex; }
            set
            {
                Properties.Settings.Default.CaptureRegex = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Folder from which Helper.ReplaceBlock loads the flipped block definition.
        /// </summary>
        internal static string FlipBlockPath
        {
            get { return Properties.Settings.Default.FlipBlockPath; }
            set
            {
                Properties.Settings.Default.FlipBlockPath = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Takes the first match of CapturePattern and swaps it for the other value. With values
        /// "L" and "R", "Door_R" matches "R", which equals Value2, so newPart is "L" and newString
        /// is "Door_L". Equals is ordinal and case-sensitive, so a match of "r" fits neither value
        /// and fails.
        /// </summary>
        internal static bool StringFlip(string originalString, out string newString, out string message)
        {
            newString = null;
            message = "";

            Match match = Regex.Match(originalString, CapturePattern);
            // Returns false with an empty message; FlipBlocks only calls this after TestBlock has
            // confirmed a match.
            if (!match.Success)
                return false;
            // Equal values would make a flip rename a block to its own name, so the pair is
            // rejected up front.
            if (Value1.Equals(Value2))
            {
                message = "Value 1 and Value 2 are the same.";
                return false;
            }


            string newPart;
            if (match.Value.Equals(Value1))
            {
                newPart = Value2;
            }
            else if (match.Value.Equals(Value2))
            {
                newPart = Value1;
            }
            else
            {
                message = string.Format("{0} does not match the capture pattern", originalString);
                return false;
            }
            // Replace rewrites every match of the pattern, not only the one that was tested; the
            // default $-anchored pattern has at most one.
            newString = Regex.Replace(originalString, CapturePattern, newPart);
            return true;
        }
        #endregion

        #region Keywords
        /// <summary>
        /// Callback the selection prompt runs when the user types a keyword. Comparison ignores
        /// case, so "pattern" selects Pattern. Parameters are printed afterwards, except when
        /// FirstValue, SecondValue or BlockPath input is rejected, which returns early.
        /// </summary>
        internal static void HandleKeywords(string kw)
        {
            string PATTERN = "Pattern";
            string RESET_PATTERN = "ResetPattern";
            string FIRST_VALUE = "FirstValue";
            string SECOND_VALUE = "SecondValue";
            string BLOCK_PATH = "BlockPath";

            if (string.Compare(kw, PATTERN, true) == 0)
            {
                User_Functions.WriteLine(string.Format("Current Pattern : {0}", CapturePattern));
                if (!User_Functions.TryGetString("Please Input the target Capture Pattern : ", out string result) || result == null || string.IsNullOrWhiteSpace(result))
                {
                    User_Functions.WriteLine("Invalid Pattern.");
                }
                else
                {
                    try
                    {
                        // A pattern that doesn't parse would make every later flip throw.
                        new Regex(result);
                        CapturePattern = result;
                    }
                    catch (ArgumentException)
                    {
                        User_Functions.WriteLine("Invalid Pattern.");
                    }
                }
            }
            else if (string.Compare(kw, RESET_PATTERN, true) == 0)
            {
                // Resets only the pattern; Value1, Value2 and the folder keep their current
                // settings.
                CapturePattern = DefaultPattern;
            }
            else if (string.Compare(kw, FIRST_VALUE, true) == 0)
            {
                // Shows the current value before prompting; blank input leaves it as it is.
                User_Functions.WriteLine(string.Format("Value 1 set to {0}", Value1));
                if (!User_Functions.TryGetString("Please Input the first value : ", out string result) || result == null || string.IsNullOrWhiteSpace(result))
                {
                    User_Functions.WriteLine("Invalid Input.");
                    return;
                }
                Value1 = result;
            }
            else if (string.Compare(kw, SECOND_VALUE, true) == 0)
            {
                User_Functions.WriteLine(string.Format("Value 2 set to {0}", Value2));
                if (!User_Functions.TryGetString("Please Input the second value : ", out string result) || result == null || string.IsNullOrWhiteSpace(result))
                {
                    User_Functions.WriteLine("Invalid Input.");
                    return;
                }
                Value2 = result;
            }
            else if (string.Compare(kw, BLOCK_PATH, true) == 0)
            {
                // A chosen folder that is later missing on disk is replaced by Init at the start
                // of the next BLOCKFLIP run.
                if (!File_Handler.try_select_a_directory(out string result) || string.IsNullOrWhiteSpace(result))
                {
                    User_Functions.WriteLine("Invalid Input.");
                    return;
                }

                FlipBlockPath = result;
            }
            else
            {
                User_Functions.WriteLine("Invalid Keyword.");
            }

            PrintParameters();
        }
        #endregion

        #region Print Parameters
        /// <summary>
        /// Echoes the current settings to the command line. It is called at command start and after
        /// each keyword.
        /// </summary>
        internal static void PrintParameters()
        {
            User_Functions.WriteLine("");
            User_Functions.WriteLine("BlockFlip : Parameters : ");
            User_Functions.WriteLine("");
            User_Functions.WriteLine(string.Format("Block Path : {0}", FlipBlockPath));
            User_Functions.WriteLine(string.Format("Capture Pattern : {0}", CapturePattern));
            User_Functions.WriteLine(string.Format("Value 1 : {0}", Value1));
            User_Functions.WriteLine(string.Format("Value 2 : {0}", Value2));
            User_Functions.WriteLine("");
        }
        #endregion
    }
}
