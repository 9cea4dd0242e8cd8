// Stand-in for AutoCAD's editor and documents (the host program is not rebuilt): prompts are written
// to standard output and answered by lines from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK, Cancel, Error }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string text) { Status = status; StringResult = text; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public sealed class PromptStringOptions
    {
        public PromptStringOptions(string message) { Message = message; }
        public string Message { get; }
        public bool AllowSpaces { get; set; }
    }

    public sealed class KeywordCollection : List<string>
    {
        public string GetDisplayString(bool showNoDefault) => "[" + string.Join("/", this) + "]";
    }

    public sealed class SelectionTextInputEventArgs : EventArgs
    {
        internal SelectionTextInputEventArgs(string input) { Input = input; }
        public string Input { get; }
    }

    public delegate void SelectionTextInputEventHandler(object sender, SelectionTextInputEventArgs e);

    public sealed class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public event SelectionTextInputEventHandler KeywordInput;
        internal void OnKeywordInput(string keyword) => KeywordInput?.Invoke(this, new SelectionTextInputEventArgs(keyword));
    }

    public sealed class SelectionSet
    {
        private readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
    }

    public sealed class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public sealed class Editor
    {
        private readonly Database database;
        internal Editor(Database database) { this.database = database; }

        public void WriteMessage(string message) => Console.Write(message);

        /// <summary>A line of input; piped input is echoed so that a transcript reads like a session.</summary>
        internal static string ReadLine()
        {
            string line = Console.ReadLine();
            if (line != null && Console.IsInputRedirected) Console.WriteLine(line);
            return line;
        }

        public PromptResult GetString(PromptStringOptions options)
        {
            Console.Write(options.Message);
            // AllowSpaces is ignored here and the whole line is the answer, while AutoCAD with
            // AllowSpaces off ends the answer at a space; end of input gives Cancel.
            string line = ReadLine();
            return line == null ? new PromptResult(PromptStatus.Cancel, null) : new PromptResult(PromptStatus.OK, line);
        }

        /// <summary>
        /// Reads lines until an empty one: ALL selects every entity of model space, a hexadecimal
        /// handle selects that entity and an offered keyword raises KeywordInput.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            var selected = new List<ObjectId>();
            while (true)
            {
                Console.Write(options.MessageForAdding + ": ");
                string line = ReadLine();
                if (string.IsNullOrWhiteSpace(line)) break;
                line = line.Trim();
                string keyword = options.Keywords.FirstOrDefault(k => string.Equals(k, line, StringComparison.OrdinalIgnoreCase));
                if (keyword != null)
                {
                    options.OnKeywordInput(keyword);
                    continue;
                }
                // Only model space is searched, so entities read into another space by a SPACE
                // record can never be selected here.
                var space = database.ModelSpace.Entities;
                var found = line.Equals("ALL", StringComparison.OrdinalIgnoreCase) ? space
                    : space.Where(id => id.Object.Handle.ToString("X").Equals(line, StringComparison.OrdinalIgnoreCase)).ToList();
                if (found.Count == 0) Console.WriteLine("*Invalid selection*");
                selected.AddRange(found);
            }
            selected = selected.Distinct().ToList();
            return new PromptSelectionResult(selected.Count > 0 ? PromptStatus.OK : PromptStatus.Error, new SelectionSet(selected.ToArray()));
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public sealed class Document
    {
        internal Document(Database database) { Database = database; Editor = new Editor(database); }
        public Database Database { get; }
        public Editor Editor { get; }
    }

    public sealed class DocumentCollection
    {
        /// <summary>
        /// This is null until assigned in this stub, while AutoCAD reports the active drawing.
        /// </summary>
        public Document MdiActiveDocument { get; internal set; }
    }

    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}
