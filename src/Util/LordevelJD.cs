/*
 * Builds a horizontal road alignment from intersection-point data and derives such data back from
 * an existing alignment. On the build side, AddData fills m_datas in order. Create then treats the
 * first and last entries as plain end points. It turns each interior entry into an optional
 * leading line, entry clothoid, circular arc and exit clothoid, chaining them through a running
 * end point whose tangent seeds the next piece, and wraps them in one LinearComplex. On the export
 * side, an instance made with a LinearEntity2dInPlan flattens its geometry and pairs every
 * circular arc with adjacent spirals. It intersects the outer tangents to recover the intersection
 * point and reports stations through DLUtil. Static helpers hold the spiral formulas for p, m, β,
 * turning angle and tangent length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.GeometryNET;
using Bentley.CifNET.LinearGeometry;
using System.Linq.Expressions;

namespace LORDEVEL.PublicFunc.Util
{
     /// <summary>
    /// 交点法
    /// </summary>
    public class LordevelJD
    {
        #region 导入数据时用的变量
        /// <summary>
        /// 交点数据
        /// </summary>
        private List<JDImportData> m_datas = new List<JDImportData>();
        /// <summary>
        /// 交点数据
        /// </summary>
        public class JDImportData
        {
            /// <summary>
            /// 交点数据
            /// </summary>
            public List<JDImportData> Xujiaodian = new List<JDImportData>();
            /// <summary>
            /// 点坐标
            /// </summary>
            public DPoint3d pt;
            /// <summary>
            /// 半径
            /// </summary>
            public double radius;
            /// <summary>
            /// 缓和曲线后长度
            /// </summary>
            public double headLegth;
            /// <summary>
            /// 缓和曲线前长度
            /// </summary>
            public double backLegth;
            /// <summary>
            /// 辅助创建用
            /// </summary>
            public double backT;
            /// <summary>
            /// 后切线长
            /// </summary>
            public double headT;
            /// <summary>
            /// 辅助创建用
            /// </summary>
            public double Length;
            /// <summary>
            /// 辅助创建用
            /// </summary>
            public double backA;
            /// <summary>
            /// Spiral parameter A on the exit side; the five-argument constructor sets it and backA
            /// to sqrt(r × spiral length).
            /// </summary>
            public double headA;
            /// <summary>
            /// 虚交
            /// </summary>
            public bool IsXu = false;
            /// <summary>
            /// Takes every derived value as given with nothing recomputed; the argument hdK is
            /// stored as headA.
            /// </summary>
            public JDImportData(DPoint3d P,double r,double backL,double headL,double bkT,double hdT,double L,double bkA,double hdK)
            {
                this.pt = P;
                this.radius = r;
                this.headLegth = headL;
                this.backLegth = backL;
                this.backT = bkT;
                this.headT = hdT;
                this.Length = L;
                this.backA = bkA;
                this.headA = hdK;
            }
            /// <summary>
            /// Derives tangent lengths and spiral parameters from radius r, the two spiral lengths
            /// and total curve length L; r and the turning angle must be nonzero, since the helpers
            /// divide by r and the tangents by sin α.
            /// </summary>
            public JDImportData(DPoint3d P, double r, double backL, double headL,  double L)
            {
                this.pt = P;
                this.radius = r;
                this.headLegth = headL;
                this.backLegth = backL;
                double m1 = LordevelJD.GetM(backL, r);
                double m2 = LordevelJD.GetM(headL, r);
                double p1 = LordevelJD.GetP(backL, r);
                double p2 = LordevelJD.GetP(headL, r);
                double β1 = LordevelJD.Getβ(backL, r);
                double β2 = LordevelJD.Getβ(headL, r);
                // Example: r = 500, backL = headL = 100, L = 400 gives arcL = 200, β1 = β2 = 0.1
                // and α = 0.1 + 0.1 + 200/500 = 0.6 rad.
                double arcL = L - backL - headL;
                double α = LordevelJD.Getα(β1, β2, r,arcL);
                // With those numbers p1 = p2 ≈ 0.833 and m1 = m2 ≈ 49.983, so backT = headT ≈
                // 500.833 × tan 0.3 + 49.983 ≈ 204.9; unequal spirals move (p2 − p1)/sin α from
                // one tangent to the other.
                backT = LordevelJD.GetT(r, p1, α, m1) + (p2 - p1) / Math.Sin(α);
                headT = LordevelJD.GetT(r, p2, α, m2) - (p2 - p1) / Math.Sin(α);
                this.Length = L;
                // A = sqrt(r × L), 223.6 for r = 500 and L = 100; Create passes it to
                // CompleteSprail, which checks whether A² equals radius × spiral length.
                this.backA = Math.Sqrt(r * backL);
                this.headA = Math.Sqrt(r * headL);
                
            }
            /// <summary>
            /// Lets JDExportData start empty and be filled field by field.
            /// </summary>
            protected JDImportData()
            { }

        }
        /// <summary>
        /// Per-point results from Calculat that Create reads: turn angle, tangent lengths copied
        /// from the point, arc length without spirals, and turn side.
        /// </summary>
        protected class CalData
        {
            /// <summary>
            /// 导线转角
            /// </summary>
            public double α;
            /// <summary>
            /// 辅助创建用
            /// </summary>
            public double backT;
            /// <summary>
            /// 后切线长
            /// </summary>
            public double headT;
            /// <summary>
            /// 辅助创建用
            /// </summary>
            public double ArcLength;
            /// <summary>
            /// Left when the signed XY turn is zero or positive, Right when it is negative.
            /// </summary>
            public Hand hand;
        }
        /// <summary>
        /// 获取已设置好的交点数据
        /// </summary>
        /// <returns></returns>
        public List<JDImportData> GetJdS()
        {
            // Returns the live list itself; Create removes merged points from it and attaches them
            // to the preceding point's Xujiaodian.
            return m_datas;
        }


        /// <summary>
        /// 新增交点数据
        /// </summary>
        /// <param name="data"></param>
        public void AddData(JDImportData data)
        { 
            // Order matters: Create uses the first entry as the start, the last as the end, and
            // each interior one as a curve between its neighbours.
            m_datas.Add(data);
        }
        
        /// <summary>
        /// 生成公路
        /// </summary>
        /// <returns></returns>
        public LinearElement Create(double lastchangdu=-9999)
        { 
            // Needs at least two points, else returns null; a lastchangdu above zero replaces the
            // closing line by one of that length along the last tangent. The method rewrites
            // m_datas, so a second call sees the merged list.
            if (m_datas.Count < 2)
            {               
                return null;
            }
            List<LinearElement> elems = new List<LinearElement>();
            // back is the end of the geometry built so far, and backData is the previous point.
            // head holds the running end point with its tangent and starts at the first point,
            // heading toward the second.
            JDImportData backData = m_datas[0];
            DPoint3d back = backData.pt;
            LinearPoint head = new Line(backData.pt,m_datas[1].pt).StartPoint;
            bool isXujiao = false;

            // First pass: a backT or headT below −1e-3 marks an interior point as a virtual
            // intersection, and the zero-length points right after it are moved into its
            // Xujiaodian.
            for (int i = 1; i < m_datas.Count-1; i++)
            {
                if (m_datas[i].backT < -1e-3 || m_datas[i].headT < -1e-3)
                {
                    isXujiao = true;
                }
                if(isXujiao == true)
                {
                    // The last entry is never merged, since j stops before it.
                    for (int j = i+1; j < m_datas.Count-1; j++)
                    {
                        if(m_datas[j].Length < 1e-3)
                        {
                            m_datas[i].IsXu = true;
                            m_datas[i].Xujiaodian.Add(m_datas[j]);
                            // j steps back because RemoveAt shifts the next point into slot j.
                            m_datas.RemoveAt(j);
                            j -=  1;
                        }
                        else
                        {
                            // Scanning resumes at the first point with a real curve length. The
                            // outer i++ lands on it, so that point is itself checked for a
                            // negative tangent.
                            i = j - 1;
                            isXujiao = false;
                            break;
                        }
                    }       
                }

            }
            
            // Second pass over the interior points; entries with Length below 1e-3 add no pieces
            // and do not become backData.
            for (int i = 1; i < m_datas.Count-1; i++)
            {
                #region 
                JDImportData curent = m_datas[i];
                JDImportData next = m_datas[i + 1];
                if (curent.Length < 1e-3)
                { continue; }
                // Calculat reads the previous, current and next points, switching to virtual
                // sub-points where present, to get the turn side and arc length.
                CalData cal = Calculat(backData, curent, next);

                ////用来处理缓和曲线的问题
                if ((System.Math.Abs(cal.backT) < back.Distance(curent.pt) || System.Math.Abs(cal.backT) > back.Distance(curent.pt) && curent.IsXu))
                {
                    // The leading line runs from the end of the previous curve to a point |backT|
                    // short of the intersection point on the incoming leg. It is built when
                    // |backT| is shorter than that leg, or longer when the point is virtual.
                    DVector3d tangent = new DVector3d(back, curent.pt);
                    tangent.TryNormalize(out tangent);
                    DPoint3d start = DPoint3d.Add(curent.pt, tangent, -Math.Abs(cal.backT));
                    Line beforeLine = Line.Create1(back, start);
                    // Lines of 1e-3 or shorter are dropped and head stays unchanged, so the next
                    // piece starts where the previous one ended.
                    if (beforeLine.Length > 1e-3)
                    {
                        head = beforeLine.EndPoint;
                        elems.Add(beforeLine);
                    }
                }

                if (curent.backLegth > 0.01)
                {
                    double R2 = 0;
                    double R1 = 0;
                    double R = 0;
                    // CompleteSprail's first output, 1/(L/A² + 1/R), lands in the local R2 and its
                    // second in R1.
                    bool isComplete = CompleteSprail(curent.backA, curent.radius, curent.backLegth, out R2 , out R1);

                    if(isComplete)
                    {
                        R =  R2;
                    }
                    else
                    {
                        // Example: A = 200, radius 500, length 100 gives R2 ≈ 222.2 and R1 =
                        // −2000, so R = 222.2; when A² equals radius × length within tolerance,
                        // both are 0 and R is 0.
                        R =  R2 > R1 ? R2 : R1;
                    }


                    // The entry spiral starts at head with its tangent direction and goes from
                    // radius R to the circle radius, turning the same way as the arc.
                    Clothoid spril = new Clothoid(head.Coordinates, R, curent.radius, curent.backLegth, head.TangentDirection, cal.hand);

                    head = spril.EndPoint;
                    elems.Add(spril);
                }

                if (curent.radius>1e-3)
                {
                    // palanc is the central angle in radians, from ArcLength = Length − backLegth
                    // − headLegth; 200/500 = 0.4 in the constructor example.
                    double palanc = cal.ArcLength / curent.radius;
                    DPoint3d Circlepoint = head.Coordinates;
                    double directionStart = head.TangentDirection;
                    // Left subtracts a quarter turn from head's tangent direction and Right adds
                    // one; the result goes to Create12 together with head's coordinates.
                    if (cal.hand == Hand.Left)
                    {
                        directionStart = directionStart - Math.PI / 2;
                    }
                    else
                    {
                        directionStart = directionStart + Math.PI / 2;
                    }
                    // An arc is built only when palanc exceeds 0.01/57 ≈ 1.75e-4 rad; otherwise
                    // head is unchanged, so the exit spiral starts at the end of the entry spiral.
                    if (palanc * 57d > 1e-2)
                    {
                        CircularArc arcroad = CircularArc.Create12(Circlepoint, curent.radius, directionStart, palanc, cal.hand);
                        head = arcroad.EndPoint;
                        elems.Add(arcroad);
                    }
                }
                if(curent.headLegth>0.01)
                {
                    double R1 = 0;
                    double R2 = 0;
                    double R = 0;
                    // Here R1 and R2 keep CompleteSprail's own order, and R defaults to the
                    // larger.
                    bool isComplete = CompleteSprail(curent.headA, curent.radius, curent.headLegth, out R1, out R2 );

                    R = R1 > R2 ? R1 : R2;

                    // When the next curve has a radius above 0.1, the candidate closer to it wins;
                    // e.g. next radius 300 with R1 ≈ 222.2 and R2 = −2000 keeps R1.
                    if(!isComplete && next.radius>0.1)
                    {
                        if(Math.Abs(R1 - next.radius) > Math.Abs(R2 - next.radius))
                        {
                            R = R2;
                        }
                        else
                        {
                            R = R1;
                        }
                    }
                    // The exit spiral goes from the circle radius to R, again starting from head's
                    // point and tangent.
                    Clothoid spril = new Clothoid(head.Coordinates, curent.radius, R , curent.headLegth, head.TangentDirection, cal.hand);
                    
                    head = spril.EndPoint;
                    elems.Add(spril);
                }
                // The point just handled becomes the previous point, and the end of its geometry
                // becomes the start of the next leading line.
                backData = curent;
                back = head.Coordinates;
                #endregion
            }

            // The closing line runs from the end of the last curve to the last point unless
            // lastchangdu is set; a line of 0.01 or less is left out.
            Line last = Line.Create1(back, m_datas[m_datas.Count - 1].pt);
            if (lastchangdu > 0)
            {
                last = Line.Create2(back, head.TangentDirection, lastchangdu);
            }
            if(last.Length >0.01)
            {  elems.Add(last); }
            
            // Pieces are in build order; if every interior point has zero length, only the closing
            // line can be in the complex.
            return new LinearComplex(elems.ToArray());
        }

        /// <summary>
        /// 已知中桩，偏移方位角，偏移距离 取得某中桩的偏移桩
        /// </summary>
        /// <param name="back">前一个交点</param>
        /// <param name="head">当前交点</param>
        /// <param name="th">要获取的偏移距离</param>
        /// <param name="pian"></param>
        /// <returns></returns>
        public DPoint3d LastPt( JDImportData back, JDImportData head,double th ,string pian = "L")
        {
            // Returns head.pt moved th + headT along the incoming direction back→head after
            // rotating it in XY by the turning angle.
            DPoint3d pt = head.pt;
            double backL = head.backLegth;
            double headL = head.headLegth;
            double β1 = Getβ(backL, head.radius);
            double β2 = Getβ(headL, head.radius);
            double arcL = head.Length - backL - headL;
            // α is recomputed from head's own lengths and radius rather than read from a field;
            // for radius 500, spirals of 100 and Length 400 it is 0.6 rad.
            double α = Getα(β1, β2, head.radius, arcL);

            // Any pian other than "L" rotates by the opposite angle.
            if (pian != "L")
            {
                α = -α;
            }
            
            DVector3d bh = head.pt - back.pt;
            bh.TryNormalize(out bh);
            DVector3d pianV = bh.RotateXY(Angle.FromRadians(α));

            
            DPoint3d retPt = DPoint3d.Add(pt, pianV, th + head.headT);
            return retPt;
        }

        #endregion
        ///<summary>
        ///计算切线长
        /// </summary>
        private static double GetT(double R, double p, double α, double M)
        {
            // T = (R + p)·|tan(α/2)| + M; the absolute value makes the sign of α irrelevant.
            double t = (R + p) * Math.Abs(Math.Tan(α / 2)) + M;//切线长
            return t;
        }
        /// <summary>
        /// 计算缓和曲线P 
        /// </summary>
        /// <param name="Sprillength"></param>
        /// <param name="R"></param>
        /// <returns></returns>
        private static double GetP(double Sprillength, double R)
        {
            // Shift p = L²/(24R); for L = 100 and R = 500 that is about 0.833.
            double p = Sprillength * Sprillength / (24 * R);
            return p;
        }
        /// <summary>
        /// 计算缓和曲线的m
        /// </summary>
        /// <param name="Sprillength"></param>
        /// <param name="R"></param>
        /// <returns></returns>
        private static double GetM(double Sprillength, double R)
        {
            // m = L/2 − L³/(240R²); for L = 100 and R = 500 it is about 49.983.
            double M = Sprillength / 2 - Sprillength * Sprillength * Sprillength / (240 * R * R);
            return M;
        }
        /// <summary>
        /// 计算缓和曲线的β
        /// </summary>
        /// <param name="Sprillength"></param>
        /// <param name="R"></param>
        /// <returns></returns>
        private static double Getβ(double Sprillength, double R)
        {
            // Spiral angle β = L/(2R) in radians; 0.1 for L = 100 and R = 500.
            double β = Sprillength / (2 * R);
            return β;
        }
        /// <summary>
        /// 获取α 缓-整圆-缓
        /// </summary>
        /// <param name="backβ"></param>
        /// <param name="headβ"></param>
        /// <param name="R"></param>
        /// <param name="arcL"></param>
        /// <returns></returns>
        private static double Getα(double backβ, double headβ, double R, double arcL)
        {
            // Total turn = both spiral angles plus the arc's central angle arcL/R.
            return backβ + headβ + arcL / R;
        }
        /// <summary>
        /// 求E
        /// </summary>
        /// <param name="R"></param>
        /// <param name="p"></param>
        /// <param name="α">转角</param>
        /// <returns></returns>
        private static double GetE(double R, double p, double α)
        {
            // E = (R + p/2)/cos(α/2) − R.
            double E = (R + p / 2) / Math.Cos(α / 2) - R;
            return E;
        }/// <summary>
        /// 求a
        /// </summary>
        /// <param name="backE"></param>
        /// <param name="headE"></param>
        /// <param name="α">转角</param>
        /// <returns></returns>
        private static double Geta(double backE, double headE, double α)
        {
            // Divides by sin α, so α must not be a multiple of π.
            double a = (headE - backE) / Math.Sin(α);
            return a;
        }
        /// <summary>
        /// Export record for one intersection point: inherited fields hold the curve geometry, and
        /// the added ones hold station data for the tangent points and the arc midpoint.
        /// </summary>
        public class JDExportData : JDImportData
        {
            /// <summary>
            /// 输出所有起始点
            /// </summary>
            public JDExportPtData StartPt;
            /// <summary>
            /// 输出所有BA终点
            /// </summary>
            public JDExportPtData EndPt;
            /// <summary>
            /// 输出缓和曲线点
            /// </summary>
            public JDExportPtData QStartPt;
            /// <summary>
            /// End of the entry spiral, or of the arc when there is none; for the start entry it is
            /// the end of the first element.
            /// </summary>
            public JDExportPtData QEndPt;
            /// <summary>
            /// 输出缓和曲线点
            /// </summary>
            public JDExportPtData HStartPt;
            /// <summary>
            /// End of the exit spiral, or of the arc when there is none; HStartPt holds the start
            /// of that same piece.
            /// </summary>
            public JDExportPtData HEndPt;
            /// <summary>
            /// 输出圆弧中点
            /// </summary>
            public JDExportPtData CircleMid;
            /// <summary>
            /// Break-station text of the intersection point, from DLUtil at JDDis.
            /// </summary>
            public string JDStation;
            public double JDDis;
            /// <summary>
            /// Turning angle in radians; 2π − |angle| for a virtual intersection.
            /// </summary>
            public double α;
            /// <summary>
            /// Distance from the intersection point to the arc midpoint; negative for a virtual
            /// intersection.
            /// </summary>
            public double E;
        }
        /// <summary>
        /// Station data for one point on the road.
        /// </summary>
        public class JDExportPtData
        {
            /// <summary>
            /// StartDir is the tangent direction at the point, and StartDis is its distance along
            /// the road's base geometry. Station, DLPrex and DLindex are the station split returned
            /// by DLUtil.
            /// </summary>
            public DPoint3d StartPt;
            public double StartDir;
            public double StartDis;
            public double Station;
            public string BreakeStaion;
            public int DLindex;
            public string DLPrex;
        }

        /// <summary>
        /// Set by GetData to the length of the final element when it is a Line, otherwise 0.
        /// </summary>
        public double LastLineL = 0;
        /// <summary>
        /// Selects which point of an element GetJmPt reports.
        /// </summary>
        public enum LineType
        {
            Start,
            Mid,
            End
        }
        /// <summary>
        /// Road read by GetData; it is null after the parameterless constructor, and GetData then
        /// returns an empty list.
        /// </summary>
        LinearEntity2dInPlan m_road;
        public LordevelJD()
        {
             
        }
        
        public LordevelJD(LinearEntity2dInPlan road)
        {         
            m_road = road;
        }
        /// <summary>
        /// 正推导出交点数据
        /// </summary>
        /// <returns></returns>
        public List<JDExportData> GetData()
        {
            // Returns the start point, then one entry per circular arc in road order, then the end
            // point, the same shape Create reads.
            List<JDExportData> ret = new List<JDExportData>(); 
            LastLineL = 0;
            if (m_road != null)
            {
               
                // Sub-elements are keyed from 1 in road order; subs[1] and subs[len] are read
                // directly, so the geometry needs at least one element.
                Dictionary<int, LinearElement> subs = new Dictionary<int, LinearElement>();
                GetAllSub(m_road.BaseGeometry, ref subs);
               List<int> arcIndex = GetPartArc(subs);
                int len = subs.Count;
                // LastLineL was reset to 0 above and is only set here.
                if(subs[len] is Line)
                {
                    LastLineL = subs[len].Length;
                }
                // The start entry carries only its point and the start and end of the first
                // element, with no radius or lengths.
                JDExportData first = new JDExportData();
                first.pt = subs[1].StartPoint.Coordinates;
                first.StartPt = GetJmPt(subs[1],LineType.Start);
                first.QStartPt = first.StartPt;
                first.QEndPt = GetJmPt(subs[1], LineType.End);
                        first.JDDis = m_road.BaseGeometry.ProjectPointOnPerpendicular(first.pt).DistanceAlong;
                        first.JDStation = DLUtil.GetBreakSFromDis(m_road, first.JDDis);
                        ret.Add(first);
                if (len > 0)
                {
                    LinearElement pre = null;
                    LinearElement next = null;
                    foreach (int index in arcIndex)
                    {
                        // pre and next default to the arc itself, so every field describes the
                        // bare arc unless a spiral adjoins it.
                        pre = next = subs[index];
                        JDExportData cur = new JDExportData();
                        double headLL = 0;
                        double backLL = 0;
                        double arcRadius = 0;
                        double headK=0;
                        double backK=0;
                        DPoint3d jiaoPt = DPoint3d.Zero;
                        // GetPartArc returns only keys of CircularArc elements, so this cast
                        // succeeds.
                        CircularArc curArc = subs[index] as CircularArc;
                        double dirStart = curArc.StartDirection;
                        double arcL = curArc.Length;
                        #region 

                        cur.StartPt = GetJmPt(pre, LineType.Start);
                        cur.QStartPt = cur.StartPt;
                        cur.QEndPt = GetJmPt(pre, LineType.End);
                        cur.EndPt = GetJmPt(next, LineType.End);
                        cur.HStartPt = GetJmPt(next, LineType.Start);
                        cur.HEndPt = cur.EndPt;
                        arcRadius =  curArc.Radius;
                       
                        DPoint3d mids = curArc.GetPointAtDistanceOffset(curArc.Length / 2, 0).Coordinates;
                      

                        #endregion

                        // Only a spiral directly before or after the arc is taken, and the key
                        // bounds keep the lookups inside 1..len.
                        if (index - 1 > 0 && subs[index - 1] is Spiral)
                        {
                            pre = subs[index - 1];
                        }
                        if (index + 1 <= len && subs[index + 1] is Spiral)
                        {
                            next = subs[index + 1];
                        }
                        #region 计算前后J5 连接弧的切线长
                        // The spiral before the arc fills backLL/backK and the one after fills
                        // headLL/headK, as the import side names them.
                        if (pre != null && pre is Spiral)
                        {
                            // The spiral's Constant is stored as backA.
                            backLL = (pre as Spiral).Length;
                            backK = (pre as Spiral).Constant;

                            cur.StartPt = GetJmPt(pre, LineType.Start);
                            cur.QStartPt = cur.StartPt;
                            cur.QEndPt = GetJmPt(pre, LineType.End);
                        }
                        //第二段前
                        if (next != null && next is Spiral)
                        {
                            headLL = (next as Spiral).Length;
                            headK = (next as Spiral).Constant;

                            cur.EndPt = GetJmPt(next, LineType.End);
                            cur.HStartPt = GetJmPt(next, LineType.Start);
                            cur.HEndPt = cur.EndPt;
                        }
                        #endregion
                       
                        double backTanLL = 0;
                        double headTanLL = 0;
                   
                        double roationα = 0;
                        // pre and next are never null here, since both start as the arc.
                        if (pre!=null&&next!=null)
                        {
                            // The incoming ray starts at the outer start of the entry piece along
                            // its tangent, and the outgoing ray starts at the outer end of the
                            // exit piece pointing backwards. Their XY crossing is the intersection
                            // point, and the tangent lengths are its distances to those two ends.
                            DRay3d preR = new DRay3d(pre.StartPoint.Coordinates, pre.StartPoint.TangentVector);
                            DRay3d nextR = new DRay3d(next.EndPoint.Coordinates, -next.EndPoint.TangentVector);
                            jiaoPt = InsertPt(preR, nextR);
                            backTanLL = jiaoPt.Distance(pre.StartPoint.Coordinates);
                            headTanLL = jiaoPt.Distance(next.EndPoint.Coordinates);
                            // Signed XY angle from the incoming to the outgoing tangent, in
                            // radians.
                            roationα = pre.StartPoint.TangentVector.AngleToXY(next.EndPoint.TangentVector).Radians;
                        }

                        // arcPro is the foot of the intersection point on the arc.
                        LinearPoint arcPro = curArc.ProjectPointOnPerpendicular(jiaoPt);

                        //先判断是否虚交
                        LinearPoint arcCenter = curArc.ProjectPointOnPerpendicular(curArc.CenterPoint);
                        double Arcsite = jiaoPt.Distance(mids);
                        // Equal offset signs mean the intersection point lies on the same side of
                        // the arc as its center, which marks a virtual intersection. The angle
                        // then becomes 2π − |angle|, and E and both tangent lengths turn negative,
                        // which Create's negative-tangent check reads as virtual.
                        if ((arcPro.Offset < 0 && arcCenter.Offset < 0) || (arcPro.Offset > 0 && arcCenter.Offset > 0))
                        {
                            roationα = Math.PI * 2 - Math.Abs(roationα);
                            Arcsite = -1 * (Arcsite);
                            backTanLL = -backTanLL;
                            headTanLL = -headTanLL;
                            cur.IsXu = true;//虚交


                            //找到两段交点


                            #region 找到两段交点

                            JDExportData first1 = new JDExportData();
                            JDExportData second = new JDExportData();

                            // The arc is split at its midpoint: rays from the midpoint, backward
                            // and forward along its tangent, meet the incoming and outgoing
                            // tangents at two ordinary intersection points.
                            LinearPoint p = curArc.ProjectPointOnPerpendicular(mids);
                            DRay3d r1 = new DRay3d(mids, -p.TangentVector);
                            DRay3d r2 = new DRay3d(mids, p.TangentVector);
                            DRay3d rbackTan = new DRay3d(pre.StartPoint.Coordinates, pre.StartPoint.TangentVector);
                            DRay3d rheadTan = new DRay3d(next.EndPoint.Coordinates, -next.EndPoint.TangentVector);

                            DPoint3d frijd = InsertPt(r1, rbackTan);
                            DPoint3d scejd = InsertPt(r2, rheadTan);

                            // Each half records the distances from its point to the outer tangent
                            // end and to the arc midpoint.
                            double firstbacktl = frijd.Distance(pre.StartPoint.Coordinates);
                            double firstheadtl = frijd.Distance(mids);
                            double secondbacktl = scejd.Distance(mids);
                            double secondheadtl = scejd.Distance(next.EndPoint.Coordinates);

                            // The first half turns from the incoming tangent to the midpoint
                            // tangent, and the second from the midpoint tangent to the outgoing
                            // one.
                            double firstroad = pre.StartPoint.TangentVector.AngleToXY(p.TangentVector).Radians;
                            double secroad = p.TangentVector.AngleToXY(next.EndPoint.TangentVector).Radians;

                            first1.IsXu = false;
                            first1.backT = firstbacktl;
                            first1.headT = firstheadtl;
                            first1.α = firstroad;
                            first1.pt = frijd;
                            first1.radius = arcRadius;
                            first1.backLegth = backLL;
                            first1.headLegth = 0;
                            // Each half carries one spiral and half the arc; e.g. a spiral of 100
                            // and an arc of 200 give Length 200.
                            first1.Length = backLL + arcL / 2;

                            second.IsXu = false;
                            second.backT = secondbacktl;
                            second.headT = secondheadtl;
                            second.α = secroad;
                            second.pt = scejd;
                            second.radius = arcRadius;
                            second.backLegth = 0;
                            second.headLegth = headLL;
                            second.Length = headLL + arcL / 2;

                            // The halves are stored in road order; Calculat reads the first as the
                            // back neighbour and the last as the head neighbour.
                            cur.Xujiaodian.Add(first1);
                            cur.Xujiaodian.Add(second);



                            #endregion
                        }
                        
                        // Length includes both spirals, so Create's Length − backLegth − headLegth
                        // gives back arcL.
                        double totalL = arcL + backLL + headLL;
                        cur.backLegth = backLL;
                        cur.headLegth = headLL;
                        cur.radius = arcRadius;
                        cur.pt = jiaoPt;
                        cur.backT = backTanLL;
                        cur.headT = headTanLL;
                        cur.backA = backK;
                        cur.headA = headK;

                        cur.α = roationα;
                        cur.Length = totalL;
                        cur.E = Arcsite;
                        cur.CircleMid = GetJmPt(curArc, LineType.Mid);
                        // JDDis is the along-road distance of the intersection point's
                        // perpendicular foot, and JDStation is its break-station text.
                        cur.JDDis = m_road.BaseGeometry.ProjectPointOnPerpendicular(jiaoPt).DistanceAlong;
                        cur.JDStation = DLUtil.GetBreakSFromDis(m_road, cur.JDDis);
                        ret.Add(cur);
                    }
                }
                // The end entry mirrors the start one, using the end point of the last element.
                JDExportData last = new JDExportData();
                last.pt = subs[len].EndPoint.Coordinates;
                last.EndPt = GetJmPt(subs[len], LordevelJD.LineType.End);
                last.HStartPt = GetJmPt(subs[len], LordevelJD.LineType.Start);
                last.HEndPt = last.EndPt;
                last.JDDis = m_road.BaseGeometry.ProjectPointOnPerpendicular(last.pt).DistanceAlong;
                last.JDStation = DLUtil.GetBreakSFromDis(m_road, last.JDDis);
                ret.Add(last);

            }
            return ret;
        }
        /// <summary>
        /// Returns empty station data for a null element; otherwise it reports the start point
        /// unless End or Mid is asked for.
        /// </summary>
        private JDExportPtData GetJmPt(LinearElement line,LineType lineType )
        {
            JDExportPtData  com = new JDExportPtData();
            if (line == null)
            {
                return com;
            }
            com.StartDir = line.StartPoint.TangentDirection;
            DPoint3d pt = line.StartPoint.Coordinates;
            if (lineType == LordevelJD.LineType.End)
            {
                com.StartDir = line.EndPoint.TangentDirection;
                pt = line.EndPoint.Coordinates;
            }
            else if (lineType == LordevelJD.LineType.Mid)
            {
                // Mid is the point at half the element's length, with the tangent direction there.
                double alength = line.Length;
                LinearPoint lp = line.GetPointAtDistanceOffset(alength * 0.5, 0);
                pt = lp.Coordinates;
                com.StartDir =lp.TangentDirection;
            }
            // Needs m_road to be set; GetData calls this only inside its m_road check.
            com.StartDis = m_road.BaseGeometry.ProjectPointOnPerpendicular(pt).DistanceAlong;
            double station;
            string pre;
            int index;
            // Station, prefix and index come from one DLUtil call, and BreakeStaion comes from a
            // second call on the same distance.
            DLUtil.GetStationFromDis(m_road, out station, out pre, out index, com.StartDis);
            com.DLindex = index;
            com.DLPrex = pre;
            com.Station = station;
            com.StartPt = pt;
            string Breakstation = DLUtil.GetBreakSFromDis(m_road, com.StartDis);
            com.BreakeStaion = Breakstation;
            return com;
        }
        /// <summary>
        /// Returns keys of all circular arcs in ascending order; keys run 1..Count, matching
        /// GetAllSub.
        /// </summary>
        private List<int> GetPartArc(Dictionary<int, LinearElement> subs)
        {
            List<int> ret = new List<int>();
            for (int i = 0; i < subs.Count; i++)
            {
                if (subs[i+1] is CircularArc)
                {
                    ret.Add(i + 1);
                }
            }
            return ret;
        }
        /// <summary>
        /// Fills subs with 1-based keys, and a non-complex element goes in alone at key 1. Keys are
        /// added with Dictionary.Add, so subs must start empty or a repeated key throws.
        /// </summary>
        private void GetAllSub(LinearElement comp,ref Dictionary<int,LinearElement> subs)
        {
            if (comp is LinearComplex)
            {
                LinearElement[] elems = (comp as LinearComplex).GetSubLinearElements();
                int index = 1;
                foreach (LinearElement item in elems)
                {
                    subs.Add(index, item);
                    index++;
                }
            }
            else
            {
                subs.Add(1,comp);
            }
        }

        /// <summary>
        /// Returns turn side, turn angle and arc length for curent, plus its stored tangent
        /// lengths.
        /// </summary>
        private static LordevelJD.CalData Calculat(LordevelJD.JDImportData backJD,LordevelJD.JDImportData curent,LordevelJD.JDImportData headJD)
        {
            LordevelJD.CalData ret = new LordevelJD.CalData();
            DPoint3d back = backJD.pt;
            DPoint3d cur = curent.pt;
            DPoint3d head = headJD.pt;
            // A virtual neighbour is replaced by its sub-point nearest curent: the last one for
            // the previous point and the first one for the next.
            if(backJD.IsXu&&backJD.Xujiaodian.Count>0)
            {
                back = backJD.Xujiaodian[backJD.Xujiaodian.Count - 1].pt;
            }
            if (headJD.IsXu&&headJD.Xujiaodian.Count>0)
            {
                head = headJD.Xujiaodian[0].pt;
            }
            // For a virtual curent, its own first and last sub-points stand in for the neighbours.
            if(curent.IsXu)
            {
                if(curent.Xujiaodian.Count>0)
                {
                    back = curent.Xujiaodian[0].pt;
                }
                if (curent.Xujiaodian.Count>1)
                {
                    head = curent.Xujiaodian[curent.Xujiaodian.Count - 1].pt;
                }
               
            }
            // Example: back (0,0), cur (100,0) and head (100,100) give unit vectors (1,0) and
            // (0,1), a signed angle of +π/2, a left turn and α = π/2.
            DVector3d v1 = new DVector3d(back, cur);
            v1.TryNormalize(out v1);
            DVector3d v2 = new DVector3d(cur, head);
            v2.TryNormalize(out v2);
            double angle = v1.AngleToXY(v2).Radians;
            // A virtual point instead measures the signed angle between the vectors cur→back and
            // cur→head, and π is added to its magnitude below.
            if(curent.IsXu)
            {
                v1 = new DVector3d(cur, back);
                v1.TryNormalize(out v1);
                v2 = new DVector3d(cur, head);
                v2.TryNormalize(out v2);
                angle = v1.AngleToXY(v2).Radians;
            }


            Hand hand = Hand.Left;
            if (angle < 0)
            {
                hand = Hand.Right;
            }
            angle = Math.Abs(angle);
            if (curent.IsXu)
            {
                angle = angle + Math.PI;
            }
            ret.α = angle;
            // Arc length excludes both spirals; Length 400 with spirals of 100 gives 200.
            ret.ArcLength = curent.Length - curent.backLegth - curent.headLegth;
            ret.backT = curent.backT;
            ret.headT = curent.headT;
            ret.hand = hand;
            return ret;
        }

        /// <summary>
        /// Returns where the two rays' lines cross in XY, taking the point on r1; parallel
        /// directions give the midpoint of the two origins instead.
        /// </summary>
        public static DPoint3d InsertPt(DRay3d r1,DRay3d r2)
        {
            if (r1.Direction.IsParallelTo(r2.Direction))
            {
                return (r1.Origin + r2.Origin)*0.5;
            }
            double fr1;
            double fr2;
            DPoint3d pr1;
            DPoint3d pr2;
            DRay3d.IntersectXY(r1, r2, out fr1, out pr1, out  fr2,out pr2);

            return pr1;
         
        }

        /// <summary>
        /// 计算两个缓和曲线如果还有短直线相连，需要计算可以缓和曲线的半径
        /// </summary>
        /// <param name="A">参数</param>
        /// <param name="AcrRadius">缓和曲线的半径</param>
        /// <param name="length">缓和曲线的长度</param>
        /// <param name="R1">内切半径</param>
        /// <param name="R2">外切半径</param>
        private bool CompleteSprail(double A,double AcrRadius,double length,out double R1,out double R2)
        {
            // Returns true with both radii 0 when A is within 0.01 of sqrt(radius × length), the
            // spiral whose curvature grows from zero to 1/radius. Otherwise it gives the far-end
            // radii of a spiral with that A and length ending at AcrRadius, whose curvature there
            // is 1/AcrRadius plus or minus length/A².
            double RO = Math.Sqrt(AcrRadius * length);
            if(Math.Abs(A - Math.Abs(RO)) < 0.01)
            {
                        R1 = 0;
                        R2 = 0;
                        return true;
            }
            // Example: A = 200, radius 500, length 100 gives RO ≈ 223.6, so the spiral is not
            // complete; 100/40000 + 1/500 = 0.0045 gives R1 ≈ 222.2.
            double Yita =  length / (A * A) + (1 / AcrRadius);
            R1 = 1 / Yita;

            // With the same numbers 0.002 − 0.0025 = −0.0005 gives R2 = −2000; R2 is negative
            // whenever length/A² exceeds 1/radius and infinite when the two are equal.
            double Yita2 = -length / (A * A) + (1 / AcrRadius);
            R2 = 1 / Yita2;

            return false; 
        }
    }
}
