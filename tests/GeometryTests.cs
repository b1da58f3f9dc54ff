/*
 * Tests the alignment helpers from building geometry through to reading it back. LordevelJM builds
 * line–spiral–arc chains and exports them, LordevelJD builds curves from intersection points and
 * returns them, and LordevelDl with DLUtil maps distances to broken stations. ProfileUtil builds
 * and reads vertical profiles from grade points, and RoadUtil with AlignmentUtil places an
 * alignment and its profile in a model. Several tests first build plain geometry, then open a
 * TestHost, turn the geometry into a named road with Road, and compare the exported records with
 * hand-derived values. The shared assertions compare XY positions only and check that consecutive
 * elements join without a kink.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using LORDEVEL.PublicFunc.Util;
using Xunit;
using JM = LORDEVEL.PublicFunc.Util.LordevelJM;

namespace LORDEVEL.PublicFunc.Tests
{
    /// <summary>
    /// Each test that needs a model opens its own TestHost in a using block, so no model state is
    /// shared between tests.
    /// </summary>
    public class GeometryTests
    {
        /// <summary>
        /// Turns bare plan geometry into a named road in the host's model, starting at the given
        /// station; the name lookups and export classes later read from what this returns.
        /// </summary>
        static LinearEntity2dInPlan Road(TestHost host, string name, double startStation, LinearElement geometry)
        {
            return RoadUtil.CovertToLinearOfPC(name, startStation, geometry, host.Model, host.FeatureFactory, host.ObjectSpace);
        }

        /// <summary>
        /// Steps length from p along a polar angle in degrees, counter-clockwise from +X; for
        /// example, At((0,0), 500, 0) is (500, 0). The result's Z is left at 0 whatever p's Z is.
        /// </summary>
        static DPoint3d At(DPoint3d p, double length, double degrees)
        {
            return new DPoint3d(p.X + length * Math.Cos(degrees * Math.PI / 180), p.Y + length * Math.Sin(degrees * Math.PI / 180));
        }

        static void AssertNear(DPoint3d expected, DPoint3d actual, double tolerance)
        {
            // Only the XY distance is compared, so a Z that carries a radius (as in Grades) or an
            // elevation does not affect the check.
            Assert.True(expected.DistanceXY(actual) < tolerance, $"({actual.X}, {actual.Y}) is not ({expected.X}, {expected.Y})");
        }

        // Each element starts where the one before ends, in the direction it ends with.
        static void AssertTangentChain(LinearElement[] elements, double angleTolerance)
        {
            // Starts at 1 because each check pairs an element with the one before it; an empty or
            // single-element array passes with no checks.
            for (int i = 1; i < elements.Length; i++)
            {
                AssertNear(elements[i - 1].EndPoint.Coordinates, elements[i].StartPoint.Coordinates, 1e-6);
                // AngleToXY measures the turn between one element's end tangent and the next one's
                // start tangent, so a wrong heading fails here even when the points coincide.
                Assert.True(Math.Abs(elements[i - 1].EndPoint.TangentVector.AngleToXY(elements[i].StartPoint.TangentVector).Radians) < angleTolerance, "kink before element " + i);
            }
        }

        [Fact]
        public void LordevelJM_builds_line_spiral_arc_spiral_line_and_exports_it_as_built()
        {
            // The EICAD example: from E 3000 N 5000 at a bearing of 45°, turning right with R300 and A 122.474487.
            var jm = new JM(new DPoint3d(3000, 5000), 0);
            // The bearing π/4 is given in radians; the later additions take no direction and
            // continue from the chain's end, as the tangent-chain check below expects.
            jm.AddLine(100, Math.PI / 4);
            // Spiral length is A²/R: 122.474487² ≈ 15000, and 15000/300 = 50, the length the
            // export must report for both spirals.
            jm.AddSprial2(0, 300, 122.474487, Hand.Right);
            // Arc length 80 on R300 is a sweep of 80/300 rad; the total 100 + 50 + 80 + 50 + 100 =
            // 380 makes the exported end station 1000 + 380 = 1380.
            jm.AddArc(300, 80, Hand.Right);
            jm.AddSprial2(300, 0, 122.474487, Hand.Right);
            jm.AddLine(100);
            // The result is cast to LinearComplex below, so the five added pieces come back as its
            // sub-elements in the order they were added.
            LinearElement built = jm.GetLinearElement();
            AssertNear(new DPoint3d(3314.518, 5201.034), built.EndPoint.Coordinates, 1e-3);
            AssertTangentChain(((LinearComplex)built).GetSubLinearElements(), 1e-9);

            using (var host = new TestHost())
            {
                // The exporting JM is built from the road entity, not from the element, so it
                // picks up the start station 1000 that was given to Road.
                var export = new JM(Road(host, "JM", 1000, built));
                List<JM.JMExportData> data = export.Export();
                Assert.Equal(new[] { JM.LordevelType.Line, JM.LordevelType.Sprial, JM.LordevelType.Arc, JM.LordevelType.Sprial, JM.LordevelType.Line }, data.Select(d => d.type).ToArray());
                // Rounded to six places because the spiral lengths come back from the model with
                // floating-point error.
                Assert.Equal(new[] { 100.0, 50, 80, 50, 100 }, data.Select(d => Math.Round(d.Length, 6)));
                // StartDir is expected back as the same bearing π/4 that was passed to AddLine.
                Assert.Equal(Math.PI / 4, export.StartDir, 9);
                Assert.Equal(1000, export.StartStation);
                Assert.Equal(Math.PI / 4, data[0].StartPt.StartDir, 9);
                AssertNear(new DPoint3d(3314.518, 5201.034), data[4].EndPt.StartPt, 1e-3);
                Assert.Equal(1380, data[4].EndPt.Station, 6);
                var arc = (JM.JMArcExportData)data[2];
                Assert.Equal(300, arc.Radius, 9);
                Assert.Equal(JM.lordevelDir.Right, arc.dir);
                // The arc's key point is where its end tangents meet, R·tan(sweep/2) along the start tangent.
                var arcStart = ((LinearComplex)built).GetSubLinearElements()[2].StartPoint;
                // Half the sweep is 80/600 rad, so the point lies 300·tan(80/600) ≈ 40.24 along
                // the arc's start tangent.
                AssertNear(DPoint3d.Add(arcStart.Coordinates, arcStart.TangentVector, 300 * Math.Tan(80.0 / 600)), arc.MinPt, 1e-9);
                var inSpiral = (JM.JMSprialExportData)data[1];
                var outSpiral = (JM.JMSprialExportData)data[3];
                // The straight end of a spiral exports as PositiveInfinity, not 0, so the entry
                // spiral reads ∞→300 and the exit spiral 300→∞.
                Assert.Equal(new[] { double.PositiveInfinity, 300 }, new[] { inSpiral.StartR, inSpiral.EndR });
                Assert.Equal(new[] { 300, double.PositiveInfinity }, new[] { outSpiral.StartR, outSpiral.EndR });
                Assert.Equal(122.474487, inSpiral.A, 6);
                Assert.Equal(122.474487, outSpiral.A, 6);
                Assert.Equal(JM.lordevelDir.Right, inSpiral.dir);
                Assert.Equal(JM.lordevelDir.Right, outSpiral.dir);
                // Each element starts where the one before ends.
                for (int i = 1; i < data.Count; i++)
                {
                    // Both position and running distance are checked, so a gap in either the
                    // geometry or the StartDis bookkeeping fails here.
                    AssertNear(data[i - 1].EndPt.StartPt, data[i].StartPt.StartPt, 1e-6);
                    Assert.Equal(data[i - 1].EndPt.StartDis, data[i].StartPt.StartDis, 6);
                }
            }
        }

        [Fact]
        public void ToAzimuth_and_ToTanAngle_are_inverse_on_both_sides_of_their_wrap_round()
        {
            // 315° passes both wrap-rounds (polar angle below -pi, bearing below 0); 45° neither.
            foreach (double degrees in new[] { 45.0, 315 })
            {
                double bearing = degrees * Math.PI / 180;
                // For 315°, 5.498 rad, the polar angle 90° − 315° = −225° falls below −π. The
                // inverse must still return 5.498, not an equivalent negative value.
                Assert.Equal(bearing, JM.ToAzimuth(JM.ToTanAngle(bearing)), 12);
            }
            // North is a polar angle of pi/2, east 0.
            Assert.Equal(Math.PI / 2, JM.ToTanAngle(0), 12);
            // Bearing 0 maps to π/2 and bearing π/2 maps to 0, so bearings run clockwise from
            // north while polar angles run counter-clockwise from east.
            Assert.Equal(0, JM.ToTanAngle(Math.PI / 2), 12);
        }

        [Fact]
        public void LordevelJM_left_turns_and_a_spiral_between_two_radii_keep_their_side_and_A()
        {
            var jm = new JM(new DPoint3d(0, 0), 0);
            jm.AddLine(50);
            // Going from straight to R600 with A200 gives L = A²/R = 40000/600 ≈ 66.67 m.
            jm.AddSprial2(0, 600, 200, Hand.Left);
            // An egg-shaped spiral from R600 to R300: A² = L·R1·R2/|R1−R2| gives L = 40000·300/180000.
            jm.AddSprial2(600, 300, 200, Hand.Left);
            jm.AddArc(300, 100, Hand.Left);
            LinearElement[] subs = ((LinearComplex)jm.GetLinearElement()).GetSubLinearElements();
            AssertTangentChain(subs, 1e-9);
            var egg = (Spiral)subs[2];
            // 40000·300/180000 ≈ 66.67 m, which happens to equal the entry spiral's length.
            Assert.Equal(40000.0 * 300 / 180000, egg.Length, 9);
            // The Spiral stores A in Constant, which is checked against the 200 that was passed
            // in.
            Assert.Equal(200, egg.Constant, 6);
            // A left turn is expected to give a positive SweepAngle.
            Assert.True(((CircularArc)subs[3]).SweepAngle > 0);
            // Turning left, the arc's centre lies to the left of its start tangent.
            Assert.True(subs[3].ProjectPointOnPerpendicular(((CircularArc)subs[3]).CenterPoint).Offset < 0);

            using (var host = new TestHost())
            {
                // Exported in order as line, entry spiral, egg spiral and arc; the line turns
                // neither way, so its dir is None.
                List<JM.JMExportData> data = new JM(Road(host, "Left", 0, jm.GetLinearElement())).Export();
                Assert.Equal(new[] { JM.lordevelDir.None, JM.lordevelDir.Left, JM.lordevelDir.Left, JM.lordevelDir.Left }, data.Select(d => d.dir).ToArray());
                var eggData = (JM.JMSprialExportData)data[2];
                // The egg spiral exports both of its finite radii, 600 then 300, in the order of
                // travel.
                Assert.Equal(new[] { 600.0, 300 }, new[] { eggData.StartR, eggData.EndR });
                Assert.Equal(200, eggData.A, 6);
            }
        }

        [Fact]
        public void LordevelJD_creates_a_tangent_alignment_from_intersection_points_and_GetData_gives_them_back()
        {
            // Start, a left turn of 40° (R400, spirals 80) and a right turn of 30° (R600, spirals 100 in and 60 out), end.
            DPoint3d p0 = new DPoint3d(1000, 2000);
            // p1 lies 500 east of p0, p2 lies 600 from p1 at 40°, and p3 lies 500 from p2 at 10°,
            // so the route turns +40° (left) at p1 and 10° − 40° = −30° (right) at p2.
            DPoint3d p1 = At(p0, 500, 0);
            DPoint3d p2 = At(p1, 600, 40);
            DPoint3d p3 = At(p2, 500, 10);
            var jd = new LordevelJD();
            jd.AddData(new LordevelJD.JDImportData(p0, 0, 0, 0, 0));
            // The curve length is R·α plus half of both spirals.
            jd.AddData(new LordevelJD.JDImportData(p1, 400, 80, 80, 400 * 40 * Math.PI / 180 + 80));
            // 600·π/6 ≈ 314.16, plus (100 + 60)/2 = 80.
            jd.AddData(new LordevelJD.JDImportData(p2, 600, 100, 60, 600 * 30 * Math.PI / 180 + 80));
            jd.AddData(new LordevelJD.JDImportData(p3, 0, 0, 0, 0));
            // Create builds the whole chain in one call; it is cast to LinearComplex to list its
            // straights, spirals and arcs.
            LinearElement[] subs = ((LinearComplex)jd.Create()).GetSubLinearElements();

            // Nine pieces: a straight before, between and after the two curves (three), plus
            // spiral–arc–spiral for each curve (six).
            Assert.Equal(9, subs.Length);
            Assert.Equal(new[] { 400.0, 600 }, subs.OfType<CircularArc>().Select(a => a.Radius));
            // The order 80, 80, 100, 60 shows that the third import argument is the spiral before
            // the arc and the fourth is the spiral after it.
            Assert.Equal(new[] { 80.0, 80, 100, 60 }, subs.OfType<Spiral>().Select(s => s.Length));
            // A looser 1e-5 angle tolerance is used here because spirals fitted between
            // intersection points join with small rounding in heading.
            AssertTangentChain(subs, 1e-5);
            AssertNear(p0, subs[0].StartPoint.Coordinates, 1e-9);
            // The start is checked at 1e-9 against p0, while the end is checked at 1e-6 after nine
            // pieces have been chained.
            AssertNear(p3, subs[8].EndPoint.Coordinates, 1e-6);

            using (var host = new TestHost())
            {
                // GetData reads the intersection points back from the road entity, not from the
                // list that was imported.
                List<LordevelJD.JDExportData> data = new LordevelJD(Road(host, "JD", 0, new LinearComplex(subs))).GetData();
                Assert.Equal(4, data.Count);
                AssertNear(p0, data[0].pt, 1e-6);
                // Interior points are matched only to 1e-3, while the two end points are matched
                // to 1e-6.
                AssertNear(p1, data[1].pt, 1e-3);
                AssertNear(p2, data[2].pt, 1e-3);
                AssertNear(p3, data[3].pt, 1e-6);
                Assert.Equal(new[] { 400.0, 600 }, new[] { data[1].radius, data[2].radius });
                // GetData names the spiral before the arc backLegth and the one after it headLegth, as JDImportData does,
                // so its points build the same alignment again.
                Assert.Equal(new[] { 80.0, 80, 100, 60 }, new[] { data[1].backLegth, data[1].headLegth, data[2].backLegth, data[2].headLegth });
                var again = new LordevelJD();
                // AddData accepts the exported records as they are, so a GetData list can be fed
                // back in to rebuild the alignment.
                data.ForEach(d => again.AddData(d));
                Assert.Equal(new[] { 80.0, 80, 100, 60 }, ((LinearComplex)again.Create()).GetSubLinearElements().OfType<Spiral>().Select(s => Math.Round(s.Length, 6)));
                // α is signed: +40° for the left turn and −30° for the right turn.
                Assert.Equal(40 * Math.PI / 180, data[1].α, 5);
                Assert.Equal(-30 * Math.PI / 180, data[2].α, 5);
                // Length comes back as the same R·α + 80 that was imported.
                Assert.Equal(400 * 40 * Math.PI / 180 + 80, data[1].Length, 6);
                Assert.False(data[1].IsXu || data[2].IsXu);

                // Without spirals both tangents run from the intersection point to the arc's ends, not to the far ends of the straights.
                var plain = new LordevelJD();
                plain.AddData(new LordevelJD.JDImportData(p0, 0, 0, 0, 0));
                // With no spirals, the length is just R·α ≈ 279.25.
                plain.AddData(new LordevelJD.JDImportData(p1, 400, 0, 0, 400 * 40 * Math.PI / 180));
                plain.AddData(new LordevelJD.JDImportData(p2, 0, 0, 0, 0));
                List<LordevelJD.JDExportData> arcOnly = new LordevelJD(Road(host, "JD plain", 0, plain.Create())).GetData();
                AssertNear(p1, arcOnly[1].pt, 1e-6);
                // T = R·tan(α/2) = 400·tan 20° ≈ 145.59, the same on both sides because there are
                // no spirals.
                Assert.Equal(400 * Math.Tan(20 * Math.PI / 180), arcOnly[1].backT, 6);
                Assert.Equal(400 * Math.Tan(20 * Math.PI / 180), arcOnly[1].headT, 6);

                // An exit spiral with A300 off R500 over 100 m ends at R321.4 or R1125; the next curve's R300 picks the first.
                var egg = new LordevelJD();
                egg.AddData(new LordevelJD.JDImportData(p0, 0, 0, 0, 0));
                var toNext = new LordevelJD.JDImportData(p1, 500, 100, 100, 500 * 0.5 + 100);
                // headA is set after construction; the exit spiral is then expected to end at a
                // radius derived from A300 rather than at a straight.
                toNext.headA = 300;
                egg.AddData(toNext);
                egg.AddData(new LordevelJD.JDImportData(p2, 300, 0, 0, 300 * 0.2));
                egg.AddData(new LordevelJD.JDImportData(p3, 0, 0, 0, 0));
                // ElementAt(1) is the second spiral, the one leaving the curve at p1.
                Spiral exit = ((LinearComplex)egg.Create()).GetSubLinearElements().OfType<Spiral>().ElementAt(1);
                // Curvature changes by L/A² = 100/90000 along the spiral. 1/500 + 100/90000 ≈
                // 0.003111 gives R ≈ 321.4, which is nearer the next curve's R300; subtracting
                // instead gives R ≈ 1125.
                Assert.Equal(1 / (1 / 500.0 + 100 / 90000.0), exit.EndRadius, 6);

                // Two broken-back points in a row, each listed with its two zero-length sub-points: both groups are merged.
                var loops = new LordevelJD();
                loops.AddData(new LordevelJD.JDImportData(new DPoint3d(0, 0), 0, 0, 0, 0));
                foreach (double x in new[] { 300.0, 900 })
                {
                    // Radius 100 with two −173.205 values, which equal 100·tan 120° (R·tan of half
                    // a 240° turn), and arc length 100·4π/3, the length of a 240° sweep.
                    loops.AddData(new LordevelJD.JDImportData(new DPoint3d(x, 0), 100, 0, 0, -173.205, -173.205, 100 * 4 * Math.PI / 3, 0, 0));
                    // (x, 0), (x + 100, 0) and (x + 50, 86.603) form an equilateral triangle of
                    // side 100, since 50√3 ≈ 86.603; the two points after each main point are its
                    // sub-points.
                    loops.AddData(new LordevelJD.JDImportData(new DPoint3d(x + 100, 0), 0, 0, 0, 0));
                    loops.AddData(new LordevelJD.JDImportData(new DPoint3d(x + 50, 86.603), 0, 0, 0, 0));
                }
                loops.AddData(new LordevelJD.JDImportData(new DPoint3d(1500, 0), 0, 0, 0, 0));
                loops.Create();
                // Eight added points merge into four entries: the start, the two loop points with
                // two sub-points each, and the end.
                Assert.Equal(new[] { 0, 2, 2, 0 }, loops.GetJdS().Select(d => d.Xujiaodian.Count));
            }
        }

        static LinearEntity2dInPlan StraightRoadWithTwoBreaks(TestHost host, bool withStart, bool ownNames)
        {
            // A 1000 m straight whose stations start at 1000, so before any break the station is
            // 1000 + distance.
            LinearEntity2dInPlan road = Road(host, "DL", 1000, new Line(new DPoint3d(0, 0), new DPoint3d(1000, 0)));
            var dl = new LordevelDl(road, host.ObjectSpace);
            // Added out of order: SetEquation sorts them. 1200 = 1190 at 200 m (10 m of stations repeat), 1500 = 1520 at 510 m.
            dl.AddEquation(new LordevelDl.LordevelDlData(1500, 1520, ownNames ? "X" : "", ownNames ? "Y" : ""));
            dl.AddEquation(new LordevelDl.LordevelDlData(1200, 1190, "", ownNames ? "X" : ""));
            // withStart adds an equation at distance 0, and ownNames keeps the given names instead
            // of replacing them with letters.
            dl.SetEquation(withStart, ownNames);
            return road;
        }

        [Fact]
        public void LordevelDl_breaks_are_read_back_and_stations_and_distances_agree_before_between_and_after_them()
        {
            using (var host = new TestHost())
            {
                LinearEntity2dInPlan road = StraightRoadWithTwoBreaks(host, true, false);
                // SetEquation puts an equation carrying the start station at distance 0.
                var back = new LordevelDl(road).GetEquation();
                // Three entries: the start equation at 0, then the two breaks in station order,
                // even though 1500 was added first.
                Assert.Equal(new[] { 1000.0, 1200, 1500 }, back.Select(d => Math.Round(d.BeforeStation, 9)));
                Assert.Equal(new[] { 1000.0, 1190, 1520 }, back.Select(d => d.NextStation));
                Assert.Equal(new[] { 0.0, 200, 510 }, back.Select(d => d.Dis));
                Assert.Equal(new[] { "A", "B", "C" }, back.Select(d => d.NextStationPrex));

                // 195 m lies before the first break (1000 + 195), 205 m lies after it (1190 + 5),
                // and 700 m lies after the second break (1520 + 190 = 1710). Station 1195 occurs
                // twice, so only the prefix tells those two apart.
                foreach (var (dis, station, name) in new[] { (195.0, 1195.0, "A"), (205.0, 1195.0, "B"), (700.0, 1710.0, "C") })
                {
                    DLUtil.GetStationFromDis(road, out double s, out string prefix, out int index, dis);
                    Assert.Equal(station, s, 9);
                    Assert.Equal(name, prefix);
                    // Going back to a distance needs the prefix, because station 1195 alone fits
                    // both 195 m and 205 m.
                    Assert.Equal(dis, DLUtil.GetDisFromStation(road, prefix, s), 9);
                    // GetStationFromDis counts the stretch before the equation at distance 0 too, so its
                    // index is one above the 1-based stretch number GetDisFromStation takes (as the exports write it).
                    Assert.Equal(dis, DLUtil.GetDisFromStation(road, index - 1, s), 9);
                    string text = DLUtil.GetBreakSFromDis(road, dis);
                    // The format is the prefix, K and the thousands, then the remainder to three
                    // places; 1195 under B gives BK1+195.000.
                    Assert.Equal(name + "K1+" + (station - 1000).ToString("000.000"), text);
                    // Parsing that same text gives the original distance back.
                    Assert.Equal(dis, DLUtil.GetDisFromStation(road, text), 9);
                }
                // Distance 0 also round-trips through the text form.
                Assert.Equal(0, DLUtil.GetDisFromStation(road, DLUtil.GetBreakSFromDis(road, 0)), 9);
            }
        }

        [Fact]
        public void SetEquation_with_own_names_keeps_the_names_and_stretch_numbers_with_and_without_a_start_equation()
        {
            using (var host = new TestHost())
            {
                // With no start equation and own names, the two breaks keep X and Y.
                LinearEntity2dInPlan road = StraightRoadWithTwoBreaks(host, false, true);
                var back = new LordevelDl(road).GetEquation();
                Assert.Equal(new[] { 1200.0, 1500 }, back.Select(d => Math.Round(d.BeforeStation, 9)));
                // The stretch before the first break has no name, so its back prefix is empty.
                Assert.Equal(new[] { "", "X" }, back.Select(d => d.BeforeStationPrex));
                Assert.Equal(new[] { "X", "Y" }, back.Select(d => d.NextStationPrex));
                // 700 m gives 1520 + 190 = 1710, which falls after the Y break.
                Assert.Equal("YK1+710.000", DLUtil.GetBreakSFromDis(road, 700));
                // XK1+195 is the repeated 1195 after the first break, 1190 + 5 at 205 m; the text
                // is accepted without decimals.
                Assert.Equal(205, DLUtil.GetDisFromStation(road, "XK1+195"), 9);
                // With no prefix, 1195 falls in the unnamed first stretch at 195 m.
                Assert.Equal(195, DLUtil.GetDisFromStation(road, "K1+195"), 9);

                // An unnamed equation gets its column letter.
                DLUtil.SetDLStation2(host.ObjectSpace, road, new List<double> { 200, 510 }, new List<double> { 1190, 1520 }, new List<string> { "P", "" });
                Assert.Equal(new[] { "P", "B" }, new LordevelDl(road).GetEquation().Select(d => d.NextStationPrex));

                // With the start equation, the start stretch takes the first break's back name and comes first.
                LinearEntity2dInPlan named = Road(host, "DN", 1000, new Line(new DPoint3d(0, 0), new DPoint3d(1000, 0)));
                var dl = new LordevelDl(named, host.ObjectSpace);
                dl.AddEquation(new LordevelDl.LordevelDlData(1300, 1280, "A1", "B1"));
                // 1300 = 1280 at 300 m, so the next break lies at 300 + (1700 − 1280) = 720 m,
                // where 1700 becomes 1750.
                dl.AddEquation(new LordevelDl.LordevelDlData(1700, 1750, "B1", "C1"));
                dl.SetEquation(true, true);
                // The start equation at 0 takes A1, the first break's back name, and is listed
                // first.
                Assert.Equal(new[] { "A1@0", "B1@300", "C1@720" }, new LordevelDl(named).GetEquation().Select(d => d.NextStationPrex + "@" + d.Dis));
                // 500 m is 200 m past the first break: 1280 + 200 = 1480 under B1.
                Assert.Equal("B1K1+480.000", DLUtil.GetBreakSFromDis(named, 500));
            }
        }

        // Grade points: 2% up to a crest (R3000) at 300, -2% down to a sag (R5000) at 700, 2% up to 1000.
        static readonly List<DPoint3d> Grades = new List<DPoint3d> { new DPoint3d(0, 100, 0), new DPoint3d(300, 106, 3000), new DPoint3d(700, 98, 5000), new DPoint3d(1000, 104, 0) };

        [Fact]
        public void ProfileUtil_builds_a_profile_from_grade_points_and_reads_points_radii_T_E_and_curve_kind_back()
        {
            // The Z of each grade point holds its curve radius; a Z of 0 at the ends means no
            // curve there.
            ProfileElement profile = ProfileUtil.CreateProFromSolpeChangePts(Grades);
            ProfileElement[] subs = ((ProfileComplex)profile).GetSubProfileElements();
            // Each point with a radius becomes an arc between two grade lines, which gives five
            // pieces.
            Assert.Equal(new[] { typeof(ProfileLine), typeof(ProfileCircularArc), typeof(ProfileLine), typeof(ProfileCircularArc), typeof(ProfileLine) }, subs.Select(s => s.GetType()));
            AssertTangentChain(subs, 1e-9);
            // GetYAtX at the last grade point gives back its elevation, 104.
            Assert.Equal(104, profile.GetYAtX(1000), 9);

            // GetSolpeChangePts returns the grade points with their radii in Z, the reverse of
            // CreateProFromSolpeChangePts.
            List<DPoint3d> pts = ProfileUtil.GetSolpeChangePts(profile);
            Assert.Equal(4, pts.Count);
            for (int i = 0; i < 4; i++)
            {
                AssertNear(Grades[i], pts[i], 1e-6);
            }
            // AssertNear ignores Z, so the radii are checked separately here.
            Assert.Equal(new[] { 3000.0, 5000 }, new[] { pts[1].Z, pts[2].Z });

            // Exact T = R·tan(θ/2) and E = R/cos(θ/2) − R, θ the angle between the grades.
            double theta = 2 * Math.Atan(0.02);
            // The grades are +2% and −2%, so tan(θ/2) = 0.02 exactly, and T = 3000·0.02 = 60 at
            // 300 m and 5000·0.02 = 100 at 700 m.
            var two = ProfileUtil.GetSolpeChangePts2(profile);
            Assert.Equal(4, two.Count);
            Assert.Equal(3000 * Math.Tan(theta / 2), two[1].T, 6);
            // 3000/cos(θ/2) − 3000 ≈ 0.6.
            Assert.Equal(3000 / Math.Cos(theta / 2) - 3000, two[1].E, 6);
            Assert.Equal(5000 * Math.Tan(theta / 2), two[2].T, 6);
            // bianpo carries the grade point itself, at (700, 98).
            AssertNear(Grades[2], two[2].bianpo, 1e-6);
            Assert.Equal(5000, two[2].radius, 9);

            using (var host = new TestHost())
            {
                // The start station is 2000, so distance 300 reads K2+300.000.
                LinearEntity2dInPlan road = Road(host, "P", 2000, new Line(new DPoint3d(0, 0), new DPoint3d(1000, 0)));
                // The profile is attached to the road through a long-section space created for
                // that road.
                RoadUtil.SetProfileLinear(road, profile, LongSectionSpace.CreateInstance(host.ObjectSpace, road), host.FeatureFactory, host.ObjectSpace);
                var three = ProfileUtil.GetSolpeChangePts3(road);
                Assert.Equal(new[] { "K2+000.000", "K2+300.000", "K2+700.000", "K3+000.000" }, three.Select(d => d.BreakeStation));
                Assert.Equal(ProfileUtil.AoTu.tu, three[1].aotu);
                Assert.Equal(ProfileUtil.AoTu.ao, three[2].aotu);
                // The curve begins at 300 minus the horizontal part of T, 60·cos(θ/2) ≈ 59.99, so
                // StartDis ≈ 240.01.
                Assert.Equal(300 - 3000 * Math.Tan(theta / 2) * Math.Cos(theta / 2), three[1].StartDis, 6);
                // L is the arc length R·θ ≈ 5000 × 0.04 ≈ 200.
                Assert.Equal(5000 * theta, three[2].L, 6);
                Assert.Equal(5000 / Math.Cos(theta / 2) - 5000, three[2].E, 6);
            }
        }

        [Fact]
        public void ProfileUtil_a_grade_point_without_radius_is_a_sharp_break_in_every_reader()
        {
            // Grades are +2% to 200, −2% to 500 and +1% to 800; a Z of 0 at 200 asks for no curve,
            // while 4000 at 500 asks for one.
            var pts = new List<DPoint3d> { new DPoint3d(0, 100), new DPoint3d(200, 104, 0), new DPoint3d(500, 98, 4000), new DPoint3d(800, 101) };
            ProfileElement profile = ProfileUtil.CreateProFromSolpeChangePts(pts);
            // Four pieces: line, line, arc, line, because the sharp break adds no element.
            Assert.Equal(4, ((ProfileComplex)profile).GetSubProfileElements().Length);
            var one = ProfileUtil.GetSolpeChangePts(profile);
            Assert.Equal(new[] { 0.0, 200, 500, 800 }, one.Select(p => Math.Round(p.X, 6)));
            Assert.Equal(new[] { 0.0, 4000 }, new[] { one[1].Z, one[2].Z });
            var two = ProfileUtil.GetSolpeChangePts2(profile);
            Assert.Equal(4, two.Count);
            AssertNear(pts[1], two[1].bianpo, 1e-9);
            // A radius of 0 marks the sharp break.
            Assert.Equal(0, two[1].radius);
            using (var host = new TestHost())
            {
                // GetSolpeChangePts3 gives the sharp point its distance, where two grade lines meet and at a line-string vertex.
                LinearEntity2dInPlan road = Road(host, "S", 1000, new Line(new DPoint3d(0, 0), new DPoint3d(800, 0)));
                var space = LongSectionSpace.CreateInstance(host.ObjectSpace, road);
                RoadUtil.SetProfileLinear(road, profile, space, host.FeatureFactory, host.ObjectSpace);
                // Both the grade-line join at 200 and the arc at 500 give their distances.
                Assert.Equal(new[] { 0.0, 200, 500, 800 }, ProfileUtil.GetSolpeChangePts3(road).Select(d => Math.Round(d.Dis, 6)));
                // A line string with its vertex at 200 and no point at 500.
                RoadUtil.SetProfileLinear(road, new ProfileLineString(new[] { pts[0], pts[1], pts[3] }), space, host.FeatureFactory, host.ObjectSpace);
                // Only the string's vertex appears between the two ends.
                Assert.Equal(new[] { 0.0, 200, 800 }, ProfileUtil.GetSolpeChangePts3(road).Select(d => d.Dis));
                // A grade line straight after a line string: the break where they meet is a key point in every reader.
                var mixed = new ProfileComplex(new ProfileElement[] { new ProfileLineString(new[] { pts[0], pts[1], pts[2] }), new ProfileLine(pts[2], pts[3]) });
                Assert.Equal(new[] { 0.0, 200, 500, 800 }, ProfileUtil.GetSolpeChangePts(mixed).Select(p => p.X));
                // Skip(1).Take(2) picks the two interior points: the string's vertex at 200 and
                // the join between string and line at 500.
                Assert.Equal(new[] { 200.0, 500 }, ProfileUtil.GetSolpeChangePts2(mixed).Skip(1).Take(2).Select(d => d.bianpo.X));
                RoadUtil.SetProfileLinear(road, mixed, space, host.FeatureFactory, host.ObjectSpace);
                Assert.Equal(new[] { 0.0, 200, 500, 800 }, ProfileUtil.GetSolpeChangePts3(road).Select(d => d.Dis));
            }
            // Two points give a single grade line.
            Assert.IsType<ProfileComplex>(ProfileUtil.CreateProFromSolpeChangePts(pts.Take(2).ToList()));
            // A single point is too few for any grade line, so no profile is made.
            Assert.Null(ProfileUtil.CreateProFromSolpeChangePts(pts.Take(1).ToList()));
        }

        static Point3d P(double x, double y)
        {
            // Builds an interop Point3d, leaving Z at its default, for the AlignmentUtil
            // converters.
            return new Point3d { X = x, Y = y };
        }

        [Fact]
        public void RoadUtil_and_AlignmentUtil_put_an_alignment_with_profile_in_the_model_and_read_3D_points()
        {
            LinearElement line = AlignmentUtil.ConvertLine(P(0, 0), P(100, 0));
            // A quarter circle R200 turning left (-1) round the centre (100, 200), then a spiral back to straight.
            var arc = (CircularArc)AlignmentUtil.ConvertArc(P(100, 200), P(100, 0), P(300, 200), -1);
            Assert.Equal(Math.PI / 2, arc.SweepAngle, 12);
            Assert.Equal(200, arc.Radius, 12);
            // Starts at the arc's end, (300, 200), heading π/2 (north), and goes from R200 to
            // straight over 50 m: A = √(200·50) = 100.
            var spiral = (Spiral)AlignmentUtil.ConvertSpiral(P(300, 200), 200, 0, 50, Math.PI / 2, -1);
            Assert.Equal(100, spiral.Constant, 9);
            var plan = new LinearComplex(new[] { line, arc, spiral });
            // A tight 1e-12 tolerance, because the converted pieces are expected to join exactly.
            AssertTangentChain(plan.GetSubLinearElements(), 1e-12);

            LinearElement first = AlignmentUtil.ConvertLine(P(0, 0), P(100, 0));
            // The second line heads 60° off the first; (50, 50√3) has length 100.
            LinearElement second = AlignmentUtil.ConvertLine(P(100, 0), P(150, 50 * Math.Sqrt(3)));
            // ref lets TwoLineAddArc hand back the trimmed lines; the 60° turn gives a sweep of
            // π/3.
            CircularArc fillet = new AlignmentUtil().TwoLineAddArc(ref first, ref second, 50);
            // The tangent length R·tan(θ/2) = 50·tan 30° ≈ 28.87 is cut from each line.
            double t = 50 * Math.Tan(Math.PI / 6);
            Assert.Equal(Math.PI / 3, fillet.SweepAngle, 9);
            // first is still a Line after it has been trimmed.
            Assert.IsType<Line>(first);
            Assert.Equal(100 - t, first.Length, 9);
            Assert.Equal(100 - t, second.Length, 9);
            AssertTangentChain(new[] { first, fillet, second }, 1e-9);

            using (var host = new TestHost())
            {
                LinearEntity2dInPlan road = Road(host, "R21", 500, plan);
                // The name lookup returns the very entity that Road created.
                Assert.Same(road, RoadUtil.GetPlanEntityOfRoad("R21", host.Model, host.ObjectSpace));
                Assert.Equal(500, road.StationingEntity.StartStation);

                LongSectionSpace space = LongSectionSpace.CreateInstance(host.ObjectSpace, road);
                // The profile rises 10 m over the whole plan length, 100 + 100π + 50 ≈ 464.16.
                var grade = new ProfileLine(new DPoint3d(0, 100), new DPoint3d(plan.Length, 110));
                RoadUtil.SetProfileLinear(road, grade, space, host.FeatureFactory, host.ObjectSpace);
                // Setting the profile makes this same object the active profile geometry.
                Assert.Same(grade, road.ActiveProfileGeometry);
                Assert.Same(road, RoadUtil.GetPlanEntityOfRoadFromAllModel(host.Model, "R21"));

                DPoint3d p = RoadUtil.GetThreePtFromDis(road, 50);
                // At 50 m the point is on the first line at (50, 0), with Z interpolated: 100 +
                // 10·50/464.16 ≈ 101.08.
                Assert.Equal(new[] { 50, 0, 100 + 10 * 50 / plan.Length }, new[] { p.X, p.Y, p.Z });
                // 100 + 100π along is the arc's end; 3 m to the right of it lies away from the centre.
                DPoint3d q = RoadUtil.GetPointAtThreeDSpace(road, 100 + 100 * Math.PI, 3);
                // The arc ends at (300, 200) heading north with its centre (100, 200) to the west,
                // so 3 m to the right lands at (303, 200).
                AssertNear(new DPoint3d(303, 200), q, 1e-9);
                Assert.Equal(100 + 10 * (100 + 100 * Math.PI) / plan.Length, q.Z, 9);

                ProfileEntity named = RoadUtil.CovertToProfileLinearOfPC("R21 design", grade, space, host.FeatureFactory, host.ObjectSpace);
                var lower = new ProfileLine(new DPoint3d(0, 90), new DPoint3d(plan.Length, 95));
                // A second call with the same name returns the existing entity and replaces its
                // base geometry with lower.
                Assert.Same(named, RoadUtil.CovertToProfileLinearOfPC("R21 design", lower, space, host.FeatureFactory, host.ObjectSpace));
                Assert.Same(lower, named.BaseProfileGeometry);
            }
        }

        [Fact]
        public void GetPlanEntityOfRoadFromAllModel_needs_a_3D_space_and_searches_reference_models()
        {
            using (var host = new TestHost())
            using (var other = new TestHost())
            {
                // The road is created in the other model, so host can reach it only through the
                // reference.
                LinearEntity2dInPlan road = Road(other, "Ref", 0, new Line(new DPoint3d(0, 0), new DPoint3d(10, 0)));
                host.Model.AddReferenceModel(other.Model);
                // Before the referenced model has a 3D space, the search returns null.
                Assert.Null(RoadUtil.GetPlanEntityOfRoadFromAllModel(host.Model, "Ref"));
                other.Model.CreateThreeDSpaceIfNotExist();
                Assert.Same(road, RoadUtil.GetPlanEntityOfRoadFromAllModel(host.Model, "Ref"));
                // Name matching is case-sensitive: "ref" finds nothing.
                Assert.Null(RoadUtil.GetPlanEntityOfRoadFromAllModel(host.Model, "ref"));
                // The name lookup in one model needs no 3D space.
                Assert.Same(road, RoadUtil.GetPlanEntityOfRoad("Ref", other.Model, other.ObjectSpace));
            }
        }
    }
}
