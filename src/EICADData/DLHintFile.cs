/*
 * Reads chain-break equations, each a station before and a station after a break, from an
 * INI-style section of a text file or from Excel sheets. Each equation is added to a LordevelDl
 * helper bound to the road and object space, and all of them are applied in one SetEquation call
 * after reading. Only the text reader then calls PersistChanges on the road.
 */
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Objects;
using Bentley.GeometryNET;
using LORDEVEL.PublicFunc.Util;
using LORDEVEL.SDK.Tools.OpenXML;
using MessageBox = System.Windows.Forms.MessageBox;
using System;
using System.Collections.Generic;

namespace LORDEVEL.PublicFunc.EICADData
{
    public partial class HintTextData
    {
        /// <summary>
        /// 断链文件处理
        /// </summary>
        public class DLHintFile : DataTextFile
        {
            /// <summary>
            /// 断链偏移
            /// </summary>
            public List<Double> DisAlongs
            {
                get { return mDisAlongs; }
            }
            /// <summary>
            /// 断链桩号
            /// </summary>
            public List<Double> DLStns
            {
                get { return mDLStns; }
            }
            /// <summary>
            /// Both lists are emptied at the start of each read method.
            /// </summary>
            private List<Double> mDisAlongs = new List<double>();
            private List<Double> mDLStns = new List<double>();
            public DLHintFile(string fileName) : base(fileName)
            {

            }

            /// <summary>
            /// 从文本文件中读取断链信息，生成并写入到Road中
            /// </summary>
            /// <param name="objectSpace"></param>
            /// <param name="road"></param>
            public void ReadDLFile(IObjectSpace objectSpace, LinearEntity2dInPlan road)
            {
                // A null road returns before the lists are cleared, so earlier contents remain.
                if (road == null)
                {
                    return;
                }
                mDisAlongs.Clear();
                mDLStns.Clear();
                LordevelDl dlUtil = new LordevelDl(road, objectSpace);
                List<string> lines = ReadFileLines(m_fileName, false);

                // Entries come from the "断链" section of the same file read as INI data. Each value
                // must hold two numbers separated by '='; for example "1200.5=1250" becomes an
                // equation from 1200.5 to 1250. A value without '=' or with non-numeric text
                // throws out of the method.
                IniUtil iniUtil = new IniUtil(m_fileName);
                var ifLengthism = iniUtil.ReadKeys("断链");
                foreach (var line in ifLengthism.Keys)
                {
                    var ifStatAndDis = ifLengthism[line].Split('=');
                    double beforeStation = Convert.ToDouble(ifStatAndDis[0]);
                    double afterStation = Convert.ToDouble(ifStatAndDis[1]);
                    var dlData = new LordevelDl.LordevelDlData(beforeStation, afterStation, "", "");
                    dlUtil.AddEquation(dlData);
                }
                // The equations are applied only once all of them are added, and the road is then
                // handed to PersistChanges.
                dlUtil.SetEquation(true, false);

                objectSpace.PersistChanges(road);
            }
            /// <summary>
            /// 读取excel文件
            /// </summary>
            /// <param name="objectSpace"></param>
            /// <param name="road"></param>
            public void ReadDLExcelFile(IObjectSpace objectSpace, LinearEntity2dInPlan road)
            {
                // Reads every sheet whose name starts with "断链方程表", taking column 1 of each row as
                // the before station and column 2 as the after station. Empty or non-numeric cells
                // make double.Parse throw out of the method. This method does not call
                // PersistChanges itself.
                mDisAlongs.Clear();
                mDLStns.Clear();
                LordevelDl dlUtil = new LordevelDl(road, objectSpace);
                List<String> SheetsName = OpenExcelTools.GetWorkSheetNames(m_fileName);
                foreach (var str in SheetsName)
                {
                    if (str.StartsWith("断链方程表"))
                    {
                        int r_Start = 1;
                        int _cloumns = 3;
                        //从某行读到某行
                        List<OpenExcelCell> titleList = OpenExcelTools.GetCellsValue(m_fileName, str, r_Start, _cloumns, false);

                        List<uint> nameCelloloum = new List<uint>()
                        {
                            1,2
                        };
                        for (int i = 0; i < titleList.Count; i++)
                        {
                            List<OpenExcelCell> resultCell = new List<OpenExcelCell>();
                            foreach (var j in nameCelloloum)
                            {
                                OpenExcelCell realycell = new OpenExcelCell(titleList[i].RowIndex, j, "");
                                resultCell.Add(realycell);
                            }
                            OpenExcelTools.GetCellsValue(m_fileName, str, ref resultCell);
                            var newcell = resultCell;

                            LordevelDl.LordevelDlData dlData = new LordevelDl.LordevelDlData(double.Parse(newcell[0].CellValue),
                                double.Parse(newcell[1].CellValue), "", "");
                            dlUtil.AddEquation(dlData);
                        }
                    }

                }
                // Equations from every matching sheet are applied together once at the end.
                dlUtil.SetEquation(true, false);
            }

        }

    }
}
