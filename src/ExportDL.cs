/*
 * Turns the chainage breaks of a plan alignment into export files for several road design
 * programs. The public entry picks a writer by target type. Each writer reads the break pairs
 * (station before and after each break) from a new LordevelDl and lays them out its own way: plain
 * text with a header for BM and HintCAD, a marked block for JinSiLu, an Excel sheet for DICAD, and
 * a SaveResult list for EICAD.
 */
using Bentley.CifNET.Geometry;
using Bentley.CifNET.GeometryModel;
using Bentley.DgnPlatformNET.Elements;
using LORDEVEL.PublicData;
using LORDEVEL.SDK.Tools.OpenXML;
using LORDEVEL.PublicFunc.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;


using Bentley.GeometryNET;

using Bentley.CifNET.GeometryModel.Tool;
using LORDEVEL.SDK.Tools;
using System.Windows.Forms;

namespace LORDEVEL.PublicFunc

{
    /// <summary>
    /// Writes a road alignment's chainage break list in the file layout of the chosen road design
    /// program. Each exporter builds its own LordevelDl from the alignment, so every call reads the
    /// breaks afresh.
    /// </summary>
    public class ExportDL
    {
        /// <summary>
        /// Shared across calls: the EICAD writer clears it and refills it with one formatted line
        /// per break before handing it to SaveResult.
        /// </summary>
        private static List<string> result = new List<string>();

        #region 导出断链信息
        /// <summary>
        /// 导出断链信息到文件
        /// </summary>
        /// <param name="filepath">文件路径</param>
        /// <param name="planEntity">线路</param>
        /// <param name="Type">导出文件类型</param>
        /// <param name="append">是否追加文件</param>
        /// <returns></returns>
        public static bool ExportDLToFile(string filepath, LinearEntity2dInPlan planEntity, LORDEVELRoadEnum1 Type, bool append = false)
        {
            // Only the BM, HintCAD and JinSiLu writers receive append, so DICAD and EICAD ignore
            // it. A type outside these five returns false with nothing written.
            switch (Type)
            {
                case LORDEVELRoadEnum1.BM:
                    return ExportBMDLToFile(planEntity, filepath, append);
                case LORDEVELRoadEnum1.DICAD:
                    return ExportDIDLToFile(planEntity, filepath);
                case LORDEVELRoadEnum1.EICAD:
                    return ExportEIDLToFile(planEntity, filepath);
                case LORDEVELRoadEnum1.HintCAD:
                    return ExportHintDLToFile(planEntity, filepath, append);
                case LORDEVELRoadEnum1.JinSiLu:
                    return ExportJinSiLuDLToFile(planEntity, filepath, append);
                default:
                    return false;
            }
        }

        /// <summary>
        /// 导出BM断链文件
        /// </summary>
        /// <param name="road"></param>
        /// <param name="filepath"></param>
        /// <param name="append"></param>
        /// <returns></returns>
        static bool ExportBMDLToFile(LinearEntity2dInPlan road, string filepath, bool append)
        {

            LinearEntity2dInPlan roadplan = road;

            LordevelDl dl = new LordevelDl(road);
            List<LordevelDl.LordevelDlData> datas = dl.GetEquation();

            // A null break list stops the export with a message box and no file. An empty list
            // still writes a file holding only the header, the zero start line and the end
            // station.
            if (datas == null)
            {
                System.Windows.Forms.MessageBox.Show("当前路线断链为空");
                return false;
            }
            StreamWriter writer = new StreamWriter(filepath, append);
            string str = "";
            str = ";;来向桩号      去向桩号";
            writer.WriteLine(str);
            // The first entry is the alignment start, written as 0 after twelve spaces, so the
            // file reads start, each break, then end.
            writer.WriteLine("            " + 0.ToString());
            double Start;
            int Startindex;
            foreach (LordevelDl.LordevelDlData data in datas)
            {
                // Each break is written as its before and after stations, nine spaces apart, in
                // default number format. For example, 1250.5 and 1260 give "1250.5         1260".
                str = data.BeforeStation.ToString() + "         " + data.NextStation.ToString();
                writer.WriteLine(str);
            }
            // The value that GetStationFromDis returns in Start for the full base-geometry length
            // is written as the closing line.
            DLUtil.GetStationFromDis(road, out Start, out Startindex, roadplan.BaseGeometry.Length);
            writer.WriteLine(Start.ToString());

            writer.Close();
            return true;
        }

        /// <summary>
        /// 导出DICAD断链文件
        /// </summary>
        /// <param name="road"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        static bool ExportDIDLToFile(LinearEntity2dInPlan road,string filepath)
        {

            LordevelDl dl = new LordevelDl(road);
            // A null break list becomes an empty table, so it reaches the else branch and returns
            // false without a message.
            DataTable dataTable= TxtToDatatble(dl.GetEquation());

            if(dataTable.Rows.Count > 0)
            {
                OpenExcelTools.SaveToExcel(filepath, "", dataTable, false);
                System.Windows.Forms.MessageBox.Show("保存成功");
            }
            else
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Puts each break into a row of a two-column table, with the before station in column 0
        /// and the after station in column 1. The columns keep the DataTable default names.
        /// </summary>
        static DataTable TxtToDatatble(List<LordevelDl.LordevelDlData> datas)
        {
            DataTable dataTable = new DataTable();
            if (datas == null)
            {
                return dataTable;
            }
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            for (int i = 0; i < datas.Count; i++)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow[0] = datas[i].BeforeStation;
                dataRow[1] = datas[i].NextStation;
                dataTable.Rows.Add(dataRow);
            }
                return dataTable;
        }

        /// <summary>
        /// 导出EICAD断链文件
        /// </summary>
        /// <param name="road"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        static bool ExportEIDLToFile(LinearEntity2dInPlan road, string filepath)
        {

            LordevelDl dl = new LordevelDl(road);
            List<LordevelDl.LordevelDlData> datas = dl.GetEquation();
            // Clearing first keeps lines from an earlier EICAD export out of this file.
            result.Clear();
            for (int i = 0; i < datas.Count; i++)
            {
                // F5 fixes five decimals, so 1250.5 and 1260 become "1250.50000  1260.00000", two
                // spaces apart.
                result.Add(datas[i].BeforeStation.ToString("F5") + "  " + datas[i].NextStation.ToString("F5"));
            }

            SaveResult saveResult = new SaveResult(result, SaveResult.FileType.DL, filepath);
            if (!saveResult.SaveFunction()) return false;

            // The count is checked only after SaveFunction has run. An alignment with no breaks
            // therefore still goes through the save, then reports that there is no break data and
            // returns false.
            if (result.Count != 0 )
            {
                System.Windows.Forms.MessageBox.Show("保存成功");
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("线路无断链数据");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the same header and break lines as the BM layout, but without the zero start line
        /// and the end station. An empty break list returns false before the file is opened.
        /// </summary>
        static bool ExportHintDLToFile(LinearEntity2dInPlan road,string filepath,bool append = false)
        {
            LordevelDl dl = new LordevelDl(road);
            List<LordevelDl.LordevelDlData> datas = dl.GetEquation();
            if (datas.Count == 0)
            {
                return false;
            }
            StreamWriter writer = new StreamWriter(filepath, append);
            string str = "";
            str = ";;来向桩号      去向桩号";
            writer.WriteLine(str);
            foreach (LordevelDl.LordevelDlData data in datas)
            {
                str = data.BeforeStation.ToString() + "         " + data.NextStation.ToString();
                writer.WriteLine(str);
            }
            writer.Close();
            return true;
        }

        /// <summary>
        /// JinSiLu's own append default is true, but the dispatcher always passes its caller's
        /// value.
        /// </summary>
        static bool ExportJinSiLuDLToFile(LinearEntity2dInPlan road, string filepath, bool appdend = true)
        {
            LordevelDl dl = new LordevelDl(road);
            List<LordevelDl.LordevelDlData> datas = dl.GetEquation();
            if (datas.Count == 0)
            {
                return false;
            }
            StreamWriter writer = new StreamWriter(filepath, appdend);
            string str = "";
            str = "**Chainscission**";
            writer.WriteLine(str);
            // The block opens with a marker line and the number of breaks, followed by
            // tab-separated pairs and an end marker. Two breaks, for example, give five lines.
            writer.WriteLine(datas.Count);
            foreach (LordevelDl.LordevelDlData data in datas)
            {
                str = data.BeforeStation.ToString() + "\t" + data.NextStation.ToString();
                writer.WriteLine(str);
            }
            writer.WriteLine("**Chainscission END**");
            writer.Close();
            return true;

        }
        #endregion

    }
}
