/*
 * Tests the plug-in's document handling and commands through a Session, which runs commands by
 * name with their string inputs and exposes the document, the plug-in, its data and the output
 * text. Build lays out one full set-up that several tests share: a collision box with rotation,
 * vibration and wear, a rigid body, an inlet, three particles and 600 ticks. The tests check
 * several things: that a saved file reopens into a new plug-in's data and is drawn, that closing
 * the document disables every display and empties the data, and that each reset clears only its
 * own part. They also cover selection info, restore points, export and the licence messages.
 * FlexClass.FlexBuffers.rigids is static, so tests check it is empty before relying on what fills
 * it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.Geometry;
using Xunit;

namespace IxtaRo.Tests
{
    public class DocumentTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own Session, and
        /// Dispose closes that session's panel afterwards.
        /// </summary>
        private readonly Session s = new Session();
        /// <summary>
        /// Ids of the two boxes Build adds, used later to check which document objects the restored
        /// data points back to.
        /// </summary>
        private Guid m_box, m_rigid;

        public void Dispose() => s.ClosePanel();

        /// <summary>
        /// Only position and velocity vary between test particles; the other constructor arguments
        /// are the same for every one.
        /// </summary>
        private static FlexPart Particle(double x, double y, double z, double vx, double vy, double vz)
        {
            return new FlexPart(new Point3d(x, y, z), new Vector3d(vx, vy, vz), 0, false, 0, 1, true);
        }

        /// <summary>
        /// A set-up with every part: collision box with rotation, vibration and wear, a rigid
        /// body, an inlet with its particles, three flowing particles and 600 ticks.
        /// </summary>
        private void Build()
        {
            // Collision box from 0 to 1000 on every axis; the rigid box at 100 to 200 lies inside
            // it.
            m_box = s.AddBox(0, 0, 0, 1000, 1000, 1000);
            m_rigid = s.AddBox(100, 100, 100, 200, 200, 200);
            s.Run("SelectGeometryForPhysics", m_box.ToString());
            // Rotation about the vertical axis through (500,500) with value 2, which comes back as
            // m_rotList {2.0}.
            s.Run("SelectRotation", m_box.ToString(), "500,500,0", "500,500,100", "2");
            // Vibration with 10 and 5, which come back as the Point2d (10,5) in m_vibList.
            s.Run("SelectVibration", m_box.ToString(), "0,0,0", "1,0,0", "10", "5");
            s.Run("WearCommand", m_box.ToString());
            s.Run("SelectRigidBody", m_rigid.ToString());
            s.AddInlet(1000, 3);
            s.Run("ChuteInlet", "0", "0,0,0", "1000,0,0");
            // The third particle, at x = 5000, lies outside the 1000 box; the drawn points and the
            // exported cloud hold only the first two. Their speeds, 1000 and 3000, pick their
            // colours.
            s.Data.SetParticles(new List<FlexPart>
            {
                Particle(10, 10, 10, 0, 0, -1000), Particle(500, 500, 500, 3000, 0, 0), Particle(5000, 0, 0, 0, 0, 0)
            });
            // 600 ticks are shown as "Time: 6 s" after reopening, that is 6 / 600 = 0.01 s a tick
            // for this set-up.
            s.Data.setTotalTick(600);
        }

        [Fact]
        public void SavedDocumentOpensIntoAFreshStateAndIsDrawn()
        {
            Build();
            // Taken after Build, so the restore point holds the three particles checked after
            // reopening.
            s.Run("CreateRestoreCommand");
            s.Data.m_bulkDensity = 1600;
            s.Data.m_materialType = 4;
            s.Data.m_frictionType = 2;
            s.Data.m_timeStepSelect = 1;
            s.Data.m_tonnage = 1200;
            s.Data.m_inletBeltSpeed = 3;
            s.Data.m_dischargeBeltSpeed = 2.5;
            s.Run("SelectDischargeBelt", m_box.ToString());
            s.Data.GetTransGeom[0].SetArrow(new Line(new Point3d(0, 0, 0), new Point3d(0, 100, 0)));
            // Recorded before saving so the reopened inlet can be compared against it, whatever
            // number of particles the inlet made.
            var inletParticles = s.Data.GetFlowInlets[0].GetParticles.Count;
            var path = Path.GetTempFileName();
            Assert.True(s.Doc.WriteFile(path, new FileWriteOptions()));

            var plugin = new IxtaRoPlugIn();
            var d = plugin.SimulationData;
            // The static rigid buffer must be empty before Open, so the rigid found in it
            // afterwards can only come from the file.
            Assert.Empty(FlexClass.FlexBuffers.rigids);
            // Opening the file fills the data of the plug-in created just above, which is what d
            // refers to.
            var doc = RhinoDoc.Open(path);

            Assert.Equal(new[] { 10, 500, 5000.0 }, d.GetParticle.Select(p => p.Position.X));
            Assert.Equal(3000, d.GetParticle[1].Velocity.X);
            Assert.Equal(inletParticles, d.GetFlowInlets.Single().GetParticles.Count);
            // The one selected collision box yields six mesh and six geometry entries.
            Assert.Equal(6, d.GetMesh.Count);
            Assert.Equal(6, d.getGeom.Count);
            Assert.Equal(m_box.ToString(), d.GetGeomId.Single());
            Assert.Equal(m_box, d.GetAllGeoms.Single().m_guid);
            Assert.Equal(new[] { 2.0 }, d.m_rotList);
            Assert.Equal(new[] { new Point2d(10, 5) }, d.m_vibList);
            Assert.Contains(m_box.ToString(), d.GetWearGeom);
            Assert.Contains(m_box.ToString(), d.getGeom.GetWearGeom);
            Assert.Equal(600, d.GetTotalTick);
            Assert.Equal(m_rigid, FlexClass.FlexBuffers.rigids.Single().m_guid);
            Assert.Equal(m_rigid, d.GetOrigRigids.Single().m_guid);
            Assert.Equal(3, d.m_restorePoints.Single().GetParticles.Count);
            Assert.Equal(1600, d.m_bulkDensity);
            Assert.Equal(4, d.m_materialType);
            Assert.Equal(2, d.m_frictionType);
            Assert.Equal(1, d.m_timeStepSelect);
            Assert.Equal(new[] { 1200, 3, 2.5 }, new[] { d.m_tonnage, d.m_inletBeltSpeed, d.m_dischargeBeltSpeed });
            Assert.Equal(6, d.GetTransGeom.Count);
            Assert.Equal(new Line(new Point3d(0, 0, 0), new Point3d(0, 100, 0)), d.GetBeltArrowLine);

            Assert.Equal("Time: 6 s", d.GetTimeConduit.m_text);
            Assert.Equal("Material No. 4\nModerately \nCohesive", d.GetInfoConduit.m_text);
            var drawn = d.getConduit.bmDrawList;
            Assert.True(d.getConduit.Enabled);
            Assert.Equal(new[] { new Point3d(10, 10, 10), new Point3d(500, 500, 500) }, drawn.Points);
            // Colours come from velocityColorTurbo of each particle's speed: |(0,0,-1000)| = 1000
            // and |(3000,0,0)| = 3000.
            Assert.Equal(new[] { d.velocityColorTurbo(1000), d.velocityColorTurbo(3000) }, drawn.Colors.Select(c => c.ToArgb()));
            Assert.NotEqual(drawn.Colors[0], drawn.Colors[1]);
            Assert.True(d.m_rigidConduit.Enabled);
            // The rigid conduit's mesh spans exactly the rigid box Build added.
            Assert.Equal(new BoundingBox(new Point3d(100, 100, 100), new Point3d(200, 200, 200)), d.m_rigidConduit.m_mesh.GetBoundingBox(true));
            Assert.True(d.m_inletArrowDraws.Single().Enabled);
            Assert.True(d.m_rotationArrowDraws.Single().Enabled);
            Assert.True(d.m_vibrationArrowDraws.Single().Enabled);
            File.Delete(path);

            // Document data of any type that a document does not hold is refused.
            var foreign = IxtaRoPlugIn.ObjectToByteArray(new System.Text.StringBuilder("x"));
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => IxtaRoPlugIn.ByteArrayToObjectRev2(foreign));
        }

        [Fact]
        public void ClosingTheDocumentHidesAndEmptiesTheSetUp()
        {
            Build();
            // RedrawAll enables the conduits, so the next check sees them all on before the
            // document closes.
            s.Plugin.RedrawAll(s.Doc);
            var conduits = new Rhino.Display.DisplayConduit[]
            {
                s.Data.getConduit, s.Data.GetTimeConduit, s.Data.GetInfoConduit, s.Data.m_rigidConduit,
                s.Data.m_watermarkConduit, s.Data.getLegendConduit, s.Data.m_inletArrowDraws[0], s.Data.m_rotationArrowDraws[0]
            };
            Assert.All(conduits, c => Assert.True(c.Enabled));

            // Disposing the document must disable each conduit, clear the arrow lists and data,
            // and set the local inlet index to -1.
            s.Doc.Dispose();
            Assert.All(conduits, c => Assert.False(c.Enabled));
            Assert.Empty(s.Data.m_inletArrowDraws);
            Assert.Empty(s.Data.m_rotationArrowDraws);
            Assert.Empty(s.Data.m_vibrationArrowDraws);
            Assert.Empty(s.Data.GetParticle);
            Assert.Empty(s.Data.GetFlowInlets);
            Assert.Empty(s.Data.GetMesh);
            Assert.Empty(s.Data.GetAllGeoms);
            Assert.Empty(FlexClass.FlexBuffers.rigids);
            Assert.Equal(-1, s.Data.m_localInletIndex);
        }

        [Fact]
        public void SelectingACollisionBoxShowsItsNumber()
        {
            var a = s.AddBox(0, 0, 0, 10, 10, 10);
            var b = s.AddBox(20, 0, 0, 30, 10, 10);
            // Both ids go in one input, separated by a space; a is listed first.
            s.Run("SelectGeometryForPhysics", a + " " + b);

            s.Doc.Objects.FindId(b).Select(true);
            // b, listed second, shows No. 1, so numbering starts at 0 in the order given.
            Assert.Equal("Geometry No. 1\n", s.Data.GetGeomInfoConduit.m_text);
            Assert.True(s.Data.GetGeomInfoConduit.Enabled);
            s.Doc.Objects.UnselectAll();
            Assert.Equal("", s.Data.GetGeomInfoConduit.m_text);
            Assert.False(s.Data.GetGeomInfoConduit.Enabled);
        }

        [Fact]
        public void RestorePointHoldsTheParticlesAndTheTime()
        {
            // With no particles the command still succeeds, but it adds no restore point.
            Assert.Equal(Result.Success, s.Run("CreateRestoreCommand"));
            Assert.Empty(s.Data.m_restorePoints);

            s.Data.SetParticles(new List<FlexPart> { Particle(1, 2, 3, 4, 5, 6) });
            s.Data.setTotalTick(300);
            s.Data.getFlex.SetTimeStep(0.005);
            Assert.Equal(Result.Success, s.Run("CreateRestoreCommand"));
            var restore = s.Data.m_restorePoints.Single();
            // The time is ticks times the step, 300 × 0.005 = 1.5 s, compared to 9 decimal places.
            Assert.Equal(1.5, restore.GetTime, 9);
            var proto = restore.GetParticles.Single();
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6.0 }, new[] { proto.X, proto.Y, proto.Z, proto.VX, proto.VY, proto.VZ });
        }

        [Fact]
        public void ExportAddsTheParticlesAndRigidsInsideTheViewBox()
        {
            Build();
            s.Plugin.RedrawAll(s.Doc);
            var before = s.Doc.Objects.Count();

            Assert.Equal(Result.Success, s.Run("NorleTroParticlesExport"));
            Assert.Contains("Point Cloud Added: The particles have been exported as Point Cloud", s.Output);
            // Skip(before) keeps only the objects the export added.
            var added = s.Doc.Objects.Skip(before).Select(o => o.Geometry).ToList();
            var cloud = added.OfType<PointCloud>().Single();
            Assert.Equal(new[] { new Point3d(10, 10, 10), new Point3d(500, 500, 500) }, cloud.GetPoints());
            // Index 1 is the particle at (500,500,500) moving at 3000.
            Assert.Equal(s.Data.velocityColorTurbo(3000), cloud.GetColors()[1].ToArgb());
            Assert.Equal(new BoundingBox(new Point3d(100, 100, 100), new Point3d(200, 200, 200)), added.OfType<Mesh>().Single().GetBoundingBox(true));
        }

        [Fact]
        public void EachResetClearsItsOwnPart()
        {
            Build();
            var inletFace = s.Data.GetFlowInlets[0].GetInletId;
            // ResetFlow clears the particles, the tick count and the rigid buffer, but keeps the
            // inlet's particles and the collision meshes.
            Assert.Equal(Result.Success, s.Run("ResetFlow"));
            Assert.Empty(s.Data.GetParticle);
            Assert.Equal(0, s.Data.GetTotalTick);
            Assert.Empty(FlexClass.FlexBuffers.rigids);
            Assert.NotEmpty(s.Data.GetFlowInlets[0].GetParticles);
            Assert.NotEmpty(s.Data.GetMesh);

            // ResetInlet deletes the inlet's face from the document and its particles and arrows,
            // but keeps the geometry and the rotation arrows.
            Assert.Equal(Result.Success, s.Run("ResetInlet"));
            Assert.Null(s.Doc.Objects.FindId(inletFace));
            Assert.Empty(s.Data.GetFlowInlets[0].GetParticles);
            Assert.Empty(s.Data.m_inletArrowDraws);
            Assert.NotEmpty(s.Data.GetMesh);
            Assert.NotEmpty(s.Data.m_rotationArrowDraws);

            // ResetGeom clears the collision geometry and its rotation and vibration arrows, but
            // keeps the original rigids.
            Assert.Equal(Result.Success, s.Run("ResetGeom"));
            Assert.Empty(s.Data.GetMesh);
            Assert.Empty(s.Data.getGeom);
            Assert.Empty(s.Data.GetGeomId);
            Assert.Empty(s.Data.GetAllGeoms);
            Assert.Empty(s.Data.m_rotationArrowDraws);
            Assert.Empty(s.Data.m_vibrationArrowDraws);
            Assert.NotEmpty(s.Data.GetOrigRigids);

            // The second Build appends a new inlet at index 1, which is the one ResetAll must
            // empty.
            Build();
            Assert.Equal(Result.Success, s.Run("ResetAll"));
            Assert.Empty(s.Data.GetParticle);
            Assert.Empty(s.Data.GetFlowInlets[1].GetParticles);
            Assert.Empty(s.Data.m_inletArrowDraws);
            Assert.Empty(s.Data.GetMesh);
            Assert.Empty(s.Data.GetAllGeoms);
            Assert.Empty(FlexClass.FlexBuffers.rigids);
            Assert.Empty(s.Data.GetOrigRigids);
        }

        [Fact]
        public void LicenceMessagesNameTheDuplicateOrTheInvalidLicence()
        {
            // Code -2 gives the already-added message and 0 the invalid one; the second argument
            // is null in both.
            Assert.Equal("This licence has already been added. Please contact support@vendor.example.", s.Plugin.FormatErrorMessage(-2, null));
            Assert.Equal("The licence is invalid.", s.Plugin.FormatErrorMessage(0, null));
        }
    }
}
