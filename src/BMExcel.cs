/*
 * Builds a road in the civil geometry model from an .xlsx workbook: a plan alignment, chainage
 * equations and a vertical profile. CreateFormExcel is the entry point. It takes the plan from the
 * pmsheet rows, which are parsed into PMdata and handed to CreateRoad. When that sheet is absent
 * it uses the cqbsheet through HintTextData instead. It then reads the dlsheet into DLdata and the
 * zdsheet into ZDdata, and converts the plan element into a LinearEntity2dInPlan. That entity goes
 * to CreateDL and then CreateZD, and is optionally ruled before it is persisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORDEVEL.SDK.Tools.OpenXML;

using Bentley.GeometryNET;
using Bentley.CifNET;
using Bentley.CifNET.Objects;
using Bentley.CifNET.Geometry;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.Model;
using Bentley.CifNET.LinearGeometry;
using LORDEVEL.SDK.CivilSystem.Util;
using Bentley.CifNET.GeometryModel.Tool;

namespace LORDEVEL.PublicFunc
{
    public class BMExcel
    {
        public enum Direction
        {
            /// <summary>
            /// Direction.left is the enum's default value, so a LineData whose direction cell is
            /// empty stays left.
            /// </summary>
            left, right, none
        }
        public enum LineType
        {
            /// <summary>
            /// None is what GetLineType returns for any text it does not recognise; CreateRoad adds
            /// nothing for such rows.
            /// </summary>
            LINE, SPIRAL, ARC, None
        }
        public class LineData
        {
            public LineType type;
            public Direction dir;
            /// <summary>
            /// X and Y are used only from the first element row, where they become PMdata.startPt;
            /// CreateRoad ignores the coordinates of later rows.
            /// </summary>
            public double X;
            public double Y;
            public double FangWei;
            /// <summary>
            /// An ARC uses only Rs as its radius; a SPIRAL uses Rs and Re as its two end radii, in
            /// that order.
            /// </summary>
            public double Rs;
            public double Re;
            public double length;
            /// <summary>
            /// Matching is exact and case-sensitive, so "line" or "LINE " with a trailing space
            /// yields None.
            /// </summary>
            public static LineType GetLineType(string str)
            {
                switch (str)
                {
                    case "LINE":
                        return LineType.LINE;
                    case "SPIRAL":
                        return LineType.SPIRAL;
                    case "ARC":
                        return LineType.ARC;
                    default:
                        return LineType.None;
                }
            }
        }
        public class PMdata
        {
            public string roadname;
            public double startstion;
            public DPoint3d startPt;
            public double startFanwei;
            public List<LineData> lines = new List<LineData>();
        }
        /// <summary>
        /// Passes the elements to one LordevelJM builder in list order and returns what
        /// GetLinearElement yields after the last one. The builder is created from startPt and the
        /// azimuth converted by ToTanAngle. LINE rows use only their length, and rows of type None
        /// are skipped.
        /// </summary>
        static public LinearElement CreateRoad(PMdata data)
        {
            double angle = Util.LordevelJM.ToTanAngle(data.startFanwei);
            LORDEVEL.PublicFunc.Util.LordevelJM jm0 = new Util.LordevelJM(data.startPt, angle);
            for (int i = 0; i < data.lines.Count; ++i)
            {
                //直线
                if (data.lines[i].type == LineType.LINE)
                {
                    double length = data.lines[i].length;
                    jm0.AddLine(length);
                }
                //圆弧
                if (data.lines[i].type == LineType.ARC)
                {
                    double r = data.lines[i].Rs;
                    double l = data.lines[i].length;
                    // Only Direction.right maps to Hand.Right; both left and none give Hand.Left.
                    Hand direct = data.lines[i].dir == Direction.right ? Hand.Right : Hand.Left;
                    jm0.AddArc(r, l, direct);
                }
                //缓和曲线
                if (data.lines[i].type == LineType.SPIRAL)
                {
                    double r = data.lines[i].Rs;
                    double r1 = data.lines[i].Re;
                    double length = data.lines[i].length;
                    Hand direct = data.lines[i].dir == Direction.right ? Hand.Right : Hand.Left;
                    jm0.AddSprial(r, r1, length, direct);
                }
            }
            return jm0.GetLinearElement();
        }
        /// <summary>
        /// BeforeS and NextS are parallel lists, and entry i of each forms one equation. CreateDL
        /// walks BeforeS and indexes NextS with the same i, so the two lists must stay the same
        /// length.
        /// </summary>
        public class DLdata
        {
            List<double> mBeforeS = new List<double>();
            List<double> mNextS = new List<double>();
            public List<double> BeforeS { get { return mBeforeS; } }
            public List<double> NextS { get { return mNextS; } }
        }
        /// <summary>
        /// Does nothing when road is null. Each pair becomes one LordevelDlData with two empty
        /// strings and is added. SetEquation runs once after all are added, even when the lists are
        /// empty.
        /// </summary>
        static public void CreateDL(Bentley.CifNET.Objects.IObjectSpace objectSpace, DLdata data, Bentley.CifNET.GeometryModel.LinearEntity2dInPlan road)
        {
            if (road == null) return;
            LORDEVEL.PublicFunc.Util.LordevelDl dl = new Util.LordevelDl(road, objectSpace);

            for (int i = 0; i < data.BeforeS.Count; i++)
            {
                double beforeDis = data.BeforeS[i];
                double nextDis = data.NextS[i];
                LORDEVEL.PublicFunc.Util.LordevelDl.LordevelDlData dData = new LORDEVEL.PublicFunc.Util.LordevelDl.LordevelDlData(beforeDis, nextDis, "", "");
                dl.AddEquation(dData);
            }
            dl.SetEquation(true, false);
        }
        public class ZDdata
        {
            public string Station;
            public double Z;
            public double R;
        }
        /// <summary>
        /// Returns without change if any argument is null. Each station text becomes a distance
        /// along road, and each row becomes one point (distance, Z, R). A profile is fitted through
        /// those points and set on the road's long-section space.
        /// </summary>
        static public void CreateZD(Bentley.CifNET.Objects.IObjectSpace objectSpace, Bentley.CifNET.Model.IFeatureFactory featureFactory, Bentley.CifNET.GeometryModel.LinearEntity2dInPlan road, List<ZDdata> data)
        {
            if (road == null || data == null) return;

            if(objectSpace == null || featureFactory==null) return;

            List<DPoint3d> pts = new List<DPoint3d>();
            try
            {
                double dis = 0;
                int m_line = 0;
                for (int i = 0; i < data.Count; ++i)
                {
                    string sign = string.Empty;
                    // A '-' anywhere in the text makes the value negative, because the digit
                    // filter below drops the sign.
                    if (data[i].Station.Contains("-"))
                    {
                        sign = "-";
                    }

                    // Example: "K12+345.6" keeps only "K", which ToIndex maps to 11, and the next
                    // line keeps "12345.6", so the call is GetDisFromStation(road, 11, 12345.6).
                    // Text with no capital letters gives index 0.
                    m_line = ProfileZDMFile.ToIndex(System.Text.RegularExpressions.Regex.Replace(data[i].Station, "[^A-Z]+", ""));
                    string value = System.Text.RegularExpressions.Regex.Replace(data[i].Station, "[^0-9,.]+", "");
                    string newStation = sign + value;
                    dis = Util.DLUtil.GetDisFromStation(road, m_line, Double.Parse(newStation)); // 累计里程为相对于起点桩号的距离

                    DPoint3d pt = DPoint3d.Zero;
                    // X carries the distance, Y the elevation and Z the value read as R;
                    // ConvertProfileToPC builds its points in the same layout for the same profile
                    // call.
                    pt.X = dis;
                    pt.Y = data[i].Z;
                    pt.Z = data[i].R;
                    pts.Add(pt);
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                // Only an index error is caught; it is shown and no profile is set. A
                // FormatException from Double.Parse reaches the caller.
                System.Windows.Forms.MessageBox.Show(e.ToString());
                return;
            }

            Bentley.CifNET.LinearGeometry.ProfileElement profile = Util.ProfileUtil.CreateProFromSolpeChangePts(pts);
            Bentley.CifNET.GeometryModel.LongSectionSpace longSectionSpace = road.LongSectionSpace;
            // A road without a long-section space gets one created before the profile is attached.
            if (longSectionSpace == null)
            {
                longSectionSpace = Bentley.CifNET.GeometryModel.LongSectionSpace.CreateInstance(objectSpace, road);
            }

            Util.RoadUtil.SetProfileLinear(road, profile, longSectionSpace, featureFactory, objectSpace);
        }
        /// <summary>
        /// Returns null unless excelPath exists and its extension is exactly ".xlsx"; the
        /// comparison is case-sensitive, so ".XLSX" is rejected. It also returns null when neither
        /// plan sheet yields an element. RoadName names the created entity, while the name read
        /// from the sheet only fills PMdata.roadname.
        /// </summary>
        static public LinearEntity2dInPlan CreateFormExcel(string excelPath, IObjectSpace objectSpace, GeometricModel geometricModel, IFeatureFactory featureFactory, PlanSpace planSpace, string RoadName,bool rule = false)
        {
            if (!System.IO.File.Exists(excelPath)) return null;
            if (System.IO.Path.GetExtension(excelPath) != ".xlsx") return null;

            string pmsheet = "平面线";
            string cqbsheet = "直曲表";
            string dlsheet = "断链";
            string zdsheet = "纵断面";


            // Eight plan columns are loaded, indexes 0 to 7: type, Y, X, azimuth, direction, start
            // radius, end radius and length.
            int[] line_colums = { 1,2,3,4,5,6,7,8 };

            List<string> worksheets = OpenExcelTools.GetWorkSheetNames(excelPath);

            LinearElement linearelement = null;
            double startstn = 0;// 名称起始桩号
            if (worksheets.Contains(pmsheet))
            {
                System.Data.DataTable linedt = OpenExcelTools.LoadExcel(excelPath, pmsheet, line_colums.Length, false);
                PMdata linedata = new PMdata();

                linedata.roadname = RoadName;
                // Row 0 holds the road name in column 0 and the start station in column 1; an
                // empty station cell leaves the station at 0.
                if (linedt.Rows.Count > 0)
                {
                    linedata.roadname = linedt.Rows[0][0].ToString();
                    if (!String.IsNullOrEmpty(linedt.Rows[0][0 + 1].ToString()))
                    {
                        linedata.startstion = Double.Parse(linedt.Rows[0][0 + 1].ToString());
                    }
                }
                // Element rows start at index 2, so row 1 is never read.
                for (int i = 2; i < linedt.Rows.Count; i++)
                {
                    LineData ldata = new LineData();
                    ldata.type = LineData.GetLineType(linedt.Rows[i][0].ToString());
                    // Column 2 fills X and column 1 fills Y.
                    if (!String.IsNullOrEmpty(linedt.Rows[i][0 + 2].ToString()))
                    {
                        // The replace deletes any text matching the X.. Y.. Z.. pattern. A plain
                        // number has no match and passes through unchanged. A cell holding only
                        // such a coordinate string becomes empty, and the field keeps its default.
                        string x = System.Text.RegularExpressions.Regex.Replace(
                            linedt.Rows[i][0 + 2].ToString(), @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                        if (!String.IsNullOrEmpty(x)) ldata.X = Double.Parse(x);
                    }
                    if (!String.IsNullOrEmpty(linedt.Rows[i][0 + 1].ToString()))
                    {
                        string y = System.Text.RegularExpressions.Regex.Replace(
                            linedt.Rows[i][0 + 1].ToString(), @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                        if (!String.IsNullOrEmpty(y)) ldata.Y = Double.Parse(y);
                    }
                    if (!String.IsNullOrEmpty(linedt.Rows[i][0 + 3].ToString()))
                    {
                        string a = System.Text.RegularExpressions.Regex.Replace(
                            linedt.Rows[i][0 + 3].ToString(), @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                        if (!String.IsNullOrEmpty(a)) ldata.FangWei = Double.Parse(a);
                    }
                    if (!String.IsNullOrEmpty(linedt.Rows[i][0 + 4].ToString()))
                    {
                        string b = System.Text.RegularExpressions.Regex.Replace(
                            linedt.Rows[i][0 + 4].ToString(), @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                        // Any 'L' or 'l' in the cell gives left and any other non-empty text gives
                        // right; an empty cell keeps the default, left.
                        if(b.Contains("L") || b.Contains("l"))
                        {
                            ldata.dir = Direction.left;
                        }
                        else
                        {
                            ldata.dir = Direction.right;
                        }
                    }
                    if (!String.IsNullOrEmpty(linedt.Rows[i][0 + 5].ToString()))
                    {
                        string rs = System.Text.RegularExpressions.Regex.Replace(
                            linedt.Rows[i][0 + 5].ToString(), @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                        if (!String.IsNullOrEmpty(rs)) ldata.Rs = Double.Parse(rs);
                    }
                    if (!String.IsNullOrEmpty(linedt.Rows[i][0 + 6].ToString()))
                    {
                        string re = System.Text.RegularExpressions.Regex.Replace(
                            linedt.Rows[i][0 + 6].ToString(), @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                        if (!String.IsNullOrEmpty(re)) ldata.Re = Double.Parse(re);
                    }
                    if (!String.IsNullOrEmpty(linedt.Rows[i][0 + 7].ToString()))
                    {
                        string l = System.Text.RegularExpressions.Regex.Replace(
                            linedt.Rows[i][0 + 7].ToString(), @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                        if (!String.IsNullOrEmpty(l)) ldata.length = Double.Parse(l);
                    }
                    linedata.lines.Add(ldata);
                }
                // The first element row supplies the start point, at elevation 0, and the start
                // azimuth; with no element rows both stay at their zero defaults.
                if (linedata.lines.Count > 0)
                {
                    linedata.startPt = new DPoint3d(linedata.lines[0].X, linedata.lines[0].Y, 0);
                    linedata.startFanwei = linedata.lines[0].FangWei;
                }
                
                linearelement = CreateRoad(linedata);
                startstn = linedata.startstion;
            }
            else if (worksheets.Contains(cqbsheet))
            {
                LORDEVEL.PublicFunc.EICADData.HintTextData hintData = new LORDEVEL.PublicFunc.EICADData.HintTextData(excelPath);
                startstn = hintData.GetStartStation(excelPath);
                linearelement = hintData.CreatePMX(excelPath);
            }

            DLdata dlserdata = new DLdata();
            int[] dlcolums = { 1, 2 };
            // The chainage and profile sheets are read whether or not a plan element was built.
            System.Data.DataTable ddt = OpenExcelTools.LoadExcel(excelPath, dlsheet, dlcolums.Length, false);
            // Row 0 is skipped. A row joins the equations only when both cells are non-empty,
            // which keeps BeforeS and NextS the same length. Non-numeric text makes Double.Parse
            // throw.
            for (int i = 1; i < ddt.Rows.Count; i++)
            {
                if (!String.IsNullOrEmpty(ddt.Rows[i][0].ToString()) &&
                    !String.IsNullOrEmpty(ddt.Rows[i][1].ToString()))
                {
                    string before = System.Text.RegularExpressions.Regex.Replace(
                              ddt.Rows[i][0].ToString(), @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                    string next = System.Text.RegularExpressions.Regex.Replace(
                                     ddt.Rows[i][1].ToString(), @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                    dlserdata.BeforeS.Add(Double.Parse(before));
                    dlserdata.NextS.Add(Double.Parse(next));
                }
            }

            List<ZDdata> zddata = new List<ZDdata>();
            System.Data.DataTable zdt = OpenExcelTools.LoadExcel(excelPath, zdsheet, zdsheet.Length, false);
            // Row 0 is skipped; column 0 is the station text, column 1 is Z and column 2 is R, and
            // each number is left at 0 when its cell is empty.
            for (int i = 1; i < zdt.Rows.Count; i++)
            {
                // Rows with an empty station are skipped, as in the chainage sheet.
                ZDdata rowdata = new ZDdata();
                if (String.IsNullOrEmpty(zdt.Rows[i][0].ToString())) continue;
                rowdata.Station = zdt.Rows[i][0].ToString();
                if (!String.IsNullOrEmpty(zdt.Rows[i][1].ToString()))
                {
                    string z = System.Text.RegularExpressions.Regex.Replace(
                     zdt.Rows[i][1].ToString(), @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                    rowdata.Z = Double.Parse(z);
                }
                if (!String.IsNullOrEmpty(zdt.Rows[i][2].ToString()))
                {
                    string r = System.Text.RegularExpressions.Regex.Replace(
                  zdt.Rows[i][2].ToString(), @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                    rowdata.R = Double.Parse(r);
                }

                zddata.Add(rowdata);
            }

            // This check comes after every sheet has been parsed, so a workbook without a usable
            // plan returns null and creates nothing.
            if (linearelement == null) return null;
            // startstn comes from row 0 of the plan sheet or from HintTextData, depending on which
            // branch ran.
            LinearEntity2dInPlan pmEntity = Util.RoadUtil.CovertToLinearOfPC(RoadName,startstn, linearelement, geometricModel, featureFactory, objectSpace);

            // CreateDL runs before CreateZD; both receive the new entity and return early if it is
            // null.
            CreateDL(objectSpace, dlserdata, pmEntity);
            CreateZD(objectSpace, featureFactory, pmEntity, zddata);

            if (rule)
            {
                List<LinearElement> m_rule_exists = null;
                // m_rule_exists is passed by ref as null before ruling, and the same list goes to
                // the comparison afterwards, so these three calls must keep this order.
                LORDEVELCifUpdater.CreatePreRuledData(pmEntity, ref m_rule_exists);

                // Now create the new rule.
                LORDEVELCifUpdater.RuleLinearEntity(objectSpace, geometricModel, planSpace,
                        pmEntity, GeometryCommand.Settings.CommandRuleActivation, false);

                LORDEVELCifUpdater.CompareRuledAgainstPreruledElements(pmEntity, m_rule_exists);
            }

            // The entity is persisted once, after the equations, the profile and any ruling.
            if (pmEntity != null)
            {
                objectSpace.PersistChanges(pmEntity);
            }
            return pmEntity;
        }
    }
}
