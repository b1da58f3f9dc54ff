/*
 * Round-trip tests for the alignment writers. Each test builds the fixed EICAD alignment of
 * ImportTests through a TestHost and writes it with the plan, break and profile writers for one
 * format. It then checks chosen lines or workbook rows of the output and, where the format has a
 * reader, imports the files again and compares them with AssertSame. Workbooks are read back
 * through OpenExcelTools.LoadExcel and flattened by Rows into pipe-joined strings. Each test owns
 * its TestHost in a using block and writes only under host.Dir or paths built from it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.GeometryNET;
using LORDEVEL.PublicData;
using LORDEVEL.PublicFunc.BMData;
using LORDEVEL.PublicFunc.Toll;
using LORDEVEL.PublicFunc.Util;
using LORDEVEL.SDK.Tools.OpenXML;
using Xunit;

namespace LORDEVEL.PublicFunc.Tests
{
    public class ExportTests
    {
        // The EICAD alignment of ImportTests with two breaks (1200→1190 at 200 m, 1300→1310 at 310 m) and a profile point in each stretch.
        const string DL2 = "1200.000 1190.000\n1300.000 1310.000\n";
        /// <summary>
        /// Each profile line is station, height and an optional curve radius; the "_2" and "_3"
        /// suffixes are echoed unchanged by the EICAD writer and become "(2)" and "(3)" in the
        /// DICAD workbook.
        /// </summary>
        const string SQX2 = "1000.000 100.000\n1100.000 102.000 2000\n1250.000_2 100.500 2000\n1380.000_3 101.700\n";
        /// <summary>
        /// The x values at which AssertSame compares profile heights. They run from 0 to 380 along
        /// the road, so they fall before, between and after the breaks at 200 and 310 m.
        /// </summary>
        static readonly double[] ProfileXs = { 0, 60, 100, 150, 200, 240, 260, 300, 330, 380 };

        /// <summary>
        /// Passing false for breaks or profile hands null for that text to ImportEICAD, which gives
        /// the plain roads used by the no-break and no-profile checks.
        /// </summary>
        static LinearEntity2dInPlan Road(TestHost host, bool breaks = true, bool profile = true)
        {
            return host.ImportEICAD("A1", ImportTests.ICD, breaks ? DL2 : null, profile ? SQX2 : null);
        }

        /// <summary>Writes plan, breaks and profile to the paths that getFilePathList gives for the format, in a folder of their own.</summary>
        static string[] Export(TestHost host, LinearEntity2dInPlan road, LORDEVELRoadEnum1 type)
        {
            // Each format gets its own subfolder because getFilePathList names the break file
            // A1.dl for BM, EICAD and HintCAD alike, so a shared folder would let one test's files
            // replace another's.
            string dir = Path.Combine(host.Dir, type.ToString());
            Directory.CreateDirectory(dir);
            // The list is in the order plan, breaks, profile, which the three writer calls below
            // rely on. JinSiLu gets an empty list, so it goes through ExportJinSiLu instead, where
            // indexing paths[0] would throw.
            var paths = ExportFilePathList.getFilePathList(dir, road, type);
            Assert.True(ExportPMX.ExportAlignmentToFile(paths[0], road, type));
            Assert.True(ExportDL.ExportDLToFile(paths[1], road, type));
            Assert.True(ExportZDM.ExportZDMToFile(paths[2], road, type));
            return paths.ToArray();
        }

        static LinearEntity2dInPlan Import(TestHost host, LORDEVELRoadEnum1 type, string pm, string dl, string zd)
        {
            // dpfPath is set to the plan path as well, so JinSiLu, which reads everything from one
            // file, finds it when called as Import(host, JinSiLu, f, null, null).
            return host.Import(new FilePath { roadName = "B1", pmPath = pm, dlPath = dl, zdPath = zd, dpfPath = pm }, type);
        }

        static string[] Lines(string path) { return File.ReadAllLines(path); }

        static List<string> Rows(string xlsx, string sheet)
        {
            // No header flag is passed, so sheet row 1 becomes the first string. Empty cells come
            // back as "" and TrimEnd drops only trailing empty columns: "缓和曲线|50" loses its
            // missing radius, while "圆曲线||58.74" keeps the inner gap.
            DataTable t = OpenExcelTools.LoadExcel(xlsx, sheet, 11);
            return t.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray).TrimEnd('|')).ToList();
        }

        /// <summary>Elements, sides, radii, start station, breaks and profile, to 1e-3 m and 1e-6 rad.</summary>
        static void AssertSame(LinearEntity2dInPlan a, LinearEntity2dInPlan b)
        {
            // Element type names are compared first, so the index loop below pairs elements of the
            // same kind and never runs past the shorter array.
            LinearElement[] ea = a.BaseGeometry.GetSubLinearElements(), eb = b.BaseGeometry.GetSubLinearElements();
            Assert.Equal(ea.Select(e => e.GetType().Name), eb.Select(e => e.GetType().Name));
            for (int i = 0; i < ea.Length; i++)
            {
                Assert.Equal(ea[i].Length, eb[i].Length, 1e-3);
                Assert.Equal(ea[i].EndPoint.Coordinates.X, eb[i].EndPoint.Coordinates.X, 1e-3);
                Assert.Equal(ea[i].EndPoint.Coordinates.Y, eb[i].EndPoint.Coordinates.Y, 1e-3);
                // Only arcs are checked for radius and sweep angle; spirals and lines are checked
                // by length and end point alone.
                if (ea[i] is CircularArc)
                {
                    Assert.Equal(((CircularArc)ea[i]).Radius, ((CircularArc)eb[i]).Radius, 1e-3);
                    Assert.Equal(((CircularArc)ea[i]).SweepAngle, ((CircularArc)eb[i]).SweepAngle, 1e-6);
                }
            }
            // Station equations are compared by count, then each by absolute and equivalent
            // station, so a break lost or moved in the round trip fails here.
            StationingEntity sa = a.StationingEntity, sb = b.StationingEntity;
            Assert.Equal(sa.StartStation, sb.StartStation, 1e-3);
            Assert.Equal(sa.StationEquationCount, sb.StationEquationCount);
            for (int i = 0; i < sa.StationEquationCount; i++)
            {
                Assert.Equal(sa.GetStationEquation(i).AbsoluteStation, sb.GetStationEquation(i).AbsoluteStation, 1e-3);
                Assert.Equal(sa.GetStationEquation(i).EquivalentStation, sb.GetStationEquation(i).EquivalentStation, 1e-3);
            }
            // The message names the x value and both heights, so a failure shows which stretch of
            // the profile went wrong.
            foreach (double x in ProfileXs)
                Assert.True(Math.Abs(a.ActiveProfileGeometry.GetYAtX(x) - b.ActiveProfileGeometry.GetYAtX(x)) < 1e-3, "profile at " + x + ": " + a.ActiveProfileGeometry.GetYAtX(x) + " / " + b.ActiveProfileGeometry.GetYAtX(x));
        }

        [Fact]
        public void BM_pmx_dl_and_zdm_are_written_as_laid_out_and_read_back_into_the_same_alignment()
        {
            using (var host = new TestHost())
            {
                var road = Road(host);
                var p = Export(host, road, LORDEVELRoadEnum1.BM);
                string[] pmx = Lines(p[0]);
                // The first four lines must match exactly; the spiral and arc lines below are
                // checked only by prefix, since their trailing fields are not fixed here.
                Assert.Equal(new[] { ";; NE", "A1线  1000", "STARTPOINT 5000.000000 3000.000000 45.000000   0", "LINE 100.000000 45.000000 5000.000000 3000.000000" }, pmx.Take(4));
                Assert.StartsWith("SPIRAL R 0.000000 300.000000 50.000000 45.000000 ", pmx[4]);
                Assert.StartsWith("ARC R 300.000000 80.000000 ", pmx[5]);
                // The .dl holds a header, a zero line, the start station paired with itself and
                // then one line for each break; its sixth line is the end station alone, checked
                // numerically at the next line.
                Assert.Equal(new[] { ";;来向桩号      去向桩号", "            0", "1000         1000", "1200         1190", "1300         1310" }, Lines(p[1]).Take(5));
                Assert.Equal(1380, double.Parse(Lines(p[1])[5]), 1e-3);
                // A letter names the stretch after the start (A) and after each break (B, C); the start point itself carries none.
                Assert.Equal(new[] { ";桩号   高程   半径", "1000.000000 100.000000 0.000000", "A1100.000000 102.000000 2000.000000", "B1250.000000 100.500000 2000.000000", "C1380.000000 101.700000 0.000000" }, Lines(p[2]));
                // Reading the three written files back must give the same elements, stations and
                // profile as the road they came from.
                AssertSame(road, Import(host, LORDEVELRoadEnum1.BM, p[0], p[1], p[2]));
            }
        }

        [Fact]
        public void EICAD_ICD_dl_and_SQX_are_written_as_laid_out_and_read_back_into_the_same_alignment()
        {
            using (var host = new TestHost())
            {
                var road = Road(host);
                var p = Export(host, road, LORDEVELRoadEnum1.EICAD);
                // 0.78540 is the 45° start bearing in radians. 122.47449 is √(300 × 50), the
                // clothoid parameter of the 50 m spirals at radius 300.
                Assert.Equal(new[] { "1000.00000", "5000.00000,3000.00000,0.78540", "1, 100.00000", "3, 122.47449, 300.00000, 1", "2, 300.00000, 80.00000, 1", "4, 122.47449, 300.00000, 1", "1, 100.00000", "0, 0, 0" }, Lines(p[0]));
                Assert.Equal(new[] { "1000.00000  1000.00000", "1200.00000  1190.00000", "1300.00000  1310.00000" }, Lines(p[1]));
                // The stretch suffixes of SQX2 survive the export, and points without a radius are
                // written with 0.00000.
                Assert.Equal(new[] { "1000.00000   100.00000   0.00000", "1100.00000   102.00000   2000.00000", "1250.00000_2   100.50000   2000.00000", "1380.00000_3   101.70000   0.00000" }, Lines(p[2]));
                AssertSame(road, Import(host, LORDEVELRoadEnum1.EICAD, p[0], p[1], p[2]));
            }
        }

        [Fact]
        public void HintCAD_pm_and_ZDM_are_written_as_laid_out_and_read_back_into_the_same_alignment()
        {
            using (var host = new TestHost())
            {
                var road = Road(host);
                var p = Export(host, road, LORDEVELRoadEnum1.HintCAD);
                string[] pm = Lines(p[0]);
                Assert.Equal("HINTCAD5.83_PM_SHUJU_PM", pm[0]);
                Assert.Equal("\t1\t0.000000\t-80\t0.00000000\t300\t300\t3", pm[9]);
                Assert.Equal(new[] { ";;来向桩号      去向桩号", "1000         1000", "1200         1190", "1300         1310" }, Lines(p[1]));
                string[] zdm = Lines(p[2]);
                // The ZDM opens with a format line and the point count, here 4, before the point
                // lines.
                Assert.Equal(new[] { "HINTCAD5.83_ZDM_SHUJU", "     4" }, zdm.Take(2));
                // The start point carries no stretch letter, as in the BM .zdm.
                Assert.Equal("1000.000000\t100.000000\t0.000000\t     A0.000\t0.00000000", zdm[2]);
                Assert.Equal("A1100.000000\t102.000000\t2000.000000\t     A0.000\t0.00000000", zdm[3]);
                Assert.StartsWith("B1250.000000\t", zdm[4]);
                // HintCAD reads its breaks from a project INI file, not from the .dl that its writer gives.
                string prj = host.Write("b.prj", "[断链]\n1=1200=1190\n2=1300=1310\n");
                // The .prj written above takes the place of the break file in the dlPath slot.
                AssertSame(road, Import(host, LORDEVELRoadEnum1.HintCAD, p[0], prj, p[2]));
                // Nor does any point of a road without breaks.
                string plain = host.PathOf("plain.ZDM");
                Assert.True(ExportZDM.ExportZDMToFile(plain, host.ImportEICAD("A2", ImportTests.ICD, null, SQX2), LORDEVELRoadEnum1.HintCAD));
                // Skip(2) passes the format line and the count, and the first tab field of each
                // point line is its station.
                Assert.Equal(new[] { "1000.000000", "1100.000000", "1250.000000", "1380.000000" }, Lines(plain).Skip(2).Select(l => l.Split('\t')[0]));
            }
        }

        [Fact]
        public void JinSiLu_plan_breaks_and_profile_append_to_one_file_that_reads_back_into_the_same_alignment()
        {
            using (var host = new TestHost())
            {
                var road = Road(host);
                // Plan, breaks and profile are all appended to the same .brf by ExportJinSiLu.
                string f = ExportJinSiLu(host, road, "a.brf");
                string[] l = Lines(f);
                Assert.Equal(new[] { "**PLAN**", "5" }, l.Take(2));
                Assert.Equal("3107.023078\t5105.059867\t0.702065\t300.000000\t3174.230318\t5148.017414\t0.435398\t300.000000\t80.000000\t300.000000\t1149.99999988638\t1\t2", l[4]);
                // Skip(7) starts at the end of the plan section. The break section lists the start
                // pair and both breaks, 3 lines under its count, and the vertical section follows
                // with its count of 4.
                Assert.Equal(new[] { "**PLAN END**", "**Chainscission**", "3", "1000\t1000", "1200\t1190", "1300\t1310", "**Chainscission END**", "**VERT**", "4" }, l.Skip(7).Take(9));
                // The last three lines are the final two grade points and the closing marker, so
                // the "_2" and "_3" stretch suffixes of SQX2 do not appear in this format.
                Assert.Equal(new[] { "3\t1250.000000\t100.500000\t2000.000000", "4\t1380.000000\t101.700000\t0.000000", "**VERT END**" }, l.Skip(18));
                // The one file carries everything, so the break and profile paths are left null.
                AssertSame(road, Import(host, LORDEVELRoadEnum1.JinSiLu, f, null, null));

                // A break that repeats stations (2900 = 2885): the grade point at the second 2890 is written "-2", and every grade point,
                // before, between and after the breaks, reads back where it was.
                road = host.Import(new FilePath { roadName = "A2", dpfPath = host.Write("b.brf", ImportTests.BrfBreaks) }, LORDEVELRoadEnum1.JinSiLu);
                f = ExportJinSiLu(host, road, "c.brf");
                Assert.Contains("4\t2890.000000-2\t352.975000\t2000.000000", Lines(f));
                // Grade points are compared by count and then each by X and Y within 1e-3, which
                // covers points on both sides of the repeated stations.
                var pts = ProfileUtil.GetSolpeChangePts(road.ActiveProfileGeometry);
                var back = ProfileUtil.GetSolpeChangePts(Import(host, LORDEVELRoadEnum1.JinSiLu, f, null, null).ActiveProfileGeometry);
                Assert.Equal(pts.Count, back.Count);
                for (int i = 0; i < pts.Count; i++)
                    Assert.True(Math.Abs(pts[i].X - back[i].X) < 1e-3 && Math.Abs(pts[i].Y - back[i].Y) < 1e-3, "grade point " + pts[i].X + ": " + back[i].X + " " + back[i].Y);

                // A route built from lists has no equation at its start; its stations after the break are not repeated, so carry no "-2".
                f = ExportJinSiLu(host, ImportTests.CreateRoute(host, "C1", 100), "d.brf");
                // The same point as in the first file, but without "-2" after the station.
                Assert.Contains("3\t1250.000000\t100.500000\t2000.000000", Lines(f));
            }
        }

        /// <summary>
        /// The trailing true makes each writer append to f, so the sections come out in call order:
        /// PLAN, Chainscission, then VERT, as checked in the JinSiLu test.
        /// </summary>
        static string ExportJinSiLu(TestHost host, LinearEntity2dInPlan road, string name)
        {
            string f = host.PathOf(name);
            Assert.True(ExportPMX.ExportAlignmentToFile(f, road, LORDEVELRoadEnum1.JinSiLu, true));
            Assert.True(ExportDL.ExportDLToFile(f, road, LORDEVELRoadEnum1.JinSiLu, true));
            Assert.True(ExportZDM.ExportZDMToFile(f, road, LORDEVELRoadEnum1.JinSiLu, true));
            return f;
        }

        [Fact]
        public void DICAD_plan_breaks_and_profile_workbooks_hold_their_rows()
        {
            using (var host = new TestHost())
            {
                var p = Export(host, Road(host), LORDEVELRoadEnum1.DICAD);
                // An empty sheet name makes LoadExcel read the first sheet.
                List<string> pm = Rows(p[0], "");
                Assert.Equal(6, pm.Count);
                // This workbook has no header row: with no header flag, row 0 already holds the
                // start point's station, bearing 0.785398 and coordinates.
                Assert.Equal("1000.000000|0.785398|5000.000000|3000.000000|99999|99999|100.000000", pm[0]);
                Assert.Equal("1150.000000|0.868731|5105.059867|3107.023078|300.000000|300.000000|80.000000|右", pm[2]);
                Assert.Equal("1380.000000|1.218731|5201.034004|3314.518436", pm[5]);
                Assert.Equal(new[] { "1000|1000", "1200|1190", "1300|1310" }, Rows(p[1], ""));
                // The profile workbook writes stations to three decimals and shows the stretch
                // number in parentheses where SQX2 has "_2" and "_3".
                Assert.Equal(new[] { "1000.000|100.000|0.000", "1100.000|102.000|2000.000", "1250.000(2)|100.500|2000.000", "1380.000(3)|101.700|0.000" }, Rows(p[2], ""));
            }
        }

        [Fact]
        public void File_path_lists_name_plan_breaks_and_profile_for_each_format()
        {
            using (var host = new TestHost())
            {
                var road = Road(host, false, false);
                // Paths are the folder and road name joined with a backslash, followed by each
                // format's own suffix or extension.
                Assert.Equal(new[] { @"d\A1.pmx", @"d\A1.dl", @"d\A1.zdm" }, ExportFilePathList.getFilePathList("d", road, LORDEVELRoadEnum1.BM));
                Assert.Equal(new[] { @"d\A1ICD.xlsx", @"d\A1DL.xlsx", @"d\A1SQX.xlsx" }, ExportFilePathList.getFilePathList("d", road, LORDEVELRoadEnum1.DICAD));
                Assert.Equal(new[] { @"d\A1.ICD", @"d\A1.dl", @"d\A1.SQX" }, ExportFilePathList.getFilePathList("d", road, LORDEVELRoadEnum1.EICAD));
                Assert.Equal(new[] { @"d\A1.pm", @"d\A1.dl", @"d\A1.ZDM" }, ExportFilePathList.getFilePathList("d", road, LORDEVELRoadEnum1.HintCAD));
                // JinSiLu writes everything to one .brf and so gives no list.
                Assert.Empty(ExportFilePathList.getFilePathList("d", road, LORDEVELRoadEnum1.JinSiLu));
            }
        }

        [Fact]
        public void BM_Excel_tables_list_plan_elements_plan_points_profile_elements_and_profile_points()
        {
            using (var host = new TestHost())
            {
                var road = Road(host);
                ExportBMExcel.ExportPMXDatailToExcel(host.PathOf("1.xlsx"), road);
                ExportBMExcel.ExportPMXJDToExcel(host.PathOf("2.xlsx"), road);
                ExportBMExcel.ExportZDMDetailToExcel(host.PathOf("3.xlsx"), road);
                ExportBMExcel.ExportZDMJDToExcel(host.PathOf("4.xlsx"), road);
                List<string> pm = Rows(host.PathOf("1.xlsx"), "平面线要素表");
                // Row 0 is the sheet's header. Stations carry the stretch letter of the point that
                // ends each element, while the start point has none.
                Assert.Equal(new[] { "起点里程|终点里程|线型类型|长度|曲线半径", "K1+0.00|AK1+100.00|直线|100" }, pm.Take(2));
                // Skip(3) leaves the last arc, the exit spiral and the final line. Rows without a
                // radius end after their length because Rows trims trailing empty columns.
                Assert.Equal(new[] { "AK1+150.00|BK1+220.00|圆曲线|80|300", "BK1+220.00|BK1+270.00|缓和曲线|50", "BK1+270.00|CK1+380.00|直线|100" }, pm.Skip(3));
                List<string> jd = Rows(host.PathOf("2.xlsx"), "平面线交点数据表");
                // Skip(1) passes the header, and column 0 names the points: start (BP), the single
                // intersection point (JD1) and end (EP).
                Assert.Equal(new[] { "BP", "JD1", "EP" }, jd.Skip(1).Select(r => r.Split('|')[0]));
                Assert.Equal(5135.133, double.Parse(jd[2].Split('|')[1]), 1e-3);
                // Column 5 of the JD1 row holds the radius of its arc, 300.
                Assert.Equal(300, double.Parse(jd[2].Split('|')[5]), 1e-6);
                List<string> zd = Rows(host.PathOf("3.xlsx"), "纵断面曲线要素表");
                // The curve row leaves its grade column empty, which shows as "||" between its
                // type and length.
                Assert.Equal(new[] { "K1+0.00|AK1+70.65|直线|2.00%|70.65", "AK1+70.65|AK1+129.39|圆曲线||58.74|2000", "AK1+129.39|BK1+230.65|直线|-0.94%|111.26" }, zd.Skip(1).Take(3));
                // Profile points are named by stretch as the plan table names them: the start point has no letter, 1100 lies before the first break.
                Assert.Equal(new[] { "BP|K1+0.00|100|0", "JD1|AK1+100.00|102|2000", "JD2|BK1+250.00|100.5|2000", "EP|CK1+380.00|101.7|0" }, Rows(host.PathOf("4.xlsx"), "纵断面交点数据").Skip(1));
                // A road without breaks has no letters.
                ExportBMExcel.ExportZDMJDToExcel(host.PathOf("5.xlsx"), host.ImportEICAD("A2", ImportTests.ICD, null, SQX2));
                // Column 1 holds the stations, all plain "K1+…" because this road was imported
                // without break text.
                Assert.Equal(new[] { "K1+0.00", "K1+100.00", "K1+250.00", "K1+380.00" }, Rows(host.PathOf("5.xlsx"), "纵断面交点数据").Skip(1).Select(r => r.Split('|')[1]));
                // Spirals 60 in and 40 out: both 前 columns are the entry side, 后 the exit side.
                ExportBMExcel.ExportPMXJDToExcel(host.PathOf("6.xlsx"), host.ImportEICAD("X", "2000.000\n4000.000,2000.000,2.094395102393\n1,150.000\n3,134.164079,300.000,-1\n2,300.000,120.000,-1\n4,109.544512,300.000,-1\n1,200.000\n0,0\n", null, null));
                // Columns 7 to 10 of the JD1 row. The spirals were given as 134.164079 = √(300 ×
                // 60) and 109.544512 = √(300 × 40), which gives lengths 60 and 40.
                Assert.Equal(new[] { 60.0, 40, 116.968, 107.929 }, Rows(host.PathOf("6.xlsx"), "平面线交点数据表")[2].Split('|').Skip(7).Select(v => Math.Round(double.Parse(v), 3)));
            }
        }

        [Fact]
        public void Stake_table_gives_station_N_E_H_every_space_metres_and_at_element_ends()
        {
            using (var host = new TestHost())
            {
                var road = Road(host);
                string f = host.PathOf("zz.xlsx");
                // Stakes every 50 m go to a sheet of the given name, with a header row of station,
                // N, E and H.
                Assert.True(ExportZZ.ExportDLToFile(f, "逐桩坐标", 50, road));
                List<string[]> rows = Rows(f, "逐桩坐标").Select(r => r.Split('|')).ToList();
                Assert.Equal(new[] { "里程", "N(X)", "E(Y)", "H(Z)" }, rows[0]);
                // Distinct makes a station written on more than one row count only once.
                List<string> stations = rows.Skip(1).Select(r => r[0]).Distinct().ToList();
                // The list mixes the 50 m marks with the element ends 1100, 1150, 1220, 1270 and
                // 1380 and the stations around both breaks; the letter before K follows the
                // stretch.
                Assert.Equal(new[] { "K1+000.000", "AK1+050.000", "AK1+100.000", "AK1+150.000", "AK1+190.000", "AK1+200.000", "BK1+220.000", "BK1+240.000", "BK1+270.000", "BK1+290.000", "BK1+300.000", "CK1+350.000", "CK1+380.000" }, stations);
                string[] end = rows.Last();
                // The last row is the road's end point with the final profile height 101.7.
                Assert.Equal(new[] { 5201.034, 3314.518, 101.7 }, end.Skip(1).Select(v => Math.Round(double.Parse(v), 3)));
                // At 1150 the height lies on the 2000 m vertical curve, so it is below the
                // straight-grade value.
                Assert.Equal(101.531, Math.Round(double.Parse(rows.First(r => r[0] == "AK1+150.000")[3]), 3));
            }
        }

        [Fact]
        public void SaveResult_writes_one_line_a_result_and_nothing_without_a_path()
        {
            using (var host = new TestHost())
            {
                string f = host.PathOf("r.SQX");
                // The old three-line content shows that SaveFunction replaces the file rather than
                // appending to it.
                File.WriteAllText(f, "old\nold\nold\n");
                Assert.True(new SaveResult(new List<string> { "1000 100", "1100 102 2000" }, SaveResult.FileType.SQX, f).SaveFunction());
                Assert.Equal(new[] { "1000 100", "1100 102 2000" }, Lines(f));
                Assert.False(new SaveResult(new List<string> { "x" }, SaveResult.FileType.DL, "").SaveFunction());
                // The failed save with an empty path created no file, so r.SQX is the only file in
                // the folder.
                Assert.Single(Directory.GetFiles(host.Dir));
                // A path in a missing folder: the error is shown and the EICAD writers report false, not success.
                var road = Road(host);
                Assert.False(ExportPMX.ExportAlignmentToFile(host.PathOf("no/a.ICD"), road, LORDEVELRoadEnum1.EICAD));
                Assert.False(ExportDL.ExportDLToFile(host.PathOf("no/a.dl"), road, LORDEVELRoadEnum1.EICAD));
                Assert.False(ExportZDM.ExportZDMToFile(host.PathOf("no/a.SQX"), road, LORDEVELRoadEnum1.EICAD));
            }
        }

        [Fact]
        public void BMRoute_lists_create_the_route_and_an_alignment_gives_back_lists_that_create_it_again()
        {
            using (var host = new TestHost())
            {
                // From hand-written lists: ImportTests' alignment, its break named by the letter of the post station.
                LinearEntity2dInPlan built = ImportTests.CreateRoute(host, "C1", 100);
                // CreateRoute builds ImportTests' alignment from lists, and AssertAlignment checks
                // it against the two breaks.
                ImportTests.AssertAlignment(built, 2);
                Assert.Equal("B", built.StationingEntity.GetStationEquation(0).Name);

                var road = Road(host);
                // The alignment is read out into route data, JD, break and slope lists.
                ExportBMRoute_Data.GetExportBMRoute_Data(road, host.ObjectSpace, out BMRoute_Data rr, out List<BMRoute_JDData> jd, out List<BMRoute_DlData> dl, out List<BMRoute_SlopeData> slope);
                Assert.Equal("R", Assert.Single(jd)._curve_dir);
                // Skip(1) passes the first entry of the break list. Each break pairs the ahead
                // station, lettered by the stretch before it, with the back station, lettered by
                // the stretch after it.
                Assert.Equal(new[] { "A1200|B1190", "B1300|C1310" }, dl.Skip(1).Select(d => d._pre_station + "|" + d._post_station));
                // Grades are height differences over distance along the road: 2/100 = 0.02. From
                // 1100 (100 m along) to 1250 (260 m along, past the break) the grade is -1.5/160 =
                // -0.009375. From there to 1380 (380 m along) it is 1.2/120 = 0.01.
                Assert.Equal(new[] { 0.02, -0.009375, 0.01 }, slope.Select(s => Math.Round(s._slope, 6)));
                rr.RoadName = "B1";
                // Feeding the exported lists back into CreateRoute under a new name must rebuild
                // the same road.
                AssertSame(road, rr.CreateRoute(jd, dl, slope, host.Model, host.FeatureFactory, host.ObjectSpace, host.PlanSpace));

                // Unequal spirals: a right turn (R400, 70/100/70), then 400 m on a left turn with entry 50, arc 80 and exit 30.
                double b2 = Math.PI / 6 - 0.425;
                var jd1 = new DPoint3d(10000 + 300 * Math.Cos(Math.PI / 6), 20150);
                // The second intersection point lies 400 m from the first along bearing b2.
                var jd2 = new DPoint3d(jd1.X + 400 * Math.Cos(b2), jd1.Y + 400 * Math.Sin(b2));
                var two = new List<BMRoute_JDData>
                {
                    new BMRoute_JDData { _jd_no = 1, _jd_x = jd1.X, _jd_y = jd1.Y, _curve_dir = "R", _pre_trans_len = 70, _circular_radius = 400, _circular_len = 100, _post_trans_len = 70 },
                    new BMRoute_JDData { _jd_no = 2, _jd_x = jd2.X, _jd_y = jd2.Y, _curve_dir = "L", _pre_trans_len = 50, _circular_radius = 300, _circular_len = 80, _post_trans_len = 30 },
                };
                var grade = new List<BMRoute_SlopeData> { new BMRoute_SlopeData { _no = 1, _station = "5400", _length = 400, _slope = 0.01 } };
                var route = new BMRoute_Data("D1", "5000", 80) { StartX = 10000, StartY = 20000, LastLength = 150 }.CreateRoute(two, new List<BMRoute_DlData>(), grade, host.Model, host.FeatureFactory, host.ObjectSpace, host.PlanSpace);
                // The first JD yields a line, a spiral, an arc, a spiral and the joining line, so
                // Skip(5) reaches the second JD's entry spiral, arc and exit spiral.
                Assert.Equal(new[] { 50.0, 80, 30 }, route.BaseGeometry.GetSubLinearElements().Skip(5).Take(3).Select(e => Math.Round(e.Length, 6)));
                Assert.True(new DPoint3d(10856.708, 20297.643).DistanceXY(route.BaseGeometry.EndPoint.Coordinates) < 0.01);
                ExportBMRoute_Data.GetExportBMRoute_Data(route, host.ObjectSpace, out rr, out jd, out dl, out slope);
                // Reading the route back keeps the unequal spiral lengths of the second JD instead
                // of evening them out.
                Assert.Equal(new[] { 50.0, 30 }, new[] { jd[1]._pre_trans_len, jd[1]._post_trans_len }.Select(v => Math.Round(v, 6)));
                // The second intersection point is recovered to within 1 mm of where it was
                // placed.
                Assert.True(jd2.DistanceXY(new DPoint3d(jd[1]._jd_x, jd[1]._jd_y)) < 1e-3);
                rr.RoadName = "D2";
                AssertSame(route, rr.CreateRoute(jd, dl, slope, host.Model, host.FeatureFactory, host.ObjectSpace, host.PlanSpace));
            }
        }

        [Fact]
        public void Without_breaks_or_profile_the_writers_write_what_they_check_for()
        {
            using (var host = new TestHost())
            {
                var road = Road(host, false, false);
                string d = host.Dir + "/";
                // BM still writes the zero line and the end station; the others write no break file.
                Assert.True(ExportDL.ExportDLToFile(d + "a.dl", road, LORDEVELRoadEnum1.BM));
                // Without breaks the BM file still has the header, the zero line and the end
                // station 1380 as its third line.
                Assert.Equal(new[] { ";;来向桩号      去向桩号", "            0" }, Lines(d + "a.dl").Take(2));
                Assert.Equal(1380, double.Parse(Lines(d + "a.dl")[2]), 1e-3);
                Assert.False(ExportDL.ExportDLToFile(d + "b.xlsx", road, LORDEVELRoadEnum1.DICAD));
                Assert.False(ExportDL.ExportDLToFile(d + "c.dl", road, LORDEVELRoadEnum1.HintCAD));
                Assert.False(ExportDL.ExportDLToFile(d + "d.brf", road, LORDEVELRoadEnum1.JinSiLu));
                // None of the three failed writers left a file behind.
                Assert.False(File.Exists(d + "b.xlsx") || File.Exists(d + "c.dl") || File.Exists(d + "d.brf"));
                // Messages closed before this point are counted, so the check below sees only the
                // ones raised by the following calls.
                int before = host.MessagesClosed;
                Assert.False(ExportDL.ExportDLToFile(d + "e.dl", road, LORDEVELRoadEnum1.EICAD));
                // The EICAD writer reports false but leaves an empty file in place.
                Assert.Empty(Lines(d + "e.dl"));
                foreach (var t in new[] { LORDEVELRoadEnum1.BM, LORDEVELRoadEnum1.HintCAD, LORDEVELRoadEnum1.JinSiLu, LORDEVELRoadEnum1.DICAD, LORDEVELRoadEnum1.EICAD })
                    Assert.False(ExportZDM.ExportZDMToFile(d + "z" + t, road, t));
                // Without a profile no format writes a profile file, and none reports success.
                Assert.Empty(Directory.GetFiles(host.Dir, "z*"));
                ExportBMExcel.ExportZDMJDToExcel(d + "j.xlsx", road);
                Assert.False(File.Exists(d + "j.xlsx"));
                // At least four messages were raised and closed by the failed writes above.
                Assert.True(host.MessagesClosed >= before + 4);
                ExportBMRoute_Data.GetExportBMRoute_Data(road, host.ObjectSpace, out BMRoute_Data rr, out List<BMRoute_JDData> jd, out List<BMRoute_DlData> dl, out List<BMRoute_SlopeData> slope);
                // With neither breaks nor profile, the exported break and slope lists are both
                // empty.
                Assert.Empty(dl);
                Assert.Empty(slope);
            }
        }
    }
}
