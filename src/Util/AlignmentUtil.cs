/*
 * Converts MicroStation interop points into CifNET linear geometry: straight lines, arcs given by
 * center, start and end, and clothoids given by a start point, two radii, a length and a start
 * bearing. Each converter copies X, Y and Z into a DPoint3d and casts an int direction to Hand.
 * TwoLineAddArc fits an arc of a given radius between two lines and hands both lines back trimmed
 * through their ref parameters.
 */
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Objects;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using LORDEVEL.PublicData;
using System.Linq;

namespace LORDEVEL.PublicFunc.Util
{
    public class AlignmentUtil
    {
        public static LinearElement ConvertLine(Point3d start, Point3d end)
        {
            DPoint3d s = new DPoint3d(start.X, start.Y, start.Z);
            DPoint3d e = new DPoint3d(end.X, end.Y, end.Z);
            return new Line(s, e);
        }
      /// <summary>
      /// dir is cast straight to the Hand enum, so it must hold one of that enum's values.
      /// </summary>
      public static  LinearElement ConvertArc(Point3d center, Point3d start, Point3d end,int dir)
        {
            DPoint3d c = new DPoint3d(center.X, center.Y, center.Z);
            DPoint3d s = new DPoint3d(start.X, start.Y, start.Z);
            DPoint3d e = new DPoint3d(end.X, end.Y, end.Z);
            return CircularArc.Create7(c, s, e, (Bentley.CifNET.LinearGeometry.Hand)dir);
        }
      /// <summary>
      /// Returns null and leaves both lines untouched when either is null. Otherwise line1 keeps
      /// its part from its start to the foot of the perpendicular from the fillet center, and line2
      /// keeps its part from its own foot to its end, so callers must use the ref values after the
      /// call.
      /// </summary>
      public CircularArc TwoLineAddArc(ref LinearElement line1, ref LinearElement line2, double r)//外调之前一定要先初始化两条线
        {
            if (line1 == null || line2 == null)//(这个功能常用来给直线中间添加圆弧)
            {
                return null;
            }
            #region  计算偏心距求出参数
            DVector3d v1 = new DVector3d(line1.StartPoint.Coordinates, line1.EndPoint.Coordinates);
            DVector3d v2 = new DVector3d(line2.StartPoint.Coordinates, line2.EndPoint.Coordinates);
            DPoint3d center = DPoint3d.Zero;
            bool isInX = false;
            double ratioLength = r;
            // The signed XY turn from line1 to line2 picks the offset side: a positive angle
            // offsets both lines by −r, any other by +r, so the offsets cross at a point r away
            // from each line.
            Angle angle = v1.AngleToXY(v2);
            if (angle.Degrees > 0)
            {
               LinearElement firstRight = line1.GetOffsetElement(-ratioLength);//内侧
               LinearElement secondRight = line2.GetOffsetElement(-ratioLength);//内侧
                LinearIntersectionCollection interspt = firstRight.Intersect(secondRight);
                // Only the first intersection is used; with none, isInX stays false, center stays
                // DPoint3d.Zero and no arc is created.
                if (interspt.Count > 0)
                {
                    isInX = true;
                    center = interspt.GetVertices()[0];
                }


            }
            else
            {
                LinearElement firstRight = line1.GetOffsetElement(ratioLength);//内侧
                LinearElement secondRight = line2.GetOffsetElement(ratioLength);//内侧
                LinearIntersectionCollection interspt = firstRight.Intersect(secondRight);
                if (interspt.Count > 0)
                {
                    isInX = true;
                    center = interspt.GetVertices()[0];
                }
            }

            #endregion

            #region  计算圆弧起始连接点
            LinearPoint center1 = line1.ProjectPointOnPerpendicular(center);
            LinearPoint center2 = line2.ProjectPointOnPerpendicular(center);
            DPoint3d point1 = center1.Coordinates;
            DPoint3d point2 = center2.Coordinates;
            // DistanceAlong of each perpendicular foot gives the trim distances x and y used
            // below.
            double x = center1.DistanceAlong;
            double y = center2.DistanceAlong;
            CircularArc arc = null;
            if (isInX)
            {
                // Create2 receives the two perpendicular feet, the radius and the signed turn
                // angle in radians.
                arc = CircularArc.Create2(point1, point2, ratioLength, angle.Radians);
            }
            
                // The trimmed result is cast to Line. If the element is not that type, the
                // ref argument becomes null.
                line1 = line1.GetPartialByDistances(0.0, x) as Line;
          
         

            
                line2 = line2.GetPartialByDistances(y, line2.Length) as Line;
           





            #endregion

            return arc;
        }

      /// <summary>
      /// 构造缓和曲线
      /// </summary>
      /// <param name="start">起点</param>
      /// <param name="R1">起点曲率半径</param>
      /// <param name="R2">终点曲率半径</param>
      /// <param name="L">曲线长度（弧长）</param>
      /// <param name="startAngle">起等切线方位角</param>
      /// <param name="dir">左右</param>
      /// <returns></returns>

        public static LinearElement ConvertSpiral(Point3d start, double R1,double R2, double L,double startAngle,int dir)
        {
            // R1, R2, L and startAngle pass to Clothoid unchanged; dir is cast to Hand like in
            // ConvertArc.
            DPoint3d s = new DPoint3d(start.X, start.Y, start.Z);
            return new Clothoid(s, R1, R2, L, startAngle, (Hand)dir);
        }
    }

}
