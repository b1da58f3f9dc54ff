/*
 * Exports the active vertical profile of a plan alignment in one of several formats, chosen by
 * ExportZDMToFile from the road-type enum. Every exporter takes the slope-change points from
 * ProfileUtil.GetSolpeChangePts and turns each point's X distance into a station value and an
 * equation index with DLUtil.GetStationFromDis. It then writes the point's Y and Z beside that
 * station. The BM, Hint and JinSiLu paths write text directly with a StreamWriter. The DI path
 * builds comma-separated lines, converts them to a three-column DataTable and saves an Excel
 * workbook, while the EI path fills the static result list and hands it to SaveResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using LORDEVEL.PublicData;
using System.IO;
using LORDEVEL.PublicFunc.Util;
using Bentley.CifNET.LinearGeometry;
using System.Windows.Forms;

namespace LORDEVEL.PublicFunc
{
    public class ExportZDM
    {
        private const double PI = 3.1415926535;

        /// <summary>
        /// 导出纵断面到Txt文件
        /// </summary>
        public static bool ExportZDMToFile(string filepath, LinearEntity2dInPlan planEntity,
            LORDEVELRoadEnum1 Type, bool append = false)
        {
            // The append flag is passed on only to the JinSiLu exporter. Any enum value without a
            // case returns false and touches no file.
            switch (Type)
            {
                case LORDEVELRoadEnum1.BM:
                    return ExportBMZDMToFile(filepath, planEntity);
                case LORDEVELRoadEnum1.DICAD:
                    return ExportDIZDMToFile(planEntity, filepath);
                case LORDEVELRoadEnum1.EICAD:
                    return ExportEIZDMToFile(planEntity, filepath);
                case LORDEVELRoadEnum1.HintCAD:
                    return ExportHintZDMToFile(filepath, planEntity);
                case LORDEVELRoadEnum1.JinSiLu:
                    return ExportJinSiLuZDMToFile(filepath, planEntity, append);
                default:
                    return false;
            }
        }

        private static bool ExportBMZDMToFile(string filepath, LinearEntity2dInPlan planEntity)
        {
            // A missing plan entity and a missing active profile both end here with false, before
            // any file is created.
            var profile = planEntity?.ActiveProfileEntity;
            if (profile == null)
            {
                return false;
            }

            // The profile entity is cast to LinearEntity2d to reach its base geometry, the
            // ProfileElement whose slope-change points are exported.
            ProfileElement el = (profile as Bentley.CifNET.GeometryModel.LinearEntity2d).BaseGeometry as ProfileElement;
            // 写文件
            StreamWriter sw = new StreamWriter(filepath, false);
            string str = "";
            // 先赋标识
            str = ";桩号   高程   半径";

            sw.WriteLine(str);
            var pts = ProfileUtil.GetSolpeChangePts(el);
            foreach (var item in pts)
            {
                str = "";
                // 赋桩号 桩号转换为千米开头格式
                double dis = 0;
                int index = 0;
                DLUtil.GetStationFromDis(planEntity, out dis, out index, item.X);
                // The index counts the start equation at distance 0, so the stretch letter is index - 1.
                var dislick = Tostring(index - 1);
                var fuhaos = "";
                if (dis < 0) fuhaos = "-";
                // The sign goes before the stretch letters and the magnitude after them. For
                // example, dis -12.5 at index 2 gives Tostring(1) = "A" and the station
                // "-A12.500000". At index 1 the prefix is empty.
                str = fuhaos + dislick + Math.Abs(dis).ToString("f6") + " " + item.Y.ToString("f6") + " " + item.Z.ToString("f6");
                // 赋坐标
                sw.WriteLine(str);
            }
            // Closing the writer flushes the buffered lines to the file.
            sw.Close();
            return true;
        }

        /// <summary>
        /// Converts a positive number to spreadsheet-column style letters. Each pass takes the
        /// lowest letter from (dividend - 1) % 26, prepends it, and divides the rest by 26. Trace
        /// 28: modulo 1 gives "B" and dividend becomes 27/26 = 1; then modulo 0 gives "A", so the
        /// result is "AB". 26 gives "Z" and 27 gives "AA". Zero or a negative number skips the loop
        /// and returns an empty string.
        /// </summary>
        internal static string Tostring(int colIndex)
        {

            string colString = string.Empty;
            int dividend = colIndex;
            //倒叙依次获取单个字母。再拼接
            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                colString = Convert.ToChar(65 + modulo).ToString() + colString;
                dividend = (dividend - modulo) / 26;
            }
            return colString;
        }

        private static List<double> DLstation = new List<double>();

        /// <summary>
        /// Builds one comma-separated line per slope-change point for the DI export: station with
        /// three decimals, then Y and Z. From index 3 on, index - 1 is appended in parentheses, so
        /// index 3 gives "1250.000(2)". Indices 1 and 2 leave the station bare. Lines are appended
        /// to the caller's list, which is not cleared here.
        /// </summary>
        private static bool GetDISQXData(ProfileElement el, LinearEntity2dInPlan road, ref List<string> result)
        {
            var pts = ProfileUtil.GetSolpeChangePts(el);
            foreach (var item in pts)
            {
                string str = "";
                // 赋桩号 桩号转换为千米开头格式
                double dis = 0;
                int index = 0;
                DLUtil.GetStationFromDis(road, out dis, out index, item.X);
                str += dis.ToString("F3");
                if (index > 2)
                {
                    str += $"({index - 1})";
                }
                str += ",";
                str += item.Y.ToString("F3");
                str += ",";
                str += item.Z.ToString("F3");
                // 赋坐标
                result.Add(str);
            }

            return true;
        }

        private static List<string> result = new List<string>();

        /// <summary>
        /// Message boxes report both a missing profile and a successful save. An empty line list
        /// writes no file but still returns true.
        /// </summary>
        private static bool ExportDIZDMToFile(LinearEntity2dInPlan road, string filepath)
        {
            List<double> stationList = new List<double>();
            List<string> dataLines = new List<string>();
            double start = 0;
            if (road.StationingEntity != null)
                start = road.StationingEntity.StartStation;
            double count = 0;
            if (road.StationingEntity != null)
                for (int i = 0; i < road.StationingEntity.StationEquationCount; i++)
                {
                    stationList.Add(road.StationingEntity.GetStationEquation(i).AbsoluteStation + count + start);
                    stationList.Add(road.StationingEntity.GetStationEquation(i).EquivalentStation);
                    count = count + road.StationingEntity.GetStationEquation(i).EquivalentStation -
                            (road.StationingEntity.GetStationEquation(i).AbsoluteStation + start);
                }
            dataLines.Clear();
            if (road.ActiveProfileGeometry != null)
            {
                LORDEVEL.PublicFunc.ExportZDM.GetDISQXData(road.ActiveProfileGeometry, road, ref dataLines);
                if (dataLines.Count != 0)
                {
                    // TxtToDatatble returns an empty table when only one line was built.
                    System.Data.DataTable dataTable = TxtToDatatble(dataLines);
                    LORDEVEL.SDK.Tools.OpenXML.OpenExcelTools.SaveToExcel(filepath, "", dataTable, false);
                    MessageBox.Show("保存成功");
                }
            }
            else
            {
                MessageBox.Show("未激活纵断面");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Splits each line on commas into at most three unnamed string columns. Fields past the
        /// third are dropped, and missing ones stay unset. Fewer than two lines yield a table with
        /// no columns at all.
        /// </summary>
        private static System.Data.DataTable TxtToDatatble(List<string> result)
        {
            if (result.Count < 2) return new System.Data.DataTable();
            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add();
            dt.Columns.Add();
            dt.Columns.Add();
            for (int i = 0; i < result.Count; i++)
            {
                System.Data.DataRow row = dt.NewRow();
                string[] st = result[i].Split(',');
                for (int j = 0; j < st.Length && j < 3; j++)
                {
                    row[j] = st[j];
                }
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Uses the same walk as GetDISQXData, but with five decimals and three spaces between
        /// fields. From index 3 on, the equation suffix is written as "_" plus index - 1, e.g.
        /// "1250.00000_2".
        /// </summary>
        private static bool GetEISQXData(ProfileElement el, LinearEntity2dInPlan road, ref List<string> result)
        {
            var pts = ProfileUtil.GetSolpeChangePts(el);
            foreach (var item in pts)
            {
                string str = "";
                // 赋桩号 桩号转换为千米开头格式
                double dis = 0;
                int index = 0;
                DLUtil.GetStationFromDis(road, out dis, out index, item.X);
                str += dis.ToString("F5");
                if (index > 2)
                {
                    str += "_" + (index - 1);
                }
                str += "   ";
                str += item.Y.ToString("F5");
                str += "   ";
                str += item.Z.ToString("F5");
                // 赋坐标
                result.Add(str);
            }
            return true;
        }

        private static bool ExportEIZDMToFile(LinearEntity2dInPlan road, string filepath)
        {
            double start = 0;
            if (road.StationingEntity != null)
                start = road.StationingEntity.StartStation;
            double count = 0;
            if (road.StationingEntity != null)
                for (int i = 0; i < road.StationingEntity.StationEquationCount; i++)
                {
                    DLstation.Add(road.StationingEntity.GetStationEquation(i).AbsoluteStation
                        + count + start);
                    DLstation.Add(road.StationingEntity.GetStationEquation(i).EquivalentStation);
                    count = count + road.StationingEntity.GetStationEquation(i).EquivalentStation -
                            (road.StationingEntity.GetStationEquation(i).AbsoluteStation + start);
                }
            // result is a static field that lives across calls, so it is emptied here before
            // GetEISQXData appends to it.
            result.Clear();
            if (road.ActiveProfileGeometry != null)
            {
                LORDEVEL.PublicFunc.ExportZDM.GetEISQXData(road.ActiveProfileGeometry, road, ref result);
                if (result.Count != 0)
                {
                    SaveResult saveResult = new SaveResult(result, SaveResult.FileType.SQX, filepath);
                    // A failed save returns false with no message. An empty point list skips
                    // saving but still returns true.
                    if (!saveResult.SaveFunction()) return false;
                    MessageBox.Show("保存成功");
                }
            }
            else
            {
                MessageBox.Show("未激活纵断面");
                return false;
            }

            return true;
        }

        private static bool ExportHintZDMToFile(string filepath, LinearEntity2dInPlan planEntity)
        {
            var profile = planEntity?.ActiveProfileEntity;
            if (profile == null)
            {
                return false;
            }

            ProfileElement el = (profile as Bentley.CifNET.GeometryModel.LinearEntity2d).BaseGeometry as ProfileElement;
            // 写文件
            StreamWriter sw = new StreamWriter(filepath, false);
            string str = "";

            // 先赋标识
            str = "HINTCAD5.83_ZDM_SHUJU";
            sw.WriteLine(str);
            var pts = ProfileUtil.GetSolpeChangePts(el);
            // The point count is written before the points, padded with five spaces. It comes from
            // the same list the loop walks, so it matches the number of data lines.
            sw.WriteLine("     " + pts.Count.ToString());
            // 再赋具体数值
            foreach (var item in pts)
            {
                str = "";
                // 赋桩号 桩号转换为千米开头格式
                double dis = 0;
                int index = 0;
                DLUtil.GetStationFromDis(planEntity, out dis, out index, item.X);
                // The index counts the start equation at distance 0, so the stretch letter is index - 1.
                string dislick = Tostring(index - 1);
                string fuhaos = "";
                if (dis < 0) fuhaos = "-";
                // Fields are tab-separated with six decimals, and every line ends with the same
                // fixed trailing fields whatever the point.
                str = fuhaos + dislick + Math.Abs(dis).ToString("f6") + "\t" + item.Y.ToString("f6") + "\t" + item.Z.ToString("f6")
                    + "\t     A0.000\t0.00000000";
                // 赋坐标
                sw.WriteLine(str);
            }
            sw.Close();
            return true;
        }

        private static bool ExportJinSiLuZDMToFile(string filepath, LinearEntity2dInPlan planEntity, bool append = true)
        {
            var profile = planEntity?.ActiveProfileEntity;
            if (profile == null)
            {
                return false;
            }
            ProfileElement el = (profile as Bentley.CifNET.GeometryModel.LinearEntity2d).BaseGeometry as ProfileElement;
            // 写文件
            StreamWriter sw = new StreamWriter(filepath, append);
            string str = "";

            // 先赋标识
            str = "**VERT**";

            sw.WriteLine(str);
            var pts = ProfileUtil.GetSolpeChangePts(el);
            sw.WriteLine(pts.Count.ToString());
            // 再赋具体数值
            int rowNumber = 1;
            int lastIndex = 0;
            foreach (var item in pts)
            {
                str = "";
                string suffix = "";
                double dis;
                int index;
                DLUtil.GetStationFromDis(planEntity, out dis, out index, item.X);
                if (index > lastIndex)
                {
                    lastIndex = index;
                    // Only the first point in each new chainage segment is checked, since lastIndex
                    // only ever grows. A chainage value that maps to more than one distance along
                    // the route gets the "-2" suffix, so the repeated chainage can be told apart
                    // from its earlier occurrence.
                    var count = JinSiLuData.BrfTxtData.GetDisFromStation(planEntity, dis).Count;
                    if (count > 1)
                    {
                        suffix = "-2";
                    }
                }
                string dislick = rowNumber.ToString();
                string fuhaos = "";
                if (dis < 0) fuhaos = "-";
                // The optional suffix sits right after the station digits. For example, the third
                // row in a repeated chainage reads "3", a tab, then "1250.000000-2" before the Y
                // and Z fields.
                str = dislick + "\t" + fuhaos + Math.Abs(dis).ToString("f6") + suffix + "\t" + item.Y.ToString("f6") + "\t" + item.Z.ToString("f6");
                // 赋坐标
                sw.WriteLine(str);
                rowNumber++;
            }
            sw.WriteLine("**VERT END**");
            sw.Close();
            return true;
        }


    }
}
