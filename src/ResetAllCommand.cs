/*
 * Returns the simulation to an empty state. Particles, inlet regions and their particles are
 * removed. The four arrow conduit lists, the rigid, legend and time conduits are disabled, and the
 * point cloud is emptied. The stored meshes, geometry and rigid lists are cleared, and the view is
 * redrawn before the geometry data is cleared.
 */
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

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Rhino.RhinoApp.WriteLine("Reset All", EnglishName);
            var plugin = IxtaRoPlugIn.Instance;

            plugin.SimulationData.clearParticles();
            List<Point3d> noPoints = new List<Point3d>();
                // Each inlet loses its particles and arrow, and its Brep is deleted from the
                // document with quiet set to true.
                plugin.SimulationData.GetFlowInlets.ForEach(inlet =>
                {
                    inlet.ClearInletParticles();
                    var guid = inlet.GetInletId;
                    inlet.ClearInletArrow();
                    doc.Objects.Delete(guid, true);
                });
            // Conduits are disabled rather than only dropped from the lists, since an enabled
            // conduit keeps drawing; only the inlet and belt lists are emptied afterwards, and the
            // rotation and vibration lists stay in place, disabled.
            plugin.SimulationData.m_inletArrowDraws.ForEach(draw =>
            {
                draw.Enabled = false;
            });
            plugin.SimulationData.m_beltArrowDraws.ForEach(draw =>
            {
                draw.Enabled = false;
            });
            plugin.SimulationData.m_rotationArrowDraws.ForEach(draw =>
            {
                draw.Enabled = false;
            });
            plugin.SimulationData.m_vibrationArrowDraws.ForEach(draw =>
            {
                draw.Enabled = false;
            });

            var pointCloudConduit = plugin.SimulationData.getConduit;
            var legendConduit = plugin.SimulationData.getLegendConduit;
            var timeConduit = plugin.SimulationData.GetTimeConduit;
            var rigids = FlexClass.FlexBuffers.rigids;

            rigids.Clear();

            SimData.RigidConduit rigidConduit = plugin.SimulationData.m_rigidConduit;
            if (rigidConduit != null)
            {
                rigidConduit.Enabled = false;
            }

            // Setting an empty point list leaves the cloud conduit in place but draws no
            // particles.
            if (pointCloudConduit.bmDrawList != null)
            {
                pointCloudConduit.bmDrawList.SetPoints(noPoints);
            }
            if (legendConduit != null)
            {
                legendConduit.Enabled = false;
            }
            if (timeConduit != null)
            {
                timeConduit.Enabled = false;
            }

            doc.Views.Redraw();

            plugin.SimulationData.ClearMesh();
            plugin.SimulationData.ClearGeom();
            plugin.SimulationData.ClearGeomId();
            plugin.SimulationData.ClearAllGeoms();


            plugin.SimulationData.m_inletArrowDraws.Clear();
            plugin.SimulationData.m_beltArrowDraws.Clear();
            
            // The original rigid list is cleared along with the working rigid buffer.
            var orig = plugin.SimulationData.GetOrigRigids;
            rigids.Clear();
            orig.Clear();

            return Result.Success;
        }
    }
}
