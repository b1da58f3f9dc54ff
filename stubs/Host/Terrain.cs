// Stand-in for the CAD host's terrain API (Bentley.CifNET.TerrainModel, Bentley.TerrainModelNET): plain in-memory implementation for building and testing.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.LinearGeometry;
using Bentley.GeometryNET;
using Bentley.TerrainModelNET;

namespace Bentley.TerrainModelNET
{
    /// <summary>
    /// A triangulated terrain model (a set of triangles in space).
    /// </summary>
    public class DTM
    {
        private readonly List<DPoint3d[]> m_triangles = new List<DPoint3d[]>();

        public void AddTriangle(DPoint3d a, DPoint3d b, DPoint3d c)
        {
            m_triangles.Add(new[] { a, b, c });
        }

        public IEnumerable<DPoint3d[]> Triangles
        {
            get { return m_triangles; }
        }

        /// <summary>
        /// Elevation of the surface at (x, y); false outside every triangle.
        /// </summary>
        public bool TryGetElevation(double x, double y, out double z)
        {
            foreach (DPoint3d[] t in m_triangles)
            {
                double d = (t[1].Y - t[2].Y) * (t[0].X - t[2].X) + (t[2].X - t[1].X) * (t[0].Y - t[2].Y);
                if (Math.Abs(d) < 1e-12)
                {
                    continue;
                }
                double l1 = ((t[1].Y - t[2].Y) * (x - t[2].X) + (t[2].X - t[1].X) * (y - t[2].Y)) / d;
                double l2 = ((t[2].Y - t[0].Y) * (x - t[2].X) + (t[0].X - t[2].X) * (y - t[2].Y)) / d;
                double l3 = 1 - l1 - l2;
                const double eps = -1e-9;
                if (l1 >= eps && l2 >= eps && l3 >= eps)
                {
                    z = l1 * t[0].Z + l2 * t[1].Z + l3 * t[2].Z;
                    return true;
                }
            }
            z = 0;
            return false;
        }
    }

    public enum DTMDrapeOption
    {
        DTMDrapeOption_DrapeToCurrentDTM = 0,
        DTMDrapeOption_DrapeToBreaklines
    }

    /// <summary>
    /// Points of a line draped on a terrain: (distance along, elevation) where the line is on the
    /// terrain. The breakline points add the crossings of the triangle edges.
    /// </summary>
    public class DTMDrapedLinearElement
    {
        internal DTMDrapedLinearElement(List<DPoint3d> profilePoints, List<DPoint3d> breaklinePoints)
        {
            ProfilePoints = profilePoints;
            BreaklinePoints = breaklinePoints;
        }

        /// <summary>X distance along, Y elevation.</summary>
        public List<DPoint3d> ProfilePoints { get; }
        public List<DPoint3d> BreaklinePoints { get; }
    }
}

namespace Bentley.CifNET.TerrainModel
{
    /// <summary>A surface of the model.</summary>
    public abstract class SurfaceEntity
    {
    }

    /// <summary>A terrain surface (nothing reads its name or model back, so neither is kept).</summary>
    public class DTMEntity : SurfaceEntity
    {
        public DTMEntity(string name, DTM dtm)
        {
        }
    }

    /// <summary>
    /// Draping of linear points on a terrain, and profiles from the result.
    /// </summary>
    public static class Helper
    {
        public static DTMDrapedLinearElement DTMDrapeLinearPoints(DTM dtm, LinearPointCollection points)
        {
            List<LinearPoint> list = new List<LinearPoint>();
            foreach (LinearPoint p in points)
            {
                list.Add(p);
            }
            List<DPoint3d> profile = new List<DPoint3d>();
            List<DPoint3d> breaklines = new List<DPoint3d>();
            for (int i = 0; i < list.Count; i++)
            {
                DPoint3d xy = list[i].Coordinates;
                double z;
                if (dtm.TryGetElevation(xy.X, xy.Y, out z))
                {
                    profile.Add(new DPoint3d(list[i].DistanceAlong, z, 0));
                    breaklines.Add(new DPoint3d(list[i].DistanceAlong, z, 0));
                }
                if (i + 1 < list.Count)
                {
                    breaklines.AddRange(EdgeCrossings(dtm, list[i], list[i + 1]));
                }
            }
            breaklines = breaklines.OrderBy(p => p.X).ToList();
            return new DTMDrapedLinearElement(profile, breaklines);
        }

        public static ProfileElement DTMDrapedLinearElementGetProfile(DTMDrapedLinearElement element)
        {
            return ToProfile(element.ProfilePoints);
        }

        public static ProfileElement DTMDrapedLinearElementGetBreaklineProfile(DTMDrapedLinearElement element)
        {
            return ToProfile(element.BreaklinePoints);
        }

        // Where the straight step between two points crosses a triangle edge: (distance, z).
        private static IEnumerable<DPoint3d> EdgeCrossings(DTM dtm, LinearPoint from, LinearPoint to)
        {
            DPoint3d a = from.Coordinates;
            DPoint3d b = to.Coordinates;
            foreach (DPoint3d[] t in dtm.Triangles)
            {
                for (int k = 0; k < 3; k++)
                {
                    DPoint3d p = t[k];
                    DPoint3d q = t[(k + 1) % 3];
                    double den = (b.X - a.X) * (q.Y - p.Y) - (b.Y - a.Y) * (q.X - p.X);
                    if (Math.Abs(den) < 1e-12)
                    {
                        continue;
                    }
                    double s = ((p.X - a.X) * (q.Y - p.Y) - (p.Y - a.Y) * (q.X - p.X)) / den;
                    double u = ((p.X - a.X) * (b.Y - a.Y) - (p.Y - a.Y) * (b.X - a.X)) / den;
                    if (s > 0 && s < 1 && u >= 0 && u <= 1)
                    {
                        yield return new DPoint3d(from.DistanceAlong + s * (to.DistanceAlong - from.DistanceAlong), p.Z + u * (q.Z - p.Z), 0);
                    }
                }
            }
        }

        private static ProfileElement ToProfile(List<DPoint3d> points)
        {
            List<ProfileElement> lines = new List<ProfileElement>();
            for (int i = 0; i + 1 < points.Count; i++)
            {
                if (points[i + 1].X - points[i].X > 1e-9)
                {
                    lines.Add(new ProfileLine(points[i], points[i + 1]));
                }
            }
            if (lines.Count == 0)
            {
                return null;
            }
            return lines.Count == 1 ? lines[0] : new ProfileComplex(lines.ToArray());
        }
    }
}
