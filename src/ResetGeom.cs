/*
 * Clears all collision geometry from the simulation data and switches off the belt, rotation and
 * vibration arrows drawn for it, then redraws the views. Each arrow conduit is disabled before its
 * list is emptied, because removing a conduit from a list does not stop it drawing.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace IxtaRo
{
    [CommandStyle(Style.ScriptRunner)]
    public class ResetGeom : Rhino.Commands.Command
    {
        static ResetGeom _instance;
        public ResetGeom()
        {
            _instance = this;
        }

        public static ResetGeom Instance => _instance;

        public override string EnglishName => "ResetGeom";

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("Reset Collision Geometries", EnglishName);

            IxtaRoPlugIn plugin = IxtaRoPlugIn.Instance;

            // These four calls empty the mesh, geometry, id and geometry-entry collections held by
            // SimulationData, in that order.
            plugin.SimulationData.ClearMesh();
            plugin.SimulationData.ClearGeom();
            plugin.SimulationData.ClearGeomId();
            plugin.SimulationData.ClearAllGeoms();

            // Only conduits whose m_line is set are touched: each is disabled and its line reset
            // to the default value. The same step repeats for the rotation and vibration arrows.
            plugin.SimulationData.m_beltArrowDraws.ForEach(draw =>
            {
                if (draw.m_line != null)
                {
                    draw.Enabled = false;
                    draw.m_line = default;
                }
            });

            plugin.SimulationData.m_rotationArrowDraws.ForEach(draw =>
            {
                if (draw.m_line != null)
                {
                    draw.Enabled = false;
                    draw.m_line = default;
                }
            });
            
            plugin.SimulationData.m_vibrationArrowDraws.ForEach(draw =>
            {
                if (draw.m_line != null)
                {
                    draw.Enabled = false;
                    draw.m_line = default;
                }
            });

            // The lists are emptied only after every conduit in them has been switched off.
            plugin.SimulationData.m_beltArrowDraws.Clear();
            plugin.SimulationData.m_rotationArrowDraws.Clear();
            plugin.SimulationData.m_vibrationArrowDraws.Clear();
            
            doc.Views.Redraw();

            return Result.Success;
        }
    }
}
