/*
 * Replaces selected block references with other blocks named in a two-column mapping, loading the
 * replacement definitions from a chosen folder. The BLOCKSWAP command builds the mapping from the
 * swap file saved in user settings and passes it in together with the saved block folder.
 * SwapBlocks sorts every selected id into missing, failed or replaced, and prints those groups in
 * that order. HandleKeywords lets the user change the swap file or block folder during selection
 * and saves each choice to settings at once.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Text;
using File_Functions;
using Block_Functions;
using System.Collections.Generic;
using System.IO;

namespace Block_Flip
{
    using User_Functions = User_Functions.User_Handler;
    internal static class Block_Swap_Logics
    {
        /// <summary>
        /// Block names are trimmed before lookup, and the mapped target is trimmed too, so a
        /// reference named "Door " is looked up as "Door". The lookup itself follows the
        /// dictionary's own key comparer.
        /// </summary>
        internal static void SwapBlocks(ObjectId[] ids, Dictionary<string,string> mapping, string blockPath)
        {
            var summary = new StringBuilder();
            var skip = new StringBuilder();
            var miss = new StringBuilder();
            foreach(var id in ids)
            {
                var originalBlock = Block_Handler.GetBlockName(id, true);
                originalBlock = originalBlock.Trim();
                // Names absent from the mapping go to the missing list, and their references stay
                // unchanged.
                if (mapping.ContainsKey(originalBlock))
                {
                    string newBlock=mapping[originalBlock].Trim();
                    
                    // On failure ReplaceBlock does not erase the original reference.
                    bool isSuccessful=Helper.ReplaceBlock(id, newBlock, blockPath);
                    if(isSuccessful)
                    {
                        summary.AppendLine(string.Format("Success : {0} replaced with {1}", originalBlock,newBlock));
                    }
                    else
                    {
                        skip.AppendLine(string.Format("Failed : {0} replaced with {1}", originalBlock, newBlock));
                    }
                }
                else
                {
                    miss.AppendLine(string.Format("Missing : {0} is not defined in swap file", originalBlock));
                }
            }
            User_Functions.WriteLine("\nSwapping Summary : \n");
            User_Functions.WriteLine(miss.ToString());
            User_Functions.WriteLine(skip.ToString());
            User_Functions.WriteLine(summary.ToString());
        }

        #region Keyword

        /// <summary>
        /// Prints the stored values before acting, then the updated ones through PrintParameters.
        /// The path each helper returns is discarded because the helpers save it to settings
        /// themselves.
        /// </summary>
        internal static void HandleKeywords(string kw)
        {
            User_Functions.WriteLine(string.Format("Existing Block Path : {0}", Properties.Settings.Default.SwapBlockPath));
            User_Functions.WriteLine(string.Format("Existing Swap File : {0}", Properties.Settings.Default.BlockSwapFile));
            User_Functions.WriteLine("");

            string SWAP_FILE = "SwapFile";
            string BLOCK_PATH = "BlockPath";

            if (string.Compare(kw, SWAP_FILE, true) == 0)
            {
                SelectSwapFile(out string result);
            }
            else if (string.Compare(kw, BLOCK_PATH, true) == 0)
            {
                SelectSwapBlockPath(out string result);
            }
            else
            {
                User_Functions.WriteLine("Invalid Keyword.");
            }

            PrintParameters();
        }

        /// <summary>
        /// Passes f as null by reference to the file picker. It stores the result only if the
        /// picker succeeds and the file exists; otherwise the saved swap file is unchanged.
        /// </summary>
        private static bool SelectSwapFile(out string f)
        {
            f = null;
            if(!File_Handler.try_select_a_file(ref f) || !File.Exists(f))
            {
                User_Functions.WriteLine("File Selection Faild");
                return false;
            }
            Properties.Settings.Default.BlockSwapFile = f;
            Properties.Settings.Default.Save();
            return true;
        }

        /// <summary>
        /// The folder must exist on disk before it is saved; on failure the previous setting stays.
        /// </summary>
        private static bool SelectSwapBlockPath(out string f)
        {
            if (!File_Handler.try_select_a_directory(out f) || !Directory.Exists(f))
            {
                User_Functions.WriteLine("Block Directory Selection Faild");
                return false;
            }
            Properties.Settings.Default.SwapBlockPath = f;
            Properties.Settings.Default.Save();
            return true;
        }

        #endregion

        #region Print Parameters
        /// <summary>
        /// Echoes the swap settings; called at command start and after each keyword.
        /// </summary>
        internal static void PrintParameters()
        {
            User_Functions.WriteLine("");
            User_Functions.WriteLine("BlockSwap Parameters : ");
            User_Functions.WriteLine("");
            User_Functions.WriteLine(string.Format("Block Path : {0}", Properties.Settings.Default.SwapBlockPath));
            User_Functions.WriteLine(string.Format("Swap File : {0}", Properties.Settings.Default.BlockSwapFile));
            User_Functions.WriteLine("");
        } 
        #endregion
    }
}
