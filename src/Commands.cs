/*
 * Registers the BLOCKSWAP and BLOCKFLIP AutoCAD commands. Each prints its parameters, asks the
 * user to select blocks while accepting keywords that edit those parameters, and hands the
 * selected ids to the matching logic class. Settings are read only after selection returns, so
 * keyword changes made at the prompt apply to the same run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Block_Functions;
using Xrecord_Functions;
using Entity_Functions;
using File_Functions;
using Csv_Functions;


namespace Block_Flip
{
    using User_Functions = User_Functions.User_Handler;
    public class Commands
    {

        #region Block Swap
        [CommandMethod("BLOCKSWAP", CommandFlags.Modal)]
        public void cmdBlockSwap()
        {
            Block_Swap_Logics.PrintParameters();
            if (!User_Functions.TrySelectEntities("Please Select Blocks to Swap",
                new HashSet<string>() {"SwapFile", "BlockPath" }, Block_Swap_Logics.HandleKeywords, out ObjectId[] ids)) return;
            if(ids==null || ids.Count()==0) return;

            string directory = Properties.Settings.Default.SwapBlockPath;
            string csvFile = Properties.Settings.Default.BlockSwapFile;

            // Column 0 of the swap file gives the existing block name and column 1 the
            // replacement. An empty or unreadable result ends the command before any block is
            // changed.
            var mapping=Csv_Handler.build_mapping_dictionary(csvFile, 0, 1);

            if(mapping ==null || mapping.Keys.Count==0)
            {
                User_Functions.WriteLine("Parse csv file Faild");
                return;
            }
            // Each pair is echoed with both columns padded to 80 characters so the user can check
            // the mapping before swapping.
            foreach(var key in mapping.Keys)
            {
                User_Functions.WriteLine(string.Format("{0,-80} --- {1,-80}",key,mapping[key]));
            }

            Block_Swap_Logics.SwapBlocks(ids,mapping,directory);

        }
        #endregion

        #region Block Flip

        [CommandMethod("BLOCKFLIP", CommandFlags.Modal)]
        public void cmdBlockFlip()
        {
            // Init runs first so blank settings are filled before they are printed and used.
            Block_Flip_Logics.Init();
            Block_Flip_Logics.PrintParameters();

            if (!User_Functions.TrySelectEntities("Please Select Blocks to Flip",
                new HashSet<string>() { "Pattern", "ResetPattern", "FirstValue", "SecondValue", "BlockPath" }, Block_Flip_Logics.HandleKeywords, out ObjectId[] ids)) return;

            if (ids == null || ids.Count() == 0) return;

            Block_Flip_Logics.FlipBlocks(ids);
        }

        #endregion
    }
}
