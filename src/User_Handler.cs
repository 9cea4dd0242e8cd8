using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace User_Functions
{
    public static class User_Handler
    {
        private static Editor Ed
        {
            get { return Application.DocumentManager.MdiActiveDocument.Editor; }
        }

        public static void WriteLine(string message)
        {
            Ed.WriteMessage("\n" + message);
        }

        /// <summary>
        /// Spaces are part of the answer, since a pattern may hold them.
        /// </summary>
        public static bool TryGetString(string prompt, out string result)
        {
            var options = new PromptStringOptions("\n" + prompt);
            options.AllowSpaces = true;
            PromptResult res = Ed.GetString(options);
            result = res.StringResult;
            return res.Status == PromptStatus.OK;
        }

        /// <summary>
        /// A keyword typed during the selection calls onKeyword and the selection goes on. Returns
        /// false when nothing was selected or the selection was cancelled.
        /// </summary>
        public static bool TrySelectEntities(string message, HashSet<string> keywords, Action<string> onKeyword, out ObjectId[] ids)
        {
            ids = null;
            var options = new PromptSelectionOptions();
            foreach (var keyword in keywords)
            {
                options.Keywords.Add(keyword);
            }
            options.MessageForAdding = "\n" + message + " " + options.Keywords.GetDisplayString(true);
            options.KeywordInput += (sender, e) => onKeyword(e.Input);

            PromptSelectionResult res = Ed.GetSelection(options);
            if (res.Status != PromptStatus.OK) return false;
            ids = res.Value.GetObjectIds();
            return true;
        }
    }
}
