/*
 * Does two jobs for plan routes. First, it reads a route into a flat list of export records, one
 * per element. Second, it builds a route from a start point and heading by adding lines, arcs and
 * spirals one after another. The reading path, Export, walks road.BaseGeometry recursively:
 * complexes are split into their parts and line strings into single lines. For each element it
 * records start and end data, length, turn side and a characteristic point. The field dir carries
 * the previous element's end tangent from one element to the next. The building path keeps a
 * cursor (m_startPt, m_startVec) that each Add method moves to the new element's end, and
 * GetLinearElement joins everything collected.
 */
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.GeometryNET;
using System.Collections.Generic;
using Bentley.MstnPlatformNET;
using System;
using System.Windows.Forms;
using Bentley.CifNET.Formatting;

namespace LORDEVEL.PublicFunc.Util
{
    public class LordevelJM
    {
        /// <summary>
        /// Only the constructor that takes a route sets this field. GetJmPt uses it to measure
        /// distances, so records need a route to be set.
        /// </summary>
        private LinearEntity2dInPlan road;
        public LordevelJM(LinearEntity2dInPlan road)
        {
            this.road = road;
            dir = DVector3d.Zero;
        }
        private List<LinearElement> eles = new List<LinearElement>();
        public enum LordevelType
        {
            Line,
            Arc,
            Sprial
        }
        public enum lordevelDir
        {
            None = 0,
            Left = -1,
            Right = 1
        }
        /// <summary>
        /// Returns an empty list when no route is set. Otherwise the list holds elements in route
        /// order, because the recursive Export appends each record as it visits it.
        /// </summary>
        public List<JMExportData> Export()
        {
            List<JMExportData> datas = new List<JMExportData>();
            if (road != null)
            {
                // Reset on each call, so a route with no stationing starts at 0 and its first line
                // has no element before it.
                StartStation = 0;
                // dir must be cleared before the walk so the first line gets None rather than a
                // side computed from a previous call's last tangent.
                dir = DVector3d.Zero;
                if (road.StationingEntity != null)
                {
                    StartStation = road.StationingEntity.StartStation;

                }
                var g = road.BaseGeometry;
                var lineData = g.StartPoint;
                StartPt = lineData.Coordinates;
                StartDir = lineData.TangentVector.AngleXY.Radians;
                Export(g, ref datas);
            }

            return datas;
        }
        /// <summary>
        /// Builds the point data at one end of an element: start when start is true, end otherwise.
        /// A null element yields an all-default record. The distance along the road comes from
        /// projecting the point onto the route's base geometry, and DLUtil turns that distance into
        /// a station, prefix and index.
        /// </summary>
        JMExportPtData GetJmPt(LinearElement line, bool start)
        {
            JMExportPtData rt = new JMExportPtData();
            if (line == null) return rt;
            rt.StartDir = line.StartPoint.TangentDirection;
            if(start == false)
            {
                rt.StartDir = line.EndPoint.TangentDirection;
            }
            var StartPt = line.StartPoint.Coordinates;
            if (start == false)
            {
                StartPt = line.EndPoint.Coordinates;
            }
            rt.StartDis = road.BaseGeometry.ProjectPointOnPerpendicular(StartPt).DistanceAlong;
            double z;string prex;int index;
            DLUtil.GetStationFromDis(road, out z, out prex, out index,rt.StartDis);
            rt.DLindex = index;
            rt.DLPrex = prex;
            rt.Station = z;
            rt.StartPt = StartPt;
            return rt;
        }
        void Export(LinearElement el,ref List<JMExportData> datas)
        {
            if (el is Line)
            {
                var line = el as Line;
                JMExportData ks = new JMExportData();
                ks.type = LordevelType.Line;
                ks.StartPt = GetJmPt(line,true);
                ks.EndPt = GetJmPt(line, false);
                ks.Length = line.Length;
                ks.dir = lordevelDir.None;
                // A line has no curvature of its own, so its side is the turn from the previous
                // element's end tangent to this line. For example, a positive XY angle of 0.2 rad
                // gives Left. With nothing before it, the side stays None.
                if (dir != DVector3d.Zero)
                {
                    var jiao = dir.AngleToXY(line.EndPoint.TangentVector).Radians;
                   ks.dir  = jiao > 0 ? lordevelDir.Left : lordevelDir.Right;
                }
                // For a line the characteristic point is its midpoint.
                var pt = (line.StartPoint.Coordinates + line.EndPoint.Coordinates) * 0.5;
                ks.MinPt = pt;
                datas.Add(ks);
                // Saving the end tangent is what lets the next line in the walk find its turn
                // side.
                dir = line.EndPoint.TangentVector;
            }
            else if(el is CircularArc)
            {
                var arc = el as CircularArc;
                JMArcExportData ks = new JMArcExportData();
                ks.type = LordevelType.Arc;
                ks.StartPt = GetJmPt(arc, true);
                ks.EndPt = GetJmPt(arc, false);
                ks.Length = arc.Length;
                // A positive sweep means a counterclockwise arc, recorded as Left, which matches
                // Left = -1 in lordevelDir.
                ks.dir = arc.SweepAngle > 0 ? lordevelDir.Left : lordevelDir.Right;
                ks.Radius = arc.Radius;
                ks.CenterPt = arc.CenterPoint;
                DPoint3d pipt;
                // For an arc the characteristic point is the PI point that arc.PIPoint returns.
                arc.PIPoint(out pipt);
                ks.MinPt = pipt;
                datas.Add(ks);
                dir = arc.EndPoint.TangentVector;
            }
            else if (el is Spiral)
            {
                var sprial = el as Spiral;
                JMSprialExportData ks = new JMSprialExportData();
                ks.type = LordevelType.Sprial;
                ks.StartPt = GetJmPt(sprial, true);
                ks.EndPt = GetJmPt(sprial, false);
                ks.Length = sprial.Length;
                // The cast keeps Hand's integer value, so it gives Left or Right only where Hand's
                // values line up with -1 and 1.
                ks.dir = (lordevelDir)sprial.Hand;
                // A zero radius stands for a straight, tangent end and is stored as infinity.
                ks.StartR = sprial.StartRadius == 0 ? double.PositiveInfinity : sprial.StartRadius;
                ks.EndR = sprial.EndRadius == 0 ? double.PositiveInfinity : sprial.EndRadius;
                ks.A = Math.Abs(sprial.Constant);
                var ray1 = new DRay3d(sprial.StartPoint.Coordinates,sprial.StartPoint.TangentVector);
                var ray2 = new DRay3d(sprial.EndPoint.Coordinates, sprial.EndPoint.TangentVector);
                // For a spiral the characteristic point comes from LordevelJD.InsertPt applied to
                // the tangent rays at both ends.
                var mindPt = LordevelJD.InsertPt(ray1, ray2);
                ks.MinPt = mindPt;
                datas.Add(ks);
                dir = sprial.EndPoint.TangentVector;
            }
            else if (el is LinearComplex) {
                var complex = el as LinearComplex;
                var subs = complex.GetSubLinearElements();
                // Sub-elements are exported in order and share dir, so a line inside a complex is
                // compared with its sibling's end tangent.
                for (int i = 0; i < subs.Length; i++)
                {
                    Export(subs[i], ref datas);
                }
            }
            else if (el is LineString) { 
            var str=el as LineString;
                var pts = str.GetVertices();
                // n vertices become n-1 lines; a string with fewer than two vertices adds nothing.
                for (int i = 0; i < pts.Length-1; i++)
                {
                    Line line = new Line(pts[i], pts[i + 1]);
                    Export(line, ref datas);
                }
            }
            else { MessageBox.Show("包括暂不支持的线型"); }
        }
        /// <summary>
        /// Starts the builder path at startPt with heading startVec in radians. This constructor
        /// leaves road unset, so Export returns an empty list.
        /// </summary>
        public LordevelJM(DPoint3d startPt, double startVec)
        {
            m_startPt = startPt;
            m_startVec = startVec;
        }
        /// <summary>
        /// The default -9999 keeps the current heading. When FanWeiJiao is true the value is read
        /// as an azimuth and converted with ToTanAngle; otherwise it is used as a tangent angle
        /// directly.
        /// </summary>
        public void AddLine(double length,double fanweiAngel = -9999,bool FanWeiJiao = true)
        {
            if (!fanweiAngel.Equals(-9999) & FanWeiJiao == true)
            {
                var angel = ToTanAngle(fanweiAngel);
                m_startVec = angel;
            }
            else if(!fanweiAngel.Equals(-9999) && FanWeiJiao == false)
            {
                m_startVec = fanweiAngel;
            }
            // After the line is added, the cursor moves to its end, so the next Add continues from
            // there.
            var line = new Line(m_startPt, m_startVec, length);
            m_startPt = line.EndPoint.Coordinates;
            m_startVec = line.EndPoint.TangentVector.AngleXY.Radians;
            eles.Add(line);
        }
        public void AddArc(double radius, double length, Hand hand,double fanweiAngel = -9999, bool FanWeiJiao = true)
        {

            if (!fanweiAngel.Equals(-9999) & FanWeiJiao == true)
            {
                var angel = ToTanAngle(fanweiAngel);
                m_startVec = angel;
            }
            else if(!fanweiAngel.Equals(-9999) && FanWeiJiao == false)
            {
                m_startVec = fanweiAngel;
            }
            var startAngel = m_startVec;
            // Sweep in radians is length over radius. For example, 50 over 100 gives 0.5.
            var sa = length / radius;
            // The start angle handed to Create12 is the heading turned a quarter turn: plus π/2
            // for Right, minus π/2 otherwise.
            if (hand == Hand.Right)
            {
                startAngel += Angle.PI.Radians / 2.0;

            }
            else
            {
                startAngel -= Angle.PI.Radians / 2.0;
            }

            var arc = CircularArc.Create12(m_startPt, radius, startAngel, sa, hand);
            m_startPt = arc.EndPoint.Coordinates;
            m_startVec = arc.EndPoint.TangentVector.AngleXY.Radians;
            eles.Add(arc);
        }
        /// <summary>
        /// If Clothoid.Make throws, the error is shown through MessageCenter and nothing is added,
        /// so the cursor does not move.
        /// </summary>
        public void AddSprial(double startR, double endR, double length, Hand hand,double fanweiAngel = -9999, bool FanWeiJiao = true)
        {
            try
            {
                if (!fanweiAngel.Equals(-9999) & FanWeiJiao == true)
                {
                    var angel = ToTanAngle(fanweiAngel);
                    m_startVec = angel;
                }
                else if (!fanweiAngel.Equals(-9999) && FanWeiJiao==false)
                {
                    m_startVec = fanweiAngel;
                }
                var spiral = Clothoid.Make(m_startPt, startR,endR,length,m_startVec, hand);
                m_startPt = spiral.EndPoint.Coordinates;
                m_startVec = spiral.EndPoint.TangentVector.AngleXY.Radians;
                eles.Add(spiral);
            }
            catch(Exception e)
            {
                MessageCenter.Instance.ShowErrorMessage(e.Message,e.StackTrace,false);
            }
        }
        /// <summary>
        /// 已知A 求解L
        /// </summary>
        public void AddSprial2(double startR, double endR, double A, Hand hand, double fanweiAngel = -9999, bool FanWeiJiao = true)
        {
            if (!fanweiAngel.Equals(-9999) & FanWeiJiao == true)
            {
                var angel = ToTanAngle(fanweiAngel);
                m_startVec = angel;
            }
            else if (!fanweiAngel.Equals(-9999) && FanWeiJiao == false)
            {
                m_startVec = fanweiAngel;
            }
            // A zero radius is taken as the tangent end, so L = A²/R for the other radius. For
            // example, A = 100 and endR = 200 gives L = 50.
            if (startR.Equals(0) || endR.Equals(0))
            {
                double l = 0;
                if(startR.Equals(0))
                {
                    l = A * A / endR;
                }
                else
                {
                    l = A * A / startR;
                }
                // The heading was already applied above, so the defaults here leave it unchanged.
                AddSprial(startR,endR,l,hand);
            }
            else
            {
                // With both radii set, L = A² over R1·R2/|R1−R2|. For example, 200 and 100 give
                // 200, and with A = 100, L = 50.
                var l = A * A / Math.Abs(startR * endR / (startR-endR));
                AddSprial(startR, endR, l, hand);
            }
        }
        public LinearElement GetLinearElement()
        {
            // Returns null when nothing has been added. Otherwise it returns one complex holding
            // the elements in the order they were added.
            if (eles.Count > 0) return new LinearComplex(eles.ToArray());
            return null;
        }
      
        /// <summary>
        /// Turns a counterclockwise-from-X angle into a clockwise-from-Y angle. For example, 0
        /// gives π/2 and π gives 3π/2. For inputs in (-π, π] the result lies in [0, 2π).
        /// </summary>
        public static double ToAzimuth(double angel)
        {
            var azi =  (Math.PI / 2.0 - angel);
            if (azi < 0) azi += 2.0 * Math.PI;
            return azi;
        }
        public static string ToAzimuth2(double angel)
        {
            var azi = (Math.PI / 2.0 - angel);
            if (azi < 0) azi += 2.0 * Math.PI;
            // Computes the same value as ToAzimuth, then formats it as text with the provider
            // registered under this key.
            var str = FormattingProvidersManager.Instance["{FD065C94-3891-488c-A195-4EE3428CB6B9}"].FormatValue(azi, null);
            return str;
        }
        /// <summary>
        /// Does the inverse of ToAzimuth. It first removes whole turns (n truncates toward zero)
        /// and then maps the result back. For example, 5π/2 has one turn removed, giving π/2, then
        /// 0; 3π/2 gives -π.
        /// </summary>
        public static double ToTanAngle(double azi)
        {
            int n =(int)(azi / (2.0 * Math.PI));
            var angel = -(azi - n * (2.0 * Math.PI)) + (Math.PI / 2.0);
            if (angel < -Math.PI) angel += 2.0 * Math.PI;
            return angel;
        }
        public class JMExportPtData
        {
            /// <summary>
            /// Holds the tangent at whichever end GetJmPt was asked for, not only the start.
            /// </summary>
            public double StartDir;
            public double StartDis;
            public double Station;
            public int DLindex;
            public string DLPrex;
            public DPoint3d StartPt;
        }
        public class JMExportData
        {
            public JMExportPtData StartPt;
            public JMExportPtData EndPt;
            public LordevelType type;
            public lordevelDir dir;
            public double Length;
            /// <summary>
            /// The characteristic point: the midpoint for a line, the PI point for an arc, and the
            /// intersection point from LordevelJD.InsertPt for a spiral.
            /// </summary>
            public DPoint3d MinPt;
        }
        public class JMArcExportData : JMExportData
        {
            public double Radius;
            public DPoint3d CenterPt;
        }
        public class JMSprialExportData : JMExportData
{
            public double StartR;
            public double EndR;
            public double A;
        }
        /// <summary>
        /// Export sets these three fields from the route's stationing and its base geometry's start
        /// point and heading.
        /// </summary>
        public double StartStation;
        public DPoint3d StartPt;
        public double StartDir;
        DPoint3d m_startPt;
        double m_startVec;
        /// <summary>
        /// Shared by every recursive Export call. Each line, arc or spiral overwrites it with its
        /// end tangent.
        /// </summary>
        DVector3d dir;
    }
}
