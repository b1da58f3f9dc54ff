// Stand-in for the CAD host's civil geometry API (Bentley.CifNET.LinearGeometry): plain in-memory implementation for building and testing.
using System;
using System.Collections.Generic;
using Bentley.CifNET.Geometry;
using Bentley.GeometryNET;

namespace Bentley.CifNET.LinearGeometry
{
    /// <summary>
    /// Turn side: Left turns counter-clockwise, Right clockwise.
    /// </summary>
    public enum Hand
    {
        Left = -1,
        Right = 1
    }

    /// <summary>
    /// A location on an element: the point, the unit tangent there, the distance along the
    /// element and the offset (positive to the right of the direction of travel).
    /// </summary>
    public class LinearPoint
    {
        private readonly DPoint3d m_coordinates;
        private readonly double m_direction;
        private readonly double m_distanceAlong;
        private readonly double m_offset;

        internal LinearPoint(DPoint3d coordinates, double direction, double distanceAlong, double offset)
        {
            m_coordinates = coordinates;
            m_direction = direction;
            m_distanceAlong = distanceAlong;
            m_offset = offset;
        }

        public DPoint3d Coordinates
        {
            get { return m_coordinates; }
        }

        public DVector3d TangentVector
        {
            get { return DVector3d.FromXYZ(Math.Cos(m_direction), Math.Sin(m_direction), 0); }
        }

        /// <summary>
        /// Polar angle of the tangent, in (-pi, pi].
        /// </summary>
        public double TangentDirection
        {
            get { return m_direction; }
        }

        public double DistanceAlong
        {
            get { return m_distanceAlong; }
        }

        public double Offset
        {
            get { return m_offset; }
        }
    }

    /// <summary>
    /// An ordered list of linear points (for example, stations along an alignment to drape on a terrain).
    /// </summary>
    public class LinearPointCollection : List<LinearPoint>
    {
    }

    /// <summary>
    /// The points where two elements cross, in order along the first element.
    /// </summary>
    public class LinearIntersectionCollection
    {
        private readonly DPoint3d[] m_points;

        internal LinearIntersectionCollection(DPoint3d[] points)
        {
            m_points = points;
        }

        public int Count
        {
            get { return m_points.Length; }
        }

        public DPoint3d[] GetVertices()
        {
            return (DPoint3d[])m_points.Clone();
        }
    }

    /// <summary>
    /// A plan (or profile) curve in the XY plane, measured by distance along it from its start.
    /// Every element can be evaluated at any distance: before the start and after the end it
    /// continues its own geometry. Points are given with Z = 0.
    /// </summary>
    public abstract class LinearElement : GeometricElement
    {
        public abstract double Length { get; }

        // Point and tangent direction (polar angle) at a distance along.
        internal abstract void Evaluate(double distance, out DPoint3d point, out double direction);

        // Distances along at which a polyline follows the element closely enough to start a search.
        internal virtual double[] SampleDistances()
        {
            int n = Math.Max(8, (int)Math.Ceiling(Length / 1.0));
            double[] result = new double[n + 1];
            for (int i = 0; i <= n; i++)
            {
                result[i] = Length * i / n;
            }
            return result;
        }

        // Distance along of the foot of the perpendicular from the point: the nearest sample is
        // refined by a golden-section search and then by Newton steps on (P(s) - p) . T(s), which
        // may run past either end onto the extended element.
        internal virtual double ProjectDistance(DPoint3d point)
        {
            double[] samples = SampleDistances();
            int best = 0;
            double bestDist = double.MaxValue;
            for (int i = 0; i < samples.Length; i++)
            {
                double d = DistanceSquared(samples[i], point);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = i;
                }
            }
            double lo = samples[Math.Max(0, best - 1)];
            double hi = samples[Math.Min(samples.Length - 1, best + 1)];
            double g = (Math.Sqrt(5) - 1) / 2;
            double a = hi - g * (hi - lo);
            double b = lo + g * (hi - lo);
            double fa = DistanceSquared(a, point);
            double fb = DistanceSquared(b, point);
            for (int i = 0; i < 100 && hi - lo > 1e-12; i++)
            {
                if (fa < fb)
                {
                    hi = b;
                    b = a;
                    fb = fa;
                    a = hi - g * (hi - lo);
                    fa = DistanceSquared(a, point);
                }
                else
                {
                    lo = a;
                    a = b;
                    fa = fb;
                    b = lo + g * (hi - lo);
                    fb = DistanceSquared(b, point);
                }
            }
            double s = (lo + hi) / 2;
            double fs = DistanceSquared(s, point);
            for (int i = 0; i < 20; i++)
            {
                double h = 1e-4;
                double f0 = TangentComponent(s, point);
                double df = (TangentComponent(s + h, point) - TangentComponent(s - h, point)) / (2 * h);
                if (df == 0)
                {
                    break;
                }
                double next = s - f0 / df;
                double fn = DistanceSquared(next, point);
                if (fn > fs + 1e-18)
                {
                    break;
                }
                bool done = Math.Abs(next - s) < 1e-12;
                s = next;
                fs = fn;
                if (done)
                {
                    break;
                }
            }
            return s;
        }

        // Offset points every quarter metre or so, for curves whose offset is not the same kind of curve.
        internal DPoint3d[] OffsetVertices(double offset)
        {
            int n = Math.Max(16, (int)Math.Ceiling(Length / 0.25));
            DPoint3d[] points = new DPoint3d[n + 1];
            for (int i = 0; i <= n; i++)
            {
                points[i] = GetPointAtDistanceOffset(Length * i / n, offset).Coordinates;
            }
            return points;
        }

        public LinearPoint StartPoint
        {
            get { return GetPointAtDistanceOffset(0, 0); }
        }

        public LinearPoint EndPoint
        {
            get { return GetPointAtDistanceOffset(Length, 0); }
        }

        /// <summary>
        /// The point at a distance along, moved sideways by the offset (positive to the right).
        /// </summary>
        public LinearPoint GetPointAtDistanceOffset(double distance, double offset)
        {
            DPoint3d p;
            double dir;
            Evaluate(distance, out p, out dir);
            DPoint3d moved = new DPoint3d(p.X + offset * Math.Sin(dir), p.Y - offset * Math.Cos(dir), 0);
            return new LinearPoint(moved, dir, distance, offset);
        }

        /// <summary>
        /// The foot of the perpendicular from the point: its coordinates and tangent, its distance
        /// along, and the point's signed offset from it (positive to the right).
        /// </summary>
        public LinearPoint ProjectPointOnPerpendicular(DPoint3d point)
        {
            double distance = ProjectDistance(point);
            DPoint3d p;
            double dir;
            Evaluate(distance, out p, out dir);
            double offset = (point.X - p.X) * Math.Sin(dir) - (point.Y - p.Y) * Math.Cos(dir);
            return new LinearPoint(p, dir, distance, offset);
        }

        /// <summary>
        /// The curve at a constant offset (positive to the right). Lines and arcs give the same
        /// kind of element; other curves give a line string through offset points.
        /// </summary>
        public virtual LinearElement GetOffsetElement(double offset)
        {
            return new LineString(OffsetVertices(offset));
        }

        /// <summary>
        /// The part between two distances along, as the same kind of element.
        /// </summary>
        public abstract LinearElement GetPartialByDistances(double startDistance, double endDistance);

        /// <summary>
        /// The points where this element and the other cross within both of their lengths.
        /// Crossings of polylines through the sample distances are refined by Newton steps on the
        /// two tangent lines.
        /// </summary>
        public LinearIntersectionCollection Intersect(LinearElement other)
        {
            double[] sa = SampleDistances();
            double[] sb = other.SampleDistances();
            DPoint3d[] pa = new DPoint3d[sa.Length];
            DPoint3d[] pb = new DPoint3d[sb.Length];
            double dir;
            for (int i = 0; i < sa.Length; i++)
            {
                Evaluate(sa[i], out pa[i], out dir);
            }
            for (int j = 0; j < sb.Length; j++)
            {
                other.Evaluate(sb[j], out pb[j], out dir);
            }
            List<double> distances = new List<double>();
            List<DPoint3d> found = new List<DPoint3d>();
            double tol = 1e-6;
            for (int i = 0; i + 1 < sa.Length; i++)
            {
                for (int j = 0; j + 1 < sb.Length; j++)
                {
                    double ta;
                    double tb;
                    if (!SegmentsCross(pa[i], pa[i + 1], pb[j], pb[j + 1], out ta, out tb))
                    {
                        continue;
                    }
                    double da = sa[i] + ta * (sa[i + 1] - sa[i]);
                    double db = sb[j] + tb * (sb[j + 1] - sb[j]);
                    DPoint3d p1 = DPoint3d.Zero;
                    DPoint3d p2 = DPoint3d.Zero;
                    for (int k = 0; k < 30; k++)
                    {
                        double d1;
                        double d2;
                        Evaluate(da, out p1, out d1);
                        other.Evaluate(db, out p2, out d2);
                        DRay3d r1 = new DRay3d(p1, DVector3d.FromXYZ(Math.Cos(d1), Math.Sin(d1), 0));
                        DRay3d r2 = new DRay3d(p2, DVector3d.FromXYZ(Math.Cos(d2), Math.Sin(d2), 0));
                        double u;
                        double v;
                        DPoint3d q1;
                        DPoint3d q2;
                        if (!DRay3d.IntersectXY(r1, r2, out u, out q1, out v, out q2))
                        {
                            break;
                        }
                        da += u;
                        db += v;
                        if (Math.Abs(u) + Math.Abs(v) < 1e-12)
                        {
                            break;
                        }
                    }
                    Evaluate(da, out p1, out dir);
                    other.Evaluate(db, out p2, out dir);
                    if (p1.DistanceXY(p2) > tol || da < -tol || da > Length + tol || db < -tol || db > other.Length + tol)
                    {
                        continue;
                    }
                    bool known = false;
                    foreach (DPoint3d f in found)
                    {
                        if (f.DistanceXY(p1) <= tol)
                        {
                            known = true;
                        }
                    }
                    if (!known)
                    {
                        int at = 0;
                        while (at < distances.Count && distances[at] < da)
                        {
                            at++;
                        }
                        distances.Insert(at, da);
                        found.Insert(at, p1);
                    }
                }
            }
            return new LinearIntersectionCollection(found.ToArray());
        }

        private double DistanceSquared(double distance, DPoint3d point)
        {
            DPoint3d p;
            double dir;
            Evaluate(distance, out p, out dir);
            double dx = p.X - point.X;
            double dy = p.Y - point.Y;
            return dx * dx + dy * dy;
        }

        private double TangentComponent(double distance, DPoint3d point)
        {
            DPoint3d p;
            double dir;
            Evaluate(distance, out p, out dir);
            return (p.X - point.X) * Math.Cos(dir) + (p.Y - point.Y) * Math.Sin(dir);
        }

        // Crossing of two segments in XY, with fractions along each (ends included).
        private static bool SegmentsCross(DPoint3d a0, DPoint3d a1, DPoint3d b0, DPoint3d b1, out double ta, out double tb)
        {
            DRay3d ra = new DRay3d(a0, a1 - a0);
            DRay3d rb = new DRay3d(b0, b1 - b0);
            DPoint3d pa;
            DPoint3d pb;
            if (!DRay3d.IntersectXY(ra, rb, out ta, out pa, out tb, out pb))
            {
                return false;
            }
            double eps = 1e-9;
            return ta >= -eps && ta <= 1 + eps && tb >= -eps && tb <= 1 + eps;
        }

        // Angle in (-pi, pi].
        internal static double NormalizeAngle(double angle)
        {
            double a = Math.Atan2(Math.Sin(angle), Math.Cos(angle));
            if (a <= -Math.PI)
            {
                a += 2 * Math.PI;
            }
            return a;
        }
    }
}
