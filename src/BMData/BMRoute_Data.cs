/*
 * Holds a route's start settings and turns lists of intersection-point rows, station-equation rows
 * and grade-change rows into a plan alignment with a profile. CreateRoute passes the start point,
 * each row and a computed end point to LordevelJD. It converts the result to a plan entity at the
 * parsed start station and applies the station equations. It then maps each grade row to a
 * distance along that entity and attaches the built profile before persisting. The equations are
 * set before the grade rows are mapped, because DLUtil converts their stations on the entity that
 * carries them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORDEVEL.PublicFunc;
using LORDEVEL.PublicFunc.Util;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Model;
using Bentley.CifNET.Objects;
using Bentley.GeometryNET;



namespace LORDEVEL.PublicFunc.BMData
{
    public class BMRoute_Data
    {
        /// <summary>
        /// 路线名称
        /// </summary>
        public string RoadName;
        public string StartStation;
        public double StartElevation;
        public double StartX;
        public double StartY;
        /// <summary>
        /// Length of the final tangent after the last intersection point; it is used both to place
        /// the end point and when creating the element.
        /// </summary>
        public double LastLength;
        public BMRoute_Data()
        {

        }
        public BMRoute_Data(string roadanme, string startStation, double startElevation)
        {
            RoadName = roadanme;
            StartStation = startStation;
            StartElevation = startElevation;
        }
        /// <summary>
        /// Returns the index where the trailing run of digits and dots begins, so the text before
        /// it is the prefix. For "K12+345.6" the scan stops at '+' after counting 5 characters,
        /// giving 9 - 5 = 4. An empty or all-numeric string gives 0.
        /// </summary>
        public int GetPreAndStation(string str)
        {
            int nTotal = str.Length;
            int nCount = 0;
            for (int i = nTotal - 1; i >= 0; i--)
            {
                if (!Char.IsNumber(str[i]) && str[i] != '.')
                {
                    break;
                }
                nCount++;
            }
            return nTotal - nCount;
        }
        /// <summary>
        /// 生成总里程
        /// </summary>
        public LinearEntity2dInPlan CreateRoute(List<BMRoute_JDData> jd, List<BMRoute_DlData> dl, List<BMRoute_SlopeData> slope,
            GeometricModel geometricModel, IFeatureFactory featureFactory, IObjectSpace objectSpace,
                    PlanSpace planSpace
            )
        {
            // An empty name is replaced by a new GUID string, so the entity always has a name.
            if (string.IsNullOrEmpty(RoadName))
            {
                RoadName = System.Guid.NewGuid().ToString();
            }
            LordevelJD lordevel_jd = new LordevelJD();
            //添加开始里程的坐标
            LordevelJD.JDImportData start_data = new LordevelJD.JDImportData(new DPoint3d(StartX, StartY), 0, 0, 0, 0);
            // The start point carries zero radius and zero transition lengths.
            lordevel_jd.AddData(start_data);

            foreach (BMRoute_JDData item in jd)
            {
                DPoint3d pt = new DPoint3d(item._jd_x, item._jd_y, 0);
                // Total curve length is both transitions plus the circular arc, e.g. 50 + 50 + 100
                // = 200.
                double length = item._pre_trans_len + item._post_trans_len + item._circular_len;
                LordevelJD.JDImportData data = new LordevelJD.JDImportData(pt, item._circular_radius, item._pre_trans_len, item._post_trans_len, length);
                lordevel_jd.AddData(data);
            }
            //获取是否需要添加终点
            List<LordevelJD.JDImportData> jds = lordevel_jd.GetJdS();
            // The end point is derived from the last two points, LastLength and the last row's
            // curve direction.
            if (jds.Count >= 2)
            {
                int count = jds.Count;

                LordevelJD.JDImportData last_data = new LordevelJD.JDImportData(lordevel_jd.LastPt(jds[count - 2], jds[count - 1], LastLength, jd.Last()._curve_dir),
                    0, 0, 0, 0);
                lordevel_jd.AddData(last_data);
            }


            LinearElement element = lordevel_jd.Create(LastLength);
            // Double.Parse uses the current culture and throws on text such as a prefixed station,
            // so StartStation must hold a plain number.
            double startstation = Double.Parse(StartStation);
            LinearEntity2dInPlan newLine = RoadUtil.CovertToLinearOfPC(RoadName, startstation, element,
                geometricModel, featureFactory, objectSpace);

            //断链
            LordevelDl ksjdl = new LordevelDl(newLine, objectSpace);
            if (newLine.StationingEntity != null)
            {
                double newstartstation = newLine.StationingEntity.StartStation;
            }
            foreach (BMRoute_DlData item in dl)
            {
                // Each station is split into a prefix and a number, e.g. "K1+200.5" into "K1+" and
                // 200.5. A station with no trailing number leaves an empty string, and
                // Double.Parse throws.
                int pre_count = this.GetPreAndStation(item._pre_station);
                int post_count = this.GetPreAndStation(item._post_station);
                string pre_pre = item._pre_station.Substring(0, pre_count);
                string pre_ = item._pre_station.Substring(pre_count);
                string post_pre = item._post_station.Substring(0, post_count);
                string post_ = item._post_station.Substring(post_count);

                double pre = Double.Parse(pre_);
                double post = Double.Parse(post_);
                LordevelDl.LordevelDlData dldata = new LordevelDl.LordevelDlData(pre, post, pre_pre, post_pre);
                ksjdl.AddEquation(dldata);
            }
            // Applied once, after every equation has been added.
            ksjdl.SetEquation(false, true);

            List<DPoint3d> points = new List<DPoint3d>();
            // Elevations accumulate: each grade row adds length × slope to the previous elevation,
            // e.g. 100 + 200 × 0.02 = 104. Each point holds distance as X, elevation as Y and
            // vertical curve radius as Z, and the first point sits at distance 0.
            double lastElevation = StartElevation;
            points.Add(new DPoint3d(0, StartElevation));
            foreach (BMRoute_SlopeData item in slope)
            {
                // Converts the row's station text to a distance along newLine, which by now
                // carries the equations.
                double chainage = DLUtil.GetDisFromStation(newLine, item._station);
                double radius = item._radius;
                double elevation = lastElevation + item._length * item._slope;
                DPoint3d ptp = new DPoint3d(chainage, elevation, radius);
                points.Add(ptp);

                lastElevation = elevation;
            }

            ProfileElement profile = ProfileUtil.CreateProFromSolpeChangePts(points);
            LongSectionSpace ls_space = newLine.LongSectionSpace;
            // A long-section space is created only when the entity has none.
            if (ls_space == null)
            {
                ls_space = LongSectionSpace.CreateInstance(objectSpace, newLine);
            }
            RoadUtil.SetProfileLinear(newLine, profile, ls_space,
                featureFactory, objectSpace);



            if (newLine != null)
            {
                objectSpace.PersistChanges(newLine);
            }
            return newLine;
        }
    }
}
