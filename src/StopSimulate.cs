/*
 * Requests cancellation of the simulation task and disposes the task only if it already reports
 * Canceled. It then writes the particle list back through SetParticles and re-enables the panel
 * buttons.
 */
using System.Collections.Generic;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System.Threading.Tasks;

namespace IxtaRo
{
    [CommandStyle(Style.ScriptRunner)]
	public class StopSimulate : Rhino.Commands.Command
	{
		private static StopSimulate _instance;
		public StopSimulate()
		{
			_instance = this;
		}

		public static StopSimulate Instance
		{
			get { return _instance; }
		}

		public override string EnglishName
		{
			get { return "StopSimulation"; }
		}

        // Run Command
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			RhinoApp.WriteLine("Stop Particle Physics Simulation", EnglishName);

			IxtaRoPlugIn plugin = IxtaRoPlugIn.Instance;

			// Cancel only signals the token; the task stops when its own code notices the signal,
			// so it may still be running here.
			plugin.SimulationData.GetTokenSource.Cancel();
			Task<int> task = plugin.SimulationData.GetTask;
			if (task.IsCanceled)
			{
				task.Dispose();
			}
			List<FlexPart> particles = plugin.SimulationData.GetParticle;
			plugin.SimulationData.SetParticles(particles);

			// enables the ability to interact with the simulation again
			System.Windows.Forms.Form activeForm = System.Windows.Forms.Form.ActiveForm;
			// The buttons are re-enabled only when a Windows Forms form is active; otherwise they
			// keep their current state.
			if (activeForm != null)
            {
				Forms.MainPanelTab.ToggleInletButton(true);
				Forms.MainPanelTab.ToggleCollisionGeometryButton(true);
				Forms.MainPanelTab.ToggleResetFlowButton(true);
				Forms.MainPanelTab.ToggleResetAllButton(true);
			}

			return Result.Success;
		}
	}
}
