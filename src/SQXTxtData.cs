/*
 * Builds a vertical profile from a whitespace-separated text file of station points, converting
 * each station to a distance along the plan alignment given to the constructor. The file is parsed
 * once at construction. SQXDataToORDLine turns the rows into points and passes them to ProfileUtil
 * in file order.
 */
using Bentley.CifNET.LinearGeometry;
using Bentley.GeometryNET;
using Bentley.CifNET.Objects;
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using LORDEVEL.PublicFunc.Util;
using Bentley.CifNET.GeometryModel;

namespace LORDEVEL.PublicFunc
{
    public class SQXTxtData
    {
        Dictionary<int, string[]> mSQXdatas;
        LinearEntity2dInPlan mplan;
        public SQXTxtData(string filePath, LinearEntity2dInPlan plan)
        {
            mSQXdatas = OpenSQXFile(filePath);
            mplan = plan;
        }
        /// <summary>
        /// A missing file gives an empty table, so no points reach ProfileUtil.
        /// </summary>
        private Dictionary<int, string[]> OpenSQXFile(string filePath)
        {
            if (!File.Exists(filePath))
            {

                return mSQXdatas = new Dictionary<int, string[]>();
            }

            using (StreamReader reader = new StreamReader(filePath, Encoding.Default))
            {
                Dictionary<int, string[]> datas = new Dictionary<int, string[]>();
                string[] datalists = File.ReadAllLines(filePath);
                // Blank lines are skipped; rows are keyed in order from 0.
                for (int i = 0; i < datalists.Length; i++)
                {
                    string[] stringarray = Regex.Split(datalists[i], "\\s+");
                    stringarray = stringarray.Where(s => !string.IsNullOrEmpty(s)).ToArray();
                    if (stringarray.Length == 0) continue;
                    datas.Add(datas.Count, stringarray);
                }
                return datas;
            }

        }
        public ProfileElement SQXDataToORDLine()
        {
            return BeComePcLinear(mSQXdatas, mplan);
        }
        #region 数据加密文本格式转为定线元素
        static ProfileElement BeComePcLinear(Dictionary<int, string[]> datas, LinearEntity2dInPlan plan)
        {

            List<DPoint3d> pts = new List<DPoint3d>();
            for (int i = 0; i < datas.Count; i++)
            {
                string[] data1 = datas[i];
                var pt = DPoint3d.Zero;
                // "1250.5_2" splits into "1250.5" and index 2. Without a '_', the index stays -1.
                // With two or more, it also stays -1 and only the text before the first '_' is
                // used.
                var statesrings = data1[0].Split('_');
                string s = statesrings[0];
                int index = -1;
                if (statesrings.Length == 2)
                {
                    index = Convert.ToInt32(statesrings[1]);
                }
                // 根据桩号计算断链里程
                var sta = DLUtil.GetDisFromStation(plan, index, Convert.ToDouble(s));
                pt.X = sta;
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



        #endregion
    }
}
