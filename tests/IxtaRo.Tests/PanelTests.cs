/*
 * Drives the settings panel form directly. The panel command opens it only while a lease is set
 * and fills its controls from the simulation data. Each control edit writes back to the data at
 * once. Buttons run commands that read answers queued beforehand with Session.Type. A second test
 * checks that stopping the simulation cancels the token and re-enables the panel's buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IxtaRo.Forms;
using Rhino.Commands;
using Rhino.Geometry;
using Xunit;

namespace IxtaRo.Tests
{
    public class PanelTests : IDisposable
    {
        /// <summary>
        /// The session starts without a lease, so the first panel command is refused.
        /// </summary>
        private readonly Session s = new Session(lease: false);

        public void Dispose() => s.ClosePanel();

        /// <summary>
        /// Counts every open panel form in the application, so a duplicate panel would show as 2.
        /// </summary>
        private int OpenPanels => Application.OpenForms.OfType<MainPanelTab>().Count();

        [Fact]
        public void PanelOpensOnceWithALeaseAndWritesBackEveryField()
        {
            Assert.Equal(Result.Failure, s.Run("NorleTroPanel"));
            Assert.Equal(0, OpenPanels);

            s.Plugin.setPluginLease(true);
            // These values are set before opening, to show that the panel reads them in.
            s.Data.m_bulkDensity = 1600;
            s.Data.getFlex.setParticleSize(25);
            s.Data.m_timeStepSelect = 2;
            s.Data.getFlex.setRigidColourSel(1);
            Assert.Equal(Result.Success, s.Run("NorleTroPanel"));
            var panel = s.Panel;
            Assert.Equal(1600, panel.numBulkDensity.Value);
            Assert.Equal(25, panel.numParticleSize.Value);
            Assert.Equal(2, panel.comboTimeStep.SelectedIndex);
            // A rigid colour selection of 1 appears as the speed-colour radio button.
            Assert.True(panel.radioSpeedColour.Checked);
            // A second run reuses the open panel instead of opening another.
            Assert.Equal(Result.Success, s.Run("NorleTroPanel"));
            Assert.Equal(1, OpenPanels);

            panel.numBulkDensity.Value = 1700;
            panel.numParticleSize.Value = 40;
            panel.comboTimeStep.SelectedIndex = 1;
            panel.radioOriginalColour.Checked = true;
            panel.numMaterialType.Value = 9;
            panel.numDischargeSpeed.Value = 3.5m;
            Assert.Equal(1700, s.Data.m_bulkDensity);
            Assert.Equal(40, s.Data.getParticleSize());
            Assert.Equal(1, s.Data.m_timeStepSelect);
            // Time-step index 1 gives the Flex time step 0.005.
            Assert.Equal(0.005, s.Data.getFlex.GetTimeStep());
            Assert.Equal(0, s.Data.getFlex.getRigidColourSel());
            Assert.Equal(9, s.Data.m_materialType);
            // Material type 9 also rewrites the info conduit's text.
            Assert.Equal("Material No. 9\nVery Cohesive", s.Data.GetInfoConduit.m_text);
            Assert.Equal(3.5, s.Data.m_dischargeBeltSpeed);

            s.AddInlet(1000, 3);
            s.AddInlet(500, 2);
            // Adding an inlet selects it, so the second one leaves the index at 1.
            Assert.Equal(1, s.Data.m_localInletIndex);
            panel.comboInlet.SelectedIndex = 0;
            Assert.Equal(0, s.Data.m_localInletIndex);
            // After choosing inlet 0, the tonnage edit reaches only that inlet: (1200, 500).
            panel.numTonnage.Value = 1200;
            Assert.Equal(new[] { 1200.0, 500 }, s.Data.GetFlowInlets.Select(i => i.m_tonnage));
            Assert.Equal(new[] { 3.0, 2 }, s.Data.GetFlowInlets.Select(i => i.m_inletBeltSpeed));

            // The answers are queued before the click because the button runs the inlet command,
            // which reads them.
            s.Type("0", "0,0,0", "1000,0,0");
            panel.buttonInlet.PerformClick();
            Assert.NotEmpty(s.Data.GetFlowInlets[0].GetParticles);
            s.Type(s.AddBox(0, 0, 0, 10, 10, 10).ToString());
            panel.buttonCollisionGeometry.PerformClick();
            Assert.Single(s.Data.GetAllGeoms);
            // Particles are set by hand so that reset flow has something to clear.
            s.Data.SetParticles(new List<FlexPart> { new FlexPart(new Point3d(), new Vector3d(), 0, false, 0, 1, true) });
            panel.buttonResetFlow.PerformClick();
            Assert.Empty(s.Data.GetParticle);
            // Reset all clears the collision geometry and the inlet's particles.
            panel.buttonResetAll.PerformClick();
            Assert.Empty(s.Data.GetAllGeoms);
            Assert.Empty(s.Data.GetFlowInlets[0].GetParticles);

            s.ClosePanel();
            Assert.Equal(0, OpenPanels);
            // Reopening builds a new form, which reloads inlet 0's tonnage of 1200 and speed of 3.
            Assert.Equal(Result.Success, s.Run("NorleTroPanel"));
            Assert.NotSame(panel, s.Panel);
            Assert.Equal(0, s.Panel.comboInlet.SelectedIndex);
            Assert.Equal(1200, s.Panel.numTonnage.Value);
            Assert.Equal(3, s.Panel.numInletSpeed.Value);
        }

        [Fact]
        public void StopSimulationCancelsKeepsParticlesAndEnablesTheButtons()
        {
            s.Plugin.setPluginLease(true);
            s.Run("NorleTroPanel");
            var panel = s.Panel;
            // The window manager makes the panel the active form, as a user's click would.
            panel.Activate();
            // Pumps the message queue up to 50 times, 20 ms apart (about one second), until some
            // form is active.
            for (int i = 0; i < 50 && Form.ActiveForm == null; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            var particles = new List<FlexPart> { new FlexPart(new Point3d(1, 2, 3), new Vector3d(), 0, false, 0, 1, true) };
            s.Data.SetParticles(particles);
            // All four buttons are disabled first, so that StopSimulation re-enabling them can be
            // seen.
            MainPanelTab.ToggleInletButton(false);
            MainPanelTab.ToggleCollisionGeometryButton(false);
            MainPanelTab.ToggleResetFlowButton(false);
            MainPanelTab.ToggleResetAllButton(false);
            Assert.False(panel.buttonInlet.Enabled || panel.buttonCollisionGeometry.Enabled || panel.buttonResetFlow.Enabled || panel.buttonResetAll.Enabled);

            Assert.Equal(Result.Success, s.Run("StopSimulation"));
            Assert.True(s.Data.GetTokenSource.IsCancellationRequested);
            // Stopping keeps the same particle list object rather than clearing or replacing it.
            Assert.Same(particles, s.Data.GetParticle);
            Assert.True(panel.buttonInlet.Enabled && panel.buttonCollisionGeometry.Enabled && panel.buttonResetFlow.Enabled && panel.buttonResetAll.Enabled);
        }
    }
}
