// Stand-in for AutoCAD's .NET API (the host program is not rebuilt): only the members that Block_Flip
// calls. A database keeps its objects in memory; ObjectId holds the object itself; transactions hand
// out the live objects and need no undo. A "drawing" is the stand-in's own text form, not DWG.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Runtime
{
    public enum CommandFlags { Modal = 0 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        /// <summary>
        /// The flags argument is dropped in this stub, while AutoCAD's attribute keeps it.
        /// </summary>
        public CommandMethodAttribute(string globalName, CommandFlags flags) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public sealed class RXClass
    {
        private readonly Type type;
        internal RXClass(Type type) { this.type = type; }
        public bool IsDerivedFrom(RXClass other) => other.type.IsAssignableFrom(type);
    }

    public abstract class RXObject
    {
        public static RXClass GetClass(Type type) => new RXClass(type);
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>Plane-only stand-in: [A C X; B D Y] maps (u, v) to (A u + C v + X, B u + D v + Y).</summary>
    public struct Matrix3d
    {
        internal readonly double A, B, C, D, X, Y;
        internal Matrix3d(double a, double b, double c, double d, double x, double y) { A = a; B = b; C = c; D = d; X = x; Y = y; }
        internal static Matrix3d Place(double x, double y, double rotation) =>
            new Matrix3d(Math.Cos(rotation), Math.Sin(rotation), -Math.Sin(rotation), Math.Cos(rotation), x, y);
        /// <summary>This transform applied after n.</summary>
        internal Matrix3d After(Matrix3d n) =>
            new Matrix3d(A * n.A + C * n.B, B * n.A + D * n.B, A * n.C + C * n.D, B * n.C + D * n.D, A * n.X + C * n.Y + X, B * n.X + D * n.Y + Y);
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }
    public enum FileOpenMode { OpenForReadAndAllShare }

    public struct ObjectId
    {
        internal readonly DBObject Object;
        internal ObjectId(DBObject obj) { Object = obj; }
        public static ObjectId Null => new ObjectId();
        public bool IsNull => Object == null;
        public Database Database => Object?.Database;
        public RXClass ObjectClass => RXObject.GetClass(Object.GetType());
        public static bool operator ==(ObjectId a, ObjectId b) => a.Object == b.Object;
        public static bool operator !=(ObjectId a, ObjectId b) => a.Object != b.Object;
        public override bool Equals(object obj) => obj is ObjectId id && id == this;
        public override int GetHashCode() => Object?.GetHashCode() ?? 0;
    }

    public static class HostApplicationServices
    {
        /// <summary>
        /// This is null until code assigns it in this stub, while in AutoCAD it follows the drawing
        /// being worked on.
        /// </summary>
        public static Database WorkingDatabase { get; set; }
    }

    public sealed class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    public sealed class Transaction : IDisposable
    {
        /// <summary>
        /// Hands back the object whatever the mode, with no checks, so writing to an object opened
        /// for read works here while AutoCAD throws.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.Object;
        /// <summary>
        /// Does nothing here, while AutoCAD registers the new object with the transaction.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        /// <summary>
        /// Commit and Dispose do nothing, so changes stay whether or not Commit runs, while
        /// disposing an uncommitted AutoCAD transaction undoes them.
        /// </summary>
        public void Commit() { }
        public void Dispose() { }
    }

    public abstract class DBObject : IDisposable
    {
        internal long Handle;
        public Database Database { get; internal set; }
        public ObjectId ObjectId { get; internal set; }
        public ObjectId OwnerId { get; internal set; }
        public ObjectId ExtensionDictionary { get; private set; }

        public void CreateExtensionDictionary() => ExtensionDictionary = Database.Add(new DBDictionary(), ObjectId);

        /// <summary>Removes an entity from its space.</summary>
        public void Erase() => (OwnerId.Object as BlockTableRecord)?.Entities.Remove(ObjectId);

        public void Dispose() { }
    }

    public abstract class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
    }

    public sealed class Database : IDisposable
    {
        private long nextHandle = 1;
        private int anonymousBlocks;

        /// <summary>
        /// Both arguments are ignored: the stub always builds only a block table holding model
        /// space, with no paper space or other tables.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            BlockTableId = Add(new BlockTable(), ObjectId.Null);
            Record(BlockTableRecord.ModelSpace);
        }

        public ObjectId BlockTableId { get; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();
        internal BlockTableRecord ModelSpace => Record(BlockTableRecord.ModelSpace);

        internal ObjectId Add(DBObject obj, ObjectId owner)
        {
            obj.Database = this;
            obj.Handle = nextHandle++;
            obj.OwnerId = owner;
            return obj.ObjectId = new ObjectId(obj);
        }

        /// <summary>The block definition of that name; a new, empty one where there is none.</summary>
        internal BlockTableRecord Record(string name)
        {
            var records = ((BlockTable)BlockTableId.Object).Records;
            if (!records.TryGetValue(name, out ObjectId id))
            {
                id = records[name] = Add(new BlockTableRecord(name), BlockTableId);
            }
            return (BlockTableRecord)id.Object;
        }

        /// <summary>
        /// Reads the stand-in's text drawing, one record a line, words split by single spaces:
        /// INSERT x y rotation-in-degrees layer block-name (into model space, or the space named by
        /// the last SPACE record, such as SPACE *Paper_Space), followed by its own ATTRIB tag text,
        /// PROP name value (a dynamic property) and XRECORD key text; in a block's own file
        /// ATTDEF tag default-text, CONSTDEF tag text (a constant attribute) and PARAM name default.
        /// </summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            BlockReference current = null;
            BlockTableRecord space = ModelSpace;
            foreach (string line in File.ReadAllLines(fileName).Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith("#")))
            {
                string[] words = line.Split(new[] { ' ' }, 3);
                string name = words.Length > 1 ? words[1] : throw new InvalidDataException(fileName + ": " + line);
                string text = words.Length > 2 ? words[2] : "";
                switch (words[0])
                {
                    case "INSERT":
                        string[] insert = line.Split(new[] { ' ' }, 6);
                        current = new BlockReference(new Point3d(), Record(insert[5]).ObjectId) { Layer = insert[4] };
                        current.TransformBy(Matrix3d.Place(Number(insert[1]), Number(insert[2]), Number(insert[3]) * Math.PI / 180));
                        space.AppendEntity(current);
                        break;
                    case "SPACE":
                        space = Record(name);
                        break;
                    case "ATTRIB":
                        current.AttributeCollection.AppendAttribute(new AttributeReference { Tag = name, TextString = text });
                        break;
                    case "PROP":
                        // Like AutoCAD, a dynamic block with its own property values refers to an
                        // anonymous definition; its dynamic definition keeps the name.
                        if (current.BlockTableRecord == current.DynamicBlockTableRecord)
                        {
                            current.BlockTableRecord = Record("*U" + ++anonymousBlocks).ObjectId;
                        }
                        current.DynamicBlockReferencePropertyCollection.Add(new DynamicBlockReferenceProperty(name, text));
                        break;
                    case "XRECORD":
                        if (current.ExtensionDictionary.IsNull) current.CreateExtensionDictionary();
                        ((DBDictionary)current.ExtensionDictionary.Object).SetAt(name, new Xrecord { Data = new ResultBuffer(new TypedValue(1, text)) });
                        break;
                    case "ATTDEF":
                    case "CONSTDEF":
                        ModelSpace.AppendEntity(new AttributeDefinition { Tag = name, TextString = text, Constant = words[0] == "CONSTDEF" });
                        break;
                    case "PARAM":
                        ModelSpace.Parameters[name] = text;
                        break;
                    default:
                        throw new InvalidDataException(fileName + ": " + line);
                }
            }
        }

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>(Re)defines the block blockName from the source's model space.</summary>
        public ObjectId Insert(string blockName, Database source, bool preserveSourceDatabase)
        {
            BlockTableRecord record = Record(blockName);
            record.Entities.Clear();
            record.Parameters.Clear();
            // AutoCAD copies every entity of the source's model space into the definition, but
            // this stub copies only attribute definitions and dynamic parameters.
            foreach (var definition in source.ModelSpace.Entities.Select(id => id.Object).OfType<AttributeDefinition>())
            {
                record.AppendEntity(new AttributeDefinition { Tag = definition.Tag, TextString = definition.TextString, Constant = definition.Constant });
            }
            foreach (var parameter in source.ModelSpace.Parameters)
            {
                record.Parameters[parameter.Key] = parameter.Value;
            }
            return record.ObjectId;
        }

        public void Dispose() { }
    }

    public sealed class BlockTable : DBObject
    {
        internal readonly Dictionary<string, ObjectId> Records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        public ObjectId this[string name] => Records[name];
    }

    public sealed class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        internal readonly List<ObjectId> Entities = new List<ObjectId>();
        /// <summary>The dynamic parameters of the block and their default values.</summary>
        internal readonly Dictionary<string, string> Parameters = new Dictionary<string, string>();

        internal BlockTableRecord(string name) { Name = name; }
        public string Name { get; }
        public bool HasAttributeDefinitions => Entities.Any(id => id.Object is AttributeDefinition);

        public ObjectId AppendEntity(Entity entity)
        {
            Entities.Add(Database.Add(entity, ObjectId));
            return entity.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => Entities.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            BlockTransform = Matrix3d.Place(position.X, position.Y, 0);
            BlockTableRecord = DynamicBlockTableRecord = blockTableRecord;
            AttributeCollection = new AttributeCollection(this);
            foreach (var parameter in ((BlockTableRecord)blockTableRecord.Object).Parameters)
            {
                DynamicBlockReferencePropertyCollection.Add(new DynamicBlockReferenceProperty(parameter.Key, parameter.Value));
            }
        }

        public ObjectId BlockTableRecord { get; internal set; }
        public ObjectId DynamicBlockTableRecord { get; }
        public bool IsDynamicBlock => DynamicBlockReferencePropertyCollection.Count > 0;
        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection { get; } = new DynamicBlockReferencePropertyCollection();
        public AttributeCollection AttributeCollection { get; }
        public Matrix3d BlockTransform { get; private set; }
        internal Point3d Position => new Point3d(BlockTransform.X, BlockTransform.Y, 0);
        internal double Rotation => Math.Atan2(BlockTransform.B, BlockTransform.A);

        public void TransformBy(Matrix3d transform) => BlockTransform = transform.After(BlockTransform);
    }

    public sealed class AttributeCollection : IEnumerable<ObjectId>
    {
        private readonly BlockReference owner;
        private readonly List<ObjectId> ids = new List<ObjectId>();
        internal AttributeCollection(BlockReference owner) { this.owner = owner; }

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            ids.Add(owner.Database.Add(attribute, owner.ObjectId));
            return attribute.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class DynamicBlockReferencePropertyCollection : List<DynamicBlockReferenceProperty> { }

    public sealed class DynamicBlockReferenceProperty
    {
        internal DynamicBlockReferenceProperty(string name, object value) { PropertyName = name; Value = value; }
        public string PropertyName { get; }
        /// <summary>
        /// Any value is stored without checks here, while AutoCAD rejects values the property does
        /// not allow.
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// Every property is writable in this stub, while AutoCAD marks some, such as Origin,
        /// read-only.
        /// </summary>
        public bool ReadOnly => false;
    }

    public sealed class AttributeDefinition : Entity
    {
        public string Tag { get; set; }
        public string TextString { get; set; }
        public bool Constant { get; set; }
    }

    public sealed class AttributeReference : Entity
    {
        public string Tag { get; set; }
        public string TextString { get; set; }

        /// <summary>Attribute positions are not kept by the stand-in, so the transform is not used.</summary>
        public void SetAttributeFromBlock(AttributeDefinition definition, Matrix3d blockTransform)
        {
            Tag = definition.Tag;
            TextString = definition.TextString;
        }
    }

    public sealed class DBDictionary : DBObject
    {
        /// <summary>
        /// Keys are case-sensitive here, while AutoCAD dictionary lookups ignore case.
        /// </summary>
        internal readonly Dictionary<string, ObjectId> Entries = new Dictionary<string, ObjectId>();
        public bool Contains(string key) => Entries.ContainsKey(key);
        public ObjectId GetAt(string key) => Entries[key];
        public ObjectId SetAt(string key, DBObject value) => Entries[key] = Database.Add(value, ObjectId);
    }

    public sealed class Xrecord : DBObject
    {
        /// <summary>
        /// Get and set share one buffer object here, so Xrecords given the same buffer share it,
        /// while AutoCAD's getter builds a new buffer each time.
        /// </summary>
        public ResultBuffer Data { get; set; }
    }

    public sealed class ResultBuffer
    {
        private readonly TypedValue[] values;
        public ResultBuffer(params TypedValue[] values) { this.values = values; }
        public TypedValue[] AsArray() => (TypedValue[])values.Clone();
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
    }
}
