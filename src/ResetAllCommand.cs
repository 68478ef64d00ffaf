using Rhino;
using Rhino.Commands;
using System.Collections.Generic;
using Rhino.Geometry;

namespace IxtaRo
{
    [CommandStyle(Style.ScriptRunner)]
    public class ResetAllCommand : Command
    {
        static ResetAllCommand _instance;
        FlexClass flex;
        public ResetAllCommand()
        {
            _instance = this;
        }

        ///<summary>The only instance of the ResetAllCommand command.</summary>
        public static ResetAllCommand Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "ResetAll"; }
        }

        /// <summary>
        /// Clears particles, inlet surfaces, arrow and overlay conduits, geometry lists and rigid
        /// buffers, returning the simulation to empty.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Rhino.RhinoApp.WriteLine("Reset All", EnglishName);
            var plugin = IxtaRoPlugIn.Instance;
            flex = plugin.SimulationData.getFlex;

            plugin.SimulationData.clearParticles();
            List<Point3d> point3d = new List<Point3d>();
            point3d.Clear();
                // Each inlet surface is deleted from the document with its particles. The inlet
                // entries themselves stay in the list.
                plugin.SimulationData.GetFlowInlets.ForEach(inlet =>
                {
                    inlet.ClearInletParticles();
                    var guid = inlet.GetInletId;
                    inlet.ClearInletArrow();
                    doc.Objects.Delete(guid, true);
                });
            // Conduits are disabled before the lists are cleared; without this, conduits left out
            // of the lists would keep drawing.
            plugin.SimulationData.m_inletArrowDraws.ForEach(draw =>
            {
                var line = draw.m_line;
                draw.Enabled = false;

            });
            plugin.SimulationData.m_beltArrowDraws.ForEach(draw =>
            {
                var line = draw.m_line;
                    draw.Enabled = false;

            });
            plugin.SimulationData.m_rotationArrowDraws.ForEach(draw =>
            {
                var line = draw.m_line;
                draw.Enabled = false;
            });
            plugin.SimulationData.m_vibrationArrowDraws.ForEach(draw =>
            {
                var line = draw.m_line;
                draw.Enabled = false;
            });

            var PointCloudConduit = plugin.SimulationData.getConduit;
            var LegendConduit = plugin.SimulationData.getLegendConduit;
            var TimeConduit = plugin.SimulationData.GetTimeConduit;
            var rigids = FlexClass.FlexBuffers.rigids;

            rigids.Clear();

            SimData.RigidConduit cdt = plugin.SimulationData.m_rigidConduit;
            if (cdt != null)
            {
                cdt.Enabled = false;
            }

            if (PointCloudConduit.bmDrawList != null)
            {
                // An empty list is pushed so the point cloud draws nothing on the redraw that
                // follows.
                PointCloudConduit.bmDrawList.SetPoints(point3d);
            }
            if (LegendConduit != null)
            {
                LegendConduit.Enabled = false;
            }
            if (TimeConduit != null)
            {
                TimeConduit.Enabled = false;
            }

            doc.Views.Redraw();

            plugin.SimulationData.ClearMesh();
            plugin.SimulationData.ClearGeom();
            plugin.SimulationData.ClearGeomId();
            plugin.SimulationData.ClearAllGeoms();


            plugin.SimulationData.m_inletArrowDraws.Clear();
            plugin.SimulationData.m_beltArrowDraws.Clear();
            
            // Rigids are cleared again with the originals, after the geometry clears, so nothing
            // repopulated in between survives.
            var orig = plugin.SimulationData.GetOrigRigids;
            rigids.Clear();
            orig.Clear();

            return Result.Success;
        }
    }
}
