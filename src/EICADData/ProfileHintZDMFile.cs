/*
 * Builds a vertical profile for a given road from a list of points, read either from a
 * whitespace-separated text file or from Excel sheets. Each point holds a distance along the road,
 * an elevation and a third value. Both readers turn a station text plus a chain index into a
 * distance with DLUtil.GetDisFromStation, so the road's chain equations decide where each point
 * lands. Both pass the collected points, in reading order, to
 * ProfileUtil.CreateProFromSolpeChangePts. Only IndexOutOfRangeException is caught; other parse
 * errors leave the method.
 */
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Objects;
using System.Text.RegularExpressions;
using Bentley.GeometryNET;
using LORDEVEL.PublicFunc.Util;
using LORDEVEL.SDK.Tools.OpenXML;
using MessageBox = System.Windows.Forms.MessageBox;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORDEVEL.PublicFunc.EICADData
{
    public partial class HintTextData
    {
        /// <summary>
        /// 纵断面原始文件处理类
        /// </summary>
        public class ProfileHintZDMFile : DataTextFile
        {
            public ProfileHintZDMFile(string fileName) : base(fileName)
            {

            }
            /// <summary>
            /// A null road gives null at once. Lines with fewer than three columns are skipped, and
            /// each remaining line adds one point in file order.
            /// </summary>
            public ProfileElement ConvertProfileToORD(LinearEntity2dInPlan road)
            {
                if (road == null)
                {
                    return null;
                }
                List<DPoint3d> planTableItemInfos = new List<DPoint3d>();
                try
                {
                    List<String> lines = DataTextFile.ReadFileLines(m_fileName, false);
                    double sr = 0.0;

                    int index = 0;

                    for (int i = 0; i < lines.Count; i++)
                    {
                        // 1 06+07.2173     504       717.51255
                        string[] lineSep = Regex.Split(lines[i], "\\s+");
                        if (lineSep.Length < 3) continue;
                        string[] value = Regex.Split(lines[i], "\\s+");
                        int min = 0;
                        // A line starting with whitespace has an empty column 0, so this indexing
                        // throws IndexOutOfRangeException. The method then shows the exception and
                        // returns null.
                        char strNum = lineSep[min][0];
                        string fuHao = string.Empty;
                        if (strNum == '-')
                        {
                            fuHao = "-";
                        }
                        // The capital letters of column 0 go to ProfileZDMFile.ToIndex to choose
                        // the chain index. Everything except digits, commas and dots is then
                        // removed to get the number; for example, "B1+234.5" keeps "B" for the
                        // index and "1234.5" for the number. The '-' is removed as well and
                        // restored from fuHao.
                        index = ProfileZDMFile.ToIndex(Regex.Replace(lineSep[min], @"[^A-Z]+", ""));
                        string str = Regex.Replace(lineSep[min], @"[^0-9,.]+", "");
                        string KLen = fuHao + str;
                        sr = DLUtil.GetDisFromStation(road, index, double.Parse(KLen));
                        DPoint3d planTableItemInfo = DPoint3d.Zero;
                        // X is the distance along the road, Y is column 1 and Z is column 2 of the
                        // line.
                        planTableItemInfo.X = sr;
                        planTableItemInfo.Y = double.Parse(value[1]);
                        planTableItemInfo.Z = double.Parse(value[2]);
                        planTableItemInfos.Add(planTableItemInfo);
                    }
                }
                catch (System.IndexOutOfRangeException ex)
                {
                    // A non-numeric column throws FormatException from double.Parse, which is not
                    // caught here.
                    MessageBox.Show(ex.ToString());
                    return null;
                }
                return ProfileUtil.CreateProFromSolpeChangePts(planTableItemInfos);   //将点集作为竖曲线始点

            }
            /// <summary>
            /// Reads every sheet whose name starts with "纵坡竖曲线表". Column 2 is the station, column 3
            /// the elevation, and column 4 the third value, or column 5 when column 4 is empty.
            /// Rows with an empty station cell are skipped.
            /// </summary>
            public ProfileElement ConvertProfileExcelToORD(LinearEntity2dInPlan road)
            {

                List<DPoint3d> planTableItemInfos = new List<DPoint3d>();
                try
                {
                    // chrIndex and index carry over between rows and sheets, so a row's chain
                    // index depends on the station prefixes of the rows before it.
                    char cuantity, chrIndex = 'A';
                    double sr = 0.0;
                    string stationK = "0";
                    double elevation = 0.0, radioCurve = 0.0;
                    int index = 0;
                    if (m_fileName == null)
                    {
                        MessageBox.Show("未选中路线纵断面文件");
                        return null;
                    }
                    List<String> SheetsName = OpenExcelTools.GetWorkSheetNames(m_fileName);
                    int i = 0;
                    foreach (var str in SheetsName)
                    {
                        if (str.StartsWith("纵坡竖曲线表"))
                        {

                            int rStart = 1;
                            int cStart = 5;
                            // The first matching sheet is scanned with width 5 and later ones with
                            // 7. i counts matching sheets only, and only the RowIndex of each
                            // returned cell is used.
                            if (i > 0)
                            {
                                cStart = 7;
                            }
                            //从某行读到某行
                            List<OpenExcelCell> titleList = OpenExcelTools.GetCellsValue(m_fileName, str, rStart, cStart, false);
                            List<uint> nameCelloloum = new List<uint>()
                            {
                                1,
                                2,
                                3,
                                4,
                                5
                            };
                            for (int j = 0; j < titleList.Count; j++)
                            {
                                List<OpenExcelCell> resultCell = new List<OpenExcelCell>();
                                foreach (var k in nameCelloloum)
                                {
                                    OpenExcelCell realycell = new OpenExcelCell(titleList[j].RowIndex, k, "");
                                    resultCell.Add(realycell);
                                }
                                OpenExcelTools.GetCellsValue(m_fileName, str, ref resultCell);
                                var newcell = resultCell;
                                //匹配K
                                if (newcell[1].CellValue != String.Empty)
                                {
                                    string kStr = newcell[1].CellValue.Trim();
                                    string[] tempK = kStr.Split('+');
                                    // The first character sets the chain index: 'A' resets it to
                                    // 1, and any other letter except 'K' that differs from the
                                    // previous prefix increments it. For example, rows starting K,
                                    // A, A, B, K get indexes 0, 1, 1, 2, 2.
                                    cuantity = tempK[0][0];
                                    if (cuantity == 'A')
                                    {
                                        index = 1;
                                        chrIndex = cuantity;
                                    }
                                    if (cuantity != chrIndex && cuantity != 'K')
                                    {
                                        index++;
                                        chrIndex = cuantity;
                                    }


                                    // Text without '+' is treated as negative: it is split on '-',
                                    // and pieces 1 and 2 are joined after a '-', so "K-1-200"
                                    // gives "-1200". With only two pieces, piece 1 alone is used.
                                    if (tempK.Count() < 2)
                                    {
                                        string[] parts = kStr.Split('-');
                                        if (parts.Count() < 3)
                                        {
                                            stationK = "-" + parts[1];
                                        }
                                        else
                                        {
                                            stationK = "-" + parts[1] + parts[2];
                                        }
                                    }
                                    else
                                    {
                                        // With '+', the prefix is dropped: one character while
                                        // index is 0, and two characters once a chain index is
                                        // set. For example, "K1+200" gives "1200" at index 0, and
                                        // "AK1+200" gives "1200" at index 1.
                                        if (index == 0)
                                        {
                                            stationK = tempK[0].Substring(1) + tempK[1];
                                        }
                                        else
                                        {
                                            stationK = tempK[0].Substring(2) + tempK[1];
                                        }
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                                // An empty elevation cell gives 0.
                                if (!string.IsNullOrEmpty(newcell[2].CellValue))
                                {
                                    elevation = Double.Parse(newcell[2].CellValue.Trim());
                                }
                                else
                                {
                                    elevation = 0.0;
                                }

                                // The third value is reset for each row, so a row with both curve
                                // columns empty gets 0.
                                radioCurve = 0.0;
                                if (!String.IsNullOrEmpty(newcell[3].CellValue))
                                {
                                    radioCurve = double.Parse(newcell[3].CellValue.Trim());
                                }
                                else if (!String.IsNullOrEmpty(newcell[4].CellValue))
                                {
                                    radioCurve = double.Parse(newcell[4].CellValue.Trim());
                                }
                                DPoint3d planTableItemInfo = DPoint3d.Zero;
                                // A station text that is not a number throws FormatException here,
                                // which this method does not catch.
                                sr = DLUtil.GetDisFromStation(road, index, double.Parse(stationK));
                                planTableItemInfo.X = sr;
                                planTableItemInfo.Y = elevation;
                                planTableItemInfo.Z = radioCurve;
                                planTableItemInfos.Add(planTableItemInfo);
                            }
                            i++;
                        }

                    }
                }
                catch (System.IndexOutOfRangeException)
                {
                    // Only index errors reach this message, and the points read so far are
                    // dropped.
                    MessageBox.Show("文件格式错误");
                    return null;
                }
                return ProfileUtil.CreateProFromSolpeChangePts(planTableItemInfos);   //将点集作为竖曲线始点
            }

        }

    }
}
