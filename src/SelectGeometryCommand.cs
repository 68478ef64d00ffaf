/*
 * Registers a Rhino command that lets the user pick breps, extrusions or surfaces and turns them
 * into meshes kept in the plugin's shared simulation data. Each newly picked object gets one
 * parent Geoms holding its bounding box and all its meshes. Each mesh is also appended to the
 * shared mesh list and gets its own Geoms entry linked back to that parent. Object ids are
 * recorded in GetGeomId so later runs skip objects already meshed.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace IxtaRo
{
    [CommandStyle(Style.ScriptRunner)]
    public class SelectGeometryCommand : Command
    {
        /// <summary>
        /// Set by the constructor; Instance returns the last constructed command, or null before
        /// any is built.
        /// </summary>
        static SelectGeometryCommand _instance;
        public SelectGeometryCommand()
        {
            _instance = this;
        }
        public static SelectGeometryCommand Instance
        {
            get { return _instance; }
        }
        public override string EnglishName
        {
            get
            {
                return "SelectGeometryForPhysics";
            }
        }

        /// <summary>
        /// Meshes the picked surfaces or polysurfaces into collision geometry: one Geoms entry for
        /// each object in GetAllGeoms, and one for each of its meshes in getGeom. Each mesh is
        /// tagged with its object's id and its own index.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("Select the collision geometries", EnglishName);
            var plugin = IxtaRoPlugIn.Instance;
            var sd = plugin.SimulationData;

            GetObject go = new GetObject();
            go.SetCommandPrompt("Select surfaces or polysurfaces, it will be meshed automatically");
            go.GeometryFilter = ObjectType.Brep | ObjectType.Extrusion | ObjectType.Surface | ObjectType.PolysrfFilter;
            go.GroupSelect = true;
            go.SubObjectSelect = false;
            go.EnableClearObjectsOnEntry(false);
            go.EnableUnselectObjectsOnExit(false);
            go.DeselectAllBeforePostSelect = false;
            // Requires at least one object with no upper limit; any other outcome, such as the
            // user escaping, ends the command as cancelled.
            if (go.GetMultiple(1, 0) != GetResult.Object)
                return Result.Cancel;

            for (int i = 0; i < go.ObjectCount; i++)
            {
                RhinoObject rObj = go.Object(i).Object();
                // The picker is told not to unselect on exit, so each object is deselected here
                // instead.
                rObj.Select(false);
                var id = rObj.Id;
                // Picking an object twice keeps its first meshes.
                if (sd.GetGeomId.Contains(id.ToString()))
                    continue;

                // Geometry that is not already a Brep is cast to Surface and wrapped in a Brep, so
                // both cases mesh the same way.
                Brep brep = rObj.Geometry as Brep ?? Brep.CreateFromSurface((Surface)rObj.Geometry);
                BoundingBox box = brep.GetBoundingBox(true);
                // geomId is the count before the parent is added at the end of the loop, so the
                // first parent gets 0 and the next gets 1.
                Geoms parent = new Geoms { m_guid = id, geomId = sd.GetAllGeoms.Count, m_shapeCenter = box.Center, m_localBox = box };
                foreach (Mesh mesh in Mesh.CreateFromBrep(brep, MeshingParameters.Default))
                {
                    // Read before the Add, so the index equals the mesh's position in GetMesh:
                    // with 3 meshes stored, the next gets 3.
                    int meshIndex = sd.GetMesh.Count;
                    mesh.SetUserString("Id", id.ToString());
                    mesh.SetUserString("meshIndex", meshIndex.ToString());
                    sd.GetMesh.Add(mesh);
                    parent.AddMesh(mesh);

                    Geoms entry = new Geoms { m_guid = id, geomId = parent.geomId, m_meshIndex = meshIndex, m_shapeCenter = box.Center, m_localBox = box };
                    entry.AddMesh(mesh);
                    entry.m_parent.Add(parent);
                    sd.getGeom.Add(entry);
                }
                sd.GetAllGeoms.Add(parent);
                sd.GetGeomId.Add(id.ToString());
            }

            // Redraws so the deselection shows in the views.
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
