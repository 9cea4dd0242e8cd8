using Autodesk.AutoCAD.DatabaseServices;

namespace Xrecord_Functions
{
    public static class Xrecord_Handler
    {
        /// <summary>
        /// Copies the Xrecord stored under key in the source's extension dictionary to the target's,
        /// creating the target's dictionary when needed. Nothing happens when the source has none.
        /// </summary>
        public static void CopyXrecord(ObjectId fromId, ObjectId toId, string key)
        {
            using (var tr = fromId.Database.TransactionManager.StartTransaction())
            {
                var source = tr.GetObject(fromId, OpenMode.ForRead);
                if (source.ExtensionDictionary.IsNull) return;
                var sourceDict = (DBDictionary)tr.GetObject(source.ExtensionDictionary, OpenMode.ForRead);
                if (!sourceDict.Contains(key)) return;
                var record = (Xrecord)tr.GetObject(sourceDict.GetAt(key), OpenMode.ForRead);

                var target = tr.GetObject(toId, OpenMode.ForWrite);
                if (target.ExtensionDictionary.IsNull) target.CreateExtensionDictionary();
                var targetDict = (DBDictionary)tr.GetObject(target.ExtensionDictionary, OpenMode.ForWrite);
                var copy = new Xrecord();
                copy.Data = record.Data;
                targetDict.SetAt(key, copy);
                tr.AddNewlyCreatedDBObject(copy, true);
                tr.Commit();
            }
        }
    }
}
