/*
 * Converts between distances along a plan line and stations on it, taking the line's station
 * equations into account, and rewrites those equations. SetDLStation and SetDLStation2 clear every
 * equation on the line, add one per given distance named by spreadsheet-style column letters or by
 * supplied prefixes, and persist the line through the object space. GetStationFromDis finds the
 * stretch between equations that a distance falls into and reports its station, prefix and stretch
 * number. The GetDisFromStation overloads go the other way, by equation name, by stretch number or
 * from station text. No state is kept; each call reads the line's StationingEntity and uses its
 * StartStation wherever no equation applies.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.Objects;
using Bentley.DgnPlatformNET;
using LORDEVEL.SDK.CivilSystem.Factory;

namespace LORDEVEL.PublicFunc.Util
{
    /// <summary>
    /// Holds only static members and no fields, so every result depends only on the line passed in.
    /// </summary>
    public class DLUtil
    {
        /// <summary>
        /// 字母带下标，根据EXCEL字母转下标
        /// </summary>
        /// <param name="columnName"></param>
        private static int GetExcelColIndex(string columnName)
        {

            int index = 0;

            int length = columnName.Length;

            for (int i = 0; i < columnName.Length; i++)
            {

                char curr = columnName[i];

                // Reads the name as base 26 with digits A=1 to Z=26, then shifts to zero-based:
                // "A" gives 1 - 1 = 0, "Z" gives 25, and "AA" gives 1*26 + 1 - 1 = 26. Only
                // uppercase letters fit this arithmetic.
                index += (curr - 'A' + 1) * (int)Math.Pow(26, (length - i - 1));

            }

            return index - 1;
        }
        /// <summary>
        /// 根据下标转换为excel列名
        /// </summary>
        /// <param name="colIndex"></param>
        /// <returns></returns>
        private static string GetExcelColumn(int colIndex)
        {
            int mod = 26;

            // Bijective base 26: the last letter is colIndex mod 26 and the rest is the name of
            // colIndex / 26 - 1. So 25 gives "Z", 26 gives tmp 1 and "A" + "A" = "AA", and 702
            // gives "AA" + "A" = "AAA".
            int tmp = (colIndex) / mod;

            string ch = ((char)((colIndex % mod) + 65)).ToString();

            if (tmp > 0)
            {

                return GetExcelColumn(tmp - 1) + ch;

            }
            else
            {

                return ch;

            }
        }

        /// <summary>
        /// 设置零当量数据
        /// </summary>
        /// <param name="objectSpace"></param>
        /// <param name="line"></param>
        /// <param name="disAlongs"></param>
        /// <param name="dlStns"></param>
        public static void SetDLStation(IObjectSpace objectSpace, LinearEntity2dInPlan line,List<double> disAlongs, List<double> dlStns)
        {
            if (objectSpace == null || line == null || disAlongs == null || dlStns == null)
                return;

            // 先清除零当量
            int stationCount = 0;
            if (line.StationingEntity != null)
            {
                stationCount = line.StationingEntity.StationEquationCount;
            }
            // Equations are removed from the last index down, so each removal leaves the lower
            // indices where they were; with no stationing entity the count stays 0 and nothing is
            // removed.
            for (int i = stationCount - 1; i >= 0; i--)
            {
                line.StationingEntity.RemoveStationEquation(i);
            }

            // 添加零当量
            if (disAlongs !=null && dlStns != null)
            {
                // Each distance is paired with the dlStns entry at the same position, so dlStns
                // needs at least as many entries as disAlongs. Names follow list order (A, B, C,
                // ...) and do not depend on the distance values.
                int index = 0;
                foreach (var dis in disAlongs)
                {
                    string name = GetExcelColumn(index);
                    DistanceAlongEntry dys = DistanceAlongEntry.CreateForUI(dis);
                    line.StationingEntity.AddStationEquation(dys, dlStns[index], string.Format("{0}", name));
                    index++;
                }
            }

            // 持久化
            objectSpace.PersistChanges(line);
        }

        /// <summary>
        /// 设置零当量数据
        /// </summary>
        /// <param name="objectSpace"></param>
        /// <param name="line"></param>
        /// <param name="disAlongs"></param>
        /// <param name="dlStns"></param>
        /// <param name="pre"></param>
        public static void SetDLStation2(IObjectSpace objectSpace, LinearEntity2dInPlan line, List<double> disAlongs, List<double> dlStns ,List<string> pre)
        {
            if (objectSpace == null || line == null || disAlongs == null || dlStns == null)
                return;

            // 先清除零当量
            int stationCount = 0;
            if (line.StationingEntity !=null)
            {
                stationCount = line.StationingEntity.StationEquationCount;
            }
            for (int i = stationCount - 1; i >= 0; i--)
            {
                line.StationingEntity.RemoveStationEquation(i);
            }

            // 添加零当量
            if (disAlongs != null && dlStns != null)
            {
                int index = 0;
                foreach (var dis in disAlongs)
                {
                    string name = GetExcelColumn(index);
                    // pre needs an entry for each distance. A non-empty entry replaces the column
                    // letter as the equation name, while an empty or null one keeps it, so ["K",
                    // "", "ZK"] gives the names K, B and ZK.
                    if (!string.IsNullOrEmpty(pre[index]))
                    {
                        name = pre[index];
                    }
                    DistanceAlongEntry dys = DistanceAlongEntry.CreateForUI(dis);
                    line.StationingEntity.AddStationEquation(dys, dlStns[index], string.Format("{0}", name));
                    index++;
                }
            }

            // 持久化
            objectSpace.PersistChanges(line);
        }


        /// <summary>
        /// 根据桩号获得长度
        /// </summary>
        /// <param name="road"></param>
        /// <param name="DLStr"></param>
        /// <param name="DLSta"></param>
        /// <returns></returns>
        public static double GetDisFromStation(LinearEntity2dInPlan road,string DLStr,double DLSta)
        {
            double sta = 0;
            if (road.StationingEntity !=null)
            {
                sta = road.StationingEntity.StartStation;
            }
            // Without a name the station is taken as lying before any equation, so the distance is
            // the station minus the start station: start 1000 and DLSta 1250 give 250.
            if (DLStr ==null || DLStr == "")
            {
                return DLSta - sta;
            }
            // Stays as the result when no equation carries the name DLStr.
            double dis = -1000;
            
            StationingEntity sg = road.StationingEntity;
            if (sg == null || sg.StationEquationCount ==0)
            {
                return DLSta - sta;
            }
            int count = sg.StationEquationCount;
            for (int i = 0; i < count; i++)
            {
                StationEquation equation = sg.GetStationEquation(i);
                // The first equation whose Name compares equal to DLStr is used and the search
                // stops.
                if (DLStr.CompareTo(equation.Name) == 0)
                {
                    // Adds the offset from the equation's equivalent station to its
                    // AbsoluteStation: an equation at 500 with equivalent station 1600 and DLSta
                    // 1700 gives 500 + 100 = 600.
                    dis = equation.AbsoluteStation + (DLSta - equation.EquivalentStation);
                    break;
                }
            }
            return dis;
        }

        /// <summary>
        /// 根据桩号获得长度
        /// </summary>
        /// <param name="road"></param>
        /// <param name="index"></param>
        /// <param name="DLSta"></param>
        /// <returns></returns>
        public static double GetDisFromStation(LinearEntity2dInPlan road, int index, double DLSta)
        {
            double sta = 0;
            if (road.StationingEntity != null)
            {
                sta = road.StationingEntity.StartStation;
            }
            
            // Returned when the index reaches past the equations or reading the equation throws.
            double dis = -1000;

            StationingEntity sg = road.StationingEntity;
            if (sg == null || sg.StationEquationCount == 0)
            {
                return DLSta - sta;
            }

            // Index 0 or 1 means the stretch before the first equation; index n reaches equation n
            // - 1. With an equation at distance 0 (as SetEquation adds) this is the files' 1-based
            // stretch number, one less than the index GetStationFromDis hands out.
            if (index <= 1)
            {
                return DLSta - sta;
            }
            int count = sg.StationEquationCount;
            // An index more than one past the last equation is rejected: with 3 equations, index 4
            // goes on and index 5 returns -1000.
            if (count < index - 1)
            {
                return dis;
            }

            try
            {
                // Index count + 1 is clamped to count, so it reads the last equation, just as
                // index count does.
                index = index <= count ? index : count;

                StationEquation equation = sg.GetStationEquation(index - 1);
                dis = equation.AbsoluteStation + (DLSta - equation.EquivalentStation);
            }
            catch (Exception err)
            {
                // The message is shown to the user and the method still returns normally, giving
                // -1000.
                MessageBox.Show(err.Message);
            }
            return dis;
        }

        /// <summary>
        /// 根据长度计算当量桩号和位置
        /// </summary>
        /// <param name="road"></param>
        /// <param name="station"></param>
        /// <param name="prefix"></param>
        /// <param name="index"></param>
        /// <param name="dis"></param>
        public static void GetStationFromDis(LinearEntity2dInPlan road, out double station,out string prefix, out int index, double dis)
        {
            station = 0;
            index = 0;
            prefix = string.Empty;
            double sta = 0;
            if (road.StationingEntity != null)
            {
                sta = road.StationingEntity.StartStation;
            }
            StationingEntity sg = road.StationingEntity;
            if (sg == null || sg.StationEquationCount == 0)
            {
                station = dis + sta;
                return;
            }
            int count = sg.StationEquationCount;
            List<double> dises = new List<double>();
            dises.Add(0);
            for (int i = 0; i < count; i++)
            {
                StationEquation equation = sg.GetStationEquation(i);
                dises.Add(equation.AbsoluteStation);
            }
            dises.Add(road.BaseGeometry.Length);
            int underIndex = 0;
            if (count != 0)
            {
                // Takes the first boundary at or after dis, so a distance exactly on an equation
                // stays in the earlier stretch. The last stretch takes anything at or past its
                // start, including distances beyond the length. With the list above, dis 50 or 100
                // gives 1, 200 gives 2, and 400 or 600 gives 3.
                for (int i = 0; i < dises.Count-1; i++)
                {
                    if (i == dises.Count - 2)
                    {
                        if (dis >= dises[i])
                        {
                            underIndex = i + 1;
                        }
                    }
                    else
                    {
                        if (dis <= dises[i + 1])
                        {
                            underIndex = i + 1;
                            break;
                        }
                    }
                }
            }
            // Stretch 0 or 1 lies before the first equation, so the station is measured from the
            // start station and the prefix stays empty.
            if (underIndex == 1 || underIndex == 0)
            {
                index = underIndex;
                station = dis + sta;
                return;
            }
            // Because dises has a leading 0, stretch n starts at zero-based equation n - 2. For
            // dis 200, underIndex 2 reads equation 0; with that equation at 100 and equivalent
            // station 1600, the station is 200 - 100 + 1600 = 1700, with its Name as prefix.
            StationEquation underEquation = sg.GetStationEquation(underIndex - 1 - 1);
            index = underIndex;
            prefix = underEquation.Name;
            station = dis - underEquation.AbsoluteStation + underEquation.EquivalentStation;
        }

        /// <summary>
        /// 根据长度计算当量桩号和位置
        /// </summary>
        /// <param name="road"></param>
        /// <param name="station"></param>
        /// <param name="prefix"></param>
        /// <param name="dis"></param>
        public static void GetStationFromDis(LinearEntity2dInPlan road, out double station,out string prefix,  double dis)
        {
            // Same boundary search as the overload that also returns the stretch number; only the
            // station and the prefix are reported.
            station = 0;
            prefix = string.Empty;
            double sta = 0;
            if (road.StationingEntity != null)
            {
                sta = road.StationingEntity.StartStation;
            }
            StationingEntity sg = road.StationingEntity;
            if (sg == null || sg.StationEquationCount == 0)
            {
                station = dis + sta;
                return;
            }
            int count = sg.StationEquationCount;
            List<double> dises = new List<double>();
            dises.Add(0);
            for (int i = 0; i < count; i++)
            {
                StationEquation equation = sg.GetStationEquation(i);
                dises.Add(equation.AbsoluteStation);
            }
            dises.Add(road.BaseGeometry.Length);
            int underIndex = 0;
            if (count != 0)
            {
                for (int i = 0; i < dises.Count - 1; i++)
                {
                    if (i == dises.Count - 2)
                    {
                        if (dis >= dises[i])
                        {
                            underIndex = i + 1;
                        }
                    }
                    else
                    {
                        if (dis <= dises[i + 1])
                        {
                            underIndex = i + 1;
                            break;
                        }
                    }
                }
            }
            if (underIndex == 1 || underIndex == 0)
            {
                station = dis + sta;
                return;
            }
            StationEquation underEquation = sg.GetStationEquation(underIndex - 1 - 1);
            prefix = underEquation.Name;
            station = dis - underEquation.AbsoluteStation + underEquation.EquivalentStation;
        }
        /// <summary>
        /// 根据长度计算当量桩号和位置
        /// </summary>
        /// <param name="road"></param>
        /// <param name="station"></param>
        /// <param name="index"></param>
        /// <param name="dis"></param>
        public static void GetStationFromDis(LinearEntity2dInPlan road, out double station,  out int index, double dis)
        {
            // Same boundary search again; the station and the stretch number are reported, with no
            // prefix.
            station = 0;
            index = 0;
            double sta = 0;
            if (road.StationingEntity != null) 
            {
                sta = road.StationingEntity.StartStation;
            }
            StationingEntity sg = road.StationingEntity;
            if (sg == null || sg.StationEquationCount == 0)
            {
                station = dis + sta;
                return;
            }
            int count = sg.StationEquationCount;
            List<double> dises = new List<double>();
            dises.Add(0);
            for (int i = 0; i < count; i++)
            {
                StationEquation equation = sg.GetStationEquation(i);
                dises.Add(equation.AbsoluteStation);
            }
            dises.Add(road.BaseGeometry.Length);
            int underIndex = 0;
            if (count != 0)
            {
                for (int i = 0; i < dises.Count - 1; i++)
                {
                    if (i == dises.Count - 2)
                    {
                        if (dis >= dises[i])
                        {
                            underIndex = i + 1;
                        }
                    }
                    else
                    {
                        if (dis <= dises[i + 1])
                        {
                            underIndex = i + 1;
                            break;
                        }
                    }
                }
            }
            if (underIndex == 1 || underIndex == 0)
            {
                index = underIndex;
                station = dis + sta;
                return;
            }
            StationEquation underEquation = sg.GetStationEquation(underIndex - 1 - 1);
            index = underIndex;
            station = dis - underEquation.AbsoluteStation + underEquation.EquivalentStation;
        }
        /// <summary>
        /// 根据绝对距离计算长度--作废
        /// </summary>
        /// <param name="road"></param>
        /// <param name="absoluteS"></param>
        /// <returns></returns>
        public static double GetDisFromAbsoluteS(LinearEntity2dInPlan road,double absoluteS)
        {
            if (road == null) return 0;
            double baseSta = 0;
            if (road.StationingEntity != null)
            {
                baseSta = road.StationingEntity.StartStation;
            }
            // With start station 1000, 1250 gives 250; station equations are not considered.
            return absoluteS - baseSta;
        }

        /// <summary>
        /// 根据长度计算绝对距离
        /// </summary>
        /// <param name="road"></param>
        /// <param name="dis"></param>
        /// <returns></returns>
        public static double GetAbsoluteSFromDis(LinearEntity2dInPlan road, double dis)
        {
            if (road == null)
                return 0;
            double baseSta = 0;
            if (road.StationingEntity != null)
            {
                baseSta = road.StationingEntity.StartStation;
            }
            // With start station 1000, distance 250 gives 1250; a null road gives 0 rather than
            // the distance.
            return dis + baseSta;
        }

        /// <summary>
        /// 根据长度转化桩号
        /// </summary>
        /// <param name="road"></param>
        /// <param name="dis"></param>
        /// <returns></returns>
        public static string GetBreakSFromDis(LinearEntity2dInPlan road, double dis)
        {
            string detBreakS = "";

            // The text comes entirely from CivilFormatFactory for this road and distance.
            detBreakS = CivilFormatFactory.Instance.FormattedStationByDistance(dis, road);
            return detBreakS;
        }

        /// <summary>
        /// 桩号转距离
        /// </summary>
        /// <param name="road"></param>
        /// <param name="DLStr"></param>
        /// <returns></returns>
        public static double GetDisFromStation(LinearEntity2dInPlan road, string DLStr)
        {
            // Empty text gives 0. Text that parses as a plain number is returned as it is, without
            // subtracting the start station; only text that goes through ParseStation is reduced
            // by StartStation.
            double dis = 0;

            //判空
            if (string.IsNullOrEmpty(DLStr))
                return dis;

            //如果直接是距离
            if (double.TryParse(DLStr, out dis))
                return dis;

            // A failed TryParse has left dis at 0, and this assignment overwrites it.
            dis = CivilFormatFactory.Instance.ParseStation(DLStr, road.StationingEntity);
            //减掉起点
            if (road.StationingEntity != null)
                dis -= road.StationingEntity.StartStation;
            return dis;
        }
    }
}
