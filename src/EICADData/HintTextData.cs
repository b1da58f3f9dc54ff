/*
 * Builds a horizontal alignment from the intersection-point rows of Excel sheets, and reads a
 * start station from the first sheet. CreatePMX walks every sheet whose name contains "直曲表" and
 * reads nine columns per row. It turns each row that has both coordinates into a
 * LordevelJD.JDImportData, and asks LordevelJD to create the element only after every sheet is
 * read. The per-row values pass through the public fields radius, headLegth, backLegth,
 * backTangent, headTangent and criLegth, so after a call they hold the last row's values.
 * GetStartStation parses a station text of the form K12+345.6 from one fixed cell.
 */
#region using

using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.Objects;
using LORDEVEL.SDK.Tools.OpenXML;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Bentley.GeometryNET;
using LORDEVEL.PublicFunc.Util;
using MessageBox = System.Windows.Forms.MessageBox;


#endregion

namespace LORDEVEL.PublicFunc.EICADData
{
    public partial class HintTextData
    {

        public DPoint3d pt;
        /// <summary>
        /// Working values for the row being read by CreatePMX. Each is set to 0 when its cell is
        /// empty. When a multi-line cell has its first two lines both empty, no branch assigns, and
        /// the previous row's value is kept.
        /// </summary>
        public double radius, headLegth, backLegth, backTangent, headTangent, criLegth;

        /// <summary>
        /// The file name is not stored; CreatePMX and GetStartStation each take their own.
        /// </summary>
        public HintTextData(string fileName)
        {

        }

        #region Excel读取与导入
        /// <summary>
        /// 创建交点数据
        /// </summary>
        public Bentley.CifNET.LinearGeometry.LinearElement CreatePMX(string fileName)
        {
            // All matching sheets feed this one builder; rows are added in sheet order and then
            // row order. The two ratio values are reassigned for every row that has coordinates.
            LordevelJD lordevelJD = new LordevelJD();
            double startMidRatio = 0;
            double midEndRatio = 0;
            // A null file name shows a message and returns null before any sheet is opened.
            if (fileName == null)
            {
                System.Windows.Forms.MessageBox.Show("未选中相应文件");
                return null;
            }
            try
            {
                List<String> SheetsName = OpenExcelTools.GetWorkSheetNames(fileName);
                int i = 0;
                foreach (var str in SheetsName)
                {
                    if (str.Contains("直曲表"))
                    {
                        int r_Start = 1;
                        int _cloumns = 7;
                        // Only the first matching sheet uses a width of 7 for its header scan;
                        // later matching sheets use 9. i counts the matching sheets.
                        if (i > 0)
                        {
                            _cloumns = 9;
                        }
                        //从某行读到某行
                        List<OpenExcelCell> titleList = OpenExcelTools.GetCellsValue(fileName, str, r_Start, _cloumns, false);
                        // The columns land in newcell in list order: index 1 (column 2) is Y,
                        // index 2 (column 3) is X, index 3 (column 6) the radius, index 4 (column
                        // 7) the two lengths, index 5 (column 8) the two ratios, index 6 (column
                        // 9) the two tangent values, and index 7 (column 10) criLegth.
                        List<uint> nameCelloloum = new List<uint>()
                        {
                            1,2,
                            3,
                            6,7,
                            8,
                            9,
                            10,
                            11
                        };
                        OpenExcelTools.LoadExcel(fileName, str, 11, false);
                        for (int j = 0; j < titleList.Count; j++)
                        {
                            List<OpenExcelCell> resultCell = new List<OpenExcelCell>();
                            foreach (var k in nameCelloloum)
                            {
                                OpenExcelCell realycell = new OpenExcelCell(titleList[j].RowIndex, k, "");
                                resultCell.Add(realycell);
                            }
                            OpenExcelTools.GetCellsValue(fileName, str, ref resultCell);
                            var newcell = resultCell;

                            // Each value first has any text of the form X<number> Y<number>
                            // Z<number> removed, and what remains is converted. A cell holding
                            // only such a triple therefore becomes empty, and an empty X or Y
                            // skips the row.
                            var reXData = Regex.Replace(newcell[2].CellValue,
                                @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                            var reYData = Regex.Replace(newcell[1].CellValue,
                                @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                            // A row missing X or Y adds no point and leaves the working fields
                            // untouched.
                            if (!String.IsNullOrEmpty(reYData) && !String.IsNullOrEmpty(reXData))
                            {
                                // This local pt hides the pt field, which CreatePMX does not
                                // write.
                                var pt = new DPoint3d(Convert.ToDouble(reXData), Convert.ToDouble(reYData));   //交点中心
                                // An empty radius cell gives 0.
                                if (!String.IsNullOrEmpty(newcell[3].CellValue))
                                {

                                    var reCentreData = Regex.Replace(newcell[3].CellValue,
                                        @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                                    radius = Convert.ToDouble(reCentreData);
                                }
                                else
                                {
                                    radius = 0.0;
                                }

                                // The length cell may hold two lines split on '\n': the first is
                                // backLegth and the second is headLegth. If only one line is
                                // non-empty, both take it. For example, "80\n100" gives back 80
                                // and head 100, while "\n100" gives 100 to both. A single-line
                                // cell is trimmed and sets both to the same value.
                                if (!String.IsNullOrEmpty(newcell[4].CellValue))
                                {
                                    var temp = newcell[4].CellValue.Split('\n');
                                    if (temp.Count() > 1)
                                    {
                                        if (!string.IsNullOrEmpty(temp[0]) && !string.IsNullOrEmpty(temp[1]))
                                        {
                                            backLegth = Convert.ToDouble(Regex
                                                .Replace(temp[0].ToString(),
                                                    @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+",
                                                    "").ToString());
                                            headLegth = Convert.ToDouble(Regex
                                                .Replace(temp[1].ToString(),
                                                    @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+",
                                                    "").ToString());
                                        }
                                        else if (!String.IsNullOrEmpty(temp[0]))
                                        {
                                            headLegth = Convert.ToDouble(Regex
                                                .Replace(temp[0].ToString(),
                                                    @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+",
                                                    "").ToString());
                                            backLegth = Convert.ToDouble(Regex
                                                .Replace(temp[0].ToString(),
                                                    @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+",
                                                    "").ToString());
                                        }
                                        else if (!String.IsNullOrEmpty(temp[1]))
                                        {
                                            headLegth = Convert.ToDouble(Regex
                                                .Replace(temp[1].ToString(),
                                                    @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+",
                                                    "").ToString());
                                            backLegth = Convert.ToDouble(Regex
                                                .Replace(temp[1].ToString(),
                                                    @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+",
                                                    "").ToString());
                                        }
                                    }
                                    else
                                    {
                                        var reBackHeadData = Regex.Replace(newcell[4].CellValue.Trim(),
                                            @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                                        headLegth = Convert.ToDouble(reBackHeadData);
                                        backLegth = Convert.ToDouble(reBackHeadData);
                                    }
                                }
                                else
                                {
                                    headLegth = 0.0;
                                    backLegth = 0.0;
                                }


                                if (!String.IsNullOrEmpty(newcell[6].CellValue))
                                {
                                    var temp = newcell[6].CellValue.Trim().Split('\n');
                                    if (temp.Count() > 1)
                                    {
                                        if (!String.IsNullOrEmpty(temp[0]) && !String.IsNullOrEmpty(temp[1]))
                                        {
                                            backTangent = Convert.ToDouble(temp[0].ToString());
                                            headTangent = Convert.ToDouble(temp[1].ToString());
                                        }
                                        else if (!string.IsNullOrEmpty(temp[0]))
                                        {
                                            backTangent = Convert.ToDouble(temp[0].ToString());
                                            headTangent = backTangent;
                                        }
                                        else if (!string.IsNullOrEmpty(temp[1]))
                                        {
                                            headTangent = Convert.ToDouble(temp[1].ToString());
                                            backTangent = headTangent;
                                        }
                                    }
                                    else
                                    {
                                        var reQuzDuan = Regex.Replace(newcell[6].CellValue,
                                            @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                                        backTangent = Convert.ToDouble(reQuzDuan);
                                        headTangent = Convert.ToDouble(reQuzDuan);
                                    }
                                }
                                else
                                {
                                    backTangent = 0.0;
                                    headTangent = 0.0;
                                }

                                // An empty criLegth cell gives 0.
                                if (!String.IsNullOrEmpty(newcell[7].CellValue))
                                {
                                    var reFirSecData = Regex.Replace(newcell[7].CellValue,
                                        @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                                    criLegth = Convert.ToDouble(reFirSecData);
                                }
                                else
                                {
                                    criLegth = 0.0;
                                }

                                if (!String.IsNullOrEmpty(newcell[8].CellValue))
                                {
                                    var reRadLegData = Regex.Replace(newcell[8].CellValue,
                                        @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                                    Convert.ToDouble(reRadLegData);
                                }

                                if (!String.IsNullOrEmpty(newcell[5].CellValue))
                                {
                                    var temp = newcell[5].CellValue.Trim().Split('\n');
                                    if (temp.Count() > 1)
                                    {
                                        if (!string.IsNullOrEmpty(temp[0]) && !string.IsNullOrEmpty(temp[1]))
                                        {
                                            startMidRatio = Convert.ToDouble(Regex
                                                .Replace(temp[0].ToString(),
                                                    @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+",
                                                    "").ToString());
                                            midEndRatio = Convert.ToDouble(Regex
                                                .Replace(temp[1].ToString(),
                                                    @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+",
                                                    "").ToString());
                                        }
                                        else if (!String.IsNullOrEmpty(temp[0]))
                                        {
                                            startMidRatio = Convert.ToDouble(Regex
                                                .Replace(temp[0].ToString(),
                                                    @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+",
                                                    "").ToString());
                                            midEndRatio = Convert.ToDouble(Regex
                                                .Replace(temp[0].ToString(),
                                                    @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+",
                                                    "").ToString());
                                        }
                                        else if (!String.IsNullOrEmpty(temp[1]))
                                        {
                                            startMidRatio = Convert.ToDouble(Regex
                                                .Replace(temp[1].ToString(),
                                                    @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+",
                                                    "").ToString());
                                            midEndRatio = Convert.ToDouble(Regex
                                                .Replace(temp[1].ToString(),
                                                    @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+",
                                                    "").ToString());
                                        }
                                    }
                                    else
                                    {
                                        var reStartMidMidEnd = Regex.Replace(newcell[5].CellValue,
                                            @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                                        startMidRatio = Convert.ToDouble(reStartMidMidEnd);
                                        midEndRatio = Convert.ToDouble(reStartMidMidEnd);
                                    }
                                }
                                else
                                {
                                    startMidRatio = 0.0;
                                    midEndRatio = 0.0;
                                }
                                // The record combines this row's point with the values just read.
                                // Nothing is created until every sheet has been read.
                                LordevelJD.JDImportData pmxData = new LordevelJD.JDImportData(pt, radius, backLegth, headLegth, backTangent, headTangent, criLegth,
                                    startMidRatio, midEndRatio);
                                lordevelJD.AddData(pmxData);
                            }
                        }
                        i++;
                    }
                }
                // Create is called even when no row was added.
                return lordevelJD.Create(-9999);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
        }
        #endregion
        #region 获取excel文件起始桩号

        /// <summary>
        /// 获取excel文件起始桩号
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public double GetStartStation(string fileName)
        {
            // A null file name shows a message and gives 0.
            if (fileName == null)
            {
                System.Windows.Forms.MessageBox.Show("未选中相应文件");
                return 0.0;
            }
            double start = 0.0;
            List<String> SheetsName = OpenExcelTools.GetWorkSheetNames(fileName);
            // A workbook with no sheets gives 0.
            if (SheetsName.Count == 0)
            {
                return start;
            }
            // Only the first sheet is examined, and only when its name starts with "直曲表";
            // otherwise the result is 0.
            if (SheetsName[0].StartsWith("直曲表"))
            {
                int rStart = 4;
                int cStart = 7;
                // The first cell returned for this row/column start is taken as the station text.
                // An empty result list throws, and nothing in this method catches it.
                OpenExcelCell startCell = OpenExcelTools.GetCellsValue(fileName, SheetsName[0], rStart, cStart, false)[0];
                // The text is split on 'K'. A part before K ending in '-' makes the station
                // negative, and the part after K is split on '+' and its two pieces joined. For
                // example, "K12+345.6" gives 12345.6 and "-K1+200" gives -1200. Text without 'K'
                // or '+' throws IndexOutOfRangeException.
                string[] ss = startCell.CellValue.Trim().Split('K');
                if (ss[0].EndsWith("-"))
                {
                    string[] sArr = ss[1].Split('+');
                    start = Convert.ToDouble("-" + sArr[0] + sArr[1]);
                }
                else
                {
                    string[] sArr = ss[1].Split('+');
                    start = Convert.ToDouble(sArr[0] + sArr[1]);
                }
            }
            return start;
        }
        #endregion

    }

}
