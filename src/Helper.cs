/*
 * Replaces one block reference with a reference to another block definition loaded from a folder,
 * carrying over dynamic properties, attribute values and the "RDS" xrecord before erasing the
 * original.
 */
using Block_Functions;
using Xrecord_Functions;
using Entity_Functions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;


namespace Block_Flip
{
    internal static class Helper
    {
        /// <summary>
        /// Returns false without erasing the original when the definition cannot be loaded or the
        /// new reference cannot be placed. Erasing comes last because the copy steps read from the
        /// old reference.
        /// </summary>
        internal static bool ReplaceBlock(ObjectId oldBlockRefId, string newBlockName, string newBlockDirectory)
        {
            var newBlockDefId = Block_Handler.LoadBlockDefinition(newBlockDirectory, newBlockName);
            if (newBlockDefId == ObjectId.Null)
            {
                return false;
            }
            var newBlockRefId = Block_Handler.PlaceBlockBasedOnExistingBlock(oldBlockRefId, newBlockDefId);

            if (newBlockRefId == ObjectId.Null) return false;

            Block_Handler.CopyDynamicProperties(oldBlockRefId, newBlockRefId);
            Block_Handler.CopyAttributeValue(oldBlockRefId, newBlockRefId);
            Xrecord_Handler.CopyXrecord(oldBlockRefId, newBlockRefId, "RDS");
            Entity_Handler.EraseEntity(new ObjectId[] { oldBlockRefId });
            return true;
        }
    }
}
