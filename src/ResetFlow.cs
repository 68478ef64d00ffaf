using System.Collections.Generic;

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
	public class ResetFlow : Rhino.Commands.Command
	{
		private static ResetFlow _instance;
		private FlexClass flex;
		public ResetFlow()
		{
			_instance = this;
		}

		public static ResetFlow Instance
		{
			get { return _instance; }
		}

		public override string EnglishName
		{
			get { return "ResetFlow"; }
		}

        // Run Command
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			RhinoApp.WriteLine("Reset Particle Flow", EnglishName);

		    //Get Plugin
		    var plugin = IxtaRoPlugIn.Instance;
			flex = plugin.SimulationData.getFlex;
			// Native particle memory is freed before the managed particle data is cleared.
			flex.ClearParticles(); // gets rid of cuda memory pointers and stuff

			// clear data
			plugin.SimulationData.clearParticles();

			// Set point cloud to zero
			List<Point3d> ptList = new List<Point3d>();
            // An empty point list makes the point cloud conduit draw nothing.
			SimData.PointCloudConduit pointCloudConduit = plugin.SimulationData.getConduit;
			// The conduit may have no draw list yet if nothing was simulated.
			if (pointCloudConduit.bmDrawList != null)
            {
				pointCloudConduit.bmDrawList.SetPoints(ptList);
			}

			// reset time
			plugin.SimulationData.resetTotalTick();

			// clear timestep enabled
			SimData.TimeConduit timeConduit = plugin.SimulationData.GetTimeConduit;
			if (timeConduit != null)
            {
				timeConduit.Enabled = false;
            }

			// set rigids to zero
			FlexClass.FlexBuffers.rigids.Clear();
			// The static rigid buffer is emptied before the engine's rigids are zeroed.
			flex.SetRigidsToZero();

			// turn spheres visual off
			SimData.RigidConduit rigidConduit = plugin.SimulationData.m_rigidConduit;
			if (rigidConduit != null)
			{
				rigidConduit.Enabled = false;
			}

			// clear rigids and redraw viewport
			doc.Views.Redraw(); 
			// Marked rigids are cleared after the redraw, so spheres are hidden first.
			plugin.SimulationData.m_rigidMarked.Clear();

			return Result.Success;
		}
	}
}
