/*
 * Erases each given object inside a transaction started on that object's own database.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Entity_Functions
{
    public static class Entity_Handler
    {
        public static void EraseEntity(ObjectId[] ids)
        {
            foreach (var id in ids)
            {
                using (var tr = id.Database.TransactionManager.StartTransaction())
                {
                    tr.GetObject(id, OpenMode.ForWrite).Erase();
                    // Committing per object keeps earlier erasures when a later one throws.
                    tr.Commit();
                }
            }
        }
    }
}
