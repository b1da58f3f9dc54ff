/*
 * Exports a coordinate table along a plan alignment. Rows cover stations at a fixed spacing, plus
 * element ends, arc midpoints and chain-equation points, each with its station text and X, Y, Z
 * point. Distances are gathered as Distance objects, merged within 0.0001 by DoubleComparer and
 * sorted with the same tolerance through IComparable. They are then turned into rows via
 * DLUtil.GetBreakSFromDis and RoadUtil.GetThreePtFromDis and saved with OpenExcelTools.
 */
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.LinearGeometry;
using System;
using System.Data;
using Bentley.GeometryNET;
using Bentley.CifNET.GeometryModel;
using LORDEVEL.SDK.Tools.OpenXML;
using LORDEVEL.PublicFunc.EICADData;
using LORDEVEL.PublicFunc.Util;

namespace LORDEVEL.PublicFunc.Toll
{
    public class ExportZZ
    {
        private class Distance : System.IComparable
        {
            public double dis;
            /// <summary>
            /// Values within 0.0001 compare equal; otherwise order follows dis. The argument must
            /// be a Distance, or d is null.
            /// </summary>
            int IComparable.CompareTo(Object obj)
            {
                Distance d = obj as Distance;
                if(System.Math.Abs(this.dis-d.dis)<0.0001)
                {
                    return 0;
                }
                if(this.dis>d.dis)
                {
                    return 1;
                }
                return -1; 
            }
        }

        private class DoubleComparer : IEqualityComparer<Distance>
        {
            public bool Equals(Distance x, Distance y)
            {
                if (System.Math.Abs(x.dis - y.dis) < 0.0001)
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Every object hashes to 1, so Distinct puts all values in one bucket and decides by
            /// Equals alone. A hash of dis could split two values only 0.00005 apart.
            /// </summary>
            public int GetHashCode(Distance obj)
            {
                return 1;
            }
        }

        public class ExportZZData
        {
            public string Station;

            public double X;

            public double Y;

            public double Z;
        }


        /// <summary>
        /// Returns false only for a null entity; otherwise it writes the sheet and returns true.
        /// </summary>
        public static bool ExportDLToFile(string filepath, string sheetName, double space, LinearEntity2dInPlan planEntity, bool append = false)
        {
            if(planEntity == null)
            {
                return false;
            }

            List<LinearElement> linearElements = GetAllSub(planEntity.BaseGeometry);
            List<Distance> allDis = new List<Distance>();
            List<ExportZZData> text = new List<ExportZZData>();
            //沿路线方向距离

            double length = 0;
            // The step must be positive. The 0.0001 margin stops a sample at the very end: length
            // 250 with space 100 gives 0, 100 and 200, and 250 comes from the last element's end
            // below.
            for (double i = 0, disLength = planEntity.BaseGeometry.Length; i < disLength - 0.0001; i += space)
            {
                Distance d = new Distance();
                d.dis = i;
                allDis.Add(d);
            }
            
            foreach (var element in linearElements)
            {
                Distance c = new Distance();
                c.dis = length;
                allDis.Add(c);
                // Arcs also get a row at half their length.
                if(element is CircularArc)
                {
                    Distance d = new Distance();
                    d.dis = length + element.Length / 2;
                    allDis.Add(d);
                }
                length += element.Length;
                Distance c2 = new Distance();
                c2.dis = length;
                allDis.Add(c2);
            }
            // Distinct keeps the first of each group of near-equal distances.
            allDis = allDis.Distinct(new DoubleComparer()).ToList();
            LordevelDl dl = new LordevelDl(planEntity);
            foreach(var kilo in dl.GetEquation())
            {
                Distance d = new Distance();
                d.dis = kilo.Dis;
                allDis.Add(d);
                Distance d2 = new Distance();
                d2.dis = kilo.Dis;
                allDis.Add(d2);
            }
            allDis.Sort();
            foreach (var dis in allDis)
            {
                ExportZZData allText = new ExportZZData();
                
                String str = DLUtil.GetBreakSFromDis(planEntity, dis.dis);
                DPoint3d point3D= RoadUtil.GetThreePtFromDis(planEntity,  dis.dis);
                allText.Station = str;
                allText.X = point3D.X;
                allText.Y = point3D.Y;
                allText.Z = point3D.Z;


                text.Add(allText);

            }

            DataTable dt = new DataTable();
            dt.Columns.Add("里程");
            dt.Columns.Add("N(X)");
            dt.Columns.Add("E(Y)");
            dt.Columns.Add("H(Z)");
            foreach(var fix in text)
            {
                DataRow dr = dt.Rows.Add();
                dr[0] = fix.Station;
                // N(X) gets Y and E(Y) gets X. The columns are untyped, so the values are stored
                // as strings.
                dr[1] = fix.Y;
                dr[2] = fix.X;
                dr[3] = fix.Z;
            }
            OpenExcelTools.SaveToExcel(filepath, sheetName, dt, true);


            return true;
        }


        /// <summary>
        /// Flattens only one level: a complex gives its direct sub-elements, and anything else
        /// gives itself.
        /// </summary>
        private static List<LinearElement> GetAllSub(LinearElement comp)
        {
            List<LinearElement> sub = new List<LinearElement>();
            if (comp is LinearComplex)
            {
                foreach (var child in (comp as LinearComplex).GetSubLinearElements())
                {
                    sub.Add(child);
                }
            }
            else
            {
                sub.Add(comp);
            }
            return sub;
        }

    }
}
