// Stand-in for AutoCAD's console (the host program is not rebuilt): AutoCAD.exe <plug-in dll> <drawing file>
// loads the plug-in as NETLOAD would, opens the drawing, runs each command typed on standard input and
// then prints model space, one line an entity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: AutoCAD.exe <plug-in dll> <drawing file>");
                return 2;
            }
            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var method in Assembly.LoadFrom(args[0]).GetTypes().SelectMany(t => t.GetMethods()))
            {
                var command = method.GetCustomAttribute<CommandMethodAttribute>();
                if (command != null) commands[command.GlobalName] = method;
            }
            var database = new Database(false, true);
            database.ReadDwgFile(args[1], FileOpenMode.OpenForReadAndAllShare, true, "");
            HostApplicationServices.WorkingDatabase = database;
            Application.DocumentManager.MdiActiveDocument = new Document(database);

            Console.Write("Command: ");
            string line;
            while ((line = Editor.ReadLine()) != null)
            {
                if (commands.TryGetValue(line.Trim(), out MethodInfo method))
                {
                    try
                    {
                        method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Console.WriteLine("\n" + e.InnerException);
                    }
                    PrintModelSpace(database);
                }
                else if (line.Trim() != "")
                {
                    Console.WriteLine("Unknown command \"{0}\".", line.Trim());
                }
                Console.Write("\nCommand: ");
            }
            return 0;
        }

        public static void PrintModelSpace(Database database)
        {
            Console.WriteLine("\n\nModel space:");
            foreach (var reference in database.ModelSpace.Entities.Select(id => id.Object).OfType<BlockReference>())
            {
                var name = ((BlockTableRecord)reference.DynamicBlockTableRecord.Object).Name;
                var line = string.Format(CultureInfo.InvariantCulture, "{0:X} {1} at ({2:0.###},{3:0.###}) rotation {4:0.###} layer {5}",
                    reference.Handle, name, reference.Position.X, reference.Position.Y, reference.Rotation * 180 / Math.PI, reference.Layer);
                foreach (var attribute in reference.AttributeCollection.Select(id => (AttributeReference)id.Object))
                {
                    line += " | ATTRIB " + attribute.Tag + " " + attribute.TextString;
                }
                foreach (var property in reference.DynamicBlockReferencePropertyCollection)
                {
                    line += " | PROP " + property.PropertyName + " " + property.Value;
                }
                var dictionary = reference.ExtensionDictionary.Object as DBDictionary;
                foreach (var entry in dictionary?.Entries ?? new Dictionary<string, ObjectId>())
                {
                    var values = ((Xrecord)entry.Value.Object).Data.AsArray().Select(v => v.Value);
                    line += " | XRECORD " + entry.Key + " " + string.Join(" ", values);
                }
                Console.WriteLine(line);
            }
        }
    }
}
