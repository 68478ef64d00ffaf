/*
 * Checks the chute inlet commands, which build an inlet face from two picked points and an option:
 * 0 for an arc, 1 for a rectangle. The face is sized so its area carries the inlet's tonnage at
 * its belt speed. Inlets are added through the settings panel, and the face is found again in the
 * document by the inlet's id. Area checks compare against the Flow constant, with 100 mm² of
 * leeway. Searches over long or short edges run under a time limit, so a search that never ends
 * fails instead of hanging.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IxtaRo;
using Rhino.Commands;
using Rhino.Geometry;
using Xunit;

namespace IxtaRo.Tests
{
    /// <summary>
    /// The panel lives in Application.OpenForms across tests, and Session.Panel uses
    /// SingleOrDefault. Dispose closes the panel so the next test does not find two open.
    /// </summary>
    public class InletTests : IDisposable
    {
        private readonly Session s = new Session();

        public void Dispose() => s.ClosePanel();

        // 1000 t/h at 3 m/s with the default 1800 kg/m³ needs 0.05144 m² (in mm²).
        private const double Flow = 1000.0 * 1000 / 3600 / 3 / 1800 * 1e6;

        /// <summary>
        /// Throws if the inlet's object was removed or is not a Brep.
        /// </summary>
        private Brep Face(FlowInlet inlet) => (Brep)s.Doc.Objects.FindId(inlet.GetInletId).Geometry;

        [Fact]
        public void LoadIsRefusedByTheLicenceServer()
        {
            string message = null;
            // Outside the Session's directly set lease, Load on a fresh plug-in returns
            // ErrorNoDialog.
            Assert.Equal(Rhino.PlugIns.LoadReturnCode.ErrorNoDialog, new IxtaRoPlugIn().Load(ref message));
        }

        [Fact]
        public void ChuteInletBuildsTheArcFaceThatCarriesTheFlow()
        {
            var inlet = s.AddInlet(1000, 3);
            // Option 0 builds an arc on a 1000 mm edge along X.
            Assert.Equal(Result.Success, s.Run("ChuteInlet", "0", "0,0,0", "1000,0,0"));

            var obj = s.Doc.Objects.FindId(inlet.GetInletId);
            Assert.Equal(s.Doc.Layers.FindName("NorleTro_inlet").Index, obj.Attributes.LayerIndex);
            // Flow is about 51,440 mm², so the face area must fall between about 51,340 and
            // 51,540.
            Assert.InRange(Face(inlet).GetArea(), Flow - 100, Flow + 100);
            // The face's normal is -Y; the first particle lies in the face and moves along it.
            var first = inlet.GetParticles[0];
            Assert.Equal(0, first.Position.Y, 9);
            // The 3 m/s belt speed becomes 3000 mm/s along the face normal, −Y.
            Assert.Equal(new[] { 0, -3000.0, 0 }, new[] { first.Velocity.X, first.Velocity.Y, first.Velocity.Z });
            Assert.Equal(new[] { 0, -1.0, 0 }, new[] { inlet.GetInletDirection.X, inlet.GetInletDirection.Y, inlet.GetInletDirection.Z });
            Assert.True(s.Data.m_inletArrowDraws[0].Enabled);
        }

        [Fact]
        public void ChuteInletRectangleReplacesTheEarlierFace()
        {
            var inlet = s.AddInlet(1000, 3);
            s.Run("ChuteInlet", "0", "0,0,0", "1000,0,0");
            var arcFace = inlet.GetInletId;

            // Option 1 on the same edge deletes the arc face.
            Assert.Equal(Result.Success, s.Run("ChuteInlet", "1", "0,0,0", "1000,0,0"));
            Assert.Null(s.Doc.Objects.FindId(arcFace));
            var box = Face(inlet).GetBoundingBox(true);
            Assert.InRange(Face(inlet).GetArea(), Flow - 100, Flow + 100);
            Assert.Equal(1000, box.Max.X - box.Min.X, 6);
            // The rectangle's height is Flow / 1000 mm ≈ 51.44 mm, which is why it falls between
            // 51 and 52.
            Assert.InRange(box.Max.Z - box.Min.Z, 51, 52);
            var count = inlet.GetParticles.Count;

            // Running the command again replaces the particles, the face and the arrow rather than
            // adding to them.
            s.Run("ChuteInlet", "1", "0,0,0", "1000,0,0");
            Assert.Equal(count, inlet.GetParticles.Count);
            Assert.Single(s.Doc.Objects);
            Assert.Single(s.Data.m_inletArrowDraws);
        }

        [Fact]
        public void ChuteInletTestRectangleIsOneLayerAtTheTypedSpacing()
        {
            var inlet = s.AddInlet(1000, 3);
            // The answers are option 1, a typed height of 200 and a particle spacing of 20, then
            // the two points.
            Assert.Equal(Result.Success, s.Run("ChuteInletTest", "1", "200", "20", "0,0,0", "1000,0,0"));

            var box = Face(inlet).GetBoundingBox(true);
            Assert.Equal(1000, box.Max.X - box.Min.X, 6);
            Assert.Equal(200, box.Max.Z - box.Min.Z, 6);
            var particles = inlet.GetParticles;
            Assert.All(particles, p => Assert.Equal(0, p.Position.Y, 6));
            // The first two particles sit 20 mm apart along X, which is the typed spacing.
            Assert.Equal(20, particles[1].Position.X - particles[0].Position.X, 6);

            // Option 0 asks for no height or spacing and sizes the arc to the flow.
            Assert.Equal(Result.Success, s.Run("ChuteInletTest", "0", "0,0,0", "1000,0,0"));
            Assert.InRange(Face(inlet).GetArea(), Flow - 100, Flow + 100);
        }

        /// <summary>
        /// Runs a command that must end: a height search that never meets the flow would hang.
        /// </summary>
        private Result RunToEnd(string command, params string[] answers)
        {
            // The command runs on a worker thread, so Wait can give up after one minute.
            // run.Result rethrows any exception wrapped in an AggregateException.
            var run = Task.Run(() => s.Run(command, answers));
            Assert.True(run.Wait(TimeSpan.FromMinutes(1)), command + " did not end");
            return run.Result;
        }

        [Fact]
        public void InletSearchMeetsTheFlowOnLongEdgesAndRefusesTooShortArcs()
        {
            var inlet = s.AddInlet(1000, 3);
            // Edges of 10 m and 30 m still have to meet the flow area.
            Assert.Equal(Result.Success, RunToEnd("ChuteInlet", "1", "0,0,0", "10000,0,0"));
            Assert.InRange(Face(inlet).GetArea(), Flow - 100, Flow + 100);
            Assert.Equal(Result.Success, RunToEnd("ChuteInlet", "0", "0,0,0", "30000,0,0"));
            Assert.InRange(Face(inlet).GetArea(), Flow - 100, Flow + 100);
            Assert.Equal(Result.Success, RunToEnd("ChuteInletTest", "0", "0,0,0", "30000,0,0"));
            Assert.InRange(Face(inlet).GetArea(), Flow - 100, Flow + 100);

            // A half circle on a 300 mm edge holds 0.035 m², less than the flow needs.
            var face = inlet.GetInletId;
            // For the same short edge, ChuteInlet reports Failure and ChuteInletTest reports
            // Cancel. In both cases the earlier face remains the only object.
            Assert.Equal(Result.Failure, RunToEnd("ChuteInlet", "0", "0,0,0", "300,0,0"));
            Assert.Contains("Please select the points again.", s.Output);
            Assert.Equal(Result.Cancel, RunToEnd("ChuteInletTest", "0", "0,0,0", "300,0,0"));
            Assert.Contains("Please select the points again.", s.Output);
            Assert.Equal(face, s.Doc.Objects.Single().Id);
        }

        [Fact]
        public void InletMistakesLeaveTheDocumentUnchanged()
        {
            // With no inlet yet, ChuteInlet fails with a general message.
            Assert.Equal(Result.Failure, s.Run("ChuteInlet"));
            Assert.Contains("Something's gone wrong", s.Output);
            Assert.Equal(Result.Cancel, s.Run("ChuteInletTest"));

            // A tonnage of 0 is refused with a prompt for tonnage and speed.
            s.AddInlet(0, 3);
            Assert.Equal(Result.Failure, s.Run("ChuteInlet"));
            Assert.Contains("Please set the tonnage and belt speed.", s.Output);

            s.AddInlet(1000, 3);
            // Option 2 and option −1 are both outside the two valid choices.
            Assert.Equal(Result.Failure, s.Run("ChuteInlet", "2"));
            Assert.Contains("Invalid options, please try again.", s.Output);
            Assert.Equal(Result.Cancel, s.Run("ChuteInletTest", "-1"));
            Assert.Contains("Invalid options, please try again.", s.Output);
            // Identical points give no edge to build on.
            Assert.Equal(Result.Failure, s.Run("ChuteInlet", "0", "5,5,0", "5,5,0"));
            Assert.Contains("Please select the points again.", s.Output);
            // An empty spacing answer cancels the test command.
            Assert.Equal(Result.Cancel, s.Run("ChuteInletTest", "1", "200", "", "0,0,0", "1000,0,0"));

            Assert.Empty(s.Doc.Objects);
            Assert.All(s.Data.GetFlowInlets, inlet => Assert.Empty(inlet.GetParticles));
        }
    }
}
