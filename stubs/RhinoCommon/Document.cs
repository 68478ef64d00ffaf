// Stand-in for Rhino (RhinoCommon): the document (objects, layers, views, file write and open,
// its events) and the objects and layers in it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Rhino
{
    public class DocumentEventArgs : EventArgs
    {
        internal DocumentEventArgs(RhinoDoc doc) { Document = doc; }
        public RhinoDoc Document { get; }
    }

    public sealed class RhinoDoc : IDisposable
    {
        bool closed;

        RhinoDoc() { Objects = new ObjectTable(this); Layers = new LayerTable(); Views = new ViewTable(); }

        public static RhinoDoc ActiveDoc { get; set; }
        public static RhinoDoc Create() => ActiveDoc = new RhinoDoc();

        public ObjectTable Objects { get; }
        public LayerTable Layers { get; }
        public ViewTable Views { get; }

        public static event EventHandler<DocumentEventArgs> CloseDocument;
        public static event EventHandler<RhinoObjectSelectionEventArgs> SelectObjects;
        public static event EventHandler<RhinoDeselectAllObjectsEventArgs> DeselectAllObjects;

        internal void RaiseSelect(bool selected, RhinoObject obj) =>
            SelectObjects?.Invoke(this, new RhinoObjectSelectionEventArgs(this, selected, new[] { obj }));
        internal void RaiseDeselectAll() => DeselectAllObjects?.Invoke(this, new RhinoDeselectAllObjectsEventArgs(this));

        // The file holds the layers, the objects and, for each plug-in that asks to write, what it
        // wrote (chunk versions and dictionaries), keyed by the plug-in type's full name.
        public bool WriteFile(string path, FileWriteOptions options)
        {
            var data = new Dictionary<string, List<object>>();
            foreach (var p in PlugIn.Loaded.ToArray())
            {
                if (!p.CallShouldWrite(options)) continue;
                var writer = new BinaryArchiveWriter();
                p.CallWrite(this, writer, options);
                data[p.GetType().FullName] = writer.items;
            }
            var objects = Objects.Select(o => new object[] { o.Id, o.Geometry, o.Attributes }).ToList();
            using (var s = File.Create(path)) new BinaryFormatter().Serialize(s, new object[] { Layers.list, objects, data });
            // The result is true unless an exception escapes, while Rhino's WriteFile reports a
            // failed write with false.
            return true;
        }

        // A fresh document (it becomes the active one) with the file's layers and objects; each
        // registered plug-in with data in the file reads it.
        public static RhinoDoc Open(string path)
        {
            object[] file;
            using (var s = File.OpenRead(path)) file = (object[])new BinaryFormatter().Deserialize(s);
            var doc = Create();
            doc.Layers.list.Clear();
            doc.Layers.list.AddRange((List<Layer>)file[0]);
            foreach (object[] o in (List<object[]>)file[1]) doc.Objects.Insert((Guid)o[0], (GeometryBase)o[1], (ObjectAttributes)o[2]);
            var data = (Dictionary<string, List<object>>)file[2];
            foreach (var p in PlugIn.Loaded.ToArray())
                if (data.TryGetValue(p.GetType().FullName, out var items)) p.CallRead(doc, new BinaryArchiveReader(items), new FileReadOptions());
            return doc;
        }

        // Closing the document.
        public void Dispose()
        {
            if (closed) return;
            closed = true;
            CloseDocument?.Invoke(this, new DocumentEventArgs(this));
            if (ActiveDoc == this) ActiveDoc = null;
        }
    }

    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly RhinoDoc doc;
        readonly List<RhinoObject> list = new List<RhinoObject>();
        internal ObjectTable(RhinoDoc doc) { this.doc = doc; }

        // The document keeps its own copy of the geometry.
        public Guid Add(GeometryBase geometry) => geometry == null ? Guid.Empty : Insert(Guid.NewGuid(), geometry.Duplicate(), new ObjectAttributes());
        internal Guid Insert(Guid id, GeometryBase geometry, ObjectAttributes attributes)
        {
            list.Add(new RhinoObject(doc, id, geometry, attributes));
            return id;
        }
        /// <summary>
        /// The quiet flag is ignored and no delete event is raised here, unlike Rhino, which raises
        /// its object-deleted event.
        /// </summary>
        public bool Delete(Guid objectId, bool quiet) => list.RemoveAll(o => o.Id == objectId) > 0;
        public RhinoObject FindId(Guid id) => list.Find(o => o.Id == id);
        public int UnselectAll()
        {
            int n = list.Count(o => o.selected);
            list.ForEach(o => o.selected = false);
            doc.RaiseDeselectAll();
            return n;
        }
        public IEnumerator<RhinoObject> GetEnumerator() => list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // A new document has the one layer "Default" at index 0.
    public class LayerTable
    {
        internal readonly List<Layer> list = new List<Layer> { new Layer { Name = "Default", Index = 0, Color = Color.Black } };
        public Layer FindName(string layerName) => list.Find(l => string.Equals(l.Name, layerName, StringComparison.OrdinalIgnoreCase));
        // The new layer's index, or -1 when the name is empty or taken.
        public int Add(string layerName, Color layerColor)
        {
            if (string.IsNullOrEmpty(layerName) || FindName(layerName) != null) return -1;
            list.Add(new Layer { Name = layerName, Color = layerColor, Index = list.Count });
            return list.Count - 1;
        }
    }

    public class ViewTable
    {
        internal ViewTable() { }
        /// <summary>
        /// Calls the enabled conduits directly and once, with a pipeline that draws nothing, where
        /// Rhino redraws each view and calls conduits for each viewport.
        /// </summary>
        public void Redraw() => DisplayConduit.DrawAll();
    }
}

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType
    {
        None = 0, AnyObject = 0, Point = 1, PointSet = 2, Curve = 4, Surface = 8, Brep = 16, Mesh = 32,
        PolysrfFilter = 2097152, Extrusion = 1073741824,
    }

    [Serializable]
    public class ObjectAttributes
    {
        public int LayerIndex { get; set; }
        public Color ObjectColor { get; set; } = Color.Black;
    }

    [Serializable]
    public class Layer
    {
        public string Name { get; set; }
        public int Index { get; set; }
        public Color Color { get; set; }
    }

    public class RhinoObject
    {
        internal bool selected;
        internal RhinoObject(RhinoDoc doc, Guid id, GeometryBase geometry, ObjectAttributes attributes)
        {
            Document = doc; Id = id; Geometry = geometry; Attributes = attributes;
        }
        public RhinoDoc Document { get; }
        public Guid Id { get; }
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; set; }
        public ObjectType ObjectType =>
            Geometry is Brep ? ObjectType.Brep : Geometry is Surface ? ObjectType.Surface : Geometry is Mesh ? ObjectType.Mesh
            : Geometry is PointCloud ? ObjectType.PointSet : Geometry is Curve ? ObjectType.Curve : ObjectType.None;
        /// <summary>
        /// Attribute changes already take effect directly here, so this only reports whether the
        /// object is still in its document's table; in Rhino this call moves the changes into the
        /// document.
        /// </summary>
        public bool CommitChanges() => Document.Objects.FindId(Id) == this;
        public bool Select(bool on)
        {
            selected = on;
            Document.RaiseSelect(on, this);
            return true;
        }
    }

    public class ObjRef
    {
        readonly RhinoObject obj;
        internal ObjRef(RhinoObject obj) { this.obj = obj; }
        public Guid ObjectId => obj.Id;
        public RhinoObject Object() => obj;
    }

    public class RhinoObjectSelectionEventArgs : EventArgs
    {
        internal RhinoObjectSelectionEventArgs(RhinoDoc doc, bool selected, RhinoObject[] objects)
        {
            Document = doc; Selected = selected; RhinoObjects = objects;
        }
        public RhinoDoc Document { get; }
        public bool Selected { get; }
        public RhinoObject[] RhinoObjects { get; }
    }

    public class RhinoDeselectAllObjectsEventArgs : EventArgs
    {
        internal RhinoDeselectAllObjectsEventArgs(RhinoDoc doc) { Document = doc; }
        public RhinoDoc Document { get; }
    }
}
