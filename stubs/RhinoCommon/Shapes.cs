// Stand-in for Rhino (RhinoCommon): the geometry objects of Rhino.Geometry. Every object is held
// as a list of points (curves as polylines, arcs finely sampled; breps as planar polygon faces;
// meshes as vertices and faces), and the computations on them are real.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    [Serializable]
    public abstract class GeometryBase
    {
        internal List<Point3d> pts = new List<Point3d>();
        Dictionary<string, string> userStrings = new Dictionary<string, string>();

        public bool SetUserString(string key, string value)
        {
            if (key == null) return false;
            if (value == null) userStrings.Remove(key); else userStrings[key] = value;
            return true;
        }
        public string GetUserString(string key) => key != null && userStrings.TryGetValue(key, out var v) ? v : null;
        /// <summary>
        /// The accurate flag is ignored; the box is always that of the stored points.
        /// </summary>
        public BoundingBox GetBoundingBox(bool accurate) => BoundingBox.Of(pts);
        public GeometryBase Duplicate()
        {
            var g = (GeometryBase)MemberwiseClone();
            g.pts = new List<Point3d>(pts);
            g.userStrings = new Dictionary<string, string>(userStrings);
            g.CopyParts();
            return g;
        }
        public bool Transform(Transform xform)
        {
            for (int i = 0; i < pts.Count; i++) pts[i] = xform.Apply(pts[i]);
            Transformed(xform.Determinant3 < 0);
            return true;
        }
        public bool Translate(Vector3d translationVector) => Transform(Rhino.Geometry.Transform.Translation(translationVector));
        internal virtual void CopyParts() { }
        internal virtual void Transformed(bool mirrored) { }

        // Twice the area vector of the polygon through the points at the given indices (Newell).
        internal Vector3d AreaVector(IList<int> loop)
        {
            var sum = Vector3d.Zero;
            var o = pts[loop[0]];
            for (int i = 1; i + 1 < loop.Count; i++)
                sum += Vector3d.CrossProduct(pts[loop[i]] - o, pts[loop[i + 1]] - o);
            return sum;
        }
    }

    public enum PointContainment { Unset, Inside, Outside, Coincident }

    [Serializable]
    public abstract class Curve : GeometryBase
    {
        [NonSerialized] Projection projection;

        internal Curve(IEnumerable<Point3d> points) { pts.AddRange(points); }
        public bool IsValid => pts.Count >= 2 && pts.All(p => p.IsValid) && GetLength() > 0;
        public bool IsClosed => pts.Count >= 4 && pts[0].DistanceTo(pts[pts.Count - 1]) <= 1e-9 * Math.Max(1, GetLength());
        public double GetLength()
        {
            double s = 0;
            for (int i = 0; i + 1 < pts.Count; i++) s += pts[i].DistanceTo(pts[i + 1]);
            return s;
        }
        public Point3d PointAtLength(double length)
        {
            double s = Math.Max(0, length);
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                double seg = pts[i].DistanceTo(pts[i + 1]);
                if (s <= seg && seg > 0) return pts[i] + (pts[i + 1] - pts[i]) * (s / seg);
                s -= seg;
            }
            return pts.Count > 0 ? pts[pts.Count - 1] : Point3d.Origin;
        }
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(pts);

        // Joins curves end to end (reversing pieces where needed) within 0.001 model units; a
        // chain whose ends meet is closed exactly.
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            const double tol = 0.001;
            bool near(Point3d a, Point3d b) => a.DistanceTo(b) <= tol;
            var rest = inputCurves.Where(c => c != null && c.IsValid).Select(c => new List<Point3d>(c.pts)).ToList();
            var joined = new List<Curve>();
            while (rest.Count > 0)
            {
                var chain = rest[0];
                rest.RemoveAt(0);
                for (int i = 0; i < rest.Count && !(chain.Count > 3 && near(chain[0], chain[chain.Count - 1]));)
                {
                    var p = rest[i];
                    Point3d head = chain[0], tail = chain[chain.Count - 1];
                    if (near(tail, p[p.Count - 1])) p.Reverse();
                    if (near(tail, p[0])) chain.AddRange(p.Skip(1));
                    else
                    {
                        if (near(head, p[0])) p.Reverse();
                        if (!near(head, p[p.Count - 1])) { i++; continue; }
                        p.AddRange(chain.Skip(1));
                        chain = p;
                    }
                    rest.RemoveAt(i);
                    i = 0;
                }
                if (chain.Count > 3 && near(chain[0], chain[chain.Count - 1])) chain[chain.Count - 1] = chain[0];
                joined.Add(new PolylineCurve(chain));
            }
            return joined.ToArray();
        }

        // For a closed curve: projected to the plane's 2D coordinates, a point within tolerance of
        // the boundary is Coincident, else Inside or Outside by the even-odd rule.
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!plane.IsValid || !testPoint.IsValid) return PointContainment.Unset;
            var pr = projection;
            if (pr == null || !Plane.Same(pr.plane, plane)) projection = pr = new Projection(plane, pts, IsClosed);
            if (!pr.closed) return PointContainment.Unset;
            plane.ClosestParameter(testPoint, out double x, out double y);
            double tol = Math.Max(0, tolerance);
            if (x < pr.minU - tol || x > pr.maxU + tol || y < pr.minV - tol || y > pr.maxV + tol) return PointContainment.Outside;
            bool inside = false;
            double best = double.MaxValue;
            double[] u = pr.u, v = pr.v;
            for (int i = 0; i + 1 < u.Length; i++)
            {
                double ax = u[i], ay = v[i], dx = u[i + 1] - ax, dy = v[i + 1] - ay;
                double len2 = dx * dx + dy * dy;
                double t = len2 > 0 ? Math.Max(0, Math.Min(1, ((x - ax) * dx + (y - ay) * dy) / len2)) : 0;
                double ex = ax + t * dx - x, ey = ay + t * dy - y;
                best = Math.Min(best, ex * ex + ey * ey);
                if ((ay > y) != (v[i + 1] > y) && x < ax + (y - ay) * dx / dy) inside = !inside;
            }
            if (Math.Sqrt(best) <= tol) return PointContainment.Coincident;
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }
        internal override void Transformed(bool mirrored) { projection = null; }

        sealed class Projection
        {
            public readonly Plane plane;
            public readonly double[] u, v;
            public readonly double minU, maxU, minV, maxV;
            public readonly bool closed;
            public Projection(Plane plane, List<Point3d> points, bool closed)
            {
                this.plane = plane; this.closed = closed;
                u = new double[points.Count]; v = new double[points.Count];
                for (int i = 0; i < points.Count; i++) plane.ClosestParameter(points[i], out u[i], out v[i]);
                minU = u.Min(); maxU = u.Max(); minV = v.Min(); maxV = v.Max();
            }
        }
    }

    [Serializable]
    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to }) { }
    }

    [Serializable]
    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : base(points) { }
    }

    [Serializable]
    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points) { }
        // The arc sampled with 256 segments; null for an invalid arc.
        public static NurbsCurve CreateFromArc(Arc arc)
        {
            if (!arc.IsValid) return null;
            const int n = 256;
            return new NurbsCurve(Enumerable.Range(0, n + 1).Select(i => arc.PointAt(arc.Angle * i / n)));
        }
    }

    [Serializable]
    public class Polyline : List<Point3d>
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }
        public NurbsCurve ToNurbsCurve() => Count < 2 ? null : new NurbsCurve(this);
    }

    // The circular arc through startPoint and endPoint whose tangent at startPoint is the given
    // vector. Its plane has the centre as origin, XAxis toward startPoint and YAxis along the
    // start tangent; the arc runs from angle 0 to Angle.
    [Serializable]
    public struct Arc
    {
        public Arc(Point3d startPoint, Vector3d tangentAtStart, Point3d endPoint) : this()
        {
            var chord = endPoint - startPoint;
            var t = tangentAtStart.Unit();
            var d = (chord - t * Vector3d.Dot(chord, t)).Unit();
            double cd = Vector3d.Dot(chord, d);
            if (t.Length == 0 || !(cd > 0)) return;
            Radius = Vector3d.Dot(chord, chord) / (2 * cd);
            var center = startPoint + d * Radius;
            Plane = new Plane(center, -d, t);
            var e = endPoint - center;
            double a = Math.Atan2(Vector3d.Dot(e, t), Vector3d.Dot(e, -d));
            Angle = a <= 0 ? a + 2 * Math.PI : a;
        }
        public Plane Plane { get; }
        public double Radius { get; }
        public double Angle { get; }
        public bool IsValid => Plane.IsValid && Radius > 0 && !double.IsInfinity(Radius) && Angle > 0;
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
    }

    [Serializable]
    public abstract class Surface : GeometryBase
    {
        public abstract Vector3d NormalAt(double u, double v);
    }

    // A planar rectangle held by its 4 corners: (x0,y0), (x1,y0), (x1,y1), (x0,y1).
    [Serializable]
    public class PlaneSurface : Surface
    {
        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
        {
            pts.Add(plane.PointAt(xExtents.T0, yExtents.T0));
            pts.Add(plane.PointAt(xExtents.T1, yExtents.T0));
            pts.Add(plane.PointAt(xExtents.T1, yExtents.T1));
            pts.Add(plane.PointAt(xExtents.T0, yExtents.T1));
        }
        public override Vector3d NormalAt(double u, double v) => Vector3d.CrossProduct(pts[1] - pts[0], pts[3] - pts[0]).Unit();
    }

    // A set of planar polygon faces over shared vertices; each face's points run counter-clockwise
    // seen from the side its normal points to (outward for a closed brep).
    [Serializable]
    public class Brep : GeometryBase
    {
        internal List<int[]> faces = new List<int[]>();

        public BrepVertexList Vertices => new BrepVertexList(this);
        public BrepSurfaceList Surfaces => new BrepSurfaceList(this);

        public static Brep CreateTrimmedPlane(Plane plane, Curve curve) => CreateTrimmedPlane(plane, new[] { curve });
        // The face is the first closed curve's polygon projected onto the plane, facing ZAxis.
        public static Brep CreateTrimmedPlane(Plane plane, IEnumerable<Curve> curves)
        {
            var c = curves?.FirstOrDefault(x => x != null && x.IsClosed);
            if (c == null || !plane.IsValid) return null;
            var b = new Brep();
            foreach (var p in c.pts.Take(c.pts.Count - 1))
            {
                plane.ClosestParameter(p, out double u, out double v);
                b.pts.Add(plane.PointAt(u, v));
            }
            var f = Enumerable.Range(0, b.pts.Count).ToArray();
            if (Vector3d.Dot(b.AreaVector(f), plane.ZAxis) < 0) Array.Reverse(f);
            b.faces.Add(f);
            return b;
        }
        public static Brep CreateFromSurface(Surface surface)
        {
            if (surface == null) return null;
            var b = new Brep();
            b.pts.AddRange(surface.pts);
            b.faces.Add(Enumerable.Range(0, surface.pts.Count).ToArray());
            return b;
        }
        internal static Brep FromCorners(Point3d[] c)
        {
            var b = new Brep();
            b.pts.AddRange(c);
            b.faces.AddRange(new[]
            {
                new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 },
                new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 },
            });
            return b;
        }
        public double GetArea() => faces.Sum(f => AreaVector(f).Length / 2);

        // The face as a planar rectangle around it (its underlying surface) with the face's normal.
        internal Surface FaceSurface(int index)
        {
            var f = faces[index];
            var o = pts[f[0]];
            var x = pts[f[1]] - o;
            var plane = new Plane(o, x, Vector3d.CrossProduct(AreaVector(f), x));
            var local = BoundingBox.Of(f.Select(i => plane.ToLocal(pts[i])));
            return new PlaneSurface(plane, new Interval(local.Min.X, local.Max.X), new Interval(local.Min.Y, local.Max.Y));
        }
        internal override void CopyParts() { faces = faces.Select(f => (int[])f.Clone()).ToList(); }
        internal override void Transformed(bool mirrored) { if (mirrored) faces.ForEach(Array.Reverse); }
    }

    public class BrepVertex
    {
        internal BrepVertex(Point3d location) { Location = location; }
        public Point3d Location { get; }
    }

    public class MeshingParameters
    {
        public static MeshingParameters Default => new MeshingParameters();
    }

    [Serializable]
    public class Mesh : GeometryBase
    {
        internal List<int[]> faces = new List<int[]>();

        public MeshVertexList Vertices => new MeshVertexList(this);
        public MeshFaceList Faces => new MeshFaceList(this);

        public void Append(Mesh other)
        {
            if (other == null) return;
            int n = pts.Count;
            pts.AddRange(other.pts);
            faces.AddRange(other.faces.Select(f => f.Select(i => i + n).ToArray()));
        }
        public Mesh DuplicateMesh() => (Mesh)Duplicate();

        // One mesh per planar face: a quad for a 4-sided face, else a triangle fan from its first
        // point (exact for the convex faces the plug-in makes).
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            // The meshing parameters are ignored in this stub, whereas Rhino uses them to set mesh
            // density and quality.
            if (brep == null) return null;
            return brep.faces.Select(f =>
            {
                var m = new Mesh();
                m.pts.AddRange(f.Select(i => brep.pts[i]));
                if (f.Length == 4) m.faces.Add(new[] { 0, 1, 2, 3 });
                else for (int k = 1; k + 1 < f.Length; k++) m.faces.Add(new[] { 0, k, k + 1 });
                return m;
            }).ToArray();
        }

        // The outline of the mesh projected onto the plane. This stand-in returns the convex hull
        // of the projected vertices as one closed polyline on the plane (none for fewer than 3
        // non-collinear points), not the true (possibly concave, possibly several) outlines.
        public Polyline[] GetOutlines(Plane plane)
        {
            if (!plane.IsValid) return new Polyline[0];
            var s = pts.Select(p => { plane.ClosestParameter(p, out double u, out double v); return new Point2d(u, v); })
                .OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            double cross(Point2d o, Point2d a, Point2d b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
            var h = new List<Point2d>();
            for (int pass = 0; pass < 2 && s.Count > 0; pass++)
            {
                int start = h.Count;
                foreach (var q in s)
                {
                    while (h.Count >= start + 2 && cross(h[h.Count - 2], h[h.Count - 1], q) <= 0) h.RemoveAt(h.Count - 1);
                    h.Add(q);
                }
                h.RemoveAt(h.Count - 1);
                s.Reverse();
            }
            if (h.Count < 3) return new Polyline[0];
            var outline = new Polyline(h.Select(p => plane.PointAt(p.X, p.Y)));
            outline.Add(outline[0]);
            return new[] { outline };
        }
        internal override void CopyParts() { faces = faces.Select(f => (int[])f.Clone()).ToList(); }
        internal override void Transformed(bool mirrored) { if (mirrored) faces.ForEach(Array.Reverse); }
    }

    [Serializable]
    public class PointCloud : GeometryBase
    {
        List<Color> colors = new List<Color>();
        public int Count => pts.Count;
        public void Add(Point3d point, Color color) { pts.Add(point); colors.Add(color); }
        public Point3d[] GetPoints() => pts.ToArray();
        public Color[] GetColors() => colors.ToArray();
        internal override void CopyParts() { colors = new List<Color>(colors); }
    }
}

namespace Rhino.Geometry.Collections
{
    public class BrepVertexList : IEnumerable<BrepVertex>
    {
        readonly Brep brep;
        internal BrepVertexList(Brep brep) { this.brep = brep; }
        public int Count => brep.pts.Count;
        public BrepVertex this[int index] => new BrepVertex(brep.pts[index]);
        public IEnumerator<BrepVertex> GetEnumerator() => brep.pts.Select(p => new BrepVertex(p)).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepSurfaceList
    {
        readonly Brep brep;
        internal BrepSurfaceList(Brep brep) { this.brep = brep; }
        public int Count => brep.faces.Count;
        public Surface this[int index] => brep.FaceSurface(index);
    }

    /// <summary>
    /// Vertices are held, indexed and enumerated as Point3d in this stub, while Rhino's mesh vertex
    /// list indexes and enumerates single-precision Point3f.
    /// </summary>
    public class MeshVertexList : IEnumerable<Point3d>
    {
        readonly Mesh mesh;
        internal MeshVertexList(Mesh mesh) { this.mesh = mesh; }
        public int Count => mesh.pts.Count;
        public Point3d this[int index] { get => mesh.pts[index]; set => mesh.pts[index] = value; }
        public int Add(double x, double y, double z) => Add(new Point3d(x, y, z));
        public int Add(Point3d vertex) { mesh.pts.Add(vertex); return mesh.pts.Count - 1; }
        public IEnumerator<Point3d> GetEnumerator() => mesh.pts.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceList
    {
        readonly Mesh mesh;
        internal MeshFaceList(Mesh mesh) { this.mesh = mesh; }
        public int Count => mesh.faces.Count;
        public int AddFace(int vertex1, int vertex2, int vertex3) { mesh.faces.Add(new[] { vertex1, vertex2, vertex3 }); return Count - 1; }
        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) { mesh.faces.Add(new[] { vertex1, vertex2, vertex3, vertex4 }); return Count - 1; }
    }
}
