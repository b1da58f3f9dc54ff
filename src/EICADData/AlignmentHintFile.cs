/*
 * Reads a plain-text horizontal alignment into a linear element. The third line is a header whose
 * column 0 picks how the start point and start bearing are found: from two coordinates, from a
 * given angle, or from positions on an optional main road. Each later group of three lines adds
 * one line, arc or spiral to a LordevelJM builder, in file order. GetDVector3d turns main-road
 * station/offset pairs into plan points for that case. Any exception shows a message box and gives
 * null.
 */
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using System.Text.RegularExpressions;
using Bentley.GeometryNET;
using LORDEVEL.PublicFunc.Util;
using LORDEVEL.SDK.Tools.OpenXML;
using MessageBox = System.Windows.Forms.MessageBox;
using System;
using System.Collections.Generic;

namespace LORDEVEL.PublicFunc.EICADData
{
    public partial class HintTextData
    {
        /// <summary>
        /// 平曲线文件处理
        /// </summary>
        public class AlignmentHintFile : DataTextFile
        {
            /// <summary>
            /// Reads a horizontal alignment text file into a linear element built through
            /// LordevelJM.
            /// </summary>
            public AlignmentHintFile(string fileName) : base(fileName)
            {

            }
            /// <summary>
            /// Turns two station/offset positions on the main road into plan points and returns the
            /// vector from the first to the second, passing the second out through pt. Stations
            /// become distances by subtracting the road's start station, or 0 when it has no
            /// stationing. For example, on a road starting at 1000, station 1250 with offset 3
            /// gives the point 250 along the base geometry and 3 off it. A null road gives a zero
            /// vector and a zero pt.
            /// </summary>
            private DVector3d GetDVector3d(LinearEntity2dInPlan ZhuRoad, double ZhuRoadStartStation,
                double ZhuRoadStartoffset, double ZhuRoadEndStation, double ZhuRoadEndoffset, out DPoint3d pt)
            {
                pt = DPoint3d.Zero;
                if (ZhuRoad != null)
                {
                    double zhuRoadStartStation = 0.0;
                    if (ZhuRoad.StationingEntity != null)
                        zhuRoadStartStation = ZhuRoad.StationingEntity.StartStation;
                    double ZhuRoadStartDistance = ZhuRoadStartStation - zhuRoadStartStation;
                    double ZhuRoadEndDistance = ZhuRoadEndStation - zhuRoadStartStation;

                    LinearPoint PointStart = ZhuRoad.BaseGeometry.GetPointAtDistanceOffset(ZhuRoadStartDistance, ZhuRoadStartoffset);
                    LinearPoint PointEnd = ZhuRoad.BaseGeometry.GetPointAtDistanceOffset(ZhuRoadEndDistance, ZhuRoadEndoffset);
                    DVector3d dVector = new DVector3d(PointStart.Coordinates, PointEnd.Coordinates);
                    pt = PointEnd.Coordinates;
                    return dVector;
                }
                return DVector3d.Zero;
            }
            public LinearElement ConvertAlignmentToPC1(LinearEntity2dInPlan ZhuRoad = null)
            {
                try
                {
                    var startPoint = new DPoint3d();
                    var endPoint = new DPoint3d();
                    double kd, ks, ass, L;
                    int a;
                    List<String> lines = DataTextFile.ReadFileLines(m_fileName, true);
                    if (lines == null)
                    {
                        return null;
                    }

                    // Columns are split on runs of whitespace, so a line with leading spaces has
                    // an empty column 0 and matches no mode. With no mode matched, the start stays
                    // at the origin with bearing 0. Column 1 is the start station.
                    string[] JDData = Regex.Split(lines[2], "\\s+");
                    double startangle = 0;
                    StartStation = double.Parse(JDData[1]);
                    DPoint3d start = DPoint3d.Zero;
                    // Mode 0: columns 2–5 hold two points written Y first, then X. The bearing is
                    // the plan direction from the first point to the second, and the alignment
                    // starts at the second point.
                    if (JDData[0].Equals("0"))
                    {
                        DPoint3d point1 = DPoint3d.Zero;
                        DPoint3d point2 = DPoint3d.Zero;
                        point1.X = double.Parse(JDData[3]);
                        point1.Y = double.Parse(JDData[2]);
                        point2.X = double.Parse(JDData[5]);
                        point2.Y = double.Parse(JDData[4]);
                        DVector3d Vc = new DVector3d(point1, point2);
                        startangle = Vc.AngleXY.Radians;
                        start.X = double.Parse(JDData[5]);
                        start.Y = double.Parse(JDData[4]);
                    }
                    else if (JDData[0].Equals("1"))
                    {
                        // Mode 1: column 2 is turned into a bearing by ToTanAngle, and the start
                        // point is read Y-then-X from columns 4 and 5.
                        startangle = LordevelJM.ToTanAngle(double.Parse(JDData[2]));
                        start.X = double.Parse(JDData[5]);
                        start.Y = double.Parse(JDData[4]);
                    }
                    else if (JDData[0].Equals("2"))
                    {
                        // Mode 2: columns 2–5 give the start station, start offset, end station
                        // and end offset on the main road. Without a main road the start stays at
                        // the origin with bearing 0.
                        if (ZhuRoad != null)
                        {
                            double ZhuRoadStartStation = double.Parse(JDData[2]);
                            double ZhuRoadStartoffset = double.Parse(JDData[3]);
                            double ZhuRoadEndStation = double.Parse(JDData[4]);
                            double ZhuRoadEndoffset = double.Parse(JDData[5]);
                            var s = GetDVector3d(ZhuRoad, ZhuRoadStartStation, ZhuRoadStartoffset, ZhuRoadEndStation, ZhuRoadEndoffset, out start);
                            startangle = s.AngleXY.Radians;
                        }
                    }

                    else if (JDData[0].Equals("3"))
                    {
                        if (ZhuRoad != null)
                        {
                            // Mode 3: the bearing is the road's tangent at the station in column 4
                            // plus the angle from column 2, converted by ToTanAngle.
                            double xietu = LordevelJM.ToTanAngle(double.Parse(JDData[2]));
                            double ZhuRoadOffset = 0.0;
                            // The offset comes from column 1 of the fourth line when the file has
                            // one, else 0. The loop below also reads that same line as its first
                            // element record.
                            if (lines.Count > 3)
                            {
                                string[] JDData2 = Regex.Split(lines[3], "\\s+");
                                ZhuRoadOffset = double.Parse(JDData2[1]);
                            }

                            double ZhuRoadStartStation = double.Parse(JDData[4]);
                            double zhuRoadStartStation = 0;
                            if (ZhuRoad.StationingEntity != null)
                                zhuRoadStartStation = ZhuRoad.StationingEntity.StartStation;
                            double ZhuRoadStartDistance = ZhuRoadStartStation - zhuRoadStartStation;

                            LinearPoint PointStart = ZhuRoad.BaseGeometry.GetPointAtDistanceOffset(ZhuRoadStartDistance, ZhuRoadOffset);
                            startangle = PointStart.TangentVector.AngleXY.Radians + xietu;
                            start = PointStart.Coordinates;
                        }
                    }

                    LordevelJM lordevelJm = new LordevelJM(start, startangle);

                    // Each group of three lines starting at the fourth is one element: element
                    // data, then lines read as pre and next. The bound keeps index + 2 inside the
                    // list: with 9 lines, groups start at 3 and 6; with 8 lines, only the group at
                    // 3 is read.
                    for (int index = 3; index <= lines.Count - 3; index = index + 3)
                    {
                        string[] lineSep = Regex.Split(lines[index], "\\s+");
                        string[] pre = Regex.Split(lines[index + 1], "\\s+");
                        string[] next = Regex.Split(lines[index + 2], "\\s+");
                        int revFlag = 1;
                        // When column 6 is absent, the kind defaults to 1, a straight line.
                        if (lineSep.Length > 6)
                            revFlag = int.Parse(lineSep[6]);
                        startPoint.X = double.Parse(pre[1]);
                        startPoint.Y = double.Parse(pre[0]);
                        endPoint.X = double.Parse(pre[5]);
                        endPoint.Y = double.Parse(pre[4]);
                        a = int.Parse(lineSep[0]);
                        ks = double.Parse(lineSep[4]);
                        ass = double.Parse(lineSep[5]);
                        // Values of 9999 or more in columns 4 and 5 become 0 before they are
                        // passed to AddSprial.
                        if (ks - 9999 >= 0)
                            ks = 0;
                        if (ass - 9999 >= 0)
                            ass = 0;
                        kd = double.Parse(lineSep[4]); //半径
                        // A negative length in column 2 is used as its absolute value.
                        L = System.Math.Abs(double.Parse(lineSep[2]));
                        double retangle = LordevelJM.ToTanAngle(double.Parse(next[2]));
                        // Kind 1 adds a line with column 2 of the next line passed as given, kind
                        // 3 adds an arc of radius kd, and any other value adds a spiral. For arcs
                        // and spirals, 1 in column 0 turns right and anything else turns left.
                        if (revFlag == 1)
                        {
                            lordevelJm.AddLine(L, double.Parse(next[2]), true);
                        }
                        else if (revFlag == 3)
                        {
                            lordevelJm.AddArc(kd, L, a == 1 ? Hand.Right : Hand.Left, -9999, true);
                        }
                        else
                        {
                            lordevelJm.AddSprial(ks, ass, L, a == 1 ? Hand.Right : Hand.Left, -9999, true);
                        }

                    }

                    return lordevelJm.GetLinearElement();
                }
                catch (System.Exception)
                {
                    // A short line, a non-numeric column or a builder error all end here with
                    // null.
                    MessageBox.Show("数据有问题");
                    return null;
                }
            }

        }
    }
}
