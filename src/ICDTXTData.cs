/*
 * Reads a comma-separated text file of numeric rows and builds a horizontal alignment from it with
 * LordevelJM. The constructor keeps only the lines that start with a digit or are a single signed
 * number, numbers them from 0, and reads the start station from row 0. Row 1 then gives the start
 * point and angle. From row 2 on, each row describes one element through a type code in cell 0.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Bentley.CifNET.LinearGeometry;
using Bentley.GeometryNET;
using Bentley.CifNET.Objects;
using LORDEVEL.PublicFunc.Util;

namespace LORDEVEL.PublicFunc
{
    public class ICDTxtData
    {
        private double mStartStation;
        public double StartStation
        {
            get { return mStartStation; }
        }
        Dictionary<int, string[]> mICDdatas;
        public ICDTxtData(string filePath)
        {
            mICDdatas = OpenICDFile(filePath);
            GetStartStation();
        }
        public LinearElement ICDDataToORDLine()
        {
            return BeComePcLinear(mICDdatas);
        }
        /// <summary>
        /// 读取起点桩号
        /// </summary>
        public double GetStartStation()
        {

            // Nothing is caught here. An empty table, as from a missing file, throws
            // KeyNotFoundException, and a non-numeric cell throws FormatException; both escape
            // from the constructor.
            string staString = mICDdatas[0][0];
            mStartStation = Convert.ToDouble(staString);
            return mStartStation;

        }
        private Dictionary<int, string[]> OpenICDFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return new Dictionary<int, string[]>();
            }

            using (StreamReader reader = new StreamReader(filePath, Encoding.Default))
            {
                Dictionary<int, string[]> datas = new Dictionary<int, string[]>();
                string[] datalists = File.ReadAllLines(filePath);
                //找到定线数据开始行
                int num = 0;
                for (int i = 0; i < datalists.Length; i++)
                {
                    Regex rx = new Regex(@"^[0-9]");
                    Regex rx1 = new Regex(@"^(\-|\+)?\d+(\.\d+)?$");
                    // "-12.5" passes only the second pattern and "3,100.0,0" only the first;
                    // "-1,2" and " 5" match neither and are dropped.
                    if (rx1.IsMatch(datalists[i]) || rx.IsMatch(datalists[i]))
                    {
                        string[] stringarray = datalists[i].Split(',');
                        stringarray = stringarray.Where(s => !string.IsNullOrEmpty(s)).ToArray();
                        // num counts only the kept lines, so the keys stay consecutive even where
                        // lines are dropped.
                        datas.Add(num, stringarray);
                        num++;
                    }
                }
                return datas;
            }
        }
        #region 数据加密文本格式转为定线元素
        /// <summary>
        /// Row 1 holds Y in cell 0, X in cell 1 and the start angle in cell 2. Type codes outside 1
        /// to 6 are skipped like 0. -9999 goes where the DPF reader passes its cell 1.
        /// </summary>
        static LinearElement BeComePcLinear(Dictionary<int, string[]> datas)
        {
            string[] data1 = datas[1];
            DPoint3d pt0 = DPoint3d.Zero;
            pt0.X = Convert.ToDouble(data1[1]);
            pt0.Y = Convert.ToDouble(data1[0]);
            double d_AZ = LordevelJM.ToTanAngle(double.Parse(data1[2]));
            double d_R0 = 0, d_R1 = 0, d_arc_length = 0;
            Hand hand = Hand.Left;
            LordevelJM lordevelJM = new LordevelJM(pt0, d_AZ);
            for (int i = 2; i < datas.Count; i++)
            {
                string[] data = datas[i];
                int dataType = Convert.ToInt32(data[0]);
                if (dataType == 0)
                {
                    continue;
                }
                else if (dataType == 1)
                {
                    // Type 1 is a line whose length is in cell 1; d_R0 is reused here to hold that
                    // length.
                    d_R0 = Convert.ToDouble(data[1]);
                    lordevelJM.AddLine(d_R0, -9999, true);
                }
                else if (dataType == 2)
                {
                    // Type 2 is an arc with its radius in cell 1 and its length in cell 2. Cell 3
                    // equal to 1 gives Right and anything else gives Left.
                    double d_Radius = Convert.ToDouble(data[1]);
                    d_R0 = double.Parse(data[2]);
                    hand = Convert.ToInt32(data[3]) == 1 ? Hand.Right : Hand.Left;
                    lordevelJM.AddArc(d_Radius, d_R0, hand, -9999, true);
                }
                else if (dataType == 3)
                {
                    // Type 3 passes R0 as 0, with R1 from cell 1 and the length from cell 2. The
                    // arguments go as R0, length, R1, unlike AddSprial.
                    d_R1 = Convert.ToDouble(data[1]);
                    d_R0 = 0;
                    d_arc_length = Convert.ToDouble(data[2]);
                    hand = Convert.ToInt32(data[3]) == 1 ? Hand.Right : Hand.Left;
                    lordevelJM.AddSprial2(d_R0, d_arc_length, d_R1, hand, -9999, true);
                }
                else if (dataType == 4)
                {
                    // Type 4 takes both radii but sends a length of 0.
                    d_R1 = Convert.ToDouble(data[1]);
                    d_R0 = Convert.ToDouble(data[2]);
                    d_arc_length = 0;
                    hand = Convert.ToInt32(data[3]) == 1 ? Hand.Right : Hand.Left;
                    lordevelJM.AddSprial2(d_R0, d_arc_length, d_R1, hand, -9999, true);
                }
                else if (dataType == 5 || dataType == 6)
                {
                    // Types 5 and 6 are handled alike: R1 in cell 1, R0 in cell 2, the length in
                    // cell 3, and the hand flag moved to cell 4.
                    d_R1 = Convert.ToDouble(data[1]);
                    d_R0 = Convert.ToDouble(data[2]);
                    d_arc_length = Convert.ToDouble(data[3]);
                    hand = Convert.ToInt32(data[4]) == 1 ? Hand.Right : Hand.Left;
                    lordevelJM.AddSprial2(d_R0, d_arc_length, d_R1, hand, -9999, true);
                }
            }
            return lordevelJM.GetLinearElement();
        }



        #endregion
    }
}
