using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Block_Functions
{
    public static class Block_Handler
    {
        /// <summary>
        /// Returns "" for anything that is not a block reference. With checkdynamicBlock the name of
        /// a dynamic block's own definition is returned instead of its anonymous one.
        /// </summary>
        public static string GetBlockName(ObjectId id, bool checkdynamicBlock = false)
        {
            using (var tr = id.Database.TransactionManager.StartTransaction())
            {
                var blockRef = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                if (blockRef == null) return "";
                var btrId = checkdynamicBlock && blockRef.IsDynamicBlock ? blockRef.DynamicBlockTableRecord : blockRef.BlockTableRecord;
                return ((BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead)).Name;
            }
        }

        public static ObjectId LoadBlockDefinition(string directory, string blockName)
        {
            return LoadBlockDefinition(new FileInfo(Path.Combine(directory, blockName + ".dwg")));
        }

        /// <summary>
        /// Defines (or redefines) the block named after the file in the working drawing. Returns
        /// ObjectId.Null when the file can't be read.
        /// </summary>
        public static ObjectId LoadBlockDefinition(FileInfo file)
        {
            try
            {
                using (var source = new Database(false, true))
                {
                    source.ReadDwgFile(file.FullName, FileOpenMode.OpenForReadAndAllShare, true, "");
                    return HostApplicationServices.WorkingDatabase.Insert(Path.GetFileNameWithoutExtension(file.Name), source, true);
                }
            }
            catch (System.Exception)
            {
                return ObjectId.Null;
            }
        }

        /// <summary>
        /// Adds a reference to newBlockDefId in the space of the old reference, with its transform,
        /// its layer and the new definition's attributes. Returns ObjectId.Null when the old object
        /// is no block reference.
        /// </summary>
        public static ObjectId PlaceBlockBasedOnExistingBlock(ObjectId oldBlockRefId, ObjectId newBlockDefId)
        {
            using (var tr = oldBlockRefId.Database.TransactionManager.StartTransaction())
            {
                var oldRef = tr.GetObject(oldBlockRefId, OpenMode.ForRead) as BlockReference;
                if (oldRef == null) return ObjectId.Null;

                var newRef = new BlockReference(new Point3d(), newBlockDefId);
                newRef.TransformBy(oldRef.BlockTransform);
                newRef.Layer = oldRef.Layer;
                var space = (BlockTableRecord)tr.GetObject(oldRef.OwnerId, OpenMode.ForWrite);
                ObjectId newRefId = space.AppendEntity(newRef);
                tr.AddNewlyCreatedDBObject(newRef, true);

                var definition = (BlockTableRecord)tr.GetObject(newBlockDefId, OpenMode.ForRead);
                foreach (ObjectId id in definition)
                {
                    var attDef = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                    if (attDef == null || attDef.Constant) continue;
                    var attRef = new AttributeReference();
                    attRef.SetAttributeFromBlock(attDef, newRef.BlockTransform);
                    newRef.AttributeCollection.AppendAttribute(attRef);
                    tr.AddNewlyCreatedDBObject(attRef, true);
                }
                tr.Commit();
                return newRefId;
            }
        }

        /// <summary>
        /// Copies each dynamic property value to the writable property of the same name.
        /// </summary>
        public static void CopyDynamicProperties(ObjectId fromId, ObjectId toId)
        {
            using (var tr = fromId.Database.TransactionManager.StartTransaction())
            {
                var source = tr.GetObject(fromId, OpenMode.ForRead) as BlockReference;
                var target = tr.GetObject(toId, OpenMode.ForWrite) as BlockReference;
                if (source == null || target == null || !source.IsDynamicBlock || !target.IsDynamicBlock) return;

                foreach (DynamicBlockReferenceProperty targetProp in target.DynamicBlockReferencePropertyCollection)
                {
                    if (targetProp.ReadOnly) continue;
                    foreach (DynamicBlockReferenceProperty sourceProp in source.DynamicBlockReferencePropertyCollection)
                    {
                        if (sourceProp.PropertyName == targetProp.PropertyName)
                        {
                            targetProp.Value = sourceProp.Value;
                            break;
                        }
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Copies each attribute text to the attribute of the same tag.
        /// </summary>
        public static void CopyAttributeValue(ObjectId fromId, ObjectId toId)
        {
            using (var tr = fromId.Database.TransactionManager.StartTransaction())
            {
                var source = tr.GetObject(fromId, OpenMode.ForRead) as BlockReference;
                var target = tr.GetObject(toId, OpenMode.ForRead) as BlockReference;
                if (source == null || target == null) return;

                foreach (ObjectId targetId in target.AttributeCollection)
                {
                    var targetAtt = (AttributeReference)tr.GetObject(targetId, OpenMode.ForWrite);
                    foreach (ObjectId sourceId in source.AttributeCollection)
                    {
                        var sourceAtt = (AttributeReference)tr.GetObject(sourceId, OpenMode.ForRead);
                        if (sourceAtt.Tag == targetAtt.Tag)
                        {
                            targetAtt.TextString = sourceAtt.TextString;
                            break;
                        }
                    }
                }
                tr.Commit();
            }
        }
    }
}
