/*
 * Checks that the physics-selection commands turn boxes and surfaces in the document into entries
 * in the plug-in's simulation data. Each test adds geometry, runs a command through the Session
 * with typed answers, and then reads the entries, flags and arrows the command left behind. Most
 * tests first register two boxes as collision geometry, because rotation, vibration, belt and wear
 * commands refuse a box that is not registered. Two tests call calculations directly instead: the
 * force field's drag and the rigid body's rest normals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Commands;
using Rhino.Geometry;
using Xunit;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;

namespace IxtaRo.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own document,
        /// plug-in and lease.
        /// </summary>
        private readonly Session s = new Session();

        /// <summary>
        /// The boxes are 10 mm cubes, 10 mm apart along X. The ids come back in selection order,
        /// and later checks rely on a getting geomId 0 and b getting 1.
        /// </summary>
        private (Guid, Guid) TwoCollisionBoxes()
        {
            var a = s.AddBox(0, 0, 0, 10, 10, 10);
            var b = s.AddBox(20, 0, 0, 30, 10, 10);
            // Both ids go in one space-separated answer. Without this step the later commands
            // would treat the boxes as loose geometry.
            Assert.Equal(Result.Success, s.Run("SelectGeometryForPhysics", a + " " + b));
            return (a, b);
        }

        /// <summary>
        /// Turns the vector into an array, so a failed comparison shows which component differs.
        /// </summary>
        private static double[] Xyz(Vector3d v) => new[] { v.X, v.Y, v.Z };

        [Fact]
        public void SelectGeometryForPhysicsMeshesEachBoxIntoTaggedEntries()
        {
            var (a, b) = TwoCollisionBoxes();

            Assert.Equal(new[] { a.ToString(), b.ToString() }, s.Data.GetGeomId);
            Assert.Equal(new[] { 0, 1 }, s.Data.GetAllGeoms.Select(g => g.geomId));
            Assert.Equal(new[] { a, b }, s.Data.GetAllGeoms.Select(g => g.m_guid));
            // A box brep has six faces, so each box gives six meshes, twelve in all. meshIndex
            // counts from 0 to 11 straight across both boxes.
            Assert.Equal(12, s.Data.GetMesh.Count);
            Assert.Equal(Enumerable.Range(0, 12).Select(i => i.ToString()), s.Data.GetMesh.Select(m => m.GetUserString("meshIndex")));
            Assert.Equal(6, s.Data.GetMesh.Count(m => m.GetUserString("Id") == b.ToString()));
            Assert.Equal(12, s.Data.getGeom.Count);
            // Each per-face entry has exactly one parent, and it carries its box's guid. Single
            // throws if an entry has no parent or has several.
            Assert.All(s.Data.getGeom, g => Assert.Equal(g.m_guid, g.m_parent.Single().m_guid));
            Assert.Equal(6, s.Data.getGeom.Count(g => g.m_parent.Single().m_guid == a));
        }

        [Fact]
        public void RotationAndVibrationFillTheirEntriesAndArrows()
        {
            var (a, b) = TwoCollisionBoxes();
            // The answers are the box, the axis start, the axis end and the speed. The axis from
            // (5,5,0) to (5,5,10) is stored normalised as (0,0,1).
            Assert.Equal(Result.Success, s.Run("SelectRotation", a.ToString(), "5,5,0", "5,5,10", "2"));
            // The last two numbers are stored together as one Point2d(10, 5) row in m_vibList.
            Assert.Equal(Result.Success, s.Run("SelectVibration", b.ToString(), "0,0,0", "0,0,3", "10", "5"));

            var rot = s.Data.GetAllGeoms[0];
            Assert.True(rot.m_rot_bool);
            Assert.Equal(new[] { 0, 0, 1.0 }, Xyz(rot.m_rotationAxis));
            Assert.Equal(2, rot.m_rotationalSpeed);
            Assert.Equal(0, rot.m_rotRowIndex);
            Assert.Equal(new[] { 2.0 }, s.Data.m_rotList);
            var vib = s.Data.GetAllGeoms[1];
            Assert.True(vib.m_vib_bool);
            Assert.Equal(new[] { 0, 0, 1.0 }, Xyz(vib.m_vibrationDir));
            Assert.Equal(0, vib.m_vibRowIndex);
            Assert.Equal(new[] { new Point2d(10, 5) }, s.Data.m_vibList);
            Assert.True(s.Data.m_rotationArrowDraws.Single().Enabled);
            Assert.True(s.Data.m_vibrationArrowDraws.Single().Enabled);

            // After a redraw, each arrow runs exactly between the points typed for its axis, and
            // the vibration arrow is still enabled.
            s.Plugin.RedrawAll(s.Doc);
            Assert.Equal(new Line(new Point3d(5, 5, 0), new Point3d(5, 5, 10)), s.Data.m_rotationArrowDraws.Single().m_line);
            Assert.Equal(new Line(new Point3d(0, 0, 0), new Point3d(0, 0, 3)), s.Data.m_vibrationArrowDraws.Single().m_line);
            Assert.True(s.Data.m_vibrationArrowDraws.Single().Enabled);
        }

        [Fact]
        public void DischargeBeltResetsTheBoxEntriesIntoTheBeltList()
        {
            var (a, b) = TwoCollisionBoxes();
            // Every entry is given the belt flag and a row index first, so the command's reset of
            // b's entries can be seen.
            s.Data.getGeom.ForEach(g => { g.m_trans_bool = true; g.m_rowIndex = 3; });

            // After this, the belt list holds b's six entries with the flag off and row index -1.
            // Only six of the twelve entries still carry the flag.
            Assert.Equal(Result.Success, s.Run("SelectDischargeBelt", b.ToString()));
            var belt = s.Data.GetTransGeom;
            Assert.Equal(6, belt.Count);
            Assert.All(belt, g => Assert.Equal(b, g.m_parent.Single().m_guid));
            Assert.All(belt, g => Assert.False(g.m_trans_bool));
            Assert.All(belt, g => Assert.Equal(-1, g.m_rowIndex));
            Assert.Equal(6, s.Data.getGeom.Count(g => g.m_trans_bool));

            // An empty answer cancels and leaves the belt list as it was.
            Assert.Equal(Result.Cancel, s.Run("SelectDischargeBelt", ""));
            Assert.Equal(belt, s.Data.GetTransGeom);
            Assert.Equal(6, belt.Count);
        }

        [Fact]
        public void WearMarksTheMeshesOfACollisionBox()
        {
            var (a, b) = TwoCollisionBoxes();
            Assert.Equal(Result.Success, s.Run("WearCommand", a.ToString()));

            // The wear mark is stored as the user string "True" on each of a's six meshes. The id
            // is recorded both in the data's wear list and in getGeom's.
            Assert.Equal(6, s.Data.GetMesh.Count(m => m.GetUserString("wear") == "True"));
            Assert.All(s.Data.GetMesh.Where(m => m.GetUserString("wear") == "True"), m => Assert.Equal(a.ToString(), m.GetUserString("Id")));
            Assert.Contains(a.ToString(), s.Data.GetWearGeom);
            Assert.Contains(a.ToString(), s.Data.getGeom.GetWearGeom);
        }

        [Fact]
        public void ForceFieldTakesTheBoxAndTheScaledVectorAndDragsInsideIt()
        {
            var box = s.AddBox(0, 0, 0, 100, 100, 100);
            // The answers are the box, the vector start, the vector end and the magnitude. (0,3,4)
            // has length 5, so it is scaled to 16 × (0,3,4) / 5 = (0, 9.6, 12.8). Rounding to nine
            // places absorbs floating-point error.
            Assert.Equal(Result.Success, s.Run("SelForceFieldCommand", box.ToString(), "0,0,0", "0,3,4", "16"));
            var field = s.Data.forceFieldList.Single();
            Assert.Equal(new[] { 0, 9.6, 12.8 }, Xyz(field.GetVelocity).Select(c => Math.Round(c, 9)));
            Assert.Equal(new Point3d(100, 100, 100), field.m_bbox.Max);

            // Running the command again replaces the field instead of adding a second one. Scaling
            // (1,0,0) by 2 gives (2,0,0).
            Assert.Equal(Result.Success, s.Run("SelForceFieldCommand", box.ToString(), "0,0,0", "1,0,0", "2"));
            Assert.Equal(new[] { 2.0, 0, 0 }, Xyz(s.Data.forceFieldList.Single().GetVelocity));

            // Meshes an axis-aligned box from the origin and merges its faces into one mesh.
            Mesh BoxMesh(double x, double y, double z)
            {
                var meshed = new Mesh();
                foreach (var m in Mesh.CreateFromBrep(new BoundingBox(new Point3d(0, 0, 0), new Point3d(x, y, z)).ToBrep(), MeshingParameters.Default))
                    meshed.Append(m);
                return meshed;
            }
            var mesh = BoxMesh(10, 20, 5);
            var force = field.CalculateForce(new Point3d(50, 50, 50), mesh, new Vector3d(1, 0, 0), 0.3);
            // The expected X force is 0.5 × 0.3 × 200 = 30, where 200 is the mesh's 10 × 20
            // outline seen from above.
            Assert.Equal(0.5 * 0.3 * 200, force.X, 6);
            // x = 150 lies outside the field's 0–100 box, so no force is applied.
            Assert.Equal(new[] { 0, 0, 0.0 }, Xyz(field.CalculateForce(new Point3d(150, 50, 50), mesh, new Vector3d(1, 0, 0), 0.3)));

            // A flat mesh seen edge-on from above has no outline, so no area to drag.
            Assert.Equal(new[] { 0, 0, 0.0 }, Xyz(field.CalculateForce(new Point3d(50, 50, 50), BoxMesh(10, 0, 5), new Vector3d(1, 0, 0), 0.3)));
        }

        [Fact]
        public void ParticleOutletBoxIsTheBeltTravelDeep()
        {
            // A 100 × 50 flat surface at z = 0 serves as the outlet.
            var outlet = s.Doc.Objects.Add(new PlaneSurface(Plane.WorldXY, new Interval(0, 100), new Interval(0, 50)));
            s.Data.m_dischargeBeltSpeed = 3;
            Assert.Equal(Result.Success, s.Run("SelectParticleOutlet", outlet.ToString()));
            var box = s.Data.GetMassFlowBox;
            Assert.Equal(new Point3d(0, 0, 0), box.Min);
            // The box keeps the outlet's 100 × 50 footprint and reaches z = 30 when the belt speed
            // is 3.
            Assert.Equal(new Point3d(100, 50, 30), box.Max);
        }

        [Fact]
        public void RigidBodyIsMeshedWithItsOriginalAndRestNormals()
        {
            var box = s.AddBox(0, 0, 0, 10, 20, 30);
            // The colour is set before selection so that the rigid body records it as its original
            // colour.
            s.Doc.Objects.FindId(box).Attributes.ObjectColor = Color.Orange;
            Assert.Equal(Result.Success, s.Run("SelectRigidBody", box.ToString()));

            // The rigid body is read from the static Flex buffers, not from the session's data.
            var rigid = FlexClass.FlexBuffers.rigids.Single();
            Assert.Equal(box, rigid.m_guid);
            Assert.Equal(Color.Orange.ToArgb(), rigid.m_originalRigidColour.ToArgb());
            Assert.Equal(new Point3d(5, 10, 15), rigid.GetShapeCenterPoint());
            Assert.Equal(new BoundingBox(new Point3d(0, 0, 0), new Point3d(10, 20, 30)), rigid.MeshMoved.GetBoundingBox(true));
            Assert.Equal(box, s.Data.GetOrigRigids.Single().m_guid);
            // The copy kept in the data has a separate MeshOrig object from the live rigid body.
            Assert.NotSame(rigid.MeshOrig, s.Data.GetOrigRigids.Single().MeshOrig);

            var positions = new[] { new Vector4(3, 4, 5, 1), new Vector4(1, 1, 1, 1) };
            // The arguments 0 and 2 select positions 0 up to 2. Rest positions are xyz minus the
            // centre: (3,4,5) − (1,1,1) = (2,3,4), and (1,1,1) gives zero.
            SelectRigidBody.Instance.CalculateRestNormals(0, 2, positions, new Vector3(1, 1, 1), out var rest, out var normals);
            Assert.Equal(new[] { new Vector3(2, 3, 4), new Vector3(0, 0, 0) }, rest);
            Assert.All(normals, n => Assert.Equal(new Vector4(0, 0, 0, -0.5f), n));
            // A range from 1 to 1 selects nothing and returns empty arrays instead of throwing.
            SelectRigidBody.Instance.CalculateRestNormals(1, 1, positions, new Vector3(1, 1, 1), out rest, out normals);
            Assert.Empty(rest);
            Assert.Empty(normals);
        }

        [Fact]
        public void GeometryMistakesAreRefused()
        {
            // Registering nothing cancels. Wear before any collision geometry cancels with a
            // prompt.
            Assert.Equal(Result.Cancel, s.Run("SelectGeometryForPhysics", ""));
            Assert.Equal(Result.Cancel, s.Run("WearCommand"));
            Assert.Contains("Please select collision geometries first.", s.Output);

            var (a, b) = TwoCollisionBoxes();
            // This box is never registered, so wear and rotation both refuse it and record
            // nothing.
            var loose = s.AddBox(50, 0, 0, 60, 10, 10);
            Assert.Equal(Result.Cancel, s.Run("WearCommand", loose.ToString()));
            Assert.Contains("Please include the wear geometries in the collision geometry.", s.Output);
            Assert.Empty(s.Data.GetWearGeom);
            Assert.Equal(Result.Cancel, s.Run("SelectRotation", loose.ToString()));
            Assert.Empty(s.Data.m_rotList);

            // Without a lease, the belt and outlet commands return Failure rather than Cancel, and
            // the belt list stays empty.
            s.Plugin.setPluginLease(false);
            Assert.Equal(Result.Failure, s.Run("SelectDischargeBelt", a.ToString()));
            Assert.Equal(Result.Failure, s.Run("SelectParticleOutlet", a.ToString()));
            Assert.Empty(s.Data.GetTransGeom);
        }
    }
}
