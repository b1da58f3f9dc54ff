/*
 * Collects station-equation records for one road and converts them to and from the equations
 * stored on it. AddEquation adds records. SetEquation sorts them by back station, turns the
 * station gaps into cumulative distances along the road and hands the lists to DLUtil, which
 * replaces the road's equations and persists it. Writing needs the constructor that takes an
 * object space. GetEquation works in reverse, rebuilding records from the stored equations without
 * using the collected ones.
 */
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.Objects;
using System;
using System.Collections.Generic;

namespace LORDEVEL.PublicFunc.Util
{
    public class LordevelDl
    {
        /// <summary>
        /// 道路
        /// </summary>
        LinearEntity2dInPlan m_road = null;

        /// <summary>
        /// 映射
        /// </summary>
        private IObjectSpace m_objectSpace = null;

        /// <summary>
        /// 设置或获取零当量
        /// </summary>
        List<LordevelDlData> m_datas = new List<LordevelDlData>();

        /// <summary>
        /// 构造函数-带映射
        /// </summary>
        /// <param name="road"></param>
        /// <param name="objectSpace"></param>
        public LordevelDl(LinearEntity2dInPlan road, IObjectSpace objectSpace)
        {
            m_road = road;
            m_objectSpace = objectSpace;
        }

        /// <summary>
        /// 构造函数-不带映射
        /// </summary>
        /// <param name="road"></param>
        public LordevelDl(LinearEntity2dInPlan road)
        {
            // The object space stays null here, so SetEquation on an instance built this way
            // returns without writing.
            m_road = road;
        }
        public void AddEquation(LordevelDlData data)
        {
            if (data != null)
            {
                // Records accumulate across calls and are not checked for duplicates.
                m_datas.Add(data);
            }
        }

        /// <summary>
        /// 设置零当量
        /// </summary>
        /// <param name="QDTJdl">加入起点桩号</param>
        public void SetEquation(bool QDTJdl = true,bool usePer = false)
        {
            if (m_datas == null || m_road == null || m_objectSpace == null)
            {
                return;
            }
            double sta = 0;
            if(m_road.StationingEntity != null)
            {
                sta = m_road.StationingEntity.StartStation;
            }

            List<double> beforeStations = new List<double>();
            List<double> nextStations = new List<double>();
            List<string> prefixStrings = new List<string>();

            double beforeSta = sta;
            double total_dis = 0;
            // Sorting by BeforeStation puts the records in station order. List.Sort is not stable,
            // so records with equal BeforeStation may swap.
            m_datas.Sort();
            for (int i = 0; i < m_datas.Count; i++)
            {
                double jl = 0;
                // The distance grows by the gap between this record's back station and the
                // previous record's ahead station, or the start station for the first record.
                // Start 1000 with records 1500→1600 and 2000→2100 gives distances 500 and 500 +
                // 400 = 900.
                double dis = m_datas[i].BeforeStation - beforeSta+ jl;
                total_dis += (dis);
                beforeSta = m_datas[i].NextStation;
                beforeStations.Add(total_dis);
                nextStations.Add(m_datas[i].NextStation);
                prefixStrings.Add(m_datas[i].NextStationPrex);
            }
            if (QDTJdl && m_datas.Count>0)
            {
                // When the first distance is not already 0 (within 0.001), an equation is added at
                // 0 with the start station, so the stretch before the first record becomes a named
                // equation too.
                if(Math.Abs(beforeStations[0] - 0) > 0.001)
                {
                    beforeStations.Insert(0, 0);
                    nextStations.Insert(0, sta);
                    // The start stretch is named by the first equation's back prefix.
                    prefixStrings.Insert(0, m_datas[0].BeforeStationPrex);
                }
                
            }
            // With usePer, equations are named from NextStationPrex, and empty entries fall back
            // to column letters A, B, and so on; without it, letters alone are used.
            if (usePer)
            {
                DLUtil.SetDLStation2(m_objectSpace, m_road, beforeStations, nextStations, prefixStrings);
            }
            else
            {   
                DLUtil.SetDLStation(m_objectSpace, m_road, beforeStations, nextStations);
            }

        }

        /// <summary>
        /// 零当量实体
        /// </summary>
        public class LordevelDlData :IComparable
        {
            /// <summary>
            /// 距离
            /// </summary>
            public double Dis =0;
            /// <summary>
            /// 桩号
            /// </summary>
            public double BeforeStation;
            /// <summary>
            /// Station ahead of the equation, paired with BeforeStation behind it.
            /// </summary>
            public double NextStation;
            /// <summary>
            /// Names of the stretches behind and ahead. SetEquation reads only the first record's
            /// BeforeStationPrex, plus each record's NextStationPrex.
            /// </summary>
            public string BeforeStationPrex;
            public string NextStationPrex;

            public LordevelDlData(double beforeStation, double nextStation, string beforeStationPrex = "", string nextStationPrex = "")
            {
                BeforeStation = beforeStation;
                NextStation = nextStation;
                BeforeStationPrex = beforeStationPrex;
                NextStationPrex = nextStationPrex;
            }

            /// <summary>
            /// Orders only by BeforeStation; a null or non-LordevelDlData argument makes a null
            /// access here.
            /// </summary>
            public int CompareTo(object obj)
            {
                LordevelDlData a = obj as LordevelDlData;
                return BeforeStation.CompareTo(a.BeforeStation );
            }
        }


        /// <summary>
        /// 获得已结果的零当量
        /// </summary>
        /// <returns></returns>
        public List<LordevelDlData> GetEquation()
        {
            List<LordevelDlData> result = new List<LordevelDlData>();

            double sta = 0;
            if (m_road.StationingEntity != null)
            {
                sta = m_road.StationingEntity.StartStation;
            }
            int count = 0;
            // Without a stationing entity the count stays 0, and an empty list is returned.
            if (m_road.StationingEntity != null)
            {
                count = m_road.StationingEntity.StationEquationCount;
            }

            double beforeSta = sta;
            double total_dis = 0;
            string beforePrefix = "";
            string nextPrefix="";
            for (int i = 0; i < count; i++)
            {
                // Rebuilds the back station as the previous equivalent station plus the distance
                // since the previous equation. With start 1000 and equations at 500 (1600) and 900
                // (2100), this gives 1500 and 1600 + 400 = 2000, which reverses SetEquation. An
                // equation that SetEquation placed at distance 0 comes back as a record from the
                // start station to itself.
                double dis = m_road.StationingEntity.GetStationEquation(i).AbsoluteStation +  beforeSta - total_dis;
                double nextSta = m_road.StationingEntity.GetStationEquation(i).EquivalentStation;
                nextPrefix = m_road.StationingEntity.GetStationEquation(i).Name;

                LordevelDlData data = new LordevelDlData(dis, nextSta, beforePrefix, nextPrefix);
                // Dis is filled only here, from the equation's own distance entry; SetEquation
                // does not read it.
                data.Dis = m_road.StationingEntity.GetStationEquation(i).DistanceAlongEntryReference.Value;
                result.Add(data);

                beforeSta = nextSta;
                beforePrefix = nextPrefix;
                total_dis = m_road.StationingEntity.GetStationEquation(i).AbsoluteStation;
            }

            return result;
        }
    }
}
