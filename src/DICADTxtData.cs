/*
 * Parses one GB2312 text file that holds several pipe-delimited tables, and turns them into a
 * horizontal alignment, a vertical profile and station equations for Bentley CifNET objects. The
 * DPFTxtData constructor reads the same path three times. Each pass collects the table that
 * follows a different marker line. The constructor then sets StartStation from the first DPF cell.
 * DPFDataToORDLine builds a LinearElement through LordevelJM, SQXDataToORDLine converts stations
 * to distances along a given plan before building the profile, and SetStation writes the DL rows
 * onto an alignment; none of them changes the parsed tables.
 */
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.GeometryNET;
using Bentley.CifNET.Objects;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LORDEVEL.PublicFunc.Util;

namespace LORDEVEL.PublicFunc

{
    /// <summary>
    /// Holds no state of its own; it only encloses the DPFTxtData reader.
    /// </summary>
    class DICADtxtData
    {
        public DICADtxtData()
        {

        }

        public class DPFTxtData
        {
            private double mStartStation;
            public double StartStation
            {
                get { return mStartStation; }
            }
            /// <summary>
            /// Rows of the table after the "51" marker line, keyed 0, 1, 2 in file order;
            /// BeComeORDLinear reads them by those keys.
            /// </summary>
            Dictionary<int, string[]> mDPFdatas;
            /// <summary>
            /// Rows after the "1" marker line; SetStation uses only the rows with exactly two
            /// cells.
            /// </summary>
            Dictionary<int, string[]> mDLdatas;
            /// <summary>
            /// Rows after the "4" marker line; BeComePcLinear walks keys 0 to Count - 1, so the
            /// keys must stay consecutive.
            /// </summary>
            Dictionary<int, string[]> mSQXdatas;
            /// <summary>
            /// A missing path leaves each table empty rather than throwing. GetStartStation has to
            /// run after OpenDPFFile because it reads the DPF table.
            /// </summary>
            public DPFTxtData(string filePath)
            {
                mDPFdatas = OpenDPFFile(filePath);
                mDLdatas = OpenDLFile(filePath);
                mSQXdatas = OpenSQXFile(filePath);
                GetStartStation();
            }
            public LinearElement DPFDataToORDLine()
            {
                return BeComeORDLinear(mDPFdatas);
            }
            /// <summary>
            /// mplan is the alignment along which each SQX station is converted to a distance, so
            /// the profile's X values depend on it.
            /// </summary>
            public ProfileElement SQXDataToORDLine(LinearEntity2dInPlan mplan)
            {
                return BeComePcLinear(mSQXdatas, mplan);
            }
            /// <summary>
            /// 读取起点桩号
            /// </summary>
            public double GetStartStation()
            {
                // Any failure, such as an empty DPF table or a non-numeric first cell, returns 0
                // and leaves mStartStation unchanged, which right after construction is 0.
                try
                {
                    string staString = mDPFdatas[0][0];
                    mStartStation = Convert.ToDouble(staString);
                    return mStartStation;

                }
                catch (Exception)
                {
                    return 0;
                }

            }
            private Dictionary<int, string[]> OpenDLFile(string filePath)
            {
                if (!File.Exists(filePath))
                {
                    return mDLdatas = new Dictionary<int, string[]>();
                }

                using (StreamReader reader = new StreamReader(filePath, System.Text.Encoding.GetEncoding("GB2312")))
                {

                    Dictionary<int, string[]> datas = new Dictionary<int, string[]>();
                    string[] datalists = File.ReadAllLines(filePath, Encoding.GetEncoding("GB2312"));
                    int num = 0;
                    for (int i = 0; i < datalists.Length; i++)
                    {
                        if (datalists[i] == "1")
                        {
                            num = i;
                            break;
                        }
                    }
                    for (int j = num + 1; j < datalists.Length; j++)
                    {
                        // The table ends at the first line without a '|'; pipe lines further down
                        // are not read.
                        if (!datalists[j].Contains("|"))
                        {
                            break;
                        }
                        string[] stringarray = Regex.Split(datalists[j], "[|]");
                        // Empty pieces are dropped, so an empty cell shifts the cells after it
                        // left: "a||b|" gives ["a","b"].
                        stringarray = stringarray.Where(s => !string.IsNullOrEmpty(s)).ToArray();
                        // j - num - 1 numbers the rows from 0, starting with the line right after
                        // the marker.
                        datas.Add(j - num - 1, stringarray);
                    }
                    return datas;
                }
            }
            /// <summary>
            /// Same scan as OpenDLFile, but the table starts after the line "51"; the cell indices
            /// used by BeComeORDLinear count only non-empty pieces.
            /// </summary>
            private Dictionary<int, string[]> OpenDPFFile(string filePath)
            {
                if (!File.Exists(filePath))
                {
                    return mDPFdatas = new Dictionary<int, string[]>();
                }

                using (StreamReader reader = new StreamReader(filePath, System.Text.Encoding.GetEncoding("GB2312")))
                {

                    Dictionary<int, string[]> datas = new Dictionary<int, string[]>();
                    string[] datalists = File.ReadAllLines(filePath, Encoding.GetEncoding("GB2312"));
                    int num = 0;
                    for (int i = 0; i < datalists.Length; i++)
                    {
                        if (datalists[i] == "51")
                        {
                            num = i;
                            break;
                        }
                    }
                    for (int j = num + 1; j < datalists.Length; j++)
                    {
                        if (!datalists[j].Contains("|"))
                        {
                            break;
                        }
                        string[] stringarray = Regex.Split(datalists[j], "[|]");
                        stringarray = stringarray.Where(s => !string.IsNullOrEmpty(s)).ToArray();
                        datas.Add(j - num - 1, stringarray);
                    }
                    return datas;
                }
            }
            /// <summary>
            /// Same scan again, with the marker line "4".
            /// </summary>
            private Dictionary<int, string[]> OpenSQXFile(string filePath)
            {
                if (!File.Exists(filePath))
                {
                    return mSQXdatas = new Dictionary<int, string[]>();
                }

                using (StreamReader reader = new StreamReader(filePath, System.Text.Encoding.GetEncoding("GB2312")))
                {

                    Dictionary<int, string[]> datas = new Dictionary<int, string[]>();
                    string[] datalists = File.ReadAllLines(filePath, Encoding.GetEncoding("GB2312"));
                    int num = 0;
                    for (int i = 0; i < datalists.Length; i++)
                    {
                        if (datalists[i] == "4")
                        {
                            num = i;
                            break;
                        }
                    }
                    for (int j = num + 1; j < datalists.Length; j++)
                    {
                        if (!datalists[j].Contains("|"))
                        {
                            break;
                        }
                        string[] stringarray = Regex.Split(datalists[j], "[|]");
                        stringarray = stringarray.Where(s => !string.IsNullOrEmpty(s)).ToArray();
                        datas.Add(j - num - 1, stringarray);
                    }
                    return datas;
                }
            }
            /// <summary>
            /// Each row gives one profile point. The points go to ProfileUtil in row order.
            /// </summary>
            static ProfileElement BeComePcLinear(Dictionary<int, string[]> datas, LinearEntity2dInPlan plan)
            {
                List<DPoint3d> pts = new List<DPoint3d>();
                char[] c = { '(', ')' };
                for (int i = 0; i < datas.Count; i++)
                {
                    string[] data1 = datas[i];
                    var pt = DPoint3d.Zero;
                    // Splitting on the parentheses turns "1250.5(2)" into ["1250.5","2",""], so
                    // 1250.5 and index 2 go to DLUtil; a plain "1250.5" gives one piece and index
                    // 0.
                    string[] statesrings = data1[0].Split(c);
                    int index = 0;
                    if (statesrings.Length > 1)
                    {
                        index = Convert.ToInt32(statesrings[1]);
                    }
                    // 根据桩号计算断链里程
                    double sta = GetDisFromSta(plan, Convert.ToDouble(statesrings[0]), index);
                    pt.X = sta;
                    // Y comes from cell 1 and Z from cell 2 when the row has one, otherwise Z
                    // stays 0.
                    pt.Y = Convert.ToDouble(data1[1]);
                    if (data1.Length > 2)
                    {
                        double hh = Convert.ToDouble(data1[2]);
                        pt.Z = hh;
                    }

                    pts.Add(pt);
                }
                return ProfileUtil.CreateProFromSolpeChangePts(pts);
            }
            /// <summary>
            /// Only reorders the arguments for DLUtil.GetDisFromStation, which takes the index
            /// before the station.
            /// </summary>
            static double GetDisFromSta(LinearEntity2dInPlan road, double DLsta, int index)
            {
                return DLUtil.GetDisFromStation(road, index, DLsta);
            }
            /// <summary>
            /// Row 0 gives the start point (X from cell 3, Y from cell 2, Z 0) and, from cell 1,
            /// the angle passed to LordevelJM. Radius cells are compared as text, so "500" and
            /// "500.0" count as different.
            /// </summary>
            static LinearElement BeComeORDLinear(Dictionary<int, string[]> datas)
            {
                string[] data1 = datas[0];
                DPoint3d pt0 = DPoint3d.Zero;
                pt0.X = Convert.ToDouble(data1[3]);
                pt0.Y = Convert.ToDouble(data1[2]);
                double d_AZ = LordevelJM.ToTanAngle(double.Parse(datas[0][1]));
                LordevelJM lordevelJM = new LordevelJM(pt0, d_AZ);
                // Each row but the last appends one element in row order; the last row adds no
                // element.
                for (int i = 0; i < datas.Count - 1; i++)
                {
                    // Radius cells of "99999" or "9999" at both ends, in any mix, make a line. Cell 6
                    // is the length and cell 1 is passed on with each element.
                    if ((datas[i][4] == "99999" || datas[i][4] == "9999") && (datas[i][5] == "99999" || datas[i][5] == "9999"))
                    {
                        double line_len = double.Parse(datas[i][6]);
                        lordevelJM.AddLine(line_len, double.Parse(datas[i][1]), true);
                        continue;
                    }
                    // Equal radius cells with no marker make an arc, with cell 6 as its length.
                    // Cell 7 equal to "右" gives Right and any other text gives Left. "500" against
                    // "500.0" is not taken here and falls to the last branch.
                    if ((datas[i][4] != "99999" && datas[i][5] != "99999" && datas[i][4] != "9999" && datas[i][5] != "9999") && datas[i][4] == datas[i][5])
                    {
                        double d_radius = double.Parse(datas[i][4]);
                        double d_arc_length = double.Parse(datas[i][6]);
                        Hand hand = datas[i][7] == "右" ? Hand.Right : Hand.Left;
                        lordevelJM.AddArc(d_radius, d_arc_length, hand, double.Parse(datas[i][1]), true);
                    }
                    // A marker at one end only makes a spiral, with 0 passed for that end.
                    if ((datas[i][4] == "99999" && datas[i][5] != "99999") || (datas[i][4] != "99999" && datas[i][5] == "99999"))
                    {
                        double d_R0 = datas[i][4] == "99999" ? 0 : double.Parse(datas[i][4]);
                        double d_R1 = datas[i][5] == "99999" ? 0 : double.Parse(datas[i][5]);
                        double d_arc_length = double.Parse(datas[i][6]);
                        Hand hand = datas[i][7] == "右" ? Hand.Right : Hand.Left;
                        lordevelJM.AddSprial(d_R0, d_R1, d_arc_length, hand, double.Parse(datas[i][1]), true);
                    }
                    // Same as the branch above, for the "9999" marker. The two branches never both
                    // match a row, because a row with one marker of each kind was already taken as
                    // a line.
                    if ((datas[i][4] == "9999" && datas[i][5] != "9999") || (datas[i][4] != "9999" && datas[i][5] == "9999"))
                    {
                        double d_R0 = datas[i][4] == "9999" ? 0 : double.Parse(datas[i][4]);
                        double d_R1 = datas[i][5] == "9999" ? 0 : double.Parse(datas[i][5]);
                        double d_arc_length = double.Parse(datas[i][6]);
                        Hand hand = datas[i][7] == "右" ? Hand.Right : Hand.Left;
                        lordevelJM.AddSprial(d_R0, d_R1, d_arc_length, hand, double.Parse(datas[i][1]), true);
                    }
                    // Unequal radii with no marker text still make a spiral, and any value of 9999
                    // or more counts as 0: "9999.0" and "1200" give R0 0 and R1 1200.
                    if ((datas[i][4] != "99999" && datas[i][5] != "99999" && datas[i][4] != "9999" && datas[i][5] != "9999") && datas[i][4] != datas[i][5])
                    {
                        double d_R0 = double.Parse(datas[i][4]) >= 9999 ? 0 : double.Parse(datas[i][4]);
                        double d_R1 = double.Parse(datas[i][5]) >= 9999 ? 0 : double.Parse(datas[i][5]);
                        double d_arc_length = double.Parse(datas[i][6]);
                        Hand hand = datas[i][7] == "右" ? Hand.Right : Hand.Left;
                        lordevelJM.AddSprial(d_R0, d_R1, d_arc_length, hand, double.Parse(datas[i][1]), true);
                    }
                }

                return lordevelJM.GetLinearElement();
            }
            /// <summary>
            /// Each DL row of exactly two cells becomes one equation, with cell 0 as station, cell
            /// 1 as distance and empty text for the rest; rows of other lengths are skipped.
            /// SetEquation runs once after all are added, even if none were, but a non-numeric cell
            /// throws before it is reached.
            /// </summary>
            public void SetStation(IObjectSpace objectSpace, LinearEntity2dInPlan line)
            {
                if (mDLdatas == null || line == null)
                {
                    return;
                }
                LordevelDl lordevelDl = new LordevelDl(line, objectSpace);
                foreach (var key in mDLdatas.Keys)
                {
                    var datas = mDLdatas[key];
                    if (datas.Length == 2)
                    {
                        var sta = Convert.ToDouble(datas[0]);
                        var dis = Convert.ToDouble(datas[1]);
                        LordevelDl.LordevelDlData item = new LordevelDl.LordevelDlData(sta, dis, "", "");
                        lordevelDl.AddEquation(item);
                    }
                }
                lordevelDl.SetEquation(true, false);
            }
        }
    }
}
