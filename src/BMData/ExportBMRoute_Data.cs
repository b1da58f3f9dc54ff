/*
 * Reads an existing plan alignment back into the four row shapes that CreateRoute consumes. The
 * out values are created empty first, so a null entity returns empty lists and a default start
 * record. Start coordinates and the final tangent length come from LordevelJD, and the inner
 * points become rows. Each equation becomes a pair of prefix-plus-number strings, and the active
 * profile's grade-change points become slope rows.
 */
using System;
using System.Collections.Generic;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using LORDEVEL.PublicFunc.Util;
using Bentley.CifNET.Objects;

namespace LORDEVEL.PublicFunc.BMData
{
    public class ExportBMRoute_Data
    {
        public static void GetExportBMRoute_Data(LinearEntity2dInPlan planEntity, IObjectSpace objectSpace,
            out BMRoute_Data rr, out List<BMRoute_JDData> jd, out List<BMRoute_DlData> dl, out List<BMRoute_SlopeData> slope)
        {
            jd = new List<BMRoute_JDData>();
            dl = new List<BMRoute_DlData>();
            slope = new List<BMRoute_SlopeData>();
            rr = new BMRoute_Data();

            if (planEntity == null)
            {
                return;
            }

            double startstation = 0;
            //路线名称
            rr.RoadName = planEntity.Name;
            //起点坐标
            var st = planEntity.BaseGeometry.StartPoint.Coordinates;

            // Without stationing, the start station is written as 0.
            if (planEntity.StationingEntity != null)
            {
                startstation = planEntity.StationingEntity.StartStation;
            }
            //起点里程
            rr.StartStation = startstation.ToString();

            //计算交点
            LordevelJD ksjjd = new LordevelJD(planEntity);
            List<LordevelJD.JDExportData> jds = ksjjd.GetData();
            if (jds.Count > 0)
            {
                rr.StartX = jds[0].pt.X;
                rr.StartY = jds[0].pt.Y;
            }
            rr.LastLength = ksjjd.LastLineL;
            //交点数据

            for (int i = 1; i < jds.Count - 1; i++)
            {
                // The loop skips the first and last points, mirroring CreateRoute, which adds its
                // own start and end points.
                var data = jds[i];
                BMRoute_JDData jdd = new BMRoute_JDData();
                jdd._jd_no = i;
                // headLegth maps to the post transition and backLegth to the pre transition.
                jdd._post_trans_len = data.headLegth;//后向缓和曲线长度
                jdd._pre_trans_len = data.backLegth;
                jdd._circular_radius = data.radius;
                jdd._jd_x = data.pt.X;
                jdd._jd_y = data.pt.Y;
                // This inverts CreateRoute's sum: a total of 200 with transitions of 50 and 50
                // gives an arc of 100.
                jdd._circular_len = data.Length - data.backLegth - data.headLegth;
                string curretn = "L";
                // A negative α gives "R"; zero or positive gives "L".
                if (data.α < 0)
                {
                    curretn = "R";
                }
                jdd._curve_dir = curretn;
                jd.Add(jdd);

            }

            //断链
            LordevelDl ksjdl = new LordevelDl(planEntity, objectSpace);
            var equ = ksjdl.GetEquation();
            for (int i = 0; i < equ.Count; i++)
            {
                BMRoute_DlData dld = new BMRoute_DlData();
                dld._no = i;
                dld._post_station = equ[i].NextStationPrex + equ[i].NextStation.ToString("");
                dld._pre_station = equ[i].BeforeStationPrex + equ[i].BeforeStation.ToString("");
                dl.Add(dld);
            }


            ProfileEntity profileEntity = planEntity==null?null: planEntity.ActiveProfileEntity;
            // Without an active profile, the slope list stays empty and StartElevation stays 0.
            if (profileEntity == null)
            {
                return;
            }

            LinearElement pfele = ((LinearEntity2d)profileEntity).BaseGeometry;

            var list = ProfileUtil.GetSolpeChangePts(pfele as Bentley.CifNET.LinearGeometry.ProfileElement);
            Double pfx = pfele.StartPoint.Coordinates.X;
            Double pfy = pfele.StartPoint.Coordinates.Y;
            rr.StartElevation = pfy;
            // Point 0 supplies StartElevation, so rows start at index 1, and each row is measured
            // from the previous point.
            for (int i = 1; i < list.Count; i++)
            {
                double length = list[i].X - pfx;

                BMRoute_SlopeData slopeData = new BMRoute_SlopeData();

                slopeData._no = i;
                // The station text comes from the point's distance through DLUtil.
                slopeData._station = DLUtil.GetBreakSFromDis(planEntity, list[i].X);
                slopeData._radius = list[i].Z;
                slopeData._length = length;
                var hight = list[i].Y - pfy;
                // A rise or run under 0.001 gives a slope of 0; otherwise the slope is rise over
                // run. For example, (0, 100) to (200, 104) gives 4 / 200 = 0.02, which CreateRoute
                // turns back into 104.
                slopeData._slope = Math.Abs(hight) < 0.001 || Math.Abs(length) < 0.001 ? 0 : hight / length;
                pfx = list[i].X;
                pfy = list[i].Y;

                slope.Add(slopeData);
            }

        }
    }
}
