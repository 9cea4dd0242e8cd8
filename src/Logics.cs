/*
 * Flips a block reference in the working AutoCAD drawing to its counterpart, such as a left-hand
 * part to its right-hand twin, by rewriting a suffix in its name and loading the matching drawing
 * file. FlipBlock runs the chain: TestBlock checks the name against the capture pattern,
 * StringFlip swaps the captured suffix between Value1 and Value2, and replaceBlock inserts the new
 * definition in place of the old reference. All four settings live in the application's saved
 * Settings, which the properties read and write directly, so every change persists at once.
 */
namespace Block_Flip
{
    public class Logics
    {
        /// <summary>
        /// Matches a final R or L only when an underscore comes right before it; the lookbehind
        /// keeps the underscore out of the match, so only the letter is replaced.
        /// </summary>
        private string defaultPattern = @"(?<=_)(R|L)$";
        /// <summary>
        /// Restores defaults for any setting left blank; settings that already hold a value are
        /// kept.
        /// </summary>
        public Logics()
        {
            string p = Properties.Settings.Default.CaptureRegex;
            if (p == null || string.IsNullOrWhiteSpace(p))
            {
                // Goes through the property setter, so the default is saved and the new pattern is
                // printed.
                CapturePattern = defaultPattern;
            }

            string v1 = Properties.Settings.Default.Value1;
            string v2 = Properties.Settings.Default.Value2;
            // If either value is blank, both are reset together, so a lone saved value is never
            // paired with a default.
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

            string path = Properties.Settings.Default.FlipBlockPath;
            // A folder that no longer exists on disk is treated the same as a blank setting.
            if(path == null || string.IsNullOrWhiteSpace(path) || !System.IO.Directory.Exists(path))
            {
                BlockPath = @"D:\00_Symbols\BrilaRex\Block library\CB6-3\BrilaRexModule";
            }
        }
        internal void ResetPattern()
        {
            CapturePattern = defaultPattern;
            User_Functions.User_Handler.WriteLine($"Pattern is set to {CapturePattern}");
        }
        /// <summary>
        /// Each setter saves the settings right away, and each getter reads the settings, so these
        /// properties keep no copy of their own.
        /// </summary>
        public string Value1 { get { return Properties.Settings.Default.Value1; }
                               set { Properties.Settings.Default.Value1 = value; Properties.Settings.Default.Save(); } }
        public string Value2 { get { return Properties.Settings.Default.Value2; }
                               set { Properties.Settings.Default.Value2 = value; Properties.Settings.Default.Save(); } }
        public string BlockPath { get { return Properties.Settings.Default.FlipBlockPath; }
                               set { Properties.Settings.Default.FlipBlockPath = value; Properties.Settings.Default.Save(); } }
        public string CapturePattern { get { return Properties.Settings.Default.CaptureRegex;  }
                                     set 
                                     {
                                        Properties.Settings.Default.CaptureRegex = value;
                                        Properties.Settings.Default.Save();
                                        // The message reads the pattern back through the getter,
                                        // so it shows the value just stored.
                                        User_Functions.User_Handler.WriteLine($"Pattern is set to {CapturePattern}\n");
                                     } }
        /// <summary>
        /// Returns false with a reason in msg when the name does not fit the pattern, cannot be
        /// flipped, or the counterpart file is missing from the library folder or fails to load.
        /// </summary>
        public bool FlipBlock(Autodesk.AutoCAD.DatabaseServices.ObjectId id, out string msg)
        {
            // An empty result means TestBlock has already put the reason in msg.
            string blkName = TestBlock(id, out msg);
            if (string.IsNullOrWhiteSpace(blkName)) return false;

            string newBlkName;
            if (!StringFlip(blkName, out newBlkName, out msg)) return false;

            // The file name is the flipped block name plus ".dwg", e.g. "Door_L" becomes
            // "Door_R.dwg" in the library folder.
            string path = System.IO.Path.Combine(BlockPath, newBlkName + ".dwg");
            if(!System.IO.File.Exists(path))
            {
                msg = $"{path} does not exist";
                return false;
            }

            if (!replaceBlock(id, path))
            {
                msg = $"{path} could not be loaded";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the current block name when it exists and matches CapturePattern, otherwise null
        /// with a reason.
        /// </summary>
        private string TestBlock(Autodesk.AutoCAD.DatabaseServices.ObjectId id, out string message)
        {
            message = "";
            string currBlkName = Block_Functions.Block_Handler.GetBlockName(id);
            if(string.IsNullOrWhiteSpace(currBlkName))
            {
                message = "block does not have valid name";
                return null;
            }
            if (!System.Text.RegularExpressions.Regex.IsMatch(currBlkName, CapturePattern))
            {
                message = $"block name '{currBlkName}' does not match pattern '{CapturePattern}' ";
                return null;
            }
            return currBlkName;
        }
        /// <summary>
        /// With the default pattern and values, "Door_L" matches "L", which equals Value1, so "R"
        /// takes its place and newString is "Door_R"; "Door_R" flips back to "Door_L".
        /// </summary>
        private bool StringFlip(string originalString, out string newString, out string message)
        {
            newString = null;
            message = "";

            System.Text.RegularExpressions.Match match =
                System.Text.RegularExpressions.Regex.Match(originalString, CapturePattern);
            // TestBlock has already checked the pattern, so this case returns without a message.
            if (!match.Success) return false;

            // Equal values would map a name onto itself, so this is refused.
            if (Value1.Equals(Value2))
            {
                message = $"Value 1 and Value 2 are the same.";
                return false;
            }

            string replaceString;
            // The whole match must equal one of the values exactly; a pattern that captures
            // something else, e.g. "X", reaches the else branch.
            if (match.Value.Equals(Value1)) replaceString = Value2;
            else if (match.Value.Equals(Value2)) replaceString = Value1;
            else
            {
                message = $"{originalString} does not match the capture pattern";
                return false;
            }

            // Regex.Replace rewrites every match of the pattern in the name with the chosen value.
            newString = System.Text.RegularExpressions.Regex.Replace(originalString, CapturePattern, replaceString);
            return true;
        }

        /// <summary>
        /// Swaps the reference for one of the loaded definition and keeps its placement, layer,
        /// attribute texts and "RDS" xrecord; the old reference is erased only at the end, inside
        /// the same transaction.
        /// </summary>
        private bool replaceBlock(Autodesk.AutoCAD.DatabaseServices.ObjectId blkOldId, string filePath)
        {
            Autodesk.AutoCAD.DatabaseServices.ObjectId blkNewId = Block_Functions.Block_Handler.LoadBlockDefinition(new System.IO.FileInfo(filePath));
            // A definition that failed to load leaves the drawing untouched.
            if (blkNewId == Autodesk.AutoCAD.DatabaseServices.ObjectId.Null) return false;
            Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            using (Autodesk.AutoCAD.DatabaseServices.Transaction t = db.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.BlockReference blkOld = t.GetObject(blkOldId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.BlockReference;

                Autodesk.AutoCAD.DatabaseServices.BlockReference blkNew =
                    new Autodesk.AutoCAD.DatabaseServices.BlockReference(new Autodesk.AutoCAD.Geometry.Point3d(), blkNewId);

                blkNew.TransformBy(blkOld.BlockTransform);
                blkNew.Layer = blkOld.Layer;

                using (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord btr = t.GetObject(
                    blkOld.OwnerId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite)
                    as Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)
                {
                    // The new block goes into the old reference's space, model or paper.
                    btr.AppendEntity(blkNew);
                    t.AddNewlyCreatedDBObject(blkNew, true);
                }

                // Attribute texts keyed by tag; when two attributes share a tag, the first one
                // found is kept.
                System.Collections.Generic.Dictionary<string, string> attInfo = new System.Collections.Generic.Dictionary<string, string>();
                foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId attRefId in blkOld.AttributeCollection)
                {
                    Autodesk.AutoCAD.DatabaseServices.AttributeReference attRef =
                        (Autodesk.AutoCAD.DatabaseServices.AttributeReference)t.GetObject(attRefId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
                    if (!attInfo.ContainsKey(attRef.Tag))
                    {
                        attInfo.Add(attRef.Tag, attRef.TextString);
                    }
                }

                Autodesk.AutoCAD.Runtime.RXClass attDefCls = Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.AttributeDefinition));

                Autodesk.AutoCAD.DatabaseServices.BlockTableRecord blkNewBtr =
                    t.GetObject(blkNew.BlockTableRecord, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.BlockTableRecord;
                // Attribute references are created by hand from the new definition, because a new
                // BlockReference gets none on its own.
                if (blkNewBtr.HasAttributeDefinitions)
                {
                    foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId id in blkNewBtr)
                    {
                        if (id.ObjectClass.IsDerivedFrom(attDefCls))
                        {
                            Autodesk.AutoCAD.DatabaseServices.AttributeDefinition attDef =
                                t.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.AttributeDefinition;

                            // Constant attributes are left out, since their text comes from the
                            // definition and needs no reference.
                            if (!attDef.Constant)
                            {
                                Autodesk.AutoCAD.DatabaseServices.AttributeReference attRef = new Autodesk.AutoCAD.DatabaseServices.AttributeReference();
                                // Positioned with the old transform so the attributes sit where
                                // the new reference was placed.
                                attRef.SetAttributeFromBlock(attDef, blkOld.BlockTransform);

                                // Appended before its text is set and before it joins the
                                // transaction, with the text taken from the old attribute of the
                                // same tag.
                                blkNew.AttributeCollection.AppendAttribute(attRef);
                                if (attInfo.ContainsKey(attRef.Tag))
                                {
                                    attRef.TextString = attInfo[attRef.Tag];
                                }
                                t.AddNewlyCreatedDBObject(attRef, true);
                            }
                        }
                    }
                }

                // Copied before the erase, while the old reference is still open and readable.
                Xrecord_Functions.Xrecord_Handler.CopyXrecord(blkOld.ObjectId, blkNew.ObjectId, "RDS");
                blkOld.Erase();
                // Until this commit nothing is written; an exception before it leaves the drawing
                // unchanged when the transaction is disposed.
                t.Commit();
            }
            return true;
        }
    }
}
