/*
 * Reads a plain-text road plan file and turns each LINE, ARC or SPIRAL row into points and radii.
 * ReadPMXFile must run after SetFile: it stores the element rows and takes the start station from
 * the other rows. Callers then loop up to GetEntityCount, check GetEntityType and call the
 * matching GetLine, GetArc or GetSpiral. Each of these writes its results into the public fields,
 * so the fields must be read before the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bentley.Interop.MicroStationDGN;

namespace LORDEVEL.PublicFunc.OpenCellUtility
{
    /// <summary>
    /// 读取宝马平面pmx文件：";; NE"，路线名与起点桩号，STARTPOINT、LINE、ARC、SPIRAL 行；
    /// 坐标先Y后X，方位角为度。逐个单元给出起终点、圆心、半径等数据
    /// </summary>
    public class BMRoadFileProcessor
    {
        string m_fileName;
        /// <summary>
        /// Stays 0 when no row gives it, and each later name row overwrites it. A name row whose
        /// last item doesn't parse sets it back to 0, since TryParse writes 0 on failure.
        /// </summary>
        double m_startStation = 0;
        List<string[]> m_entities = new List<string[]>();

        /// <summary>
        /// Results of the latest Get call. GetSpiral sets only m_start, so m_end and m_center keep
        /// their earlier values after it.
        /// </summary>
        public Point3d m_start;
        public Point3d m_end;
        public Point3d m_center;
        /// <summary>圆弧半径，右偏为负</summary>
        public double m_r;
        public double m_R1;
        public double m_R2;
        public double m_L;
        /// <summary>缓和曲线偏向：左偏1，右偏-1</summary>
        public int m_dir;
        /// <summary>缓和曲线起点切线方向（弧度，自X轴逆时针）</summary>
        public double m_startAngle;

        public void SetFile(string fileName)
        {
            m_fileName = fileName;
        }

        public void ReadPMXFile()
        {
            // Cleared so that reading again replaces the rows rather than adding to them.
            m_entities.Clear();
            foreach (string line in File.ReadAllLines(m_fileName))
            {
                string[] strArr = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Blank rows and rows starting with ';', such as the ';; NE' header, are skipped.
                // Keywords are matched case-sensitively, and any other row except STARTPOINT is
                // taken as the name row.
                if (strArr.Length == 0 || strArr[0].StartsWith(";")) continue;
                if (strArr[0] == "LINE" || strArr[0] == "ARC" || strArr[0] == "SPIRAL")
                {
                    m_entities.Add(strArr);
                }
                else if (strArr[0] != "STARTPOINT")
                {
                    // 路线名行：最后一项为起点桩号
                    double.TryParse(strArr[strArr.Length - 1], out m_startStation);
                }
            }
        }

        public double GetStartStation()
        {
            return m_startStation;
        }

        public int GetEntityCount()
        {
            return m_entities.Count;
        }

        /// <summary>
        /// 1直线，2圆弧，3缓和曲线
        /// </summary>
        public int GetEntityType(int i)
        {
            switch (m_entities[i][0])
            {
                case "LINE": return 1;
                case "ARC": return 2;
                default: return 3;
            }
        }

        /// <summary>
        /// LINE 长度 方位角 Y X
        /// </summary>
        public int GetLine(int i)
        {
            string[] strArr = m_entities[i];
            // A row of another kind returns 0 and leaves the fields as they were.
            if (GetEntityType(i) != 1) return 0;
            double length = double.Parse(strArr[1]);
            double dir = ToDirection(strArr[2]);
            m_start = ToPoint(strArr[3], strArr[4]);
            // Offset adds length·cos to X and length·sin to Y: start (0,0), direction 0 and length
            // 100 give an end at (100,0).
            m_end = Offset(m_start, dir, length);
            return 1;
        }

        /// <summary>
        /// ARC L/R 半径 长度 方位角 Y X
        /// </summary>
        public int GetArc(int i)
        {
            string[] strArr = m_entities[i];
            if (GetEntityType(i) != 2) return 0;
            // Only 'L' turns left (+1); any other value turns right (-1). The centre lies one
            // radius from the start, a quarter turn toward that side.
            int side = strArr[1] == "L" ? 1 : -1;
            double r = double.Parse(strArr[2]);
            double length = double.Parse(strArr[3]);
            double dir = ToDirection(strArr[4]);
            m_start = ToPoint(strArr[5], strArr[6]);
            m_center = Offset(m_start, dir + side * Math.PI / 2.0, r);
            // 圆心指向终点的方向：圆心指向起点的方向转过圆心角
            double endAngle = dir - side * Math.PI / 2.0 + side * length / r;
            // For example, a left arc with radius 100, length 157.08, direction 0 and start (0,0)
            // has its centre at (0,100). Its endAngle is 0 - π/2 + π/2 = 0, so it ends at
            // (100,100).
            m_end = Offset(m_center, endAngle, r);
            m_r = side * r;
            return 1;
        }

        /// <summary>
        /// SPIRAL L/R 起点半径 终点半径 长度 方位角 Y X（半径0为直线端）
        /// </summary>
        public int GetSpiral(int i)
        {
            string[] strArr = m_entities[i];
            if (GetEntityType(i) != 3) return 0;
            m_dir = strArr[1] == "L" ? 1 : -1;
            m_R1 = double.Parse(strArr[2]);
            m_R2 = double.Parse(strArr[3]);
            m_L = double.Parse(strArr[4]);
            m_startAngle = ToDirection(strArr[5]);
            m_start = ToPoint(strArr[6], strArr[7]);
            return 1;
        }

        static double ToDirection(string azimuthDegrees)
        {
            return Util.LordevelJM.ToTanAngle(double.Parse(azimuthDegrees) * Math.PI / 180.0);
        }

        /// <summary>
        /// Takes Y first to follow the file's order; Z stays 0.
        /// </summary>
        static Point3d ToPoint(string y, string x)
        {
            Point3d pt = new Point3d();
            pt.X = double.Parse(x);
            pt.Y = double.Parse(y);
            return pt;
        }

        static Point3d Offset(Point3d pt, double angle, double distance)
        {
            Point3d result = pt;
            result.X += distance * Math.Cos(angle);
            result.Y += distance * Math.Sin(angle);
            return result;
        }
    }
}

namespace LORDEVEL.PublicFunc
{
    public partial class AlignmentBMFile
    {
        LORDEVEL.PublicFunc.OpenCellUtility.BMRoadFileProcessor mbmProcessor;
    }
}
