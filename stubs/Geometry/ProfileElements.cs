// Stand-in for the CAD host's civil geometry API (Bentley.CifNET.LinearGeometry): profile elements (X distance along the alignment, Y elevation), plain in-memory implementation for building and testing.
using System;
using Bentley.GeometryNET;

namespace Bentley.CifNET.LinearGeometry
{
    /// <summary>
    /// A profile element: a curve in the plane of distance along the alignment (X) and
    /// elevation (Y), with X rising along the element. Z of given points is ignored.
    /// </summary>
    public abstract class ProfileElement : LinearElement
    {
        // The plan element that ProfileLine, ProfileCircularArc, ProfileLineString and
        // ProfileComplex forward to; null for ProfileParabola, which computes its own.
        private readonly LinearElement m_inner;

        protected ProfileElement()
        {
        }

        internal ProfileElement(LinearElement inner)
        {
            m_inner = inner;
        }

        public override double Length
        {
            get { return m_inner.Length; }
        }

        internal override void Evaluate(double distance, out DPoint3d point, out double direction)
        {
            m_inner.Evaluate(distance, out point, out direction);
        }

        internal override double[] SampleDistances()
        {
            return m_inner != null ? m_inner.SampleDistances() : base.SampleDistances();
        }

        internal override double ProjectDistance(DPoint3d point)
        {
            return m_inner != null ? m_inner.ProjectDistance(point) : base.ProjectDistance(point);
        }

        /// <summary>
        /// Elevation at a distance along the alignment; before the start and after the end the
        /// end tangents are followed.
        /// </summary>
        public double GetYAtX(double x)
        {
            LinearPoint start = StartPoint;
            LinearPoint end = EndPoint;
            if (x <= start.Coordinates.X)
            {
                return start.Coordinates.Y + (x - start.Coordinates.X) * Math.Tan(start.TangentDirection);
            }
            if (x >= end.Coordinates.X)
            {
                return end.Coordinates.Y + (x - end.Coordinates.X) * Math.Tan(end.TangentDirection);
            }
            double lo = 0;
            double hi = Length;
            DPoint3d p = start.Coordinates;
            double dir;
            for (int i = 0; i < 200 && hi - lo > 1e-12; i++)
            {
                double mid = (lo + hi) / 2;
                Evaluate(mid, out p, out dir);
                if (p.X < x)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            Evaluate((lo + hi) / 2, out p, out dir);
            return p.Y + (x - p.X) * Math.Tan(dir);
        }

        internal static DPoint3d Flat(DPoint3d point)
        {
            return new DPoint3d(point.X, point.Y, 0);
        }
    }

    /// <summary>
    /// A straight grade line.
    /// </summary>
    public class ProfileLine : ProfileElement
    {
        private readonly Line m_line;

        public ProfileLine(DPoint3d start, DPoint3d end)
            : this(new Line(Flat(start), Flat(end)))
        {
        }

        private ProfileLine(Line line)
            : base(line)
        {
            m_line = line;
        }

        /// <summary>
        /// Grade in percent (rise over run times 100).
        /// </summary>
        public double Slope
        {
            get
            {
                DPoint3d s = m_line.StartPoint.Coordinates;
                DPoint3d e = m_line.EndPoint.Coordinates;
                return (e.Y - s.Y) / (e.X - s.X) * 100.0;
            }
        }

        public override LinearElement GetOffsetElement(double offset)
        {
            return new ProfileLine((Line)m_line.GetOffsetElement(offset));
        }

        public override LinearElement GetPartialByDistances(double startDistance, double endDistance)
        {
            return new ProfileLine((Line)m_line.GetPartialByDistances(startDistance, endDistance));
        }
    }

    /// <summary>
    /// A circular vertical curve.
    /// </summary>
    public class ProfileCircularArc : ProfileElement
    {
        private readonly CircularArc m_arc;

        private ProfileCircularArc(CircularArc arc)
            : base(arc)
        {
            m_arc = arc;
        }

        /// <summary>
        /// Arc from start to end with the radius and a signed sweep (positive counter-clockwise,
        /// that is a sag curve).
        /// </summary>
        public static ProfileCircularArc Create1(DPoint3d start, DPoint3d end, double radius, double sweep)
        {
            return new ProfileCircularArc(CircularArc.Create2(Flat(start), Flat(end), radius, sweep));
        }

        public double Radius
        {
            get { return m_arc.Radius; }
        }

        /// <summary>
        /// The vertical point of intersection: where the tangents at the two ends meet.
        /// </summary>
        public DPoint3d VPIPoint
        {
            get
            {
                DPoint3d pi;
                m_arc.PIPoint(out pi);
                return pi;
            }
        }

        public override LinearElement GetOffsetElement(double offset)
        {
            return new ProfileCircularArc((CircularArc)m_arc.GetOffsetElement(offset));
        }

        public override LinearElement GetPartialByDistances(double startDistance, double endDistance)
        {
            return new ProfileCircularArc((CircularArc)m_arc.GetPartialByDistances(startDistance, endDistance));
        }
    }

    /// <summary>
    /// A parabolic vertical curve, y = y0 + g1 t + (g2 - g1) t^2 / (2 Lx) with t = x - x0. Its
    /// end tangents meet half way along, at the vertical point of intersection.
    /// </summary>
    public class ProfileParabola : ProfileElement
    {
        private readonly DPoint3d m_start;
        private readonly double m_startGrade;
        private readonly double m_endGrade;
        private readonly double m_lengthX;

        /// <summary>
        /// The curve from start to end, tangent to start-vpi and vpi-end (vpi half way in X).
        /// </summary>
        public ProfileParabola(DPoint3d start, DPoint3d vpi, DPoint3d end)
        {
            m_start = Flat(start);
            m_startGrade = (vpi.Y - start.Y) / (vpi.X - start.X);
            m_endGrade = (end.Y - vpi.Y) / (end.X - vpi.X);
            m_lengthX = end.X - start.X;
        }

        public DPoint3d VPIPoint
        {
            get { return new DPoint3d(m_start.X + m_lengthX / 2, m_start.Y + m_startGrade * m_lengthX / 2, 0); }
        }

        /// <summary>
        /// Horizontal length per percent of grade change (signed); K * 100 is the radius at the crest or sag.
        /// </summary>
        public double KValue
        {
            get { return m_lengthX / ((m_endGrade - m_startGrade) * 100.0); }
        }

        private double Rate
        {
            get { return (m_endGrade - m_startGrade) / m_lengthX; }
        }

        // Curve length from the start to t = x - x0.
        private double LengthTo(double t)
        {
            double b = Rate;
            if (Math.Abs(b) < 1e-15)
            {
                return t * Math.Sqrt(1 + m_startGrade * m_startGrade);
            }
            return (Primitive(m_startGrade + b * t) - Primitive(m_startGrade)) / b;
        }

        // Integral of sqrt(1 + u^2).
        private static double Primitive(double u)
        {
            double r = Math.Sqrt(1 + u * u);
            return (u * r + Math.Sign(u) * Math.Log(Math.Abs(u) + r)) / 2;
        }

        // t = x - x0 at a curve length, by Newton steps.
        private double TAtDistance(double distance)
        {
            double t = distance / Math.Sqrt(1 + m_startGrade * m_startGrade);
            for (int i = 0; i < 50; i++)
            {
                double slope = m_startGrade + Rate * t;
                double step = (LengthTo(t) - distance) / Math.Sqrt(1 + slope * slope);
                t -= step;
                if (Math.Abs(step) < 1e-13)
                {
                    break;
                }
            }
            return t;
        }

        private DPoint3d PointAtT(double t)
        {
            return new DPoint3d(m_start.X + t, m_start.Y + m_startGrade * t + Rate * t * t / 2, 0);
        }

        public override double Length
        {
            get { return LengthTo(m_lengthX); }
        }

        internal override void Evaluate(double distance, out DPoint3d point, out double direction)
        {
            double t = TAtDistance(distance);
            point = PointAtT(t);
            direction = Math.Atan(m_startGrade + Rate * t);
        }

        public override LinearElement GetOffsetElement(double offset)
        {
            return new ProfileLineString(OffsetVertices(offset));
        }

        public override LinearElement GetPartialByDistances(double startDistance, double endDistance)
        {
            double t1 = TAtDistance(startDistance);
            double t2 = TAtDistance(endDistance);
            DPoint3d p1 = PointAtT(t1);
            double g = m_startGrade + Rate * t1;
            DPoint3d vpi = new DPoint3d(p1.X + (t2 - t1) / 2, p1.Y + g * (t2 - t1) / 2, 0);
            return new ProfileParabola(p1, vpi, PointAtT(t2));
        }
    }

    /// <summary>
    /// Grade lines through a list of vertices.
    /// </summary>
    public class ProfileLineString : ProfileElement
    {
        private readonly LineString m_path;

        public ProfileLineString(DPoint3d[] vertices)
            : this(new LineString(Array.ConvertAll(vertices, v => Flat(v))))
        {
        }

        private ProfileLineString(LineString path)
            : base(path)
        {
            m_path = path;
        }

        public int VerticesCount
        {
            get { return m_path.GetVertices().Length; }
        }

        public DPoint3d Vertex(int index)
        {
            return m_path.GetVertices()[index];
        }

        public override LinearElement GetOffsetElement(double offset)
        {
            return new ProfileLineString(((LineString)m_path.GetOffsetElement(offset)).GetVertices());
        }

        public override LinearElement GetPartialByDistances(double startDistance, double endDistance)
        {
            return new ProfileLineString(((LineString)m_path.GetPartialByDistances(startDistance, endDistance)).GetVertices());
        }
    }

    /// <summary>
    /// Profile elements joined in the given order.
    /// </summary>
    public class ProfileComplex : ProfileElement
    {
        private readonly ProfileElement[] m_elements;
        private readonly LinearComplex m_chain;

        public ProfileComplex(ProfileElement[] elements)
            : this(elements, new LinearComplex(elements))
        {
        }

        private ProfileComplex(ProfileElement[] elements, LinearComplex chain)
            : base(chain)
        {
            m_elements = (ProfileElement[])elements.Clone();
            m_chain = chain;
        }

        public ProfileElement[] GetSubProfileElements()
        {
            return (ProfileElement[])m_elements.Clone();
        }

        public override LinearElement GetOffsetElement(double offset)
        {
            return FromChain((LinearComplex)m_chain.GetOffsetElement(offset));
        }

        public override LinearElement GetPartialByDistances(double startDistance, double endDistance)
        {
            return FromChain((LinearComplex)m_chain.GetPartialByDistances(startDistance, endDistance));
        }

        private static ProfileComplex FromChain(LinearComplex chain)
        {
            LinearElement[] subs = chain.GetSubLinearElements();
            ProfileElement[] result = new ProfileElement[subs.Length];
            for (int i = 0; i < subs.Length; i++)
            {
                result[i] = (ProfileElement)subs[i];
            }
            return new ProfileComplex(result);
        }
    }
}
