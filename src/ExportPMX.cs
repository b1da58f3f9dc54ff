/*
 * Writes a plan-view road alignment to one of several text or spreadsheet formats.
 * ExportAlignmentToFile picks a writer from the format enum. Each writer builds a LordevelJM from
 * the alignment and calls Export to get an ordered list of line, arc and spiral elements. It then
 * formats each element's start point, azimuth, radius, length and turn side in its own layout. BM
 * and HintCAD write straight through a StreamWriter; DI and EI first collect rows as strings (EI
 * into a static list shared across calls) and then hand them to an Excel or SaveResult writer;
 * JinSiLu wraps its rows in a header, a count and a footer.
 */
using Bentley.CifNET.GeometryModel;
using LORDEVEL.PublicFunc.Util;
using static LORDEVEL.PublicFunc.Util.LordevelJM;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace LORDEVEL.PublicFunc
{
    /// <summary>
    /// 导出平面文件（.pm）主节点
    /// </summary>

    public class ExportPMX
    {
        private const double PI = 3.1415926535;

        /// <summary>
        /// 导出PMX到文件
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="planEntity"></param>
        /// <param name="Type">导出格式</param>
        /// <param name="append">是否附加</param>
        public static bool ExportAlignmentToFile(string filepath, LinearEntity2dInPlan planEntity, LORDEVELRoadEnum1 Type, bool append = false)
        {
            // Each enum value maps to exactly one writer; any other value returns false without
            // creating or touching the file. The append flag reaches only the JinSiLu writer,
            // while the BM and HintCAD writers always overwrite.
            switch (Type)
            {
                case LORDEVELRoadEnum1.BM:
                    return ExportBMAlignmentToFile(filepath, planEntity);
                case LORDEVELRoadEnum1.DICAD:
                    return ExportDIAlignmentToFile(planEntity, filepath);
                case LORDEVELRoadEnum1.EICAD:
                    return ExportEIAlignmentToFile(planEntity, filepath);
                case LORDEVELRoadEnum1.HintCAD:
                    return ExportHintAlignmentToFile(filepath, planEntity);
                case LORDEVELRoadEnum1.JinSiLu:
                    return ExportJinSiLuAlignmentToFile(planEntity, filepath, append);
                default:
                    break;
            }
            return false;

        }
        /// <summary>
        /// 导出平面文件（.pm）到文件
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="planEntity"></param>
        /// <returns></returns>
        private static bool ExportBMAlignmentToFile(string filepath, LinearEntity planEntity)
        {
            // The cast returns false for any entity that is not a LinearEntity2dInPlan, before any
            // file is opened.
            LinearEntity2dInPlan road = planEntity as LinearEntity2dInPlan;
            if (road == null)
            {
                return false;
            }
            List<JMExportData> tmpExportDatas = new List<JMExportData>();
            // Export yields the elements in alignment order, and that order drives both the
            // STARTPOINT row and the sequence of element rows below.
            var kjm = new LordevelJM(road);
            tmpExportDatas = kjm.Export();
            // The second argument false makes the writer replace any existing file rather than
            // append to it.
            StreamWriter sw = new StreamWriter(filepath, false);
            string str = "";
            // The header is two lines: a fixed marker, then the entity name followed by 线 and the
            // start station taken from LordevelJM.
            str = ";; NE";
            sw.WriteLine(str);
            str = planEntity.Name + "线  " + kjm.StartStation;
            sw.WriteLine(str);
            // The STARTPOINT row is written once, just before the first element's own row, from
            // that element's start point and azimuth. Its last field depends on the element type:
            // 0 for a line, the radius for an arc, R1 for a spiral.
            bool first = true;
            for (int j = 0; j < tmpExportDatas.Count; j++)
            {
                str = "";
                if (tmpExportDatas[j].type == LordevelJM.LordevelType.Line)
                {
                    // The ToAzimuth result is multiplied by 180/π, so this format gets degrees;
                    // for example, π/2 is written as 90.000000.
                    var StartAzi = LordevelJM.ToAzimuth(tmpExportDatas[j].StartPt.StartDir) * 180 / Math.PI;
                    if (first)
                    {
                        // Every coordinate pair in this format is written Y first, then X.
                        str = "STARTPOINT " + tmpExportDatas[j].StartPt.StartPt.Y.ToString("f6") + " "
                            + tmpExportDatas[j].StartPt.StartPt.X.ToString("f6") + " " + StartAzi.ToString("f6") + "   0";
                        sw.WriteLine(str);
                        first = false;
                    }
                    str = "LINE " + tmpExportDatas[j].Length.ToString("f6") + " "
                        + StartAzi.ToString("f6") + " " + tmpExportDatas[j].StartPt.StartPt.Y.ToString("f6") + " "
                            + tmpExportDatas[j].StartPt.StartPt.X.ToString("f6");
                }
                else if (tmpExportDatas[j].type == LordevelJM.LordevelType.Arc)
                {
                    var jmrArc = tmpExportDatas[j] as JMArcExportData;
                    var StartAzi = LordevelJM.ToAzimuth(jmrArc.StartPt.StartDir) * 180 / Math.PI;
                    if (first)
                    {
                        str = "STARTPOINT " + jmrArc.StartPt.StartPt.Y.ToString("f6") + " "
                            + jmrArc.StartPt.StartPt.X.ToString("f6") + " " + StartAzi.ToString("f6") + " "
                                + jmrArc.Radius.ToString("f6");
                        sw.WriteLine(str);
                        first = false;
                    }
                    // L is written only for Left; any other direction, including None, gives R.
                    string leftOrRight = jmrArc.dir == LordevelJM.lordevelDir.Left ? "L" : "R";
                    str = "ARC " + leftOrRight + " " + jmrArc.Radius.ToString("f6") + " " + jmrArc.Length.ToString("f6") + " "
                        + StartAzi.ToString("f6") + " " + jmrArc.StartPt.StartPt.Y.ToString("f6") + " " + jmrArc.StartPt.StartPt.X.ToString("f6");
                }
                else if (tmpExportDatas[j].type == LordevelJM.LordevelType.Sprial)
                {
                    var jmrSprial = tmpExportDatas[j] as JMSprialExportData;
                    // A tangent end, meaning a positive-infinite radius, is written as 0, and
                    // finite radii lose their sign. For example, StartR +∞ with EndR −300 gives R1
                    // = 0 and R2 = 300.
                    double R1 = double.IsPositiveInfinity(jmrSprial.StartR) == true ? 0.0000 : Math.Abs(jmrSprial.StartR);
                    double R2 = double.IsPositiveInfinity(jmrSprial.EndR) == true ? 0.0000 : Math.Abs(jmrSprial.EndR);
                    var StartAzi = LordevelJM.ToAzimuth(jmrSprial.StartPt.StartDir) * 180 / Math.PI;
                    string leftOrRight = jmrSprial.dir == LordevelJM.lordevelDir.Left ? "L" : "R";
                    if (first)
                    {
                        str = "STARTPOINT " + jmrSprial.StartPt.StartPt.Y.ToString("f6") + " "
                            + jmrSprial.StartPt.StartPt.X.ToString("f6") + " " + StartAzi.ToString("f6") + " "
                                + R1.ToString("f6");
                        sw.WriteLine(str);
                        first = false;
                    }
                    str = "SPIRAL " + leftOrRight + " " + R1.ToString("f6") + " " + R2.ToString("f6") + " " + jmrSprial.Length.ToString("f6") + " "
                        + StartAzi.ToString("f6") + " " + jmrSprial.StartPt.StartPt.Y.ToString("f6") + " " + jmrSprial.StartPt.StartPt.X.ToString("f6");
                }
                // When an element is none of the three types, str is still empty at this point, so
                // a blank line is written for it.
                sw.WriteLine(str);
            }
            sw.Close();
            return true;
        }

        /// <summary>
        /// This static list is shared by every call to ExportEIAlignmentToFile, which clears it
        /// first. The DI and JinSiLu writers declare a local list of the same name that hides it.
        /// </summary>
        private static List<string> result = new List<string>();
        private static bool ExportDIAlignmentToFile(LinearEntity2dInPlan road, string filepath)
        {
            List<string> result = new List<string>();
            double startstation = 0;
            // The start station defaults to 0 when the road has no stationing entity.
            if (road.StationingEntity != null)
            {
                startstation = road.StationingEntity.StartStation;
            }
            result.Clear();
            if (road.Geometry != null) //判断是否决定了几何（是否激活道路）
            {
                // The collected rows become an eight-column DataTable, which is then saved as a
                // spreadsheet at filepath before the success message is shown.
                GetDICDData(road, startstation, ref result);
                var tmpTable = TxtToDatatble(result);
                SDK.Tools.OpenXML.OpenExcelTools.SaveToExcel(filepath, "", tmpTable, false);
                System.Windows.Forms.MessageBox.Show("保存成功");
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("未激活ICD");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Each comma-separated row becomes one DataRow with exactly eight cells: missing fields
        /// become empty strings, and any fields past the eighth are dropped. For example, the
        /// four-field closing row from GetDICDData leaves cells 4 to 7 empty. A list of one row or
        /// fewer gives a table with no columns at all.
        /// </summary>
        private static DataTable TxtToDatatble(List<string> result)
        {
            if (result.Count <= 1)
                return new DataTable();
            DataTable table = new DataTable();
            table.Columns.Add();
            table.Columns.Add();
            table.Columns.Add();
            table.Columns.Add();
            table.Columns.Add();
            table.Columns.Add();
            table.Columns.Add();
            table.Columns.Add();

            for (int i = 0; i < result.Count; i++)
            {
                DataRow newRow = table.NewRow();
                var tmpStr = result[i].Split(',');
                for (int j = 0; j < 8; j++)
                {
                    string str = "";
                    if (tmpStr.Length > j)
                    {
                        str = tmpStr[j];
                        // Only the first field, the station, goes through the station
                        // reformatting.
                        if (j == 0)
                        {
                            str = ConverEIFormatToDi(tmpStr[j]);
                        }
                    }
                    newRow[j] = str;
                }
                table.Rows.Add(newRow);
            }
            return table;
        }
        /// <summary>
        /// Turns "A_B" into "A(B)", using only the first two parts; a string with no underscore
        /// comes back unchanged. The numeric stations built by GetDICDData contain no underscore,
        /// so they pass through as they are.
        /// </summary>
        private static string ConverEIFormatToDi(string EiStation)
        {
            var tmpStation = EiStation.Split('_');
            if (tmpStation.Length > 1)
            {
                return tmpStation[0] + "(" + tmpStation[1] + ")";
            }
            return EiStation;
        }
        /// <summary>
        /// Adds one row per element with eight fields: station, azimuth, Y, X, start radius, end
        /// radius, length and side. It then adds a closing four-field row for the end of the last
        /// element. Unlike the BM writer, the ToAzimuth value is written as it is, without
        /// conversion to degrees.
        /// </summary>
        private static bool GetDICDData(LinearEntity2dInPlan road, double startstation, ref List<string> result)
        {
            var TmpLordevel = new LordevelJM(road);
            List<JMExportData> tmpExportDatas = TmpLordevel.Export();
            // The start station used here comes from LordevelJM, and the startstation parameter is
            // left unused.
            double startStation = TmpLordevel.StartStation;
            foreach (var item in tmpExportDatas)
            {
                var StartAzi = LordevelJM.ToAzimuth(item.StartPt.StartDir);
                string sign = "";
                // Elements whose direction is None get an empty side field; otherwise the field is
                // 左 for Left and 右 for Right.
                if (item.dir != LordevelJM.lordevelDir.None)
                {
                    sign = item.dir == LordevelJM.lordevelDir.Left ? "左" : "右";
                }
                if (item.type == LordevelJM.LordevelType.Line)
                {
                    // The station is the element's distance along the alignment plus the start
                    // station. For example, StartDis 250 with StartStation 1000 gives 1250.000000.
                    result.Add((item.StartPt.StartDis + startStation).ToString("F6") + "," +
                        StartAzi.ToString("F6") + "," + item.StartPt.StartPt.Y.ToString("F6") + ","
                            + item.StartPt.StartPt.X.ToString("F6") + ","
                                + "99999,99999," + item.Length.ToString("F6") + "," + sign);
                }
                else if (item.type == LordevelJM.LordevelType.Arc)
                {
                    var TmpItem = item as JMArcExportData;
                    // An arc writes the same radius as both its start radius and its end radius,
                    // with no sign removed.
                    result.Add((item.StartPt.StartDis + startStation).ToString("F6") + "," +
                        StartAzi.ToString("F6") + "," + item.StartPt.StartPt.Y.ToString("F6") + ","
                                            + item.StartPt.StartPt.X.ToString("F6") + ","
                                                + TmpItem.Radius.ToString("F6") + "," + TmpItem.Radius.ToString("F6") + "," + item.Length.ToString("F6") + "," + sign);
                }
                else if (item.type == LordevelJM.LordevelType.Sprial)
                {
                    var Rspiral = item as JMSprialExportData;
                    // Infinite spiral radii become 99999, the same value lines use in both radius
                    // fields. Finite radii keep their sign.
                    double startr = double.IsPositiveInfinity(Rspiral.StartR) ? 99999 : Rspiral.StartR;
                    double endr = double.IsPositiveInfinity(Rspiral.EndR) ? 99999 : Rspiral.EndR;
                    result.Add((item.StartPt.StartDis + startStation).ToString("F6") + "," +
                        StartAzi.ToString("F6") + "," + item.StartPt.StartPt.Y.ToString("F6") + ","
                                            + item.StartPt.StartPt.X.ToString("F6") + ","
                                                + startr.ToString("F6") + "," + endr.ToString("F6") + "," + item.Length.ToString("F6") + "," + sign);
                }
            }
            // The closing row reads the last element, so Export must return at least one element
            // for this step to succeed.
            var lastItem = tmpExportDatas[tmpExportDatas.Count - 1];
            var lastAzi = LordevelJM.ToAzimuth(lastItem.EndPt.StartDir);
            result.Add((lastItem.EndPt.StartDis + startStation).ToString("F6") + "," +
                lastAzi.ToString("F6") + "," + lastItem.EndPt.StartPt.Y.ToString("F6") + ","
                                            + lastItem.EndPt.StartPt.X.ToString("F6"));

            return true;
        }
        private static bool ExportEIAlignmentToFile(LinearEntity2dInPlan road, string filepath)
        {
            // The shared static list is cleared first, so rows from an earlier call never reach
            // this file.
            result.Clear();
            if (road.Geometry != null) //判断是否决定了几何（是否激活道路）
            {
                GetICDData(road, ref result);
                // SaveResult writes the collected rows as the ICD type. A false result from it is
                // returned straight away, and no message is shown in that case.
                SaveResult save = new SaveResult(result, SaveResult.FileType.ICD, filepath);
                if (!save.SaveFunction()) return false;
                // Success is shown only when rows exist, yet true is returned whenever the
                // geometry exists and the file is written.
                if (result.Count != 0)
                {
                    System.Windows.Forms.MessageBox.Show("保存成功");
                }
            }
            else
            {
                // With no geometry, nothing is written and false is returned.
                System.Windows.Forms.MessageBox.Show("未激活ICD");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds the row list in this order: the start station, then the alignment start as Y, X
        /// and azimuth, then one coded row per element, and finally the terminator row "0, 0, 0".
        /// Line rows carry code 1 and a length. Arc rows carry code 2, the absolute radius, the
        /// length and the integer value of the direction. Spiral rows carry codes 3 to 6, as chosen
        /// below.
        /// </summary>
        private static bool GetICDData(LinearEntity2dInPlan le, ref List<string> result)
        {
            var TmpLordevel = new LordevelJM(le);
            List<JMExportData> tmpExportDatas = TmpLordevel.Export();
            result.Add(TmpLordevel.StartStation.ToString("F5"));

            var StartAzi = LordevelJM.ToAzimuth(TmpLordevel.StartDir);
            string startRow = TmpLordevel.StartPt.Y.ToString("F5") + "," + TmpLordevel.StartPt.X.ToString("F5") + "," + StartAzi.ToString("F5");
            result.Add(startRow);
            foreach (var item in tmpExportDatas)
            {
                if (item.type == LordevelJM.LordevelType.Line)
                {
                    result.Add("1, " + item.Length.ToString("F5"));
                }
                else if (item.type == LordevelJM.LordevelType.Arc)
                {
                    var arc = item as JMArcExportData;
                    // Casting dir to int writes the enum's numeric value, not its name.
                    result.Add("2, " + Math.Abs(arc.Radius).ToString("F5") + ", " + arc.Length.ToString("F5") + ", " + (int)arc.dir);
                }
                else if (item.type == LordevelJM.LordevelType.Sprial)
                {
                    var spiral = item as JMSprialExportData;
                    // A spiral with a tangent end gets code 3 when it starts from the tangent
                    // (StartR infinite) and code 4 when it ends at it; either way only A and the
                    // finite radius are written. Only positive infinity is tested, and if both
                    // ends are infinite the StartR check wins, giving code 3.
                    if (double.IsPositiveInfinity(spiral.StartR) || double.IsPositiveInfinity(spiral.EndR))
                    {
                        if (double.IsPositiveInfinity(spiral.StartR))
                        {
                            result.Add("3, " + spiral.A.ToString("F5") + ", " + Math.Abs(spiral.EndR).ToString("F5") + ", " + (int)spiral.dir);
                        }
                        else
                        {
                            result.Add("4, " + spiral.A.ToString("F5") + ", " + Math.Abs(spiral.StartR).ToString("F5") + ", " + (int)spiral.dir);
                        }
                    }
                    else
                    {
                        // Between two finite radii the comparison uses the signed values before
                        // Abs is applied. For example, 600 to 300 gives code 5 and 300 to 600
                        // gives code 6, while −600 to −300 also gives 6 because −600 is not
                        // greater than −300.
                        if (spiral.StartR > spiral.EndR)
                        {
                            result.Add("5, " + spiral.A.ToString("F5") + ", " + Math.Abs(spiral.StartR).ToString("F5") + ", " + Math.Abs(spiral.EndR).ToString("F5") + ", " + (int)spiral.dir);
                        }
                        else
                        {
                            result.Add("6, " + spiral.A.ToString("F5") + ", " + Math.Abs(spiral.StartR).ToString("F5") + ", " + Math.Abs(spiral.EndR).ToString("F5") + ", " + (int)spiral.dir);
                        }
                    }

                }
            }
            // This terminator row closes the element list in every case, even when Export returned
            // no elements.
            result.Add("0, 0, 0");
            return true;
        }
        private static bool ExportHintAlignmentToFile(string filepath, LinearEntity planEntity)
        {
            if (planEntity == null)
            {
                return false;
            }
            // The base geometry is used only to count sub-elements for the header; all rows after
            // that come from LordevelJM.
            LinearEntity2dInPlan road = planEntity as LinearEntity2dInPlan;
            var tmpGeo = road.BaseGeometry;
            List<Bentley.CifNET.LinearGeometry.LinearElement> ListGeo;
            if (tmpGeo is Bentley.CifNET.LinearGeometry.LinearComplex)
            {
                ListGeo = new List<Bentley.CifNET.LinearGeometry.LinearElement>((tmpGeo as Bentley.CifNET.LinearGeometry.LinearComplex).GetSubLinearElements());
            }
            else
            {
                ListGeo = new List<Bentley.CifNET.LinearGeometry.LinearElement>();
                ListGeo.Add(tmpGeo);
            }
            // As with the BM writer, any existing file is overwritten.
            StreamWriter sw = new StreamWriter(filepath, false);
            string str = "";
            string strr = "";
            str = "HINTCAD5.83_PM_SHUJU_PM";
            sw.WriteLine(str);
            // The count written here is of the base geometry's sub-elements, which need not equal
            // the number of rows LordevelJM exports below.
            sw.WriteLine("          " + ListGeo.Count.ToString() + "         NULL         NULL         0.000000");
            var TmpLordevel = new LordevelJM(road);
            List<JMExportData> tmpExportDatas = TmpLordevel.Export();
            double startStation = TmpLordevel.StartStation;

            // The start row holds 1, the start station, the azimuth of the first element, and the
            // alignment start as Y then X. Reading index 0 means Export must return at least one
            // element. Numbers here and below use plain ToString, so their precision and decimal
            // separator follow the current culture rather than a fixed format.
            var StartAzi = LordevelJM.ToAzimuth(tmpExportDatas[0].StartPt.StartDir);
            strr = "\t1\t" + startStation + "\t" + StartAzi.ToString() + "\t0.000000000000\t" + TmpLordevel.StartPt.Y.ToString() + "\t" + TmpLordevel.StartPt.X.ToString();
            sw.WriteLine(strr);
            // Each element produces three physical lines through embedded "\n". The first holds
            // the side, 0, the length, A, two radii and a type code. The second holds the start,
            // MinPt, end and centre coordinates as Y/X pairs. The third holds the start and end
            // stations and the start and end azimuths. Arc and spiral lengths get a leading minus
            // sign; line lengths do not.
            for (int i = 0; i < tmpExportDatas.Count; i++)
            {
                string sign;
                // Left gives −1; every other direction, including None, gives 1.
                if (tmpExportDatas[i].dir == LordevelJM.lordevelDir.Left)
                {
                    sign = "-1";
                }
                else
                {
                    sign = "1";
                }
                if (tmpExportDatas[i].type == LordevelJM.LordevelType.Line)
                {
                    // Lines use type code 1, 9999 for both radii and a zero centre.
                    sw.WriteLine("\t" + sign + "\t" + "0.000000" + "\t" + tmpExportDatas[i].Length.ToString() + "\t0.00000000\t9999.00000000\t9999.00000000\t1\n" +
                            tmpExportDatas[i].StartPt.StartPt.Y.ToString() + "\t" + tmpExportDatas[i].StartPt.StartPt.X.ToString() + "\t" + tmpExportDatas[i].MinPt.Y.ToString()
                                + "\t" + tmpExportDatas[i].MinPt.X.ToString() + "\t" + tmpExportDatas[i].EndPt.StartPt.Y.ToString() + "\t"
                                    + tmpExportDatas[i].EndPt.StartPt.X.ToString() + "\t0.00000000\t0.00000000\n"
                                    + (tmpExportDatas[i].StartPt.StartDis + startStation) + "\t" + (tmpExportDatas[i].EndPt.StartDis + startStation) + "\t"
                                 + LordevelJM.ToAzimuth(tmpExportDatas[i].StartPt.StartDir).ToString() + "\t" + LordevelJM.ToAzimuth(tmpExportDatas[i].EndPt.StartDir).ToString());
                }
                else if (tmpExportDatas[i].type == LordevelJM.LordevelType.Arc)
                {
                    var tmpE = tmpExportDatas[i] as JMArcExportData;
                    // Arcs use type code 3, write their radius twice and give their own centre
                    // point.
                    sw.WriteLine("\t" + sign + "\t" + "0.000000" + "\t-" + tmpE.Length.ToString() + "\t0.00000000\t"
                        + tmpE.Radius + "\t" + tmpE.Radius + "\t3\n" + tmpE.StartPt.StartPt.Y.ToString() + "\t" + tmpE.StartPt.StartPt.X.ToString()
                             + "\t" + tmpE.MinPt.Y.ToString() + "\t" + tmpE.MinPt.X.ToString()
                               + "\t" + tmpE.EndPt.StartPt.Y.ToString() + "\t" + tmpE.EndPt.StartPt.X.ToString() + "\t" + tmpE.CenterPt.Y.ToString()
                                   + "\t" + tmpE.CenterPt.X.ToString() + "\n" + (tmpE.StartPt.StartDis + startStation) + "\t" + (tmpE.EndPt.StartDis + startStation) + "\t"
                                   + LordevelJM.ToAzimuth(tmpExportDatas[i].StartPt.StartDir).ToString() + "\t" + LordevelJM.ToAzimuth(tmpE.EndPt.StartDir).ToString());
                }
                else if (tmpExportDatas[i].type == LordevelJM.LordevelType.Sprial)
                {
                    // A spiral between two arcs uses code 23. It takes its two radii from the
                    // neighbouring arcs and its centre from the following arc.
                    if (i > 0 && tmpExportDatas[i - 1].type == LordevelJM.LordevelType.Arc && i + 1 < tmpExportDatas.Count && tmpExportDatas[i + 1].type == LordevelJM.LordevelType.Arc)
                    {
                        var tmpS = tmpExportDatas[i] as JMSprialExportData;
                        var tmpE1 = tmpExportDatas[i - 1] as JMArcExportData;
                        var tmpE2 = tmpExportDatas[i + 1] as JMArcExportData;
                        sw.WriteLine("\t" + sign + "\t" + "0.000000" + "\t-" + tmpS.Length.ToString() + "\t" + tmpS.A.ToString()
                            + "\t" + tmpE1.Radius + "\t" + tmpE2.Radius + "\t23\n"
                            + tmpS.StartPt.StartPt.Y.ToString() + "\t" + tmpS.StartPt.StartPt.X.ToString()
                                 + "\t" + tmpS.MinPt.Y.ToString() + "\t" + tmpS.MinPt.X.ToString()
                                   + "\t" + tmpS.EndPt.StartPt.Y.ToString() + "\t" + tmpS.EndPt.StartPt.X.ToString() + "\t" + tmpE2.CenterPt.Y.ToString()
                                       + "\t" + tmpE2.CenterPt.X.ToString() + "\n" + (tmpS.StartPt.StartDis + startStation) + "\t" + (tmpS.EndPt.StartDis + startStation) + "\t"
                                          + LordevelJM.ToAzimuth(tmpS.StartPt.StartDir).ToString() + "\t" + LordevelJM.ToAzimuth(tmpS.EndPt.StartDir).ToString());
                    }
                    else if (i > 0 && tmpExportDatas[i - 1].type == LordevelJM.LordevelType.Arc && i + 1 < tmpExportDatas.Count && tmpExportDatas[i + 1].type == LordevelJM.LordevelType.Line)
                    {
                        var tmpS = tmpExportDatas[i] as JMSprialExportData;
                        var tmpE1 = tmpExportDatas[i - 1] as JMArcExportData;
                        sw.WriteLine("\t" + sign + "\t" + "0.000000" + "\t-" + tmpS.Length.ToString() + "\t" + tmpS.A.ToString()
                            + "\t" + tmpE1.Radius + "\t9999.00000000\t22\n"
                            + tmpS.StartPt.StartPt.Y.ToString() + "\t" + tmpS.StartPt.StartPt.X.ToString()
                                 + "\t" + tmpS.MinPt.Y.ToString() + "\t" + tmpS.MinPt.X.ToString()
                                   + "\t" + tmpS.EndPt.StartPt.Y.ToString() + "\t" + tmpS.EndPt.StartPt.X.ToString()
                                       + "\t0.00000000\t0.00000000\n" + (tmpS.StartPt.StartDis + startStation) + "\t" + (tmpS.EndPt.StartDis + startStation) + "\t"
                                          + LordevelJM.ToAzimuth(tmpS.StartPt.StartDir).ToString() + "\t" + LordevelJM.ToAzimuth(tmpS.EndPt.StartDir).ToString());
                    }
                    else if (i > 0 && tmpExportDatas[i - 1].type == LordevelJM.LordevelType.Line && i + 1 < tmpExportDatas.Count && tmpExportDatas[i + 1].type == LordevelJM.LordevelType.Arc)
                    {
                        var tmpS = tmpExportDatas[i] as JMSprialExportData;
                        var tmpE2 = tmpExportDatas[i + 1] as JMArcExportData;
                        sw.WriteLine("\t" + sign + "\t" + "0.000000" + "\t-" + tmpS.Length.ToString() + "\t" + tmpS.A.ToString()
                            + "\t9999.00000000\t" + tmpE2.Radius + "\t21\n"
                            + tmpS.StartPt.StartPt.Y.ToString() + "\t" + tmpS.StartPt.StartPt.X.ToString()
                                 + "\t" + tmpS.MinPt.Y.ToString() + "\t" + tmpS.MinPt.X.ToString()
                                   + "\t" + tmpS.EndPt.StartPt.Y.ToString() + "\t" + tmpS.EndPt.StartPt.X.ToString() + "\t" + tmpE2.CenterPt.Y.ToString()
                                       + "\t" + tmpE2.CenterPt.X.ToString() + "\n" + (tmpS.StartPt.StartDis + startStation) + "\t" + (tmpS.EndPt.StartDis + startStation) + "\t"
                                          + LordevelJM.ToAzimuth(tmpS.StartPt.StartDir).ToString() + "\t" + LordevelJM.ToAzimuth(tmpS.EndPt.StartDir).ToString());
                    }
                    else
                    {
                        // This branch covers spirals at either end of the list, or with neighbours
                        // other than the three patterns above. Here the radii come from the spiral
                        // itself.
                        var tmpS = tmpExportDatas[i] as JMSprialExportData;
                        double R1 = tmpS.StartR;
                        double R2 = tmpS.EndR;
                        // A tangent end gives the code of its side, as above: 21 at the start, 22 at the end.
                        string code = "23";
                        // If both ends are infinite, the later R2 check leaves the code at 22. For
                        // example, StartR ∞ with EndR 500 gives R1 = 9999 and code 21.
                        if (double.IsInfinity(R1))
                        {
                            R1 = 9999;
                            code = "21";
                        }
                        if (double.IsInfinity(R2))
                        {
                            R2 = 9999;
                            code = "22";
                        }
                        // The centre stays at zero unless the next element is an arc, in which
                        // case that arc's centre is written.
                        Bentley.GeometryNET.DPoint3d dCenter = Bentley.GeometryNET.DPoint3d.Zero;
                        if (i < tmpExportDatas.Count && i + 1 < tmpExportDatas.Count && tmpExportDatas[i + 1].type == LordevelJM.LordevelType.Arc)
                        {
                            dCenter = (tmpExportDatas[i + 1] as JMArcExportData).CenterPt;
                        }
                        sw.WriteLine("\t" + sign + "\t" + "0.000000" + "\t-" + tmpS.Length.ToString() + "\t" + tmpS.A.ToString()
                            + "\t" + R1 + "\t" + R2 + "\t" + code + "\n"
                            + tmpS.StartPt.StartPt.Y.ToString() + "\t" + tmpS.StartPt.StartPt.X.ToString()
                                 + "\t" + tmpS.MinPt.Y.ToString() + "\t" + tmpS.MinPt.X.ToString()
                                   + "\t" + tmpS.EndPt.StartPt.Y.ToString() + "\t" + tmpS.EndPt.StartPt.X.ToString() + "\t" + dCenter.Y.ToString()
                                       + "\t" + dCenter.X.ToString() + "\n" + (tmpS.StartPt.StartDis + startStation) + "\t" + (tmpS.EndPt.StartDis + startStation) + "\t"
                                          + LordevelJM.ToAzimuth(tmpS.StartPt.StartDir).ToString() + "\t" + LordevelJM.ToAzimuth(tmpS.EndPt.StartDir).ToString());
                    }
                }
            }
            // This fixed row after the last element closes the list.
            sw.WriteLine("\t0\t0.00000000\t0.000000000000\t0.00000000\t0.00000000\t         0");
            sw.Close();
            return true;
        }

        /// <summary>
        /// 导出进思路文件
        /// </summary>
        /// <param name="road"></param>
        /// <param name="filepath"></param>
        /// <param name="append"></param>
        /// <returns></returns>
        private static bool ExportJinSiLuAlignmentToFile(LinearEntity2dInPlan road,
            string filepath, bool append = true)
        {
            // The append flag decides whether this block is added to an existing file or replaces
            // it, so several alignments can share one file. Each block is enclosed by the **PLAN**
            // and **PLAN END** markers.
            StreamWriter sw = new StreamWriter(filepath, append);
            string str = "";
            str = "**PLAN**";
            sw.WriteLine(str);//**PLAN**
            List<string> result = new List<string>();
            double startstation = 0;
            if (road.StationingEntity != null)
            {
                startstation = road.StationingEntity.StartStation;
            }
            result.Clear();
            // Without geometry, only the header and footer lines are written and true is still
            // returned.
            if (road.Geometry != null) //判断是否决定了几何（是否激活道路）
            {
                GetBrfData(road, startstation, ref result);
                // The row count is written before the rows themselves, so a reader knows how many
                // lines follow.
                sw.WriteLine(result.Count);
                foreach (var item in result)
                {
                    sw.WriteLine(item);
                }
                System.Windows.Forms.MessageBox.Show("保存成功");
            }
            sw.WriteLine(@"**PLAN END**");

            sw.Close();


            return true;
        }
        /// <summary>
        /// Adds one tab-separated row per element. Each row holds the start X and Y (X first,
        /// unlike the other formats), the start azimuth, the start radius, the end X and Y, the end
        /// direction, the end radius, the length, and one extra value. After those come the station
        /// text with an optional −2 suffix, the side and a type code: 1 for a line, 2 for an arc, 3
        /// for a spiral.
        /// </summary>
        private static bool GetBrfData(LinearEntity2dInPlan road, double startstation, ref List<string> result)
        {
            var TmpLordevel = new LordevelJM(road);
            List<JMExportData> tmpExportDatas = TmpLordevel.Export();
            int tmpAddIndex = 0;
            foreach (var item in tmpExportDatas)
            {
                var StartAzi = item.StartPt.StartDir;
                // Only the start direction is shifted into the range 0 to 2π; the end direction is
                // written raw. For example, −0.5 becomes 5.783185.
                if (StartAzi < 0)
                {
                    StartAzi += Math.PI * 2;
                }
                //格式
                //x, y，起点切线方位角=， 起点曲率半径=0(为直线)或按起点设计情况(为曲线)，
                // X1,Y1，终点切线方位角=，终点曲率半径= 0(为直线)或按终点设计情况(为曲线)，长，
                //里程标=
                string sign = "";
                // The side field stays empty for direction None; otherwise it is −1 for Left and 1
                // for Right.
                if (item.dir != LordevelJM.lordevelDir.None)
                {
                    sign = item.dir == LordevelJM.lordevelDir.Left ? "-1" : "1";
                }
                // The check runs only for the first element whose DLindex is higher than any seen
                // so far, starting from 0; for example, the sequence 0, 0, 1, 1, 2 triggers it at
                // the third and fifth elements. When GetDisFromStation returns more than one
                // distance for that station, −2 is appended to the station text.
                var ABCDinex = item.StartPt.DLindex;
                string ABCDStr = ""; ;
                if (ABCDinex > tmpAddIndex)
                {
                    tmpAddIndex = ABCDinex;
                    var tmpp = JinSiLuData.BrfTxtData.GetDisFromStation(road, item.StartPt.Station);
                    if (tmpp.Count > 1)
                    {
                        ABCDStr = "-2";
                    }
                }
                if (item.type == LordevelJM.LordevelType.Line)
                {
                    //   777292.6345    -1701.2605   6.241340   0.0000  777320.0000    0.2186    0.009467    0.7284    27.7356    0.0000 K108+100.00      -1   1

                    result.Add(item.StartPt.StartPt.X.ToString("F6") + "\t" + item.StartPt.StartPt.Y.ToString("F6") + "\t" +
                        StartAzi.ToString("F6") + "\t" + "0.0000" + "\t" + item.EndPt.StartPt.X.ToString("F6") + "\t"
                            + item.EndPt.StartPt.Y.ToString("F6") + "\t" + item.EndPt.StartDir.ToString("F6") +
                                "\t" + "0.0000" + "\t" + item.Length.ToString("F6") + "\t" + "0.0000" + "\t" + item.StartPt.Station + ABCDStr + "\t" + sign + "\t" + "1");
                }
                else if (item.type == LordevelJM.LordevelType.Arc)
                {
                    var TmpItem = item as JMArcExportData;

                    //     770268.4035    -1705.8269   6.241340   1000.00  776446.4575    -420.5307   -1.273860   1000.00   5.7511  1000.00 K109+264.54      -1   2
                    result.Add(item.StartPt.StartPt.X.ToString("F6") + "\t" + item.StartPt.StartPt.Y.ToString("F6") + "\t" +
                        StartAzi.ToString("F6") + "\t" + TmpItem.Radius.ToString("F6") + "\t" + item.EndPt.StartPt.X.ToString("F6") + "\t"
                            + item.EndPt.StartPt.Y.ToString("F6") + "\t" + item.EndPt.StartDir.ToString("F6") +
                                "\t" + TmpItem.Radius.ToString("F6") + "\t" + item.Length.ToString("F6") + "\t" +
                                    TmpItem.Radius.ToString("F6") + "\t"  + item.StartPt.Station + ABCDStr + "\t"
                            + sign + "\t" + "2");
                }
                else if (item.type == LordevelJM.LordevelType.Sprial)
                {
                    var Rspiral = item as JMSprialExportData;
                    // Infinite spiral radii are written as 0, matching the 0 used for lines, and
                    // finite radii keep their sign. The spiral's A goes in the extra value.
                    double startr = double.IsPositiveInfinity(Rspiral.StartR) ? 0.0000 : Rspiral.StartR;
                    double endr = double.IsPositiveInfinity(Rspiral.EndR) ? 0.0000 : Rspiral.EndR;
                    result.Add(item.StartPt.StartPt.X.ToString("F6") + "\t" + item.StartPt.StartPt.Y.ToString("F6") + "\t" +
                        StartAzi.ToString("F6") + "\t" + startr.ToString("F6") + "\t" + item.EndPt.StartPt.X.ToString("F6") + "\t"
                            + item.EndPt.StartPt.Y.ToString("F6") + "\t" + item.EndPt.StartDir.ToString("F6") +
                                "\t" + endr.ToString("F6") + "\t" + item.Length.ToString("F6") + "\t" +
                                    Rspiral.A.ToString("F6") + "\t" + item.StartPt.Station + ABCDStr + "\t" + sign + "\t" + "3");
                }
            }
            return true;
        }
    }
}
