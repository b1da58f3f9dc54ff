// Stand-in for the CAD host's geometry API (Bentley.GeometryNET): plain in-memory implementation for building and testing.
using System;

namespace Bentley.GeometryNET
{
    /// <summary>
    /// An angle held in radians.
    /// </summary>
    public struct Angle
    {
        private readonly double m_radians;

        private Angle(double radians)
        {
            m_radians = radians;
        }

        public static Angle PI
        {
            get { return new Angle(Math.PI); }
        }

        public double Radians
        {
            get { return m_radians; }
        }

        public double Degrees
        {
            get { return m_radians * 180.0 / Math.PI; }
        }

        public static Angle FromRadians(double radians)
        {
            return new Angle(radians);
        }
    }

    /// <summary>
    /// A point. X is easting, Y northing.
    /// </summary>
    public struct DPoint3d
    {
        public double X;
        public double Y;
        public double Z;

        public DPoint3d(double x, double y)
        {
            X = x;
            Y = y;
            Z = 0;
        }

        public DPoint3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static DPoint3d Zero
        {
            get { return new DPoint3d(0, 0, 0); }
        }

        public static DPoint3d FromXYZ(double x, double y, double z)
        {
            return new DPoint3d(x, y, z);
        }

        /// <summary>
        /// The point moved by vector * scale.
        /// </summary>
        public static DPoint3d Add(DPoint3d point, DVector3d vector, double scale)
        {
            return new DPoint3d(point.X + vector.X * scale, point.Y + vector.Y * scale, point.Z + vector.Z * scale);
        }

        public double Distance(DPoint3d other)
        {
            double dx = other.X - X;
            double dy = other.Y - Y;
            double dz = other.Z - Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public double DistanceXY(DPoint3d other)
        {
            double dx = other.X - X;
            double dy = other.Y - Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        // Coordinate sum, used with * 0.5 for midpoints.
        public static DPoint3d operator +(DPoint3d a, DPoint3d b)
        {
            return new DPoint3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static DVector3d operator -(DPoint3d a, DPoint3d b)
        {
            return DVector3d.FromXYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static DPoint3d operator *(DPoint3d a, double scale)
        {
            return new DPoint3d(a.X * scale, a.Y * scale, a.Z * scale);
        }
    }

    /// <summary>
    /// A vector. Signed angles are positive counter-clockwise.
    /// </summary>
    public struct DVector3d
    {
        public double X;
        public double Y;
        public double Z;

        /// <summary>
        /// The vector from start to end.
        /// </summary>
        public DVector3d(DPoint3d start, DPoint3d end)
        {
            X = end.X - start.X;
            Y = end.Y - start.Y;
            Z = end.Z - start.Z;
        }

        public static DVector3d Zero
        {
            get { return FromXYZ(0, 0, 0); }
        }

        public static DVector3d FromXYZ(double x, double y, double z)
        {
            DVector3d v;
            v.X = x;
            v.Y = y;
            v.Z = z;
            return v;
        }

        /// <summary>
        /// Polar angle of the XY part, in (-pi, pi].
        /// </summary>
        public Angle AngleXY
        {
            get { return Angle.FromRadians(Math.Atan2(Y, X)); }
        }

        /// <summary>
        /// Signed angle from this vector to the other in the XY plane, positive counter-clockwise.
        /// </summary>
        public Angle AngleToXY(DVector3d other)
        {
            return Angle.FromRadians(Math.Atan2(X * other.Y - Y * other.X, X * other.X + Y * other.Y));
        }

        /// <summary>
        /// Gives the unit vector; false (and a zero vector) when this vector has no length.
        /// </summary>
        public bool TryNormalize(out DVector3d unit)
        {
            double length = Math.Sqrt(X * X + Y * Y + Z * Z);
            if (length == 0)
            {
                unit = Zero;
                return false;
            }
            unit = FromXYZ(X / length, Y / length, Z / length);
            return true;
        }

        public bool IsParallelTo(DVector3d other)
        {
            double cx = Y * other.Z - Z * other.Y;
            double cy = Z * other.X - X * other.Z;
            double cz = X * other.Y - Y * other.X;
            double cross2 = cx * cx + cy * cy + cz * cz;
            double len2 = (X * X + Y * Y + Z * Z) * (other.X * other.X + other.Y * other.Y + other.Z * other.Z);
            return cross2 <= 1e-20 * len2;
        }

        /// <summary>
        /// The vector turned counter-clockwise by the angle about Z.
        /// </summary>
        public DVector3d RotateXY(Angle angle)
        {
            double c = Math.Cos(angle.Radians);
            double s = Math.Sin(angle.Radians);
            return FromXYZ(X * c - Y * s, X * s + Y * c, Z);
        }

        public static DVector3d operator -(DVector3d v)
        {
            return FromXYZ(-v.X, -v.Y, -v.Z);
        }

        public static bool operator ==(DVector3d a, DVector3d b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(DVector3d a, DVector3d b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is DVector3d && this == (DVector3d)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        }
    }

    /// <summary>
    /// A ray: origin and direction (not necessarily unit length).
    /// </summary>
    public struct DRay3d
    {
        public DPoint3d Origin;
        public DVector3d Direction;

        public DRay3d(DPoint3d origin, DVector3d direction)
        {
            Origin = origin;
            Direction = direction;
        }

        /// <summary>
        /// Crossing of the two rays' lines in XY. The fractions are in units of each ray's
        /// direction vector; the points are Origin + fraction * Direction. False for parallel
        /// rays, with fractions 0 and the origins.
        /// </summary>
        public static bool IntersectXY(DRay3d rayA, DRay3d rayB, out double fractionA, out DPoint3d pointA, out double fractionB, out DPoint3d pointB)
        {
            DVector3d a = rayA.Direction;
            DVector3d b = rayB.Direction;
            double det = a.X * b.Y - a.Y * b.X;
            if (det == 0)
            {
                fractionA = 0;
                fractionB = 0;
                pointA = rayA.Origin;
                pointB = rayB.Origin;
                return false;
            }
            double dx = rayB.Origin.X - rayA.Origin.X;
            double dy = rayB.Origin.Y - rayA.Origin.Y;
            fractionA = (dx * b.Y - dy * b.X) / det;
            fractionB = (dx * a.Y - dy * a.X) / det;
            pointA = DPoint3d.Add(rayA.Origin, a, fractionA);
            pointB = DPoint3d.Add(rayB.Origin, b, fractionB);
            return true;
        }
    }

    /// <summary>
    /// A 3x3 matrix, kept by rows.
    /// </summary>
    public struct DMatrix3d
    {
        internal DVector3d m_rowX;
        internal DVector3d m_rowY;
        internal DVector3d m_rowZ;

        public static DMatrix3d FromRows(DVector3d rowX, DVector3d rowY, DVector3d rowZ)
        {
            DMatrix3d m;
            m.m_rowX = rowX;
            m.m_rowY = rowY;
            m.m_rowZ = rowZ;
            return m;
        }
    }
}
