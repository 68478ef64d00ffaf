// Stand-in for Rhino (RhinoCommon): the value types of Rhino.Geometry (points, vectors, planes,
// lines, transforms, boxes), doing real arithmetic.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
    [Serializable]
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        /// <summary>
        /// Only NaN and infinities count as invalid in this stub; RhinoCommon's IsValid also
        /// rejects RhinoMath.UnsetValue.
        /// </summary>
        public bool IsValid => Finite(X) && Finite(Y) && Finite(Z);
        public double DistanceTo(Point3d other) => (this - other).Length;
        public void Transform(Transform xform) { this = xform.Apply(this); }
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator *(Point3d p, double s) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        internal static bool Finite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);
    }

    [Serializable]
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool Unitize()
        {
            double l = Length;
            if (!(l > 0) || double.IsInfinity(l)) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        internal static double Dot(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        internal Vector3d Unit() { var v = this; return v.Unitize() ? v : Zero; }
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => a * s;
        public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.X / s, a.Y / s, a.Z / s);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    [Serializable]
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
    }

    [Serializable]
    public struct Interval
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public double T0 { get; set; }
        public double T1 { get; set; }
        public double Length => T1 - T0;
    }

    [Serializable]
    public struct Plane
    {
        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this()
        {
            var x = (xPoint - origin).Unit();
            var z = Vector3d.CrossProduct(x, yPoint - origin).Unit();
            Origin = origin; XAxis = x; ZAxis = z; YAxis = Vector3d.CrossProduct(z, x);
        }
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
            : this(origin, origin + xDirection, origin + yDirection) { }
        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        public double OriginX => Origin.X;
        public double OriginY => Origin.Y;
        public double OriginZ => Origin.Z;
        public bool IsValid
        {
            get
            {
                bool unit(Vector3d v) => Math.Abs(v.Length - 1) < 1e-6;
                bool perp(Vector3d a, Vector3d b) => Math.Abs(Vector3d.Dot(a, b)) < 1e-6;
                return Origin.IsValid && unit(XAxis) && unit(YAxis) && unit(ZAxis)
                    && perp(XAxis, YAxis) && perp(YAxis, ZAxis) && perp(XAxis, ZAxis);
            }
        }
        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
        public bool ClosestParameter(Point3d testPoint, out double s, out double t)
        {
            var d = testPoint - Origin;
            s = Vector3d.Dot(d, XAxis);
            t = Vector3d.Dot(d, YAxis);
            return IsValid;
        }
        // The point in this plane's coordinates (x, y along the axes, z the height above the plane).
        internal Point3d ToLocal(Point3d p)
        {
            var d = p - Origin;
            return new Point3d(Vector3d.Dot(d, XAxis), Vector3d.Dot(d, YAxis), Vector3d.Dot(d, ZAxis));
        }
        internal static bool Same(Plane a, Plane b) => a.Origin == b.Origin && a.XAxis.X == b.XAxis.X && a.XAxis.Y == b.XAxis.Y
            && a.XAxis.Z == b.XAxis.Z && a.YAxis.X == b.YAxis.X && a.YAxis.Y == b.YAxis.Y && a.YAxis.Z == b.YAxis.Z;
    }

    [Serializable]
    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(Point3d from, Vector3d direction, double length) { From = from; To = from + direction.Unit() * length; }
        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public double Length => From.DistanceTo(To);
        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public static bool operator ==(Line a, Line b) => a.From == b.From && a.To == b.To;
        public static bool operator !=(Line a, Line b) => !(a == b);
        public override bool Equals(object obj) => obj is Line l && l == this;
        public override int GetHashCode() => From.GetHashCode() ^ (To.GetHashCode() * 31);
    }

    // A 4x4 matrix, row-major; default(Transform) is the zero matrix.
    [Serializable]
    public struct Transform
    {
        readonly double[] m;
        Transform(double[] m) { this.m = m; }
        public static Transform Identity => new Transform(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
        public static Transform Translation(Vector3d motion)
        {
            var t = Identity;
            t.m[3] = motion.X; t.m[7] = motion.Y; t.m[11] = motion.Z;
            return t;
        }
        // Reflection in the plane through pointOnMirrorPlane with the given normal: p - 2((p - q)·n)n.
        public static Transform Mirror(Point3d pointOnMirrorPlane, Vector3d normalToMirrorPlane)
        {
            var t = Identity;
            var n = normalToMirrorPlane.Unit();
            double[] a = { n.X, n.Y, n.Z };
            double d = 2 * Vector3d.Dot(pointOnMirrorPlane - Point3d.Origin, n);
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++) t.m[r * 4 + c] = (r == c ? 1 : 0) - 2 * a[r] * a[c];
                t.m[r * 4 + 3] = d * a[r];
            }
            return t;
        }
        /// <summary>
        /// Get-only in this stub, with no check on row and column, so [0,5] reads the flat entry 5.
        /// RhinoCommon's indexer can also set, and it throws for a row or column outside 0 to 3.
        /// </summary>
        public double this[int row, int column] => m == null ? 0 : m[row * 4 + column];
        internal Point3d Apply(Point3d p)
        {
            var t = this;
            double f(int r) => t[r, 0] * p.X + t[r, 1] * p.Y + t[r, 2] * p.Z + t[r, 3];
            double w = f(3);
            if (w == 0 || w == 1) return new Point3d(f(0), f(1), f(2));
            return new Point3d(f(0) / w, f(1) / w, f(2) / w);
        }
        internal double Determinant3 => this[0, 0] * (this[1, 1] * this[2, 2] - this[1, 2] * this[2, 1])
            - this[0, 1] * (this[1, 0] * this[2, 2] - this[1, 2] * this[2, 0])
            + this[0, 2] * (this[1, 0] * this[2, 1] - this[1, 1] * this[2, 0]);
    }

    [Serializable]
    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public Point3d Min { get; set; }
        public Point3d Max { get; set; }
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);
        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }
        public bool Contains(Point3d point) => IsValid && point.X >= Min.X && point.X <= Max.X
            && point.Y >= Min.Y && point.Y <= Max.Y && point.Z >= Min.Z && point.Z <= Max.Z;
        public Point3d[] GetCorners()
        {
            Point3d a = Min, b = Max;
            return new[]
            {
                new Point3d(a.X, a.Y, a.Z), new Point3d(b.X, a.Y, a.Z), new Point3d(b.X, b.Y, a.Z), new Point3d(a.X, b.Y, a.Z),
                new Point3d(a.X, a.Y, b.Z), new Point3d(b.X, a.Y, b.Z), new Point3d(b.X, b.Y, b.Z), new Point3d(a.X, b.Y, b.Z),
            };
        }
        // A closed box: the 8 corners as vertices (GetCorners order), 6 planar quads facing outward.
        public Brep ToBrep() => IsValid ? Brep.FromCorners(GetCorners()) : null;
        internal static BoundingBox Of(IEnumerable<Point3d> points)
        {
            var box = Empty;
            foreach (var p in points) box.Union(new BoundingBox(p, p));
            return box;
        }
    }

    // The box aligned to a plane that holds the points (intervals along the plane's axes).
    [Serializable]
    public struct Box
    {
        public Box(Plane basePlane, IEnumerable<Point3d> points) : this()
        {
            Plane = basePlane;
            var local = new List<Point3d>();
            if (basePlane.IsValid) foreach (var p in points) local.Add(basePlane.ToLocal(p));
            var b = BoundingBox.Of(local);
            X = new Interval(b.Min.X, b.Max.X); Y = new Interval(b.Min.Y, b.Max.Y); Z = new Interval(b.Min.Z, b.Max.Z);
        }
        public Plane Plane { get; }
        public Interval X { get; }
        public Interval Y { get; }
        public Interval Z { get; }
        public bool IsValid => Plane.IsValid && X.T0 <= X.T1 && Y.T0 <= Y.T1 && Z.T0 <= Z.T1;
        // Inclusive, with a tolerance relative to the box's size so boundary points count.
        public bool Contains(Point3d point)
        {
            if (!IsValid || !point.IsValid) return false;
            var l = Plane.ToLocal(point);
            double tol = 1e-9 * Math.Max(1, Math.Max(Math.Max(X.Length, Y.Length), Z.Length));
            bool within(Interval i, double v) => v >= i.T0 - tol && v <= i.T1 + tol;
            return within(X, l.X) && within(Y, l.Y) && within(Z, l.Z);
        }
    }
}
