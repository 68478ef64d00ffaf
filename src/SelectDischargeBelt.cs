/*
 * Lets the user pick one surface or polysurface and makes it the discharge belt. Each simulation
 * geometry entry with a parent carrying the picked object's id becomes a belt entry, replacing the
 * previous belt list. If the picked object was already a belt, the geometry entry in the same row
 * gets back the original rigid colour recorded for that object. The belt entries are the same
 * objects held in the main geometry list, so ClearAll on them also affects that list.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Linq;

namespace IxtaRo
{
    public class SelectDischargeBelt : Command
    {
        static SelectDischargeBelt _instance;
        public SelectDischargeBelt()
        {
            _instance = this;
        }

        ///<summary>The only instance of the SelectDischargeBelt command.</summary>
        public static SelectDischargeBelt Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "SelectDischargeBelt"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var plugin = IxtaRoPlugIn.Instance;

            // Without a valid lease the command ends with Failure before any prompt.
            if (plugin.pluginLease.CloudZooLeaseIsValid == false) { return Result.Failure; }
            int meshIndex = 0;
            var sd = plugin.SimulationData;
            var geomsDefault = sd.getGeom;
            var belts = sd.GetTransGeom;
            var originalRigids = sd.GetOrigRigids;
            
            GetObject go = new GetObject();
            go.SetCommandPrompt("Select a surface or polysurface as the discharge belt");
            go.GeometryFilter = ObjectType.Surface | ObjectType.PolysrfFilter;
            go.GroupSelect = false;
            go.SubObjectSelect = false;
            go.EnableClearObjectsOnEntry(false);
            go.EnableUnselectObjectsOnExit(false);
            go.DeselectAllBeforePostSelect = false;
            // Exactly one object is taken, and cancelling returns the prompt's result; selection
            // is kept on entry and exit, and the picked object is then deselected.
            go.GetMultiple(1, 1);
            if (go.CommandResult() != Result.Success)
                return go.CommandResult();
            var objRef = go.Object(0).Object();

            if (null != objRef)
                objRef.Select(false);

            var obj = doc.Objects.FindId(objRef.Id);

            // An entry matches when any of its parents has the picked id; an object with no
            // matching entries leaves the belt list empty once it is cleared below.
            List<Geoms> finalGeom = (from Geoms g in geomsDefault
                                     where g.m_parent.Select(x => x.m_guid).Contains(obj.Id)
                                     select g).ToList();
            foreach (Geoms entry in geomsDefault)
            {
                var entryMeshes = entry.GetMeshes;
                foreach (Mesh m in entryMeshes)
                {
                    int index = Convert.ToInt32(m.GetUserString("meshIndex"));
                    if (index >= meshIndex)
                    {
                        meshIndex = index + 1;
                    }
                }
            }
            var guid = obj.Id;
            List<Geoms> sameGeom = (from Geoms g in belts
                                    where g.m_guid == guid
                                    select g).ToList();

            // A non-empty match means this object was picked as the belt before; the row of the
            // first match locates the geometry entry to restore.
            if (sameGeom.Count>0)
            {
                var rowIndex = sameGeom.FirstOrDefault().m_rowIndex;
                var sameRow = geomsDefault.Where(s => s.m_rowIndex == rowIndex);
                if (sameRow != null)
                {
                    var geomIndex = geomsDefault.IndexOf(sameRow.FirstOrDefault());
                    var rigidColours = originalRigids.Where(s => s.m_guid == guid).Select(x => x.m_originalRigidColour);
                    if (rigidColours.Count()>0)
                    {
                        // The colour is the one of the rigid whose id matches the picked object.
                        geomsDefault[geomIndex].m_originalRigidColour = rigidColours.First();

                    }

                }
            }
            // The earlier belt is dropped only once a new one is picked and its entries were read.
            belts.Clear();
            belts.ForEach(delegate (Geoms geom) {geom.m_trans_bool = false; });
            var beltIndex = 0;
            
            // Each matched entry is cleared with ClearAll before it is stored, so it carries no
            // data from before its selection.
            foreach (Geoms geoms in finalGeom)
            {
                // IndexOf returns -1 when the entry is not in belts yet; it is then added.
                beltIndex = belts.IndexOf(geoms);
                geoms.ClearAll();
                if (beltIndex < 0)
                    belts.Add(geoms);
                else
                    belts[beltIndex] = geoms;
            }

            return Result.Success;
        }
    }
}
