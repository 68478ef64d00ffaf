/*
 * Opens the main settings panel as a modeless window owned by the Rhino main window, seeding it
 * from the simulation data, and keeps one panel instance alive until it is closed.
 */
using System;
using Rhino;
using Rhino.Commands;
using System.Windows.Forms;

namespace IxtaRo
{
    [CommandStyle(Style.ScriptRunner)]
    public class MainPanelCommand : Command
    {
        private static MainPanelCommand _instance;
        private Forms.MainPanelTab MainForm { get; set; }
        public MainPanelCommand()
        {
            _instance = this;
        }

        ///<summary>The only instance of the MainPanelCommand command.</summary>
        public static MainPanelCommand Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "NorleTroPanel"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var plugin = IxtaRoPlugIn.Instance;

            // A lease that is not valid ends the command with Failure before any form is created.
            if (plugin.pluginLease.CloudZooLeaseIsValid == false) { return Result.Failure; }

            // While a panel is open, running the command again does nothing and returns Success.
            if (MainForm == null)
            {

                var data = plugin.SimulationData;
                var flexParam = data.getFlex;
                MainForm = new Forms.MainPanelTab();
                MainForm.FormClosed += OnFormClosed;

                // Bulk density is only passed on when it is greater than −1.
                if (data.m_bulkDensity > -1)
                {
                    Forms.MainPanelTab.setBulkDensity(data.m_bulkDensity);
                }


                Forms.MainPanelTab.setParticleSize(flexParam.getParticleSize());
                Forms.MainPanelTab.SetTimeStep(data.m_timeStepSelect);
                Forms.MainPanelTab.setRigidColourRadio(flexParam.getRigidColourSel());

                MainForm.Show(RhinoWindows.RhinoWinApp.MainWindow);
            }


            return Result.Success;
        }

        /// <summary>
        /// Disposing and nulling the form lets the next run build a fresh panel.
        /// </summary>
        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            MainForm.Dispose();
            MainForm = null;
        }
    }
}
