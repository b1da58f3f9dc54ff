/*
 * Turns a vertical profile into a list of key points, and builds a profile back from such a list.
 * Each method walks the profile's elements in order and carries a flag from one element to the
 * next, which decides whether a grade line's start counts as a break. GetSolpeChangePts gives
 * plain points whose Z holds a curve radius, the form that CreateProFromSolpeChangePts reads back,
 * using TwoLineAddArc to fit each arc between two grade lines. GetSolpeChangePts2 and
 * GetSolpeChangePts3 give SQXData records with tangent length and external distance; the third
 * also adds curve length, station text from an alignment, and concavity.
 */
using System.Collections.Generic;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Model;
using Bentley.CifNET.Objects;
using Bentley.GeometryNET;
using System;

namespace LORDEVEL.PublicFunc.Util
{
    /// <summary>
    /// 纵断面工具
    /// </summary>
    public class ProfileUtil
    {   
        /// <summary>
        /// 获取纵断面关键点
        /// </summary>
        /// <param name="pro">纵断面</param>
        /// <returns>关键点列表(X：里程X，Y：高程，Z：R)</returns>
        public static List<DPoint3d> GetSolpeChangePts(ProfileElement pro)
        {
            // Example: a line, then a parabola with K = -30, then a line gives three points: the
            // start, the VPI with Z = 3000 and the end. The first line is skipped as item 0, and
            // the last line is skipped because it follows a curve.
            List<DPoint3d> result = new List<DPoint3d>();
            if (pro == null) { return result; }
            List<ProfileElement> items = new List<ProfileElement>();
            // A complex profile is split into its sub-elements; any other element is walked as a
            // single item.
            if (pro is ProfileComplex)
            {
                items.AddRange((pro as ProfileComplex).GetSubProfileElements());
            }
            else {
                items.Add(pro);
            }
            // The profile's own start is added first, which is why the first item never adds its
            // start point below.
            result.Add(((LinearElement)pro).StartPoint.Coordinates);
            // True right after a curve. The curve's PVI already stands for the break, so the start
            // of the next element, which is a tangent point, is not added.
            bool isSetPVI = false;
            for (int i = 0; i < items.Count; i++) 
            {
                ProfileElement pcItem = items[i];
                if (pcItem is ProfileLineString)
                {
                    ProfileLineString plString = pcItem as ProfileLineString;
                    // Only inner vertices are breaks; the first and last vertices are the ends the
                    // line string shares with its neighbours or with the profile.
                    for(int k = 1; k < plString.VerticesCount - 1; k++)
                    {
                        result.Add(plString.Vertex(k));
                    }
                    isSetPVI = false;
                }
                else if (pcItem is ProfileParabola)
                {
                    ProfileParabola parabola = pcItem as ProfileParabola;
                    DPoint3d pt = parabola.VPIPoint;
                    // The K value times 100, made positive, is stored as the radius used when the
                    // profile is rebuilt: K = -30 gives Z = 3000.
                    pt.Z = Math.Abs(parabola.KValue * 100);
                    result.Add(pt);
                    isSetPVI = true;
                }
                else if(pcItem is ProfileCircularArc)
                {
                    ProfileCircularArc arc = pcItem as ProfileCircularArc;
                    DPoint3d pt = arc.VPIPoint;
                    pt.Z = Math.Abs(arc.Radius);
                    result.Add(pt);
                    isSetPVI = true;
                }
                else if (i != 0)
                {
                    if (isSetPVI)
                    {
                        isSetPVI = false;
                        continue;
                    }
                    DPoint3d pt = ((LinearElement)pcItem).StartPoint.Coordinates;
                    pt.Z = 0;
                    result.Add(pt); 
                }
            }
            // The profile end is always added last, so a non-null profile gives at least two
            // points.
            result.Add(((LinearElement)pro).EndPoint.Coordinates);
            return result;
        }

        /// <summary>
        /// One key point of a profile. For a bare break, start, end and bianpo are the same point;
        /// for a curve, start and end are the curve's ends and bianpo is its PVI. The first and
        /// last records of a list describe the profile's own start and end.
        /// </summary>
        public class SQXData
        {
            public DPoint3d start;
            public DPoint3d end;
            public DPoint3d bianpo;
            public double radius;//坡度半径
            /// <summary>
            /// Distance from the PVI to the curve start, measured with DistanceXY in the profile
            /// plane.
            /// </summary>
            public double T;//切线长
            /// <summary>
            /// Perpendicular distance from the PVI to the curve, kept positive.
            /// </summary>
            public double E;//外距
            public string BreakeStation;//变坡点站号
            public double Dis;//里程
            /// <summary>
            /// Element length of the curve. It stays 0 for bare breaks, for the end records, and
            /// for every record that GetSolpeChangePts2 builds.
            /// </summary>
            public double L;//竖曲线长度

            /// <summary>
            /// Set only for curve records, and only by GetSolpeChangePts3; every other record keeps
            /// ao, the enum's zero value.
            /// </summary>
            public AoTu aotu;

            public string StartBreakeStation;//起点站号
            public double StartDis;

            public string EndBreakeStation;//终点站号
            public double EndDis;
        }
        /// <summary>
        /// ao is chosen when the PVI lies below the mean elevation of the curve's two ends, and tu
        /// otherwise.
        /// </summary>
        public enum AoTu
        {
            ao,
            tu
        }
        /// <summary>
        /// 获取纵断面关键点
        /// </summary>
        /// <param name="pro">纵断面元素</param>
        /// <returns>关键点(起点，变坡点，终点)列表(X：里程X，Y：高程，Z：R)</returns>
        public static List<SQXData> GetSolpeChangePts2(ProfileElement pro)
        {
            // Example: line, line, parabola, line gives four records. They are the profile start,
            // the second line's start as a bare break, the parabola, and the profile end; the last
            // line adds nothing because it starts where the curve ends.
            List<SQXData> result = new List<SQXData>();
            if (pro == null) { return result; }
            //拆分纵断面复杂对象元素
            List<ProfileElement> items = new List<ProfileElement>();
            //复杂纵断面对象(多前缀构成的纵断面对象)
            if (pro is ProfileComplex)
            {
                //获取复杂纵断面对象组成的纵断面对象集合
                items.AddRange((pro as ProfileComplex).GetSubProfileElements());
            }
            else {
                //单前缀构成的纵断面对象
                items.Add(pro);
            }
            //初始化起点
            SQXData T = new SQXData();
            // Only start is filled for this first record; end and bianpo keep their default
            // values.
            T.start = ((LinearElement)pro).StartPoint.Coordinates;
            result.Add(T);
            //是否设置变坡点
            bool isSetPVI = false;
            // Here the flag means the previous element ended on a grade line, so a following
            // ProfileLine starts at a bare break. It starts false because the profile start has
            // already been recorded.
            foreach (ProfileElement pcItem in items)
            {
                if (pcItem is ProfileLineString)
                {
                    ProfileLineString plString = pcItem as ProfileLineString;
                    for (int k = 1; k < plString.VerticesCount - 1; k++)
                    {
                        SQXData item = new SQXData();
                        item.bianpo = plString.Vertex(k);
                        item.start = plString.Vertex(k);
                        item.end = plString.Vertex(k);
                        result.Add(item);
                    }
                    // It ends on a grade line, as a ProfileLine does, so a line after it starts at a break.
                    isSetPVI = true;
                }
                else if (pcItem is ProfileLine)
                {
                    //线性处理
                    if (isSetPVI)
                    {
                        ProfileLine profileLine = pcItem as ProfileLine;
                        SQXData pdSegment = new SQXData();
                        pdSegment.bianpo = ((LinearElement)profileLine).StartPoint.Coordinates;
                        pdSegment.start = ((LinearElement)profileLine).StartPoint.Coordinates;
                        pdSegment.end = ((LinearElement)profileLine).StartPoint.Coordinates;
                        result.Add(pdSegment);
                    }
                    isSetPVI = true;
                }
                else if (pcItem is ProfileParabola)
                {
                    ProfileParabola parabola = pcItem as ProfileParabola;
                    DPoint3d pvi = parabola.VPIPoint;
                    //二次抛物线
                    SQXData pdSegment = new SQXData();
                    pdSegment.start = ((LinearElement)parabola).StartPoint.Coordinates;
                    pdSegment.end = ((LinearElement)parabola).EndPoint.Coordinates;
                    pdSegment.bianpo = pvi;
                    pdSegment.radius = Math.Abs(parabola.KValue * 100);
                    // Because X is distance and Y is elevation, DistanceXY measures across both,
                    // which gives the tangent length from the PVI to the curve start.
                    pdSegment.T = pvi.DistanceXY(((LinearElement)parabola).StartPoint.Coordinates);
                    double offset = Math.Abs((parabola as LinearElement).ProjectPointOnPerpendicular(pvi).Offset);
                    pdSegment.E = offset;
                    result.Add(pdSegment);
                    // A line after a curve starts at the curve's end, which this record already
                    // covers, so the flag is cleared.
                    isSetPVI = false;
                }
                else if (pcItem is ProfileCircularArc)
                {
                    //圆曲线
                    ProfileCircularArc arc = pcItem as ProfileCircularArc;
                    DPoint3d pvi = arc.VPIPoint;
                    SQXData pdSegment = new SQXData();
                    pdSegment.start = ((LinearElement)arc).StartPoint.Coordinates;
                    pdSegment.end = ((LinearElement)arc).EndPoint.Coordinates;
                    pdSegment.bianpo = pvi;
                    pdSegment.radius = Math.Abs(arc.Radius);
                    pdSegment.T = pvi.DistanceXY(((LinearElement)arc).StartPoint.Coordinates);
                    double offset = Math.Abs((arc as LinearElement).ProjectPointOnPerpendicular(pvi).Offset);
                    pdSegment.E = offset;
                    result.Add(pdSegment);
                    isSetPVI = false;
                }
            }
            // As with the first record, only start is set, here to the profile end.
            SQXData last = new SQXData();
            last.start = ((LinearElement)pro).EndPoint.Coordinates;
            result.Add(last);
            return result;
        }


        /// <summary>
        /// 获取纵断面关键点(增加里程，竖曲线长度，起点桩号，终点桩号)
        /// </summary>
        /// <param name="load">路线平面元素</param>
        /// <returns>关键点(起点，变坡点，终点)列表(X：里程X，Y：高程，Z：R)</returns>
        public static List<SQXData> GetSolpeChangePts3(LinearEntity2dInPlan load)
        {
            // The walk is the same as in GetSolpeChangePts2, but the profile is read from the
            // alignment's active profile. Dis is the PVI's X, StartDis and EndDis are the X of the
            // curve ends, and each record also gets station text and curve length.
            List<SQXData> result = new List<SQXData>();
            if (load == null) { return result; }
            var profileEntity = load.ActiveProfileEntity;
            // An alignment with no active profile gives an empty list, not even the start and end
            // records.
            if (profileEntity == null) { return result; }
            ProfileElement pro = ((LinearEntity2d)profileEntity).BaseGeometry as ProfileElement;

            //拆分纵断面复杂对象元素
            List<ProfileElement> items = new List<ProfileElement>();
            //复杂纵断面对象(多前缀构成的纵断面对象)
            if (pro is ProfileComplex)
            {
                //获取复杂纵断面对象组成的纵断面对象集合
                items.AddRange((pro as ProfileComplex).GetSubProfileElements());
            }
            else {
                //单前缀构成的纵断面对象
                items.Add(pro);
            }
            //初始化起点
            SQXData T = new SQXData();
            T.start = ((LinearElement)pro).StartPoint.Coordinates;
            T.end= ((LinearElement)pro).StartPoint.Coordinates;
            // The first and last records carry one point as both start and end, with equal
            // distances, equal station strings and L = 0.
            T.Dis = T.start.X;
            T.L = 0;
            // Station text comes from DLUtil.GetBreakSFromDis, given the alignment and a distance
            // along it.
            T.BreakeStation = DLUtil.GetBreakSFromDis(load, T.start.X);
            T.StartBreakeStation = T.BreakeStation;
            T.EndBreakeStation = T.BreakeStation;
            T.StartDis = T.Dis;
            T.EndDis = T.Dis;
            result.Add(T);
            //是否设置变坡点
            bool isSetPVI = false;
            foreach (ProfileElement pcItem in items)
            {
                if (pcItem is ProfileLineString)
                {
                    ProfileLineString plString = pcItem as ProfileLineString;
                    for (int k = 1; k < plString.VerticesCount - 1; k++)
                    {
                        SQXData item = new SQXData();
                        item.bianpo = plString.Vertex(k);
                        item.start = plString.Vertex(k);
                        item.end = plString.Vertex(k);
                        // An inner vertex of a line string is a bare break, so radius and L are 0
                        // and all three distances and stations match.
                        item.radius = 0;
                        item.L = 0;
                        item.BreakeStation = DLUtil.GetBreakSFromDis(load, item.bianpo.X);
                        item.StartBreakeStation = DLUtil.GetBreakSFromDis(load, item.start.X);
                        item.EndBreakeStation = DLUtil.GetBreakSFromDis(load, item.end.X);
                        item.Dis = item.bianpo.X;
                        item.StartDis = item.start.X;
                        item.EndDis = item.end.X;
                        result.Add(item);
                    }
                    // It ends on a grade line, as a ProfileLine does, so a line after it starts at a break.
                    isSetPVI = true;
                }
                else if (pcItem is ProfileLine)
                {
                    //线性处理
                    if (isSetPVI)
                    {
                        ProfileLine profileLine = pcItem as ProfileLine;
                        SQXData pdSegment = new SQXData();
                        pdSegment.bianpo = ((LinearElement)profileLine).StartPoint.Coordinates;
                        pdSegment.start = ((LinearElement)profileLine).StartPoint.Coordinates;
                        pdSegment.end = ((LinearElement)profileLine).StartPoint.Coordinates;
                        pdSegment.BreakeStation = DLUtil.GetBreakSFromDis(load, pdSegment.bianpo.X);
                        pdSegment.StartBreakeStation = DLUtil.GetBreakSFromDis(load, pdSegment.start.X);
                        pdSegment.EndBreakeStation = DLUtil.GetBreakSFromDis(load, pdSegment.end.X);
                        pdSegment.Dis = pdSegment.bianpo.X;
                        pdSegment.StartDis = pdSegment.start.X;
                        pdSegment.EndDis = pdSegment.end.X;
                        pdSegment.L = 0;
                        result.Add(pdSegment);
                    }
                    isSetPVI = true;
                }
                else if (pcItem is ProfileParabola)
                {
                    ProfileParabola parabola = pcItem as ProfileParabola;
                    DPoint3d pvi = parabola.VPIPoint;
                    //二次抛物线
                    SQXData pdSegment = new SQXData();
                    pdSegment.start = ((LinearElement)parabola).StartPoint.Coordinates;
                    pdSegment.end = ((LinearElement)parabola).EndPoint.Coordinates;
                    pdSegment.bianpo = pvi;
                    pdSegment.radius = Math.Abs(parabola.KValue * 100);
                    pdSegment.T = pvi.DistanceXY(((LinearElement)parabola).StartPoint.Coordinates);
                    double offset = Math.Abs((parabola as LinearElement).ProjectPointOnPerpendicular(pvi).Offset);
                    pdSegment.E = offset;
                    pdSegment.L = (parabola as LinearElement).Length;
                    pdSegment.BreakeStation = DLUtil.GetBreakSFromDis(load, pvi.X);
                    pdSegment.StartBreakeStation = DLUtil.GetBreakSFromDis(load, pdSegment.start.X);
                    pdSegment.EndBreakeStation = DLUtil.GetBreakSFromDis(load, pdSegment.end.X);
                    pdSegment.Dis = pvi.X;
                    pdSegment.StartDis = pdSegment.start.X;
                    pdSegment.EndDis = pdSegment.end.X;
                    //设置凹凸性
                    var aotu = AoTu.tu;
                    // Example: ends at elevation 100 and 102 give a mean of 101. A PVI at 98 lies
                    // below that mean, so the result is ao; a PVI at 105 gives tu.
                    if (((pdSegment.start.Y + pdSegment.end.Y) * 0.5) > pdSegment.bianpo.Y)
                    {
                        aotu = AoTu.ao;
                    }
                    pdSegment.aotu = aotu;
                    result.Add(pdSegment);
                    isSetPVI = false;
                }
                else if (pcItem is ProfileCircularArc)
                {
                    //圆曲线
                    ProfileCircularArc arc = pcItem as ProfileCircularArc;
                    DPoint3d pvi = arc.VPIPoint;
                    SQXData pdSegment = new SQXData();
                    pdSegment.start = ((LinearElement)arc).StartPoint.Coordinates;
                    pdSegment.end = ((LinearElement)arc).EndPoint.Coordinates;
                    pdSegment.bianpo = pvi;
                    pdSegment.radius = Math.Abs(arc.Radius);
                    pdSegment.T = pvi.DistanceXY(((LinearElement)arc).StartPoint.Coordinates);
                    double offset = Math.Abs((arc as LinearElement).ProjectPointOnPerpendicular(pvi).Offset);
                    pdSegment.E = offset;
                    pdSegment.L = (arc as LinearElement).Length;
                    pdSegment.BreakeStation = DLUtil.GetBreakSFromDis(load, pvi.X);
                    pdSegment.StartBreakeStation = DLUtil.GetBreakSFromDis(load, pdSegment.start.X);
                    pdSegment.EndBreakeStation = DLUtil.GetBreakSFromDis(load, pdSegment.end.X);
                    pdSegment.Dis = pvi.X;
                    pdSegment.StartDis = pdSegment.start.X;
                    pdSegment.EndDis = pdSegment.end.X;
                    //设置凹凸性
                    var aotu = AoTu.tu;
                    if (((pdSegment.start.Y + pdSegment.end.Y) * 0.5) > pdSegment.bianpo.Y)
                    {
                        aotu = AoTu.ao;
                    }
                    pdSegment.aotu = aotu;
                    result.Add(pdSegment);
                    isSetPVI = false;
                }
            }
            // The final record mirrors the first one, built from the profile end.
            SQXData last = new SQXData();
            last.start = ((LinearElement)pro).EndPoint.Coordinates;
            last.end = ((LinearElement)pro).EndPoint.Coordinates;
            last.Dis = last.start.X;
            last.L = 0;
            last.BreakeStation = DLUtil.GetBreakSFromDis(load, last.start.X);
            last.StartBreakeStation = last.BreakeStation;
            last.EndBreakeStation = last.BreakeStation;
            last.StartDis = last.Dis;
            last.EndDis = last.Dis;
            result.Add(last);
            return result;
        }
        /// <summary>
        /// 通过关键点集合创建纵断面
        /// </summary>
        /// <param name="pts">关键点集合</param>
        /// <returns>纵断面</returns>
        public static ProfileElement CreateProFromSolpeChangePts(List<DPoint3d> pts)
        {
            // Reads the point form of GetSolpeChangePts. Consecutive points are joined by grade
            // lines, and an inner point whose Z exceeds 0.001 gets a circular arc of radius Z
            // between its two lines. Z is ignored on the first and last points, and parabolas read
            // earlier come back as circular arcs.
            List<ProfileElement> items = new List<ProfileElement>();
            // With fewer than two points no line can be formed, so null is returned.
            if (pts.Count < 2) {
                return null;
            }
            // pline1 holds the line that ends at the current point. It is added only once the next
            // point shows whether its end must be trimmed for an arc.
            ProfileLine pline1 = new ProfileLine(pts[0], pts[1]);
            if (pts.Count == 2)
            {
                items.Add(pline1);
            }
            // Example: A, B with Z = 3000, C. At i = 1, pline1 is A-B and pline is B-C; both are
            // trimmed at the arc's tangent points, and the items become trimmed A-B, the arc, and
            // trimmed B-C.
            for (int i = 1; i < pts.Count - 1; i++)
            {
                ProfileLine pline = new ProfileLine(pts[i], pts[i + 1]);
                if (pts[i].Z > 0.001)
                {
                    //圆曲线
                    ProfileCircularArc pcArc = TwoLineAddArc(ref pline1, ref pline, pts[i].Z);
                    items.Add(pline1);//添加已确定的图元
                    if (pcArc != null)
                    {
                        items.Add(pcArc);
                    }
                    // The last inner point also adds the final line, since no later iteration
                    // would add it.
                    if (i == pts.Count - 2)
                    {
                        items.Add(pline);
                    }
                }
                else {
                    items.Add(pline1);//添加已确定的图元
                    if (i == pts.Count - 2)
                    {
                        items.Add(pline);//最后一个线段
                    }
                }
                // The next iteration starts from pline, whose start may already be trimmed, so two
                // arcs in a row share that one line.
                pline1 = pline;

            }
            // TwoLineAddArc replaces the lines through an as cast, which gives null when the
            // trimmed part is not a ProfileLine; such nulls are dropped here.
            items.RemoveAll(s => {
                if(s == null)
                {
                    return true;
                }
                return false;
            });
            if (items.Count > 0)
            {
                // Even a single line is returned wrapped in a ProfileComplex.
                ProfileComplex pc = new ProfileComplex(items.ToArray());
                return pc;
            }
            return null;
        }
        /// <summary>
        /// 求相邻两线段的曲线 工具
        /// </summary>
        /// <param name="line1">第一段线段</param>
        /// <param name="line2">第二段线段</param>
        /// <param name="r">曲线半径</param>
        /// <returns>圆曲线</returns>
        public static ProfileCircularArc TwoLineAddArc(ref ProfileLine line1, ref ProfileLine line2, double r) {
            // Offsets both lines by r, takes their intersection as the arc centre, and projects
            // the centre onto each line to get the tangent points. It then builds the arc and
            // trims line1 to end and line2 to start at those points. Past this null check, both
            // ref arguments are replaced even when no arc is built.
            if (line1 == null || line2 == null) {
                return null;
            }
           
            DVector3d vec1 = new DVector3d(((LinearElement)line1).StartPoint.Coordinates, ((LinearElement)line1).EndPoint.Coordinates);
            DVector3d vec2 = new DVector3d(((LinearElement)line2).StartPoint.Coordinates, ((LinearElement)line2).EndPoint.Coordinates);
            DPoint3d intersectPt = DPoint3d.Zero;
            bool isIntectXY = false;
            // The XY angle from the first direction to the second gives the turn, and its sign
            // picks -r or r for both offsets.
            Angle angle = vec1.AngleToXY(vec2);
            if (angle.Degrees > 0)
            {
                LinearElement element1 = ((LinearElement)line1).GetOffsetElement(-r);
                LinearElement element2 = ((LinearElement)line2).GetOffsetElement(-r);
                // A point at distance r from both lines is the centre of a radius-r circle tangent
                // to both; only the first intersection is used.
                LinearIntersectionCollection intersectPts = element1.Intersect(element2);
                if (intersectPts.Count > 0)
                {
                    isIntectXY = true;
                    intersectPt = intersectPts.GetVertices()[0];
                }
            }
            else
            {
                LinearElement element1 = ((LinearElement)line1).GetOffsetElement(r);
                LinearElement element2 = ((LinearElement)line2).GetOffsetElement(r);
                LinearIntersectionCollection intersectPts = element1.Intersect(element2);
                if (intersectPts.Count > 0)
                {
                    isIntectXY = true;
                    intersectPt = intersectPts.GetVertices()[0];
                }
            }
            // Projecting the centre perpendicularly onto each line gives the tangent points and
            // their distances along each line.
            LinearPoint tpPoint = ((LinearElement)line1).ProjectPointOnPerpendicular(intersectPt);
            LinearPoint tpPoint2 = ((LinearElement)line2).ProjectPointOnPerpendicular(intersectPt);
            if (tpPoint == null || tpPoint2 == null)
            {
                return null;
            }
            var tpP1 = tpPoint.Coordinates;
            var tpP2 = tpPoint2.Coordinates;
            var d1 = tpPoint.DistanceAlong;
            var d2 = tpPoint2.DistanceAlong;
            ProfileCircularArc arc = null;
            if (isIntectXY)
            {
                // The arc runs from the tangent point on line1 to the one on line2, with radius r
                // and the turn angle in radians.
                arc = ProfileCircularArc.Create1(tpP1, tpP2, r, angle.Radians);
            }
            // line1 keeps its part before its tangent point and line2 its part after, so the lines
            // and the arc join end to end.
            line1 = ((LinearElement)line1).GetPartialByDistances(0, d1) as ProfileLine;
            line2 = ((LinearElement)line2).GetPartialByDistances(d2, ((LinearElement)line2).Length) as ProfileLine;
            return arc;
        }
    }
}
