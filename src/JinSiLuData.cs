/*
 * Reads a GB2312-encoded road data text file and turns it into OpenRoads geometry: a horizontal
 * alignment, a vertical profile and station equations. BrfTxtData scans the same file three times,
 * once for each section between its start and end marker lines. It keeps the rows of each section
 * as whitespace-split string arrays keyed by line index. The horizontal rows become a
 * LinearElement. The vertical rows become a profile once the caller supplies the plan element,
 * because profile stations must be turned into distances along it. The equation rows are applied
 * to an existing plan element through SetStation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Objects;
using Bentley.GeometryNET;
using LORDEVEL.PublicFunc.Util;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms.VisualStyles;

namespace LORDEVEL.PublicFunc
{

    public class JinSiLuData
    {


        public JinSiLuData()
        {

        }

        #region 晋四路接口

        /// <summary>
        /// Holds the parsed PLAN, Chainscission and VERT sections of one file. The start station is
        /// taken from the first PLAN row when the object is built.
        /// </summary>
        public class BrfTxtData
        {
            private double mStartStation;
            /// <summary>
            /// PLAN rows. Each row is the trimmed whitespace-split tokens of one line, keyed by
            /// that line's index in the file.
            /// </summary>
            private Dictionary<int, string[]> mPMdatas;
            /// <summary>
            /// Chainscission rows, which SetStation turns into station equations. The section is
            /// empty when the file is missing or has no such section.
            /// </summary>
            private Dictionary<int, string[]> mDLdatas;
            /// <summary>
            /// VERT rows with their leading tag token removed. Element 0 is the station text,
            /// elements 1 and 2 are coordinates, and any further tokens are not read.
            /// </summary>
            private Dictionary<int, string[]> mSQXdatas;

            public double StartStation
            {
                get { return mStartStation; }
            }
            /// <summary>
            /// All three readers get the same path. A missing file gives three empty dictionaries,
            /// and the GetStartStation call after them then has no PLAN row to read.
            /// </summary>
            public BrfTxtData(string filePath)
            {
                mPMdatas = OpenDPFFile(filePath);
                mDLdatas = OpenDLFile(filePath);
                mSQXdatas = OpenSQXFile(filePath);
                // This call must follow OpenDPFFile because it reads mPMdatas.
                GetStartStation();
            }

            /// <summary>
            /// 数据文件生成线
            /// </summary>
            /// <returns></returns>
            public LinearElement DPFDataToORDLine()
            {
                // The first PLAN row supplies the origin. Later rows add elements in file order,
                // chosen by their last token.
                return BeComeORDLinear(mPMdatas);
            }
            /// <summary>
            /// 数据文件生成纵断面
            /// </summary>
            /// <returns></returns>
            public ProfileElement SQXDataToORDLine(LinearEntity2dInPlan mplan)
            {
                // The plan is needed because VERT stations are converted to distances along it,
                // taking its station equations into account.
                return BeComePcLinear(mSQXdatas, mplan);
            }

            public double GetStartStation()
            {

                // Token 10 of the first PLAN row is the start station. The row must have at least
                // eleven tokens and token 10 must parse as a double.
                string staindex = mPMdatas[mPMdatas.Keys.First()][10];
                mStartStation = Convert.ToDouble(staindex);
                return mStartStation;
            }
            private Dictionary<int, string[]> OpenDLFile(string filePath)
            {
                // A missing file gives an empty section rather than an exception, so SetStation
                // then adds no equations.
                if (!File.Exists(filePath))
                {
                    mDLdatas = new Dictionary<int, string[]>();
                    return mDLdatas;
                }
                using (StreamReader mreader = new StreamReader(filePath, Encoding.GetEncoding("GB2312")))
                {
                    Dictionary<int, string[]> dics = new Dictionary<int, string[]>();
                    string[] lines = File.ReadAllLines(filePath, Encoding.GetEncoding("GB2312"));
                    if (lines != null && lines.Length > 0)
                    {
                        // FindIndex returns the first line containing the marker, or -1 when no
                        // line has it.
                        int shuoming = lines.ToList().FindIndex(s =>
                        {
                            if (s.ToString().Contains("**Chainscission**"))
                                return true;
                            else return false;
                        });
                        int last = lines.ToList().FindIndex(s =>
                        {
                            if (s.ToString().Contains("**Chainscission END**"))
                                return true;
                            else return false;
                        });
                        // Reading starts two lines after the start marker, skipping the marker and
                        // the line after it, and stops before the end marker. With no end marker,
                        // last is -1 and no rows are read.
                        for (int i = shuoming + 2; i < last; i++)
                        {
                            string[] datas = Regex.Split(lines[i], @"\s+");//根据空格合并在一起的--其余部分直接可以使用使用空格split
                            // Leading whitespace makes Regex.Split return an empty first token, so
                            // empty tokens are removed before indexes are used. For example, "
                            // 1500.0  1480.0" becomes ["1500.0", "1480.0"].
                            datas = datas.Where(s => !string.IsNullOrEmpty(s)).ToArray();
                            // Keys are unique line indexes, so Add cannot hit a duplicate key
                            // here.
                            dics.Add(i, datas);
                        }
                    }
                    mDLdatas = dics;
                }
                return mDLdatas;
            }
            private Dictionary<int, string[]> OpenDPFFile(string filePath)
            {
                if (!File.Exists(filePath))
                {
                    mPMdatas = new Dictionary<int, string[]>();
                    return mPMdatas;
                }
                using (StreamReader mreader = new StreamReader(filePath, Encoding.GetEncoding("GB2312")))
                {
                    Dictionary<int, string[]> dics = new Dictionary<int, string[]>();
                    string[] lines = File.ReadAllLines(filePath, Encoding.GetEncoding("GB2312"));
                    if (lines != null && lines.Length > 0)
                    {
                        // PLAN section bounds. Reading starts two lines after **PLAN**, as in the
                        // other readers.
                        int shuoming = lines.ToList().FindIndex(s =>
                        {
                            if (s.ToString().Contains("**PLAN**"))
                                return true;
                            else return false;
                        });
                        int last = lines.ToList().FindIndex(s =>
                        {
                            if (s.ToString().Contains("**PLAN END**"))
                                return true;
                            else return false;
                        });
                        for (int i = shuoming + 2; i < last; i++)
                        {
                            string[] datas = Regex.Split(lines[i], @"\s+");//根据空格合并在一起的--其余部分直接可以使用使用空格split
                            datas = datas.Where(s => !string.IsNullOrEmpty(s)).ToArray();
                            dics.Add(i, datas);
                        }
                    }
                    mPMdatas = dics;
                }
                return mPMdatas;
            }
            private Dictionary<int, string[]> OpenSQXFile(string filePath)
            {
                if (!File.Exists(filePath))
                {
                    mSQXdatas = new Dictionary<int, string[]>(); return mSQXdatas;
                }
                using (StreamReader mreader = new StreamReader(filePath, Encoding.GetEncoding("GB2312")))
                {
                    Dictionary<int, string[]> dics = new Dictionary<int, string[]>();
                    string[] lines = File.ReadAllLines(filePath, Encoding.GetEncoding("GB2312"));
                    if (lines != null && lines.Length > 0)
                    {
                        int shuoming = lines.ToList().FindIndex(s =>
                        {
                            if (s.ToString().Contains("**VERT**"))
                                return true;
                            else return false;
                        });
                        int last = lines.ToList().FindIndex(s =>
                        {
                            if (s.ToString().Contains("**VERT END**"))
                                return true;
                            else return false;
                        });
                        for (int i = shuoming + 2; i < last; i++)
                        {
                            string[] datas = Regex.Split(lines[i], @"\s+");//根据空格合并在一起的--其余部分直接可以使用使用空格split
                            datas = datas.Where(s => !string.IsNullOrEmpty(s)).ToArray();
                            List<string> cas = datas.ToList();
                            // The first token is the row tag, such as "VA", so after removal
                            // element 0 is the station field.
                            cas.RemoveAt(0);
                            datas = cas.ToArray();
                            dics.Add(i, datas);
                        }
                    }
                    mSQXdatas = dics;
                }
                return mSQXdatas;
            }

            /// <summary>
            /// 数据文件 转换 线
            /// </summary>
            /// <param name="datas"></param>
            /// <returns></returns>
            static ProfileElement BeComePcLinear(Dictionary<int, string[]> datas, LinearEntity2dInPlan plan)
            {
                ///**VERT**
                ///YY    主线变坡点纵断面数据    Version = jsljh1.1
                ///VA    3047947.5931    443728.0474    427.277    1
                //            VA    970.6139    446862.8033    419.2177    2
                //            VA    1400.593    447092.8356    430.0700    1
                //            VA    1860.782    447337.3168    424.2300    1
                //            VA    2029.380    447426.8392    418.3000    1
                //            VA    3504.875    448276.6261    404.7000    1
                //            VA    5051.016    449127.5843    410.0000    1
                //            VA    5130.263    449171.7917    414.0000    4
                //            VA    6509.024    449939.2320    406.0000    1
                //            **VERT END**
                List<DPoint3d> solePtList = new List<DPoint3d>();
                // A station token may carry a "-n" suffix, which marks a station that lies in a
                // repeated range after a station equation.
                char[] chars = { '-' };
                // index counts runs of suffixed rows and picks which candidate distance
                // GetDisFromSta uses. bState is true when the previous row had no suffix.
                int index = 0;
                bool bState = true;
                foreach (int line in datas.Keys)
                {
                    string[] vertdatas = datas[line];
                    DPoint3d ptOneSople = DPoint3d.Zero;
                    string[] sta = vertdatas[0].Split(chars);
                    // A suffixed row raises index only when it starts a new run. For rows "100",
                    // "200-1", "250-1", "300", "150-2" the indexes are 0, 1, 1, 1, 2, because
                    // index is never lowered after an unsuffixed row.
                    if (sta.Length > 1)
                    {
                        int staindex = Convert.ToInt32(sta[1]);
                        if (bState)
                        {
                            bState = false;
                            index++;
                        }

                    }
                    else
                    {
                        bState = true;
                    }

                    // Only the part before '-' is the station value. It is turned into a distance
                    // so the profile's X axis matches the plan.
                    double absoluteSta = GetDisFromSta(plan, Convert.ToDouble(sta[0]), index);
                    ptOneSople.X = absoluteSta;
                    // Token 1 becomes the point's Y. Token 2, when present, becomes Z, otherwise Z
                    // stays 0.
                    ptOneSople.Y = Convert.ToDouble(vertdatas[1]);
                    if (vertdatas.Length > 2)
                    {
                        double z = Convert.ToDouble(vertdatas[2]);
                        ptOneSople.Z = z;
                    }
                    solePtList.Add(ptOneSople);

                }
                // The points are passed in file order as the profile's slope-change points.
                return ProfileUtil.CreateProFromSolpeChangePts(solePtList);
            }
            //根据相对里程计算绝对里程
            static double GetDisFromSta(LinearEntity2dInPlan road, double absoluteS, int index)
            {
                // When the station lies in more than one equation range, index picks among the
                // candidates, and an index past the end uses the last one. With candidates [450,
                // 550], index 0 gives 450 and index 2 gives 550.
                List<double> dis = GetDisFromStation(road, absoluteS);
                if (dis.Count > 0)
                {
                    return dis[Math.Min(index, dis.Count - 1)];
                }
                else
                {
                    // An empty candidate list falls back to DLUtil, so a station outside every
                    // range still gets a distance.
                    return DLUtil.GetDisFromAbsoluteS(road, absoluteS);
                }
            }
            /// <summary>
            /// curve 中的coordinatesystem.getequationdata 获取断链list
            /// </summary>
            /// <param name="road"></param>
            /// <returns></returns>
            public static List<LordevelDl.LordevelDlData> GetEquation(LinearEntity2dInPlan road)
            {
                // Builds one (back station, ahead station) pair per station equation. Each back
                // station is the previous ahead station, or the start station for the first
                // equation, plus the change in AbsoluteStation since the previous equation.
                List<LordevelDl.LordevelDlData> list = new List<LordevelDl.LordevelDlData>();
                double sta = 0;
                // A plan with no stationing entity gives start station 0 and no equations, so the
                // result is an empty list.
                if (road.StationingEntity != null) sta = road.StationingEntity.StartStation;
                int xEquationCount = 0;
                if (road.StationingEntity != null) xEquationCount = road.StationingEntity.StationEquationCount;
                double less = sta;
                double less2 = 0;
                for (int i = 0; i < xEquationCount; i++)
                {
                    // For start 1000, with equation 0 at AbsoluteStation 500 and ahead 1600, the
                    // back station is 1500. If equation 1 is at 800 with ahead 2000, its back
                    // station is 1600 + 800 - 500 = 1900.
                    double absoluteSta = less + road.StationingEntity.GetStationEquation(i).AbsoluteStation - less2;
                    double equivalentSta = road.StationingEntity.GetStationEquation(i).EquivalentStation;
                    LordevelDl.LordevelDlData data = new LordevelDl.LordevelDlData(absoluteSta, equivalentSta);
                    list.Add(data);
                    // These two values carry the previous equation into the next iteration, so the
                    // equations must be read in index order.
                    less = equivalentSta;
                    less2 = road.StationingEntity.GetStationEquation(i).AbsoluteStation;
                }

                return list;
            }
            /// <summary>
            /// 根据输入断链计算总里程和相对里程
            /// </summary>
            /// <param name="road"></param>
            /// <param name="DLSta">断链前里程</param>
            /// <returns></returns>
            public static List<double> GetDisFromStation(LinearEntity2dInPlan road, double DLSta)
            {
                // Returns every distance along the plan at which the station value occurs. More
                // than one result is possible when an equation makes stations repeat.
                List<double> disList = new List<double>();
                double staFirst = 0;
                if (road.StationingEntity != null) staFirst = road.StationingEntity.StartStation;
                StationingEntity stationing = road.StationingEntity;
                // With no equations, station and distance differ only by the start station. For
                // example, 1250 on a plan starting at 1000 gives [250].
                if (stationing == null || stationing.StationEquationCount == 0)
                {
                    disList.Add(DLSta - staFirst);
                    return disList;
                }
                else
                {
                    int count = stationing.StationEquationCount;
                    List<LordevelDl.LordevelDlData> datals = GetEquation(road);
                    if (datals.Count > 0)
                    {
                        // A station before the start gives a negative distance.
                        if (DLSta < staFirst)//输入的计算里程小于起始里程
                        {
                            disList.Add(DLSta - staFirst);
                        }
                        // A station in the range before the first equation is measured directly
                        // from the start station.
                        if (DLSta > staFirst && DLSta <= datals[0].BeforeStation)//输入的计算里程大于绝对起始里程
                        {
                            disList.Add(DLSta - staFirst);
                        }
                        // For start 1000 and one equation at AbsoluteStation 500 with back 1500
                        // and ahead 1400, station 1450 first gives 450. The offset is 1400 - 500 =
                        // 900, so it also gives 1450 - 900 = 550, and the result is [450, 550].
                        for (int i = 0; i < datals.Count; i++)
                        {
                            // Station minus this offset is the distance: ahead station less the equation's distance.
                            double lastsXi = datals[i].NextStation - stationing.GetStationEquation(i).AbsoluteStation;
                            // The last equation has no upper bound, so any station at or after its
                            // ahead station is counted.
                            if (i == count - 1) //最后一个断链之后的里程计算
                            {
                                if ((DLSta >= datals[i].NextStation))
                                {
                                    disList.Add(DLSta - lastsXi);
                                }
                            }
                            else
                            {
                                // The range between this equation's ahead station and the next
                                // equation's back station is inclusive at both ends.
                                if (DLSta >= datals[i].NextStation && DLSta <= datals[i + 1].BeforeStation)
                                {
                                    disList.Add(DLSta - lastsXi);
                                }
                            }
                        }
                        return disList;
                    }
                    else
                    {
                        if (DLSta > staFirst)//输入的计算里程大于绝对起始里程
                        {
                            disList.Add(DLSta - staFirst);
                        }
                        return disList;
                    }
                }
            }

            /// <summary>
            /// PLAN数据文件生成曲线
            /// </summary>
            /// <param name="datas"></param>
            /// <returns></returns>
            static LinearElement BeComeORDLinear(Dictionary<int, string[]> datas)
            {
                /// 控制点  主线平面线元数据   Version = jsljh1.1
                ///PM	3047947.5931	443728.0474	3507.29
                ///ZH	3047947.5931	443728.0474	3047.2905	3507.4681	-1
                //            JD	3048318.1474	443556.0260	3047.2905	3507.4681	3333.4121	1001.3101
                //            PMD1	3048369.7685	442986.7047	3431.34	COUNT :=5
                //            PMD2	3048355.9043	443716.7521	3507.4681
                //            PMD3	3048447.4496	443953.3645	3541.3169
                //            PMD4	3048473.2817	444243.9247	3556.5463
                //            PMD5	3048538.5681	444141.5382	3467.0002
                //            PMD3	-9.000076	98.814982	
                //            YH	3048549.8729	444141.0678	3468.5138	3513.0102	-1
                //            PMD4	-107.088899	-2.35731936	
                //            PMD5	3048677.0223	443473.6517	3125.1499	COUNT :=4
                //            PMD8	3048823.4601	442550.0770	3068.2605
                //            PMD9	3048775.2965	442260.6357	3093.7141
                //            PMD1	3048731.0237	441975.9813	3369.99
                //            PMD3	-17.00854	84.694450	
                //            YH	3048731.0237	441976.0029	3369.99	2893.4457	1
                //            PMD2	-527.783762	634.751139	
                //            ZH	3048327.9701	441470.1240	3361.1653	7935.8864	1
                //            PM	3048327.9701	441470.1240	3361.17
                //            END!
                string[] org = datas[datas.Keys.First()];
                // Tokens 0 and 1 of the first row are the origin X and Y. Token 2 is the value
                // LordevelJM is built with.
                DPoint3d orgDes = DPoint3d.Zero;
                orgDes.X = Convert.ToDouble(org[0]);
                orgDes.Y = Convert.ToDouble(org[1]);

                double totalLenth = double.Parse(org[2]);

                //调用工具类，方便添加线元。
                LordevelJM lordevelJM = new LordevelJM(orgDes, totalLenth);
                // Each row's last token selects what is added. "1" adds a line, "2" an arc and "3"
                // a spiral. Rows with any other last token add nothing, and this includes the
                // first row unless it ends in one of those codes.
                foreach (int line in datas.Keys)
                {
                    if (datas[line].Last() == "1")
                    {
                        double lentlineCoodinate = double.Parse(datas[line][8]);
                        // Tokens 8 and 6 are passed to AddLine in that order.
                        lordevelJM.AddLine(lentlineCoodinate, double.Parse(datas[line][6]), false);
                    }
                    if (datas[line].Last() == "2")
                    {
                        // Arc rows read token 3, the radius, and token 8. Token 11 sets the hand,
                        // so an arc row needs at least twelve tokens.
                        double radius = double.Parse(datas[line][3]);
                        double aglCoodinate = double.Parse(datas[line][8]);
                        // Field 11 equal to "1" means a right-hand curve; any other value means
                        // left-hand.
                        Hand hand = datas[line][11] == "1" ? Hand.Right : Hand.Left;
                        lordevelJM.AddArc(radius, aglCoodinate, hand, -9999, true);

                    }
                    if (datas[line].Last() == "3")
                    {
                        double radius = double.Parse(datas[line][3]);
                        // Spiral rows read tokens 3, 7 and 8, and token 11 for the hand.
                        double spiral = double.Parse(datas[line][7]);
                        double lenthCoodinate = double.Parse(datas[line][8]);
                        Hand hand = datas[line][11] == "1" ? Hand.Right : Hand.Left;
                        lordevelJM.AddSprial(radius, spiral, lenthCoodinate, hand, -9999, true);
                    }
                }
                // The element is built from the origin and the elements added in file order.
                return lordevelJM.GetLinearElement();
            }


            /// <summary>
            /// 设置晋四路断链
            /// </summary>
            /// <param name="objectSpace"></param>
            /// <param name="line"></param>
            public void SetStation(IObjectSpace objectSpace, LinearEntity2dInPlan line)
            {
                // A null plan leaves the stationing unchanged.
                if (mDLdatas == null || line == null) return;
                LordevelDl lordevelDl = new LordevelDl(line, objectSpace);
                foreach (int dllines in mDLdatas.Keys)
                {
                    string[] datas = mDLdatas[dllines];//区分断链数据分别构建断链---
                    // Only rows with exactly two tokens, back station and ahead station, become
                    // equations. Rows with any other token count are skipped.
                    if (datas.Length == 2)
                    {
                        double a = Convert.ToDouble(datas[0]);
                        double b = Convert.ToDouble(datas[1]);
                        LordevelDl.LordevelDlData equation = new LordevelDl.LordevelDlData(a, b);
                        lordevelDl.AddEquation(equation);
                    }
                }
                // The equations are applied to the plan only after all of them have been added.
                lordevelDl.SetEquation(true, false);
            }

        }
        #endregion
    }
}
