/*
 * For every particle inlet, clears its particles, deletes its document object and blanks its
 * stored id. It then writes the inlet list back and hides, then drops, the inlet arrows.
 */
using System;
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
    public class ResetInlet : Rhino.Commands.Command
	{
		private static ResetInlet _instance;
		public ResetInlet()
		{
			_instance = this;
		}

		public static ResetInlet Instance
		{
			get { return _instance; }
		}

		public override string EnglishName
		{
			get { return "ResetInlet"; }
		}

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			RhinoApp.WriteLine("Reset Particle Inlet", EnglishName);

			IxtaRoPlugIn plugin = IxtaRoPlugIn.Instance;
			List<FlowInlet> inlets = plugin.SimulationData.GetFlowInlets;
			inlets.ForEach(inlet => { 
			    inlet.ClearInletParticles();
			    Guid guid = inlet.GetInletId;
			    // Passing true as the quiet flag suppresses the message box Rhino would show if
			    // the object cannot be deleted. Guid.Empty afterwards marks the inlet as having no
			    // object.
			    doc.Objects.Delete(guid, true);
			    inlet.SetInletId(Guid.Empty); 
			});

			plugin.SimulationData.SetAllInlets(inlets);

			List<SimData.DrawArrowHeadsConduitCommon> inletArrows = plugin.SimulationData.m_inletArrowDraws;
			inletArrows.ForEach(draw => {
				draw.Enabled = false;
			});

			// The redraw follows the disabling step so the arrows vanish from the views.
			doc.Views.Redraw();

			inletArrows.Clear();
			plugin.SimulationData.m_inletArrowDraws.Clear();

			return Result.Success;
		}
	}
}
