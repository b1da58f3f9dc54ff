/*
 * Exports the plan and vertical geometry of a road alignment as Excel sheets through
 * OpenExcelTools.SaveToExcel. Each public method builds a DataTable from a LinearEntity2dInPlan.
 * The four tables hold plan elements with their start and end stations, plan intersection points
 * from LordevelJD, elements of the active profile, or profile slope-change points.
 * DLUtil.GetStationFromDis turns a distance along the alignment into a station and a chain prefix,
 * written as prefix, 'K', whole kilometres, '+' and metres to two decimals. A null entity, or a
 * missing active profile for the profile sheets, writes nothing.
 */
using Bentley.GeometryNET;
using System;
using System.Windows.Forms;
using Bentley.TerrainModelNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.CifNET.Graphics;
using Bentley.CifNET.Objects;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Formatting;
using Bentley.CifNET.GeometryModel;
using System.Collections.Generic;
using LORDEVEL.PublicFunc.Toll;
using LORDEVEL.PublicFunc.EICADData;
using Bentley.CifNET.GeometryModel.Tool;
using LORDEVEL.PublicFunc.Util;

using LORDEVEL.SDK.Tools.OpenXML;
using System.Data;

namespace LORDEVEL.PublicFunc.Toll
{
    /// <summary>
    /// Has no state; every method is static and saves one sheet per call.
    /// </summary>
    public class ExportBMExcel
    {
        /// <summary>
        /// Walks the plan elements in order and keeps a running distance dis from the alignment
        /// start. Each row's start station is taken at dis; dis then grows by the element length,
        /// and the end station is taken at the new dis. Only Line, Spiral and CircularArc produce
        /// rows and advance dis.
        /// </summary>
        public static void ExportPMXDatailToExcel(string fileName, LinearEntity2dInPlan planEntity)
        {
            if (planEntity == null)
            {
                return;
            }            
            double station;
            string stationPre;
            string preStr = "";
            double dis =0;

            DataTable dt = new DataTable();
            LinearElement baseGeometry = planEntity.BaseGeometry;

            dt.Columns.Add("起点里程", typeof(string));
            dt.Columns.Add("终点里程", typeof(string));
            dt.Columns.Add("线型类型", typeof(string));
            dt.Columns.Add("长度", typeof(double));
            dt.Columns.Add("曲线半径", typeof(double));

            List<LinearElement> linearElements;
            // A single geometry that is not a complex is wrapped as a one-element list, so the
            // same loop serves both cases.
            if (baseGeometry is LinearComplex)
            {
                linearElements = new List<LinearElement>((baseGeometry as LinearComplex).GetSubLinearElements());
            }
            else
            {
                linearElements = new List<LinearElement>();
                linearElements.Add(baseGeometry);
            }                 

            foreach (LinearElement element in linearElements)
            {
                // This call uses the same dis the previous row ended on, so each row starts where
                // the last one stopped.
                DLUtil.GetStationFromDis(planEntity, out station,out stationPre, dis);
                // A negative station sets the '-' prefix and is made positive for formatting. The
                // prefix stays until a later end station is above zero, so an end at exactly 0
                // keeps it.
                if (station < 0)
                {
                    preStr = "-";
                    station = System.Math.Abs(station);
                }
                if (element is Line)
                {
                    Line line = element as Line;
                    DataRow dr = dt.NewRow();
                    // Example: station 1234.567 with an empty chain prefix gives "K1+234.57";
                    // station -15.3 gives "-K0+15.30".
                    dr["起点里程"] = preStr + stationPre + "K" + System.Math.Truncate(station / 1000).ToString() + "+" + (station % 1000).ToString("F2");

                    // Lengths are summed unrounded, so stations follow the true geometry.
                    dis += line.Length;
                    
                    DLUtil.GetStationFromDis(planEntity, out station, out stationPre, dis);
                    if (station > 0)
                    {
                        preStr = "";
                    }
                    // Abs is applied to both parts, so the only sign shown comes from preStr.
                    // preStr still reflects this row's start unless the end station is above zero.
                    dr["终点里程"] = preStr + stationPre + "K" + (System.Math.Abs(System.Math.Truncate(station / 1000))).ToString() + "+" + System.Math.Abs(station % 1000).ToString("F2");
                    dr["线型类型"] = "直线";
                    dr["长度"] = System.Math.Round(line.Length, 2);
                    dt.Rows.Add(dr);
                }
                if (element is Spiral)
                { 
                    Spiral sp = element as Spiral;
                    DataRow dr = dt.NewRow();
                    dr["起点里程"] = preStr + stationPre + "K" + System.Math.Truncate(station / 1000).ToString() + "+" + (station % 1000).ToString("F2");
                    
                    dis += sp.Length;
                    
                    DLUtil.GetStationFromDis(planEntity, out station, out stationPre, dis);
                    if (station > 0)
                    {
                        preStr = "";
                    }
                    dr["终点里程"] = preStr + stationPre + "K" + (System.Math.Abs(System.Math.Truncate(station / 1000))).ToString() + "+" + System.Math.Abs(station % 1000).ToString("F2");
                    dr["线型类型"] = "缓和曲线";
                    dr["长度"] = System.Math.Round(sp.Length, 2);
                    dt.Rows.Add(dr);
                }
                if (element is CircularArc)
                {
                    CircularArc arc = element as CircularArc;
                    DataRow dr = dt.NewRow();
                    dr["起点里程"] = preStr + stationPre + "K" + System.Math.Truncate(station / 1000).ToString() + "+" + (station % 1000).ToString("F2");
                    
                    dis += arc.Length;
                    
                    DLUtil.GetStationFromDis(planEntity, out station, out stationPre, dis);
                    if (station > 0)
                    {
                        preStr = "";
                    }
                    dr["终点里程"] = preStr + stationPre + "K" + (System.Math.Abs(System.Math.Truncate(station / 1000))).ToString() + "+" + System.Math.Abs(station % 1000).ToString("F2");
                    dr["线型类型"] = "圆曲线";
                    dr["长度"] = System.Math.Round(arc.Length, 2);
                    // Only arc rows fill the radius column; line and spiral rows leave it empty.
                    dr["曲线半径"] = System.Math.Round(arc.Radius, 2);
                    dt.Rows.Add(dr);
                }
            }
            OpenExcelTools.SaveToExcel(fileName, "平面线要素表", dt, true);         
        }

        /// <summary>
        /// Writes one row per intersection point from LordevelJD: the first row is labelled BP, the
        /// last EP, and the rows between JD1, JD2 and so on.
        /// </summary>
        public static void ExportPMXJDToExcel(string fileName, LinearEntity2dInPlan planEntity)
        {
            if (planEntity == null)
            {
                return;
            }
            DataTable dt = new DataTable();

          

            dt.Columns.Add("交点", typeof(string));
            dt.Columns.Add("N(X)", typeof(double));
            dt.Columns.Add("N(Y)", typeof(double));
            dt.Columns.Add("H(Z)", typeof(double));

            dt.Columns.Add("α（转角）", typeof(double));
            dt.Columns.Add("R（曲线半径）", typeof(double));
            dt.Columns.Add("L（曲线长度）", typeof(double));
            dt.Columns.Add("L（前缓长度）", typeof(double));
            dt.Columns.Add("L（后缓长度）", typeof(double));
            dt.Columns.Add("L（前切线长度）", typeof(double));
            dt.Columns.Add("L（后切线长度）", typeof(double));
           
            
            List<LordevelJD.JDExportData> jdData = new List<LordevelJD.JDExportData>();
            LordevelJD jd = new LordevelJD(planEntity);
            jdData = jd.GetData();
            // With a single point that row is BP and no EP is written, because the first-row check
            // wins; two points give BP and EP.
            for (int i = 0; i < jdData.Count; i++)
            {
                DataRow dr = dt.NewRow();
                if (i == 0)
                {
                    dr["交点"] = "BP";
                }
                else if (i == jdData.Count - 1)
                {
                    dr["交点"] = "EP";
                }
                else
                {
                    dr["交点"] = "JD" + i.ToString();
                }

                // The N(X) column receives pt.Y and N(Y) receives pt.X, so the sheet lists Y
                // before X.
                dr["N(X)"] = jdData[i].pt.Y;
                dr["N(Y)"] = jdData[i].pt.X;
                dr["H(Z)"] = jdData[i].pt.Z;

                dr["α（转角）"] = jdData[i].α;
                dr["R（曲线半径）"] = jdData[i].radius;
                dr["L（曲线长度）"] = jdData[i].Length;
                // backLegth fills the 前缓 column and headLegth the 后缓 column; backT and headT pair
                // the same way with the two tangent columns.
                dr["L（前缓长度）"] = jdData[i].backLegth;
                dr["L（后缓长度）"] = jdData[i].headLegth;
                dr["L（前切线长度）"] = jdData[i].backT;
                dr["L（后切线长度）"] = jdData[i].headT;
                
                dt.Rows.Add(dr);
            }
            OpenExcelTools.SaveToExcel(fileName, "平面线交点数据表", dt, true);
        }

        /// <summary>
        /// Same layout as the plan element sheet, but it reads the active profile and adds a slope
        /// column for ProfileLine rows. Stations are still taken from the plan entity, at a running
        /// distance summed from profile element lengths.
        /// </summary>
        public static void ExportZDMDetailToExcel(string fileName, LinearEntity2dInPlan planEntity)
        {
            if (planEntity == null)
            {
                return;
            }

            double station;
            string stationPre;
            string preStr = "";
            double dis = 0;

            DataTable dt = new DataTable();

            ProfileEntity pe = planEntity == null ? null : planEntity.ActiveProfileEntity;
            // Without an active profile the user gets a message and no file is written.
            if (pe == null)
            {

                MessageBox.Show("当前路线未导入纵断面");
                return;
            }
            LinearElement baseGeometry = pe.BaseGeometry;

            dt.Columns.Add("起点里程", typeof(string));
            dt.Columns.Add("终点里程", typeof(string));
            dt.Columns.Add("线型类型", typeof(string));
            dt.Columns.Add("坡度", typeof(string));
            dt.Columns.Add("长度", typeof(double));
            dt.Columns.Add("曲线半径", typeof(double));

            List<LinearElement> les;
            if (baseGeometry is ProfileComplex)
            {
                LinearElement[] subs = (baseGeometry as ProfileComplex).GetSubProfileElements();
                les = new List<LinearElement>(subs);
            }
            else
            {
                les = new List<LinearElement>();
                les.Add(baseGeometry);
            }

            foreach (LinearElement element in les)
            {
                DLUtil.GetStationFromDis(planEntity, out station, out stationPre, dis);
              if (station < 0)
                {
                    preStr = "-";
                    station = System.Math.Abs(station);
                }
                if (element is ProfileLine)
                {
                    ProfileLine line = element as ProfileLine;
                    DataRow dr = dt.NewRow();
                    dr["起点里程"] = preStr + stationPre + "K" + System.Math.Truncate(station / 1000).ToString() + "+" + (station % 1000).ToString("F2");

                    dis += line.Length;
                    DLUtil.GetStationFromDis(planEntity, out station, out stationPre, dis);
                    if (station > 0)
                    {
                        preStr = "";
                    }
                    dr["终点里程"] = preStr + stationPre + "K" + (System.Math.Abs(System.Math.Truncate(station / 1000))).ToString() + "+" + System.Math.Abs(station % 1000).ToString("F2");
                    dr["线型类型"] = "直线";
                    // Slope is rounded to two decimals as Slope returns it and given a '%' sign,
                    // with no scaling between those steps.
                    dr["坡度"] = System.Math.Round(line.Slope, 2).ToString("F2") + "%";
                    dr["长度"] = System.Math.Round(line.Length, 2);
                    dt.Rows.Add(dr);
                }
                if (element is ProfileCircularArc)
                {
                    ProfileCircularArc arc = element as ProfileCircularArc;
                    DataRow dr = dt.NewRow();
                    dr["起点里程"] = preStr + stationPre + "K" + System.Math.Truncate(station / 1000).ToString() + "+" + (station % 1000).ToString("F2");
                    
                    dis += arc.Length;
                    DLUtil.GetStationFromDis(planEntity, out station, out stationPre, dis);
                    if (station > 0)
                    {
                        preStr = "";
                    }
                    dr["终点里程"] = preStr + stationPre + "K" + (System.Math.Abs(System.Math.Truncate(station / 1000))).ToString() + "+" + System.Math.Abs(station % 1000).ToString("F2");
                    dr["线型类型"] = "圆曲线";
                    dr["长度"] = System.Math.Round(arc.Length, 2);
                    // Abs keeps only the size of the radius, so a signed Radius shows as a
                    // positive value.
                    dr["曲线半径"] = (System.Math.Abs(System.Math.Round(arc.Radius, 2)));
                    dt.Rows.Add(dr);
                }
            }
            OpenExcelTools.SaveToExcel(fileName, "纵断面曲线要素表", dt, true); 
        }
    

        /// <summary>
        /// Lists the profile's slope-change points, reading each point as X = distance along the
        /// alignment, Y = elevation and Z = radius.
        /// </summary>
        public static void ExportZDMJDToExcel(string fileName, LinearEntity2dInPlan planEntity)
        {
            if (planEntity == null)
            {
                return;
            }
            double station;
            string stationPre;
            string preStr = "";
            int index = 0;
            DataTable dt = new DataTable();
            ProfileEntity pe = planEntity == null ? null : planEntity.ActiveProfileEntity;
            if (pe == null)
            {

                MessageBox.Show("当前路线未导入纵断面");
                return;
            }
            LinearElement baseGeometry = pe.BaseGeometry;


            dt.Columns.Add("交点", typeof(string));
            dt.Columns.Add("里程", typeof(string));
            dt.Columns.Add("高程", typeof(double));
            dt.Columns.Add("半径", typeof(double));

            // Labels follow the same BP, JDn, EP scheme as the plan intersection sheet, counted by
            // index.
            List<DPoint3d> zdm = ProfileUtil.GetSolpeChangePts(baseGeometry as ProfileComplex);
            foreach (DPoint3d pt in zdm)
            {
                int pre;
                // This overload gives the chain number as an int instead of a prefix string.
                DLUtil.GetStationFromDis(planEntity, out station, out pre, pt.X);
                
                DataRow dr = dt.NewRow();

                if (index == 0)
                {
                    dr["交点"] = "BP";
                }
                else if (index == zdm.Count - 1)
                {
                    dr["交点"] = "EP";
                }
                else
                {
                    dr["交点"] =  "JD" + index.ToString();
                }
                index++;

                // The sign is set for each point on its own, unlike the element sheets, where it
                // carries from row to row.
                if (station<0)
                {
                    preStr = "-";
                }
                else
                {
                    preStr = "";
                }
                // The chain number becomes a letter; it counts the start equation at distance 0,
                // so 2 gives 'A' and 3 gives 'B', as the equation names of the other sheets.
                stationPre = ExportZDM.Tostring(pre - 1);
                dr["里程"] = preStr + stationPre + "K" + System.Math.Abs(System.Math.Truncate(station / 1000)).ToString() + "+" + System.Math.Abs(station % 1000).ToString("F2");
                // Elevation keeps three decimals, while the radius is written as given.
                dr["高程"] = System.Math.Round(pt.Y,3);

                dr["半径"] = pt.Z;

                dt.Rows.Add(dr);

            }
            OpenExcelTools.SaveToExcel(fileName, "纵断面交点数据", dt, true);          

        }
    }
}
