using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using static IxtaRo.IxtaRoPlugIn;
using ProtoBuf;

using Rhino.Display;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.UI;
using System.Windows.Forms;


namespace IxtaRo
{
    /// <summary>
    /// Saves one restore point, the current particle states plus simulated time, into the plug-in's
    /// simulation data.
    /// </summary>
    public class CreateRestoreCommand : Command
    {
        public CreateRestoreCommand()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static CreateRestoreCommand Instance
        {
            get; private set;
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "CreateRestoreCommand"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("Create a restore point for VeloxSim data", this.EnglishName);

            var plugin = IxtaRoPlugIn.Instance;

            var restoreList = plugin.SimulationData.m_restorePoints;

            // A missing list is created and stored back so later restore points land in the same
            // list.
            if (restoreList == null)
            {
                restoreList = new List<RestoreClass>();
                plugin.SimulationData.m_restorePoints = restoreList;
            }


            // Each particle is converted to its serializable form, so the restore point holds
            // values taken at this moment rather than the live particle objects.
            List<FlexPartProto> flexList = plugin.SimulationData.GetParticle.ConvertAll(x => x.ConvertToFlexPartProto());

            double totalTicks = plugin.SimulationData.GetTotalTick;

            double timeStep = plugin.SimulationData.getFlex.GetTimeStep();

            // Simulated time is tick count times step length, e.g. 600 ticks at a 0.01 step gives
            // 6.0.
            double time = totalTicks * timeStep;


            // With no particles nothing is added, yet the command still reports success.
            if (flexList.Count > 0)
            {
                RestoreClass restoreClass = new RestoreClass(time, flexList);
                restoreList.Add(restoreClass);
            }

            return Result.Success;
        }
    }
}
