/*
 * Reads plain-text road data files. A base class loads the non-comment lines of a file and splits
 * them on spaces. Three subclasses turn that content into chainage equations on an existing road,
 * a profile element or a plan alignment. DLBMFile and ProfileZDMFile read lines through
 * ReadFileLines, while AlignmentBMFile reads its file through a BMRoadFileProcessor created in its
 * constructor. ProfileZDMFile.ToIndex turns a letter prefix into a number and is also used by
 * BMExcel.CreateZD.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Objects;
using Bentley.CifNET.GeometryModel;

namespace LORDEVEL.PublicFunc
{
    public class DataTextFile
    {
        protected string m_fileName;
        public string m_roadName;
        /// <summary>
        /// AlignmentBMFile fills this in its constructor; otherwise it stays 0 unless set through
        /// StartStation.
        /// </summary>
        double m_startStation = 0;
        public double StartStation { set { m_startStation = value; } get { return m_startStation; } }
        public DataTextFile(string fileName)
        {
            this.m_fileName = fileName;
        }
        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        public virtual LinearComplex ConvertAlignmentToPC()
        { return null; }
        /// <summary>
        /// Only the space character separates tokens, and runs of spaces give no empty tokens, so
        /// "1  2" yields two tokens; tabs are not separators.
        /// </summary>
        protected string[] SplitStringToArray(string str)
        {
            char[] delimiterChars = { ' ' };
            string[] strArr = str.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            return strArr;
        }
        /// <summary>
        /// Returns an empty list for a missing file. Each line is trimmed, cut at its first '#',
        /// then cut at its first ';', and dropped if nothing is left, so every returned line is
        /// non-empty. Trimming happens before the cuts, so "1 2 # x" keeps a trailing space.
        /// </summary>
        public static List<string> ReadFileLines(string filename)
        {
            if (!System.IO.File.Exists(filename)) return new List<string>();
            System.IO.StreamReader sr;
            List<string> lines = new List<string>();
            try
            {
                using (sr = new System.IO.StreamReader(filename, System.Text.Encoding.Default))
                {
                    string str = "";
                    while (!sr.EndOfStream)
                    {
                        str = sr.ReadLine();
                        str = str.Trim();
                        if (str.Contains("#"))
                        {
                            str = str.Substring(0, str.IndexOf("#"));
                        }
                        if (str.Contains(";"))
                        {
                            str = str.Substring(0, str.IndexOf(";"));
                        }

                        if (!String.IsNullOrEmpty(str))
                            lines.Add(str);
                    }
                    sr.Close();
                }
            }
            catch (System.Exception ex)
            {
                // On a read error the message is shown and the lines gathered before the failure
                // are still returned.
                System.Windows.Forms.MessageBox.Show("Failed to read pcl file [" + filename + "], caught exception:\n" + ex.ToString(),
                "Exception", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            return lines;
        }
    }
    public class DLBMFile : DataTextFile
    {
        List<double> mDisAlongs = new List<double>();
        List<double> mDLStns = new List<double>();
        public DLBMFile(string fileName) : base(fileName) { }
        public List<double> DisAlongs { get { return mDisAlongs; } }
        public List<double> DLStns { get { return mDLStns; } }

        /// <summary>
        /// road must not be null, since its StationingEntity is read. The first returned line is
        /// skipped, and lines starting with a letter are ignored. Each line of exactly two tokens
        /// becomes one equation, station first and then length. SetEquation runs once after all
        /// equations are added.
        /// </summary>
        public void ReadDLFile(IObjectSpace objectSpace, Bentley.CifNET.GeometryModel.LinearEntity2dInPlan road)
        {
            mDisAlongs.Clear();
            mDLStns.Clear();
            LORDEVEL.PublicFunc.Util.LordevelDl dl = new LORDEVEL.PublicFunc.Util.LordevelDl(road, objectSpace);

            List<string> lines = DataTextFile.ReadFileLines(m_fileName);
            double startstn = 0;
            if (road.StationingEntity != null)
            {
                startstn = road.StationingEntity.StartStation;
            }
            int count = lines.Count;
            string filestr = string.Empty;
            List<double> pStatons = new List<double>();
            List<double> pLengths = new List<double>();
            for (int i = 1; i < count; i++)//从第2行开始读数据
            {
                filestr = lines[i];
                // Indexing filestr[0] cannot fail, because ReadFileLines drops empty lines.
                if (!char.IsLetter(filestr[0]))
                {
                    string[] strArr = SplitStringToArray(filestr);
                    if (strArr.Length == 2)
                    {
                        // A non-numeric token makes Double.Parse throw, and nothing here catches
                        // it.
                        double dMilepost = Double.Parse(strArr[0]);
                        double dLength = Double.Parse(strArr[1]);
                        pStatons.Add(dMilepost);
                        pLengths.Add(dLength);
                    }
                }
            }

            for (int i = 0; i < pStatons.Count; i++)
            {
                LORDEVEL.PublicFunc.Util.LordevelDl.LordevelDlData dData = new LORDEVEL.PublicFunc.Util.LordevelDl.LordevelDlData(pStatons[i], pLengths[i], "", "");
                dl.AddEquation(dData);
            }
            dl.SetEquation(true, false);
        }
    }
    public class ProfileZDMFile : DataTextFile
    {
        public ProfileZDMFile(string fileName) : base(fileName) { }
        /// <summary>
        /// Builds one point per line with at least three tokens: the distance along road, then the
        /// next two tokens as Y and Z. A four-token line skips its first token. Returns null only
        /// on an index error; other parse errors reach the caller.
        /// </summary>
        public ProfileElement ConvertProfileToPC(Bentley.CifNET.GeometryModel.LinearEntity2dInPlan road)
        {
            List<Bentley.GeometryNET.DPoint3d> pts = new List<Bentley.GeometryNET.DPoint3d>();
            try
            {
                List<string> lines = DataTextFile.ReadFileLines(m_fileName);
                double dis = 0;
                int m_line = 0;
                for (int i = 0; i < lines.Count; ++i)
                {
                    string[] strArr = SplitStringToArray(lines[i]);
                    if (strArr.Length >= 3)
                    {
                        int index = 0;
                        if (strArr.Length == 4) index = 1;
                        char ch = strArr[index].ToCharArray()[0];
                        string sign = string.Empty;
                        if (ch == '-')
                        {
                            sign = "-";
                        }
                        if (strArr[index].Contains("_"))//有标志
                        {
                            string[] station = strArr[index].Split('_');
                            string stn = station[0];
                            int hdno = -1;

                            if (station.Length == 2)
                            {
                                hdno = Convert.ToInt32(station[1]);
                            }
                            dis = Util.DLUtil.GetDisFromStation(road, hdno - 1, Convert.ToDouble(stn));
                        }
                        else
                        {
                            // Capital letters give the index, and digits, commas and dots give the
                            // value, the same split BMExcel.CreateZD uses.
                            m_line = ToIndex(System.Text.RegularExpressions.Regex.Replace(strArr[index], "[^A-Z]+", ""));
                            string value = System.Text.RegularExpressions.Regex.Replace(strArr[index], "[^0-9,.]+", "");
                            string newStation = sign + value;
                            dis = Util.DLUtil.GetDisFromStation(road, m_line, Double.Parse(newStation)); // 累计里程为相对于起点桩号的距离
                        }
                        Bentley.GeometryNET.DPoint3d pt = Bentley.GeometryNET.DPoint3d.Zero;
                        pt.X = dis;
                        pt.Y = Double.Parse(strArr[index + 1]);
                        pt.Z = Double.Parse(strArr[index + 2]);
                        pts.Add(pt);
                    }
                }
            }
            catch (System.IndexOutOfRangeException e)
            {
                System.Windows.Forms.MessageBox.Show(e.ToString());
                return null;
            }

            return Util.ProfileUtil.CreateProFromSolpeChangePts(pts);
        }
        /// <summary>
        /// 将列标转化为数字
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static int ToIndex(string columnName)
        {
            // Empty or null input gives 0; otherwise the letters are read as bijective base 26:
            // "A" = 1, "Z" = 26, "AA" = 27, "AB" = 28.
            if (string.IsNullOrEmpty(columnName)) return 0;
            // Throws when the text contains no letter A–Z in either case; both callers pass text
            // already stripped to capitals.
            if (!System.Text.RegularExpressions.Regex.IsMatch(columnName.ToUpper(), "[A-Z]+"))
            {
                throw new Exception(columnName + "字符非法");
            }
            int index = 0;
            char[] chars = columnName.ToUpper().ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // Each letter is weighted by 26 to the power of the number of letters after it,
                // e.g. "BC" = 2·26 + 3 = 55.
                index += ((int)chars[i] - (int)'A' + 1) * (int)Math.Pow(26, chars.Length - i - 1);
            }
            return index;
        }
    }
    public partial class AlignmentBMFile : DataTextFile
    {
        /// <summary>
        /// Reading happens here: the processor is given the file, reads it, and is then asked for
        /// the start station, so StartStation is set as soon as the object exists.
        /// </summary>
        public AlignmentBMFile(string fileName) : base(fileName) {
            
            mbmProcessor = new LORDEVEL.PublicFunc.OpenCellUtility.BMRoadFileProcessor();
            mbmProcessor.SetFile(m_fileName);
            mbmProcessor.ReadPMXFile();
            this.StartStation = mbmProcessor.GetStartStation();
        }
        /// <summary>
        /// Converts the processor's entities in index order, where type 1 is a line, 2 an arc and 3
        /// a spiral. An entity is used only when its Get call returns 1; unknown types and failed
        /// reads are skipped.
        /// </summary>
        public override LinearComplex ConvertAlignmentToPC()
        {
            if (mbmProcessor == null) return null;
            List<LinearElement> linearelements = new List<LinearElement>();
            for (int i = 0; i < mbmProcessor.GetEntityCount(); i++)
            {
                LinearElement linearelement = null;
                int geometryType = mbmProcessor.GetEntityType(i);
                //直线
                if (geometryType == 1)
                {
                    if (mbmProcessor.GetLine(i) == 1)
                    {
                        // The end points come from the processor's m_ fields after the GetLine(i)
                        // call; the arc and spiral branches read their values the same way.
                        Bentley.Interop.MicroStationDGN.Point3d startPt = mbmProcessor.m_start;
                        Bentley.Interop.MicroStationDGN.Point3d endPt = mbmProcessor.m_end;
                        linearelement = Util.AlignmentUtil.ConvertLine(startPt, endPt);
                    }
                }
                else if (geometryType == 2)//圆弧
                {
                    if(mbmProcessor.GetArc(i)==1)
                    {
                        Bentley.Interop.MicroStationDGN.Point3d centerPt = mbmProcessor.m_center;
                        Bentley.Interop.MicroStationDGN.Point3d startPt = mbmProcessor.m_start;
                        Bentley.Interop.MicroStationDGN.Point3d endPt = mbmProcessor.m_end;
                        double r =mbmProcessor.m_r;
                        // A negative m_r gives direction 1, and any other value gives -1.
                        linearelement = Util.AlignmentUtil.ConvertArc(centerPt, startPt, endPt, r < 0 ? 1 : -1);
                    }
                }
                else if (geometryType == 3)//缓和曲线
                {
                    if (mbmProcessor.GetSpiral(i) == 1)
                    {
                        Bentley.Interop.MicroStationDGN.Point3d startPt = mbmProcessor.m_start;
                        double r1 = mbmProcessor.m_R1;
                        double r2 = mbmProcessor.m_R2;
                        double length = mbmProcessor.m_L;
                        int direct = mbmProcessor.m_dir;
                        double sangle = mbmProcessor.m_startAngle;
                        // The processor's direction is passed with its sign flipped.
                        linearelement = Util.AlignmentUtil.ConvertSpiral(startPt, r1, r2, length, sangle, -direct);
                    }
                }
                if (linearelement != null)
                {
                    linearelements.Add(linearelement);
                }
            }
            // Returns null when no entity converted; otherwise the complex holds the elements in
            // entity order.
            if (linearelements.Count == 0) return null;
            return new LinearComplex(linearelements.ToArray());
        }
    }
}
