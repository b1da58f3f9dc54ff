// Stand-in for the CAD host's civil geometry API (Bentley.CifNET.LinearGeometry): lines, arcs, spirals, line strings and complexes, plain in-memory implementation for building and testing.
using System;
using System.Collections.Generic;
using Bentley.GeometryNET;

namespace Bentley.CifNET.LinearGeometry
{
    /// <summary>
    /// A straight line: start point, direction and length.
    /// </summary>
    public class Line : LinearElement
    {
        private readonly DPoint3d m_start;
        private readonly double m_direction;
        private readonly double m_length;

        public Line(DPoint3d start, DPoint3d end)
        {
            m_start = new DPoint3d(start.X, start.Y, 0);
            m_direction = Math.Atan2(end.Y - start.Y, end.X - start.X);
            m_length = start.DistanceXY(end);
        }

        /// <summary>
        /// A line from the start along the direction (polar angle, radians) for the length.
        /// </summary>
        public Line(DPoint3d start, double direction, double length)
        {
            m_start = new DPoint3d(start.X, start.Y, 0);
            m_direction = NormalizeAngle(direction);
            m_length = length;
        }

        public static Line Create1(DPoint3d start, DPoint3d end)
        {
            return new Line(start, end);
        }

        public static Line Create2(DPoint3d start, double direction, double length)
        {
            return new Line(start, direction, length);
        }

        public override double Length
        {
            get { return m_length; }
        }

        internal override void Evaluate(double distance, out DPoint3d point, out double direction)
        {
            point = new DPoint3d(m_start.X + distance * Math.Cos(m_direction), m_start.Y + distance * Math.Sin(m_direction), 0);
            direction = m_direction;
        }

        internal override double[] SampleDistances()
        {
            return new double[] { 0, m_length };
        }

        internal override double ProjectDistance(DPoint3d point)
        {
            return (point.X - m_start.X) * Math.Cos(m_direction) + (point.Y - m_start.Y) * Math.Sin(m_direction);
        }

        public override LinearElement GetOffsetElement(double offset)
        {
            return new Line(GetPointAtDistanceOffset(0, offset).Coordinates, m_direction, m_length);
        }

        public override LinearElement GetPartialByDistances(double startDistance, double endDistance)
        {
            return new Line(GetPointAtDistanceOffset(startDistance, 0).Coordinates, GetPointAtDistanceOffset(endDistance, 0).Coordinates);
        }
    }

    /// <summary>
    /// A circular arc: centre, radius (positive), angle from the centre to the start and a signed
    /// sweep (positive counter-clockwise, a left-hand turn).
    /// </summary>
    public class CircularArc : LinearElement
    {
        private readonly DPoint3d m_center;
        private readonly double m_radius;
        private readonly double m_startAngle;
        private readonly double m_sweep;

        internal CircularArc(DPoint3d center, double radius, double startAngle, double sweep)
        {
            m_center = new DPoint3d(center.X, center.Y, 0);
            m_radius = radius;
            m_startAngle = startAngle;
            m_sweep = sweep;
        }

        /// <summary>
        /// Arc from a start point: startAngle is the angle from the centre to the start, sweep the
        /// positive swept angle, hand the turn side.
        /// </summary>
        public static CircularArc Create12(DPoint3d start, double radius, double startAngle, double sweep, Hand hand)
        {
            DPoint3d center = new DPoint3d(start.X - radius * Math.Cos(startAngle), start.Y - radius * Math.Sin(startAngle), 0);
            double signed = hand == Hand.Left ? Math.Abs(sweep) : -Math.Abs(sweep);
            return new CircularArc(center, radius, startAngle, signed);
        }

        /// <summary>
        /// Arc about a centre from the start point round to the angle of the end point, turning
        /// to the hand's side.
        /// </summary>
        public static CircularArc Create7(DPoint3d center, DPoint3d start, DPoint3d end, Hand hand)
        {
            double a0 = Math.Atan2(start.Y - center.Y, start.X - center.X);
            double a1 = Math.Atan2(end.Y - center.Y, end.X - center.X);
            return new CircularArc(center, center.DistanceXY(start), a0, SweepBetween(a0, a1, hand == Hand.Left));
        }

        /// <summary>
        /// Arc from start to end with the radius and a signed sweep (positive counter-clockwise);
        /// the sweep picks the side of the centre and whether the arc is the long way round.
        /// </summary>
        public static CircularArc Create2(DPoint3d start, DPoint3d end, double radius, double sweep)
        {
            double chord = start.DistanceXY(end);
            double ux = (end.X - start.X) / chord;
            double uy = (end.Y - start.Y) / chord;
            double h = Math.Sqrt(Math.Max(0, radius * radius - chord * chord / 4));
            // Counter-clockwise and at most half a turn: the centre is left of the chord.
            double side = Math.Sign(sweep) * (Math.Abs(sweep) <= Math.PI ? 1 : -1);
            DPoint3d center = new DPoint3d((start.X + end.X) / 2 - uy * h * side, (start.Y + end.Y) / 2 + ux * h * side, 0);
            double a0 = Math.Atan2(start.Y - center.Y, start.X - center.X);
            double a1 = Math.Atan2(end.Y - center.Y, end.X - center.X);
            return new CircularArc(center, radius, a0, SweepBetween(a0, a1, sweep > 0));
        }

        // Sweep from angle a0 to a1: in (0, 2pi] counter-clockwise, in [-2pi, 0) clockwise.
        private static double SweepBetween(double a0, double a1, bool counterClockwise)
        {
            double sweep = a1 - a0;
            if (counterClockwise)
            {
                while (sweep <= 0)
                {
                    sweep += 2 * Math.PI;
                }
                while (sweep > 2 * Math.PI)
                {
                    sweep -= 2 * Math.PI;
                }
            }
            else
            {
                while (sweep >= 0)
                {
                    sweep -= 2 * Math.PI;
                }
                while (sweep < -2 * Math.PI)
                {
                    sweep += 2 * Math.PI;
                }
            }
            return sweep;
        }

        public override double Length
        {
            get { return m_radius * Math.Abs(m_sweep); }
        }

        public double Radius
        {
            get { return m_radius; }
        }

        /// <summary>
        /// Signed swept angle in radians, positive counter-clockwise.
        /// </summary>
        public double SweepAngle
        {
            get { return m_sweep; }
        }

        public DPoint3d CenterPoint
        {
            get { return m_center; }
        }

        /// <summary>
        /// Tangent direction at the start (polar angle).
        /// </summary>
        public double StartDirection
        {
            get { return NormalizeAngle(m_startAngle + Math.Sign(m_sweep) * Math.PI / 2); }
        }

        /// <summary>
        /// Where the tangents at the two ends meet; false for a half circle, whose end tangents
        /// are parallel.
        /// </summary>
        public bool PIPoint(out DPoint3d point)
        {
            double half = m_sweep / 2;
            double c = Math.Cos(half);
            if (Math.Abs(c) < 1e-12)
            {
                point = DPoint3d.Zero;
                return false;
            }
            double mid = m_startAngle + half;
            double d = m_radius / c;
            point = new DPoint3d(m_center.X + d * Math.Cos(mid), m_center.Y + d * Math.Sin(mid), 0);
            return true;
        }

        internal override void Evaluate(double distance, out DPoint3d point, out double direction)
        {
            double sign = m_sweep >= 0 ? 1 : -1;
            double a = m_startAngle + sign * distance / m_radius;
            point = new DPoint3d(m_center.X + m_radius * Math.Cos(a), m_center.Y + m_radius * Math.Sin(a), 0);
            direction = NormalizeAngle(a + sign * Math.PI / 2);
        }

        internal override double[] SampleDistances()
        {
            int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(m_sweep) / (Math.PI / 36)));
            double[] result = new double[n + 1];
            for (int i = 0; i <= n; i++)
            {
                result[i] = Length * i / n;
            }
            return result;
        }

        // Radial projection onto the full circle, on the side nearer the arc's middle; the centre
        // itself projects to the start.
        internal override double ProjectDistance(DPoint3d point)
        {
            double dx = point.X - m_center.X;
            double dy = point.Y - m_center.Y;
            if (dx == 0 && dy == 0)
            {
                return 0;
            }
            double sign = m_sweep >= 0 ? 1 : -1;
            double mid = m_startAngle + m_sweep / 2;
            double delta = NormalizeAngle(Math.Atan2(dy, dx) - mid);
            return m_radius * (Math.Abs(m_sweep) / 2 + sign * delta);
        }

        // Offsetting to the right moves away from the centre of a left-hand arc.
        public override LinearElement GetOffsetElement(double offset)
        {
            double sign = m_sweep >= 0 ? 1 : -1;
            return new CircularArc(m_center, m_radius + sign * offset, m_startAngle, m_sweep);
        }

        public override LinearElement GetPartialByDistances(double startDistance, double endDistance)
        {
            double sign = m_sweep >= 0 ? 1 : -1;
            return new CircularArc(m_center, m_radius, m_startAngle + sign * startDistance / m_radius, sign * (endDistance - startDistance) / m_radius);
        }
    }

    /// <summary>
    /// A transition curve between two radii. A radius of 0 or infinity is a straight end; a
    /// negative radius curves to the other side of the hand.
    /// </summary>
    public abstract class Spiral : LinearElement
    {
        protected readonly DPoint3d m_start;
        protected readonly double m_startDirection;
        protected readonly double m_startRadius;
        protected readonly double m_endRadius;
        protected readonly double m_length;
        protected readonly Hand m_hand;

        protected Spiral(DPoint3d start, double startRadius, double endRadius, double length, double startDirection, Hand hand)
        {
            m_start = new DPoint3d(start.X, start.Y, 0);
            m_startRadius = startRadius;
            m_endRadius = endRadius;
            m_length = length;
            m_startDirection = startDirection;
            m_hand = hand;
        }

        public override double Length
        {
            get { return m_length; }
        }

        public Hand Hand
        {
            get { return m_hand; }
        }

        public double StartRadius
        {
            get { return m_startRadius; }
        }

        public double EndRadius
        {
            get { return m_endRadius; }
        }

        /// <summary>
        /// The spiral parameter A = sqrt(L / |1/R2 - 1/R1|).
        /// </summary>
        public double Constant
        {
            get { return Math.Sqrt(m_length / Math.Abs(Curvature(m_endRadius) - Curvature(m_startRadius))); }
        }

        // Signed curvature of a radius, positive counter-clockwise.
        protected double Curvature(double radius)
        {
            if (radius == 0 || double.IsInfinity(radius))
            {
                return 0;
            }
            return (m_hand == Hand.Left ? 1.0 : -1.0) / radius;
        }

        // The radius that gives a signed curvature (0 for straight).
        protected double RadiusOf(double curvature)
        {
            if (curvature == 0)
            {
                return 0;
            }
            return (m_hand == Hand.Left ? 1.0 : -1.0) / curvature;
        }
    }

    /// <summary>
    /// A clothoid: curvature changes linearly with distance from 1/R1 to 1/R2. Positions are
    /// integrated with composite five-point Gauss-Legendre quadrature.
    /// </summary>
    public class Clothoid : Spiral
    {
        private static readonly double[] s_nodes = { 0.0, -0.5384693101056831, 0.5384693101056831, -0.9061798459386640, 0.9061798459386640 };
        private static readonly double[] s_weights = { 0.5688888888888889, 0.4786286704993665, 0.4786286704993665, 0.2369268850561891, 0.2369268850561891 };

        /// <summary>
        /// A clothoid from the start point with the start direction (polar angle), from radius
        /// startRadius to endRadius over the length, turning to the hand's side.
        /// </summary>
        public Clothoid(DPoint3d start, double startRadius, double endRadius, double length, double startDirection, Hand hand)
            : base(start, startRadius, endRadius, length, startDirection, hand)
        {
        }

        public static Clothoid Make(DPoint3d start, double startRadius, double endRadius, double length, double startDirection, Hand hand)
        {
            return new Clothoid(start, startRadius, endRadius, length, startDirection, hand);
        }

        private double CurvatureAt(double distance)
        {
            double k1 = Curvature(m_startRadius);
            double k2 = Curvature(m_endRadius);
            return k1 + (k2 - k1) * distance / m_length;
        }

        private double DirectionAt(double distance)
        {
            double k1 = Curvature(m_startRadius);
            double k2 = Curvature(m_endRadius);
            return m_startDirection + k1 * distance + (k2 - k1) * distance * distance / (2 * m_length);
        }

        internal override void Evaluate(double distance, out DPoint3d point, out double direction)
        {
            // Panels of at most 10 m and at most 0.05 rad of turn keep the error far below 1e-6 m.
            double kmax = Math.Max(Math.Abs(CurvatureAt(0)), Math.Abs(CurvatureAt(distance)));
            int n = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(distance) / 10.0, kmax * Math.Abs(distance) / 0.05)));
            double h = distance / n;
            double x = 0;
            double y = 0;
            for (int i = 0; i < n; i++)
            {
                double a = i * h;
                for (int k = 0; k < 5; k++)
                {
                    double t = a + h * (s_nodes[k] + 1) / 2;
                    double theta = DirectionAt(t);
                    x += s_weights[k] * Math.Cos(theta);
                    y += s_weights[k] * Math.Sin(theta);
                }
            }
            point = new DPoint3d(m_start.X + x * h / 2, m_start.Y + y * h / 2, 0);
            direction = NormalizeAngle(DirectionAt(distance));
        }

        public override LinearElement GetPartialByDistances(double startDistance, double endDistance)
        {
            DPoint3d p;
            double dir;
            Evaluate(startDistance, out p, out dir);
            return new Clothoid(p, RadiusOf(CurvatureAt(startDistance)), RadiusOf(CurvatureAt(endDistance)), endDistance - startDistance, dir, m_hand);
        }
    }

    /// <summary>
    /// Straight lines through a list of vertices.
    /// </summary>
    public class LineString : LinearElement
    {
        private readonly DPoint3d[] m_vertices;
        private readonly LinearComplex m_path;

        public LineString(DPoint3d[] vertices)
        {
            m_vertices = (DPoint3d[])vertices.Clone();
            Line[] lines = new Line[Math.Max(0, m_vertices.Length - 1)];
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = new Line(m_vertices[i], m_vertices[i + 1]);
            }
            m_path = new LinearComplex(lines);
        }

        public DPoint3d[] GetVertices()
        {
            return (DPoint3d[])m_vertices.Clone();
        }

        public override double Length
        {
            get { return m_path.Length; }
        }

        internal override void Evaluate(double distance, out DPoint3d point, out double direction)
        {
            m_path.Evaluate(distance, out point, out direction);
        }

        internal override double[] SampleDistances()
        {
            return m_path.SampleDistances();
        }

        internal override double ProjectDistance(DPoint3d point)
        {
            return m_path.ProjectDistance(point);
        }

        // Each segment is moved sideways; neighbouring moved segments are joined where their lines cross.
        public override LinearElement GetOffsetElement(double offset)
        {
            LinearElement[] lines = m_path.GetSubLinearElements();
            DPoint3d[] result = new DPoint3d[m_vertices.Length];
            for (int i = 0; i < m_vertices.Length; i++)
            {
                if (i == 0)
                {
                    result[i] = lines[0].GetPointAtDistanceOffset(0, offset).Coordinates;
                }
                else if (i == m_vertices.Length - 1)
                {
                    result[i] = lines[i - 1].GetPointAtDistanceOffset(lines[i - 1].Length, offset).Coordinates;
                }
                else
                {
                    LinearPoint a = lines[i - 1].GetPointAtDistanceOffset(lines[i - 1].Length, offset);
                    LinearPoint b = lines[i].GetPointAtDistanceOffset(0, offset);
                    double fa;
                    double fb;
                    DPoint3d pa;
                    DPoint3d pb;
                    if (DRay3d.IntersectXY(new DRay3d(a.Coordinates, a.TangentVector), new DRay3d(b.Coordinates, b.TangentVector), out fa, out pa, out fb, out pb))
                    {
                        result[i] = pa;
                    }
                    else
                    {
                        result[i] = b.Coordinates;
                    }
                }
            }
            return new LineString(result);
        }

        public override LinearElement GetPartialByDistances(double startDistance, double endDistance)
        {
            List<DPoint3d> points = new List<DPoint3d>();
            foreach (LinearElement line in ((LinearComplex)m_path.GetPartialByDistances(startDistance, endDistance)).GetSubLinearElements())
            {
                if (points.Count == 0)
                {
                    points.Add(line.StartPoint.Coordinates);
                }
                points.Add(line.EndPoint.Coordinates);
            }
            return new LineString(points.ToArray());
        }
    }

    /// <summary>
    /// Elements joined in the given order; distances run on over the whole chain.
    /// </summary>
    public class LinearComplex : LinearElement
    {
        private readonly LinearElement[] m_elements;
        private readonly double[] m_starts;
        private readonly double m_length;

        public LinearComplex(LinearElement[] elements)
        {
            m_elements = (LinearElement[])elements.Clone();
            m_starts = new double[m_elements.Length];
            double total = 0;
            for (int i = 0; i < m_elements.Length; i++)
            {
                m_starts[i] = total;
                total += m_elements[i].Length;
            }
            m_length = total;
        }

        public LinearElement[] GetSubLinearElements()
        {
            return (LinearElement[])m_elements.Clone();
        }

        public override double Length
        {
            get { return m_length; }
        }

        // Index of the element that holds a distance; the first and last also take distances
        // before and after the chain.
        private int Locate(double distance)
        {
            int index = 0;
            for (int i = 1; i < m_elements.Length; i++)
            {
                if (m_starts[i] <= distance)
                {
                    index = i;
                }
            }
            return index;
        }

        internal override void Evaluate(double distance, out DPoint3d point, out double direction)
        {
            int i = Locate(distance);
            m_elements[i].Evaluate(distance - m_starts[i], out point, out direction);
        }

        internal override double[] SampleDistances()
        {
            List<double> result = new List<double>();
            for (int i = 0; i < m_elements.Length; i++)
            {
                foreach (double d in m_elements[i].SampleDistances())
                {
                    double s = m_starts[i] + d;
                    if (result.Count == 0 || s > result[result.Count - 1])
                    {
                        result.Add(s);
                    }
                }
            }
            if (result.Count == 0)
            {
                result.Add(0);
            }
            return result.ToArray();
        }

        // Each element's own projection, kept within that element (the first may run before the
        // start, the last past the end); the nearest one wins.
        internal override double ProjectDistance(DPoint3d point)
        {
            double best = 0;
            double bestDist = double.MaxValue;
            for (int i = 0; i < m_elements.Length; i++)
            {
                DPoint3d first;
                double firstDir;
                m_elements[i].Evaluate(0, out first, out firstDir);
                // No point of an inner element is nearer than its start less its length.
                if (i > 0 && i < m_elements.Length - 1 && first.DistanceXY(point) - m_elements[i].Length > bestDist)
                {
                    continue;
                }
                double d = m_elements[i].ProjectDistance(point);
                if (i > 0)
                {
                    d = Math.Max(d, 0);
                }
                if (i < m_elements.Length - 1)
                {
                    d = Math.Min(d, m_elements[i].Length);
                }
                DPoint3d p;
                double dir;
                m_elements[i].Evaluate(d, out p, out dir);
                double dist = p.DistanceXY(point);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = m_starts[i] + d;
                }
            }
            return best;
        }

        public override LinearElement GetOffsetElement(double offset)
        {
            LinearElement[] result = new LinearElement[m_elements.Length];
            for (int i = 0; i < m_elements.Length; i++)
            {
                result[i] = m_elements[i].GetOffsetElement(offset);
            }
            return new LinearComplex(result);
        }

        public override LinearElement GetPartialByDistances(double startDistance, double endDistance)
        {
            List<LinearElement> result = new List<LinearElement>();
            for (int i = 0; i < m_elements.Length; i++)
            {
                double start = m_starts[i];
                double end = m_starts[i] + m_elements[i].Length;
                double from = i == 0 ? startDistance : Math.Max(startDistance, start);
                double to = i == m_elements.Length - 1 ? endDistance : Math.Min(endDistance, end);
                if (to - from > 1e-9)
                {
                    result.Add(m_elements[i].GetPartialByDistances(from - start, to - start));
                }
            }
            return new LinearComplex(result.ToArray());
        }
    }
}
