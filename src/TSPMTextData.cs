/*
 * Builds OpenRoads alignments, profiles and station equations from Excel workbooks. TSPMTextData
 * reads every sheet whose name ends in "曲线表". Each row becomes curve import data for LordevelJD,
 * which builds the horizontal element, and GetStartStation parses the first station cell's
 * K-station text. ProfileTSCDYZDMFile reads sheets ending in "坡度表" into slope-change points
 * measured from the road's start station. DlTSCDYZDMFile reads pairs of station columns from a
 * workbook and applies them as station equations to a plan element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.GeometryModel.Tool;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Objects;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using LORDEVEL.PublicData;
using LORDEVEL.PublicFunc.Util;
using LORDEVEL.SDK.Tools;
using LORDEVEL.SDK.Tools.OpenXML;
using static LORDEVEL.PublicFunc.BMExcel;
using System.IO;
using System.Text.RegularExpressions;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET;
using System.Data;



namespace LORDEVEL.PublicFunc
{
    /// <summary>
    /// The fields from radius to criLegth are overwritten for each row CreatePMX reads. After a
    /// call they hold the values of the last row read.
    /// </summary>
    public class TSPMTextData
    {
        private double mStartStationX;
        private double mStartStationY;
        public DPoint3d pt;
        public double radius;
        public double headLegth;
        public double backLegth;
        public double backTangent;
        public double headTangent;
        public double criLegth;

        public TSPMTextData(string fileName)
            : base()
        {
        }
        /// <summary>
        /// Each row of every curve-table sheet becomes one JDImportData in sheet and row order.
        /// Reading a sheet stops after its "终点" row, but later matching sheets are still read.
        /// </summary>
        public LinearElement CreatePMX(string fileName)
        {
            LordevelJD lordevelJD = new LordevelJD();
            double x = 0;
            double y = 0;
            // A null file name shows a message and returns null instead of an element.
            if (fileName == null)
            {
                System.Windows.Forms.MessageBox.Show("未选中相应文件");
                return null;
            }
            List<string> workSheetNames = OpenExcelTools.GetWorkSheetNames(fileName);  //获取所有的sheet
            int worksheetCount = 0;
            foreach (string sheetName in workSheetNames)
            {
                #region

                // Sheets with any other name are skipped and not counted.
                if (sheetName.EndsWith("曲线表"))
                {
                    int colStart = 1;
                    int rowStart = 5;
                    // The first curve sheet's data starts at row 5. Each later one starts at row
                    // 7.
                    if (worksheetCount > 0)
                    {
                        rowStart = 7;
                    }

                    // Column 1 is read from the start row down. Each returned cell supplies the
                    // row index for the per-row read and the marker text tested against "终点".
                    List<OpenExcelCell> wholeLineCells = OpenExcelTools.GetCellsValue(fileName, sheetName,
                        colStart/*起始读取列*/,
                        rowStart/*起始读取行*/, false);
                    // The order matters because values are read back by position. Index 1 is
                    // column 2, index 2 is column 3, indexes 4 to 8 are columns 13 to 17, index 9
                    // is column 19 and index 10 is column 18.
                    List<uint> cellPos = new List<uint>() { 1, 2, 3, 7, 13, 14, 15, 16, 17, 19, 18 };
                    for (int j = 0; j < wholeLineCells.Count; j++)
                    {
                        List<OpenExcelCell> cellValues = new List<OpenExcelCell>();
                        for (int i = 0; i < cellPos.Count; i++)
                        {
                            // Each cell starts empty and is filled by the ref call below, so cells
                            // the sheet leaves blank stay empty.
                            OpenExcelCell item = new OpenExcelCell(wholeLineCells[j].RowIndex, cellPos[i], "");
                            cellValues.Add(item);
                        }
                        //读取所有行
                        OpenExcelTools.GetCellsValue(fileName, sheetName,
                     ref cellValues);

                        // The point takes column 3 as X and column 2 as Y. Both must parse as
                        // numbers.
                        DPoint3d originPos = new DPoint3d(Convert.ToDouble(cellValues[2].CellValue.Trim()), Convert.ToDouble(cellValues[1].CellValue));
                        //半径
                        if (!string.IsNullOrEmpty(cellValues[4].CellValue)) radius = Convert.ToDouble(cellValues[4].CellValue.Trim());
                        else radius = 0;
                        //缓长
                        if (!string.IsNullOrEmpty(cellValues[5].CellValue))
                        {
                            // An empty column 15 next to a filled column 14 reads as 0.
                            headLegth = Convert.ToDouble(cellValues[5].CellValue.Trim());
                            backLegth = string.IsNullOrEmpty(cellValues[6].CellValue) ? 0 : Convert.ToDouble(cellValues[6].CellValue.Trim());
                        }
                        else
                        {
                            headLegth = 0;
                            backLegth = 0;
                        }
                        //切线长
                        if (!string.IsNullOrEmpty(cellValues[7].CellValue))
                        {
                            // When column 16 has a value, column 16 gives headTangent and column
                            // 17 gives backTangent.
                            backTangent = Convert.ToDouble(cellValues[8].CellValue.Trim());
                            headTangent = Convert.ToDouble(cellValues[7].CellValue.Trim());
                        }
                        else
                        {
                            backTangent = 0;
                            headTangent = 0;
                        }
                        if (!string.IsNullOrEmpty(cellValues[9].CellValue))
                        {
                            // criLegth comes from column 19, and from 0 when that cell is empty.
                            criLegth = Convert.ToDouble(cellValues[9].CellValue.Trim());
                        }
                        else criLegth = 0;
                        if (!string.IsNullOrEmpty(cellValues[10].CellValue))
                        {
                            Convert.ToDouble(cellValues[10].CellValue.Trim());
                        }
                        if (!string.IsNullOrEmpty(cellValues[5].CellValue))
                        {
                            double calOrg = backLegth * radius;
                            double calEnd = Convert.ToDouble(cellValues[5].CellValue.Trim()) * radius;
                            calOrg = Math.Sqrt(calOrg);
                            calEnd = Math.Sqrt(calEnd);
                        }
                        else
                        {
                            x = 0;
                            y = 0;
                        }
                        // Each row's values are queued on lordevelJD in row order.
                        LordevelJD.JDImportData importData = new LordevelJD.JDImportData(originPos, radius, backLegth, headLegth, backTangent, headTangent, criLegth, x, y);
                        lordevelJD.AddData(importData);
                        // The "终点" row is still added before the loop stops.
                        if (wholeLineCells[j].CellValue.Equals("终点"))
                        {
                            break;
                        }
                    }
                    // Only matching sheets are counted, so the start-row rule depends on how many
                    // curve sheets came before.
                    worksheetCount++;
                }
                #endregion
            }
            // LordevelJD builds the element from all queued rows.
            return lordevelJD.Create();
        }
        /// <summary>
        /// Reads the first station from column 7, row 5 of the first sheet. Returns 0 when that
        /// sheet's name does not end in "曲线表". A null file name shows a message box and returns 0.
        /// </summary>
        public double GetStartStation(string fileName)
        {
            if (fileName == null)
            {
                System.Windows.Forms.MessageBox.Show("未选中相应文件");
                return 0;
            }
            double absoluteStation = 0;
            List<string> workSheetNames = OpenExcelTools.GetWorkSheetNames(fileName);  //获取所有的sheet
            // Only the first sheet is checked. The cell read is column 7 at row 5.
            if (workSheetNames[0].EndsWith("曲线表"))
            {
                int colStart = 7;
                int rowStart = 5;

                List<OpenExcelCell> wholeLineCells = OpenExcelTools.GetCellsValue(fileName, workSheetNames[0],
                         colStart/*起始读取列*/,
                         rowStart/*起始读取行*/, false);
                // The text after the first 'K' is parsed, so a value with no 'K' throws
                // IndexOutOfRangeException.
                string[] staKs = wholeLineCells[0].CellValue.Trim().Split('K');
                if (staKs[1].Split('+').Count() < 2)
                {
                    // Without '+', the pieces around '-' are joined behind a minus sign.
                    // "K1-234.5" gives -1234.5, and "K-1-234.5" splits into three pieces and gives
                    // the same -1234.5.
                    string[] sps = staKs[1].Split('-');
                    if (sps.Count() > 2)
                    {
                        absoluteStation = Double.Parse("-" + sps[1] + sps[2]);
                    }
                    else
                    {
                        absoluteStation = Double.Parse("-" + sps[0] + sps[1]);
                    }
                }
                else
                {
                    string[] sps = staKs[1].Split('+');


                    if (sps.Length != 0)
                    {
                        if (sps[0].Contains("-"))
                        {
                            sps[0] = sps[0].Replace('-', ' ').Trim();
                            absoluteStation = Double.Parse(sps[0]) * 1000 * -1;
                        }
                        else
                        {
                            // With '+', the kilometre part is scaled by 1000 and the metre part is
                            // added. "K12+345.6" gives 12000 + 345.6 = 12345.6.
                            absoluteStation = Double.Parse(sps[0]) * 1000;

                        }

                    }
                    if (sps.Length > 1)
                    {
                        if (sps[1].Contains("-"))
                        {
                            // A '-' in either part makes that part negative. "K-1+20" gives -1000
                            // + 20 = -980.
                            sps[1] = sps[1].Replace('-', ' ').Trim();
                            absoluteStation += Double.Parse(sps[1]) * -1;
                        }
                        else
                        {
                            absoluteStation += Double.Parse(sps[1]);
                        }
                    }
                }
            }
            return absoluteStation;
        }

        /// <summary>
        /// Reads slope-change points for a profile from the workbook named by the base class's
        /// m_fileName.
        /// </summary>
        public class ProfileTSCDYZDMFile : DataTextFile
        {
            public ProfileTSCDYZDMFile(string fileName)
                : base(fileName)
            {

            }
            /// <summary>
            /// The road must be non-null because its start station shifts every point's X. Station
            /// equations on the road are not applied here.
            /// </summary>
            public ProfileElement ConvertProfileToORD(LinearEntity2dInPlan road)
            {
                List<DPoint3d> soplePtList = new List<DPoint3d>();
                try
                {
                    double lineStart = 0;
                    if (m_fileName == null)
                    {
                        System.Windows.Forms.MessageBox.Show("未选中相应文件");
                        return null;
                    }
                    List<string> workSheetNames = OpenExcelTools.GetWorkSheetNames(m_fileName);
                    int worksheetCount = 0;
                    double start = 0;
                    if (road.StationingEntity != null) start = road.StationingEntity.StartStation;
                    foreach (string sheetName in workSheetNames)
                    {
                        #region

                        // Only sheets whose names end in "坡度表" are read. The first starts at row 5
                        // and later ones at row 7, as in CreatePMX.
                        if (sheetName.EndsWith("坡度表"))
                        {
                            int colStart = 1;
                            int rowStart = 5;
                            if (worksheetCount > 0)
                            {
                                rowStart = 7;
                            }

                            List<OpenExcelCell> wholeLineCells = OpenExcelTools.GetCellsValue(m_fileName, sheetName,
                                colStart/*起始读取列*/,
                                rowStart/*起始读取行*/, false);
                            // Index 1 is column 2, the station text, index 2 is column 5, used for
                            // Z, and index 3 is column 10, used for Y.
                            List<uint> cellPos = new List<uint>() { 1, 2, 5, 10 };
                            for (int j = 0; j < wholeLineCells.Count; j++)
                            {
                                List<OpenExcelCell> cellValues = new List<OpenExcelCell>();
                                for (int i = 0; i < cellPos.Count; i++)
                                {
                                    OpenExcelCell item = new OpenExcelCell(wholeLineCells[j].RowIndex, cellPos[i], "");
                                    cellValues.Add(item);
                                }
                                //读取所有行
                                OpenExcelTools.GetCellsValue(m_fileName, sheetName,
                             ref cellValues);
                                // A station cell without 'K' throws IndexOutOfRangeException,
                                // which is caught below, and then null is returned for the whole
                                // profile.
                                string[] staKs = cellValues[1].CellValue.Trim().Split('K');
                                if (staKs[1].Split('+').Count() < 2)
                                {
                                    string[] sps = staKs[1].Split('-');
                                    if (sps.Count() > 2)
                                    {
                                        lineStart = Double.Parse("-" + sps[1] + sps[2]);
                                    }
                                    else
                                    {
                                        lineStart = Double.Parse("-" + sps[0] + sps[1]);
                                    }
                                }
                                else
                                {
                                    string[] sps = staKs[1].Split('+');
                                    // The kilometre and metre parts are joined as text, not
                                    // scaled. "K12+345.6" becomes "12345.6", so the metre part
                                    // must have three integer digits.
                                    lineStart = Double.Parse(sps[0] + sps[1]);
                                }
                                DPoint3d ptOneSople = DPoint3d.Zero;

                                // For a road starting at 12000, station 12345.6 gives X = 345.6.
                                ptOneSople.X = lineStart - start;
                                // Empty Y or Z cells give 0 rather than an error.
                                if (!string.IsNullOrEmpty(cellValues[3].CellValue))
                                    ptOneSople.Y = Convert.ToDouble(cellValues[3].CellValue.Trim());
                                else ptOneSople.Y = 0;

                                if (!string.IsNullOrEmpty(cellValues[2].CellValue))
                                    ptOneSople.Z = Convert.ToDouble(cellValues[2].CellValue.Trim());
                                else ptOneSople.Z = 0;
                                soplePtList.Add(ptOneSople);
                                if (wholeLineCells[j].CellValue.Equals("终点"))
                                {
                                    break;
                                }
                            }
                            worksheetCount++;
                        }
                        #endregion
                    }

                }
                catch (IndexOutOfRangeException e)
                {
                    // Only IndexOutOfRangeException is caught here. Other parse errors propagate
                    // to the caller.
                    System.Windows.Forms.MessageBox.Show(e.ToString());
                    return null;
                }
                // The points are passed in sheet and row order.
                return ProfileUtil.CreateProFromSolpeChangePts(soplePtList);
            }
        }

        /// <summary>
        /// Reads station equation pairs from a workbook and applies them to a plan element.
        /// </summary>
        public class DlTSCDYZDMFile
        {
            private string mfile;
            /// <summary>
            /// mnei selects which pair of columns holds the back and ahead stations.
            /// </summary>
            private bool mnei;
            public DlTSCDYZDMFile(string file, bool nei)
            {
                mfile = file;
                mnei = nei;
            }
            /// <summary>
            /// 读取施组坐标地名文件
            /// </summary>
            /// <param name="objectSpace"></param>
            /// <param name="road"></param>
            public void ReadDLFile(IObjectSpace objectSpace, LinearEntity2dInPlan road)
            {
                if (!File.Exists(mfile)) return;
                DLdata data = new DLdata();
                int[] columns = new int[] { 1, 2 };
                // By default columns 1 and 2 are read. With mnei set, columns 2 and 3 are read.
                if (mnei)
                {
                    columns[0] = 2;
                    columns[1] = 3;
                }

                // The higher of the two chosen column numbers is passed to LoadExcel. The loop
                // below reads the pair by zero-based index.
                DataTable dataTable = OpenExcelTools.LoadExcel(mfile, "", columns[1]);
                // The first three data rows are skipped as headers. A row is skipped when either
                // of the columns chosen above is empty.
                for (int i = 3; i < dataTable.Rows.Count; i++)
                {
                    int indexBefore = columns[0] - 1;
                    int indexNext = columns[1] - 1;
                    if (string.IsNullOrEmpty(dataTable.Rows[i][indexBefore].ToString()) || string.IsNullOrEmpty(dataTable.Rows[i][indexNext].ToString())) continue;

                    string before = dataTable.Rows[i][indexBefore].ToString();
                    string next = dataTable.Rows[i][indexNext].ToString();
                    //过滤X Y Z
                    before = Regex.Replace(before, @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");
                    next = Regex.Replace(next, @"X(?<x>-?\d+.\d+) Y(?<y>-?\d+.\d+) Z-?\d+.\d+", "");

                    // Both values are parsed before the road is checked, so bad cell text throws
                    // even when road is null.
                    data.BeforeS.Add(double.Parse(before));
                    data.NextS.Add(double.Parse(next));
                }
                // With a null road the file is parsed but no equation is applied.
                if (road == null) return;
                LordevelDl lordevelDl = new LordevelDl(road, objectSpace);

                for (int i = 0; i < data.BeforeS.Count; i++)
                {
                    double before = data.BeforeS[i];
                    double next = data.NextS[i];
                    // Each pair is added as an equation with two empty text arguments, in row
                    // order.
                    LordevelDl.LordevelDlData equation = new LordevelDl.LordevelDlData(before, next, "", "");
                    lordevelDl.AddEquation(equation);
                }
                // The equations are applied to the plan only after all of them have been added.
                lordevelDl.SetEquation(true, false);
            }
        }
    }

}
