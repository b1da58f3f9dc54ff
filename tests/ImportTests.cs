using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using LORDEVEL.PublicData;
using LORDEVEL.PublicFunc.BMData;
using LORDEVEL.PublicFunc.EICADData;
using LORDEVEL.PublicFunc.Util;
using Xunit;

namespace LORDEVEL.PublicFunc.Tests
{
    /// <summary>
    /// Every file below describes one alignment, starting at station 1000 at E 3000 N 5000 on a bearing
    /// of 45°: a line 100, a spiral 50, an arc R300 80 and a spiral 50 turning right, a line 100; a break 1200 = 1190
    /// (200 m along); grade points 1000 100.0, 1100 102.0 R2000, 1250 100.5 R2000 (260 m along), 1370 101.7.
    /// Element start points (N, E, bearing): 5070.710678 3070.710678 45°, 5105.059867 3107.023078 49.774648°,
    /// 5148.017414 3174.230318 65.053523°, 5166.550332 3220.652168 69.828171°; end 5201.034004 3314.518436.
    /// Intersection point: N 5135.133228 E 3135.133228, tangent 91.107243, external 7.537618, A 122.474487.
    /// </summary>
    public class ImportTests
    {
        // A line, a spiral, an arc R300, a spiral and a line, turning right, from E 3000 N 5000 at a bearing of 45°.
        internal const string ICD = "1000.000\n5000.000,3000.000,0.785398163397\n1,100.000\n3,122.474487,300.000,1\n2,300.000,80.000,1\n4,122.474487,300.000,1\n1,100.000\n0,0\n";
        internal const string DL = "1200.000 1190.000\n";
        internal const string SQX = "1000.000 100.000\n1100.000 102.000 2000\n1250.000_2 100.500 2000\n1370.000_2 101.700\n";

        // From E 3000 N 5000 at a bearing of 120° (polar 5.759587), station 2480.25: a line 120, a spiral 60, an arc R250 100,
        // a spiral 60 and a line 150, turning left; breaks 2680.25 = 2700 (200 m along) and 2900 = 2885 (400 m along, which
        // repeats 2885-2900); grade points at 0, 120, 260, 405 ("-2": the second 2890) and 490 m along.
        internal const string BrfBreaks = "**PLAN**\n5\n"
            + "3000\t5000\t5.759587\t0\t3103.923048\t4940\t5.759587\t0\t120\t0\t2480.25\t-1\t1\n"
            + "3103.923048\t4940\t5.759587\t0\t3157.008564\t4912.119495\t5.879587\t250\t60\t122.474487\t2600.25\t-1\t3\n"
            + "3157.008564\t4912.119495\t5.879587\t250\t3254.291499\t4892.034515\t6.279587\t250\t100\t250\t2660.25\t-1\t2\n"
            + "3254.291499\t4892.034515\t6.279587\t250\t3314.078168\t4896.611492\t0.116401\t0\t60\t122.474487\t2780\t-1\t3\n"
            + "3314.078168\t4896.611492\t0.116401\t0\t3463.063121\t4914.032273\t0.116401\t0\t150\t0\t2840\t-1\t1\n**PLAN END**\n"
            + "**Chainscission**\n2\n2680.25\t2700\n2900\t2885\n**Chainscission END**\n"
            + "**VERT**\n5\n1\t2480.25\t350\t0\n2\t2600.25\t353.6\t2500\n3\t2760\t350.8\t3000\n4\t2890-2\t352.975\t2000\n5\t2975\t352.55\t0\n**VERT END**\n";

        const string JD = "5135.133228\t3135.133228";
        const string END = "5201.034023\t3314.518466";

        [Fact]
        public void EICAD_files_import_into_the_alignment_they_describe()
        {
            using (var host = new TestHost())
            {
                LinearEntity2dInPlan road = host.ImportEICAD("A1", ICD, DL, SQX);
                AssertAlignment(road, 3);
                // LordevelDl puts an equation carrying the start station at distance 0 before the break.
                Assert.Equal(2, road.StationingEntity.StationEquationCount);
            }
        }

        [Fact]
        public void BM_pmx_dl_and_zdm_files_import_into_the_alignment_they_describe()
        {
            using (var host = new TestHost())
            {
                var path = new FilePath { roadName = "A1", pmPath = host.Write("a.pmx", BMPmx), dlPath = host.Write("a.dl", BMDl), zdPath = host.Write("a.zdm", BMZdm) };
                AssertAlignment(host.Import(path, LORDEVELRoadEnum1.BM), 3);
            }
        }

        [Fact]
        public void DICAD_text_file_imports_plan_breaks_and_profile_from_its_tables_51_1_and_4()
        {
            using (var host = new TestHost())
            {
                // Lines carry 99999 or 9999 at both ends, in any mix, a spiral at one end.
                string dpf = "DICAD\n51\n|1000|0.785398163|5000|3000|99999|9999|100||\n|1100|0.785398163|5070.710678|3070.710678|99999|300|50|右|\n"
                    + "|1150|0.868731497|5105.059867|3107.023078|300|300|80|右|\n|1230|1.135398163|5148.017414|3174.230318|300|9999|50|右|\n"
                    + "|1280|1.218731497|5166.550332|3220.652168|9999|9999|100|右|\n|1380|1.218731497|5201.034004|3314.518436|\n"
                    + "1\n|1200|1190|\n4\n|1000|100|\n|1100|102|2000|\n|1250(2)|100.5|2000|\n|1370(2)|101.7|\n";
                File.WriteAllText(host.PathOf("a.txt"), dpf, Encoding.GetEncoding("GB2312"));
                AssertAlignment(host.Import(new FilePath { roadName = "A1", dpfPath = host.PathOf("a.txt") }, LORDEVELRoadEnum1.DICAD), 3);
            }
        }

        [Fact]
        public void HintCAD_pm_prj_and_zdm_text_files_import_into_the_alignment_they_describe()
        {
            using (var host = new TestHost())
            {
                var path = new FilePath { roadName = "A1", pmPath = host.Write("a.pm", HintPm), dlPath = host.Write("a.prj", Prj("A1", 102, "1=1200=1190")), zdPath = host.Write("a.zdm", HintZdm) };
                AssertAlignment(host.Import(path, LORDEVELRoadEnum1.HintCAD), 3);
                // Without the closing row the last element is still read.
                path.roadName = "A2"; path.pmPath = host.Write("b.pm", HintPm.Substring(0, HintPm.LastIndexOf("\t0\t0.0")));
                AssertAlignment(host.Import(path, LORDEVELRoadEnum1.HintCAD), 3);
            }
        }

        [Fact]
        public void HintCAD_curve_table_break_table_and_profile_table_workbooks_import_into_the_alignment_they_describe()
        {
            using (var host = new TestHost())
            {
                string pm = Book(host, "pm.xlsx", "直曲表", "\n\n\n\n\n\nQD\t5000\t3000\tK1+000\nJD1\t" + JD + "\tK1+191.107\t\t300\t50\t122.474487\t91.107243\t180\t7.537618\nZD\t" + END);
                string dl = Book(host, "dl.xlsx", "断链方程表", "断链前\t断链后\n\n1200\t1190");
                string zd = Book(host, "zd.xlsx", "纵坡竖曲线表", "\n\n\n\n1\tAK1+000\t100\t0\n2\tAK1+100\t102\t2000\n3\tBK1+250\t100.5\t2000\n4\tBK1+370\t101.7\t0\n注：高程为设计高程");
                AssertAlignment(host.Import(new FilePath { roadName = "A1", pmPath = pm, dlPath = dl, zdPath = zd }, LORDEVELRoadEnum1.HintCAD), 2);
                // A second profile sheet has two more title rows.
                string two = Book(host, "zd3.xlsx", "纵坡竖曲线表", "\n\n\n\n1\tAK1+000\t100\t0\n2\tAK1+100\t102\t2000", "纵坡竖曲线表2", "\n\n\n\n序号\t桩号\t高程\n\t\t(m)\n3\tBK1+250\t100.5\t2000\n4\tBK1+370\t101.7\t0");
                AssertAlignment(host.Import(new FilePath { roadName = "A3", pmPath = pm, dlPath = dl, zdPath = two }, LORDEVELRoadEnum1.HintCAD), 2);
                // No curve table chosen: the message, then start station 0.
                Assert.Equal(0, new HintTextData(null).GetStartStation(null));
                // A row with empty radius cells is a sharp grade change, as the .zdm reader reads it.
                string sharp = Book(host, "zd2.xlsx", "纵坡竖曲线表", "\n\n\n\n1\tAK1+000\t100\t0\n2\tAK1+100\t102\t2000\n3\tBK1+250\t100.5\n4\tBK1+370\t101.7\t0");
                Assert.Equal(100.5, host.Import(new FilePath { roadName = "A2", pmPath = pm, dlPath = dl, zdPath = sharp }, LORDEVELRoadEnum1.HintCAD).ActiveProfileGeometry.GetYAtX(260), 6);
            }
        }

        [Fact]
        public void TSCDY_curve_break_and_gradient_workbooks_import_into_the_alignment_they_describe()
        {
            using (var host = new TestHost())
            {
                // The gradient table's stations are read as chainage from the start, without the breaks.
                AssertAlignment(host.Import(TSCDYFiles(host, false), LORDEVELRoadEnum1.TSCDY), 2);
                // A gradient table carried on to a second sheet, whose data starts at row 7 below its headers.
                FilePath two = TSCDYFiles(host, false);
                two.roadName = "A2";
                two.zdPath = Book(host, "tszd2.xlsx", "纵坡度表", "\n\n\n\n1\tK1+000\t\t\t0\t\t\t\t\t100\n2\tK1+100\t\t\t2000\t\t\t\t\t102",
                    "续纵坡度表", "\n\n\n\n序号\t桩号\n\n3\tK1+260\t\t\t2000\t\t\t\t\t100.5\n终点\tK1+380\t\t\t0\t\t\t\t\t101.7");
                AssertAlignment(host.Import(two, LORDEVELRoadEnum1.TSCDY), 2);
                // No file chosen: a message and station 0.
                Assert.Equal(0, new TSPMTextData(null).GetStartStation(null));
            }
        }

        [Fact]
        public void JinSiLu_file_imports_plan_breaks_and_profile_from_its_sections()
        {
            using (var host = new TestHost())
            {
                // X Y direction R X1 Y1 end-direction R1 length A station hand(1 right) type; directions counter-clockwise from east.
                string brf = "**PLAN**\n5\n"
                    + "3000\t5000\t0.785398\t0\t3070.710678\t5070.710678\t0.785398\t0\t100\t0\t1000\t1\t1\n"
                    + "3070.710678\t5070.710678\t0.785398\t0\t3107.023078\t5105.059867\t0.702065\t300\t50\t122.474487\t1100\t1\t3\n"
                    + "3107.023078\t5105.059867\t0.702065\t300\t3174.230318\t5148.017414\t0.435398\t300\t80\t300\t1150\t1\t2\n"
                    + "3174.230318\t5148.017414\t0.435398\t300\t3220.652168\t5166.550332\t0.352065\t0\t50\t122.474487\t1230\t1\t3\n"
                    + "3220.652168\t5166.550332\t0.352065\t0\t3314.518436\t5201.034004\t0.352065\t0\t100\t0\t1280\t1\t1\n**PLAN END**\n"
                    + "**Chainscission**\n1\n1200\t1190\n**Chainscission END**\n"
                    + "**VERT**\n4\n1\t1000\t100\t0\n2\t1100\t102\t2000\n3\t1250\t100.5\t2000\n4\t1370\t101.7\t0\n**VERT END**\n";
                AssertAlignment(host.Import(new FilePath { roadName = "A1", dpfPath = host.Write("a.brf", brf) }, LORDEVELRoadEnum1.JinSiLu), 3);
                // Two breaks, the second repeating stations: a "-2" row is the station's second place, and rows after it keep their stretch.
                var road = host.Import(new FilePath { roadName = "A2", dpfPath = host.Write("b.brf", BrfBreaks) }, LORDEVELRoadEnum1.JinSiLu);
                Assert.Equal(490, road.BaseGeometry.Length, 6);
                Assert.Equal(new[] { 0, 120, 260, 405, 490.0 }, ProfileUtil.GetSolpeChangePts(road.ActiveProfileGeometry).Select(p => Math.Round(p.X, 6)));
            }
        }

        [Fact]
        public void HintCAD_project_folder_imports_the_main_line_and_a_second_route_started_from_it()
        {
            using (var host = new TestHost())
            {
                string dir = Path.Combine(host.Dir, "project");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "main.pm"), HintPm);
                File.WriteAllText(Path.Combine(dir, "main.prj"), Prj("A1", 102, "1=1200=1190"));
                File.WriteAllText(Path.Combine(dir, "main.zdm"), HintZdm);
                // Starts 10 m right of the main line at station 1050, heading away at right angles, for 30 m.
                File.WriteAllText(Path.Combine(dir, "ramp.pm"), "HINTCAD5.83_PM_SHUJU_PM\n1\n2 0 1050 0 1050 10\n1 0 30 0 9999 9999 1\n0 0 0 0 0 0 0 0\n0 30 2.356194490 2.356194490\n0 0 0 0 0 0\n");
                File.WriteAllText(Path.Combine(dir, "ramp.prj"), Prj("R1", 103, ""));
                File.WriteAllText(Path.Combine(dir, "ramp.zdm"), "HINTCAD5.83_ZDM_SHUJU\n2\n0 50 0\n30 51.5 0\n");

                new HintData(dir).Create(host.Model, host.FeatureFactory, host.ObjectSpace, host.PlanSpace);

                AssertAlignment((LinearEntity2dInPlan)RoadUtil.GetPlanEntityOfRoad(host.Model, "A1"), 3);
                LinearEntity2dInPlan ramp = (LinearEntity2dInPlan)RoadUtil.GetPlanEntityOfRoad(host.Model, "R1");
                Assert.Equal(30, ramp.BaseGeometry.Length, 6);
                Assert.Equal(3042.426, ramp.BaseGeometry.StartPoint.Coordinates.X, 3);
                Assert.Equal(5028.284, ramp.BaseGeometry.StartPoint.Coordinates.Y, 3);
                Assert.Equal(3063.640, ramp.BaseGeometry.EndPoint.Coordinates.X, 3);
                Assert.Equal(5007.071, ramp.BaseGeometry.EndPoint.Coordinates.Y, 3);
                Assert.Equal(50.75, ramp.ActiveProfileGeometry.GetYAtX(15), 6);
                // A listed route without a plan path is warned of and builds nothing.
                new HintData(new List<FilePath> { new FilePath { roadName = "R2" } }).Create(host.Model, host.FeatureFactory, host.ObjectSpace, host.PlanSpace);
                Assert.Null(RoadUtil.GetPlanEntityOfRoad(host.Model, "R2"));
            }
        }

        [Fact]
        public void BM_workbook_imports_its_plan_break_and_profile_sheets_or_falls_back_to_a_curve_table_sheet()
        {
            using (var host = new TestHost())
            {
                // The profile sheet has a blank row, which is skipped.
                string dl = "前\t后\n1200\t1190", zd = "桩号\t高程\t半径\n1000\t100\t0\n\n1100\t102\t2000\nB1250\t100.5\t2000\nB1370\t101.7\t0";
                string pm = "A1\t1000\n类型\tY\tX\t方位角\t偏向\t起点半径\t终点半径\t长度\nLINE\t5000\t3000\t0.785398163397\t\t\t\t100\n"
                    + "SPIRAL\t\t\t\tR\t0\t300\t50\nARC\t\t\t\tR\t300\t\t80\nSPIRAL\t\t\t\tR\t300\t0\t50\nLINE\t\t\t\t\t\t\t100";
                string book = Book(host, "bm.xlsx", "平面线", pm, "断链", dl, "纵断面", zd);
                AssertAlignment(BMExcel.CreateFormExcel(book, host.ObjectSpace, host.Model, host.FeatureFactory, host.PlanSpace, "A1"), 3);

                string table = "\n\n\n\n\n\nQD\t5000\t3000\tK1+000\nJD1\t" + JD + "\tK1+191.107\t\t300\t50\t122.474487\t91.107243\t180\t7.537618\nZD\t" + END;
                string fallback = Book(host, "cqb.xlsx", "直曲表", table, "断链", dl, "纵断面", zd);
                AssertAlignment(BMExcel.CreateFormExcel(fallback, host.ObjectSpace, host.Model, host.FeatureFactory, host.PlanSpace, "A2"), 2);
            }
        }

        [Fact]
        public void Importers_return_null_with_a_message_for_an_empty_road_name_or_plan_path_and_keep_the_alignment_when_ruling()
        {
            using (var host = new TestHost())
            {
                foreach (LORDEVELRoadEnum1 type in Enum.GetValues(typeof(LORDEVELRoadEnum1)))
                {
                    Assert.Null(host.Import(new FilePath { roadName = "", pmPath = "x", dpfPath = "x" }, type));
                    Assert.Null(host.Import(new FilePath { roadName = "A1", pmPath = "", dpfPath = "" }, type));
                }
                Assert.Equal(12, host.MessagesClosed);
                Assert.Null(host.Import(new FilePath { roadName = "A1" }, (LORDEVELRoadEnum1)99));

                // With IsApplyRules the snapshot, rule and compare calls run and leave the imported alignment as it was.
                var path = new FilePath { roadName = "R", pmPath = host.Write("a.pmx", BMPmx), dlPath = host.Write("a.dl", BMDl), zdPath = host.Write("a.zdm", BMZdm), IsApplyRules = true };
                AssertAlignment(host.Import(path, LORDEVELRoadEnum1.BM), 3);
            }
        }

        [Fact]
        public void Readers_skip_comment_and_label_lines_and_read_station_prefixes_and_the_shifted_TSCDY_break_columns()
        {
            using (var host = new TestHost())
            {
                // BM: '#' and ';' comments, a label line and a three-field line in the breaks; rows of four fields
                // drop their first; letter A is the first stretch and B the one after the first break.
                string dl = ";;来向桩号 去向桩号\n0\n# comment\nDL 1300 1290\n1200 1190 ; break\n1 2 3\n1370\n";
                string zd = "1 1000 100 0\n# 1050 0 0\n2 A1100 102 2000 # crest\n3 B1250 100.5 2000\n4 B1370 101.7 0\n";
                var bm = new FilePath { roadName = "BM", pmPath = host.Write("a.pmx", BMPmx), dlPath = host.Write("a.dl", dl), zdPath = host.Write("a.zdm", zd) };
                AssertAlignment(host.Import(bm, LORDEVELRoadEnum1.BM), 3);

                // EICAD: header lines not starting with a digit, '//' lines and blank profile lines are skipped.
                AssertAlignment(host.ImportEICAD("EI", "ICD plan\n" + ICD, "// before after\n" + DL, SQX + "\n"), 3);

                // TSCDY with Nei: the break stations sit one column to the right, after a number, which may be empty.
                AssertAlignment(host.Import(TSCDYFiles(host, true), LORDEVELRoadEnum1.TSCDY), 2);
            }
        }

        [Fact]
        public void BMRoute_CreateRoute_with_no_closing_straight_ends_at_the_end_of_the_last_curve()
        {
            using (var host = new TestHost())
            {
                LinearElement[] e = CreateRoute(host, "A1", 0).BaseGeometry.GetSubLinearElements();
                Assert.Equal(new[] { 100.0, 50, 80, 50 }, e.Select(x => Math.Round(x.Length, 2)));
                Assert.Equal(3220.652, e[3].EndPoint.Coordinates.X, 2);
                Assert.Equal(5166.550, e[3].EndPoint.Coordinates.Y, 2);
            }
        }

        // ---- helpers ----

        const string BMPmx = ";; NE\nA1线  1000\nSTARTPOINT 5000.000000 3000.000000 45.000000   0\nLINE 100.000000 45.000000 5000.000000 3000.000000\n"
            + "SPIRAL R 0.000000 300.000000 50.000000 45.000000 5070.710678 3070.710678\nARC R 300.000000 80.000000 49.774648 5105.059867 3107.023078\n"
            + "SPIRAL R 300.000000 0.000000 50.000000 65.053523 5148.017414 3174.230318\nLINE 100.000000 69.828171 5166.550332 3220.652168\n";
        const string BMDl = ";;来向桩号      去向桩号\n            0\n1200         1190\n1370\n";
        const string BMZdm = ";桩号   高程   半径\n1000 100 0\n1100 102 2000\nB1250 100.5 2000\nB1370 101.7 0\n";

        // Start line: mode 1, station, bearing (rad), -, N, E; then three lines an element: hand(1 right) - length A R1 R2 type
        // (1 line, 3 arc, else spiral; 9999 a straight end), coordinates, stations and bearings (rad).
        const string HintPm = "HINTCAD5.83_PM_SHUJU_PM\n          5         NULL         NULL         0.000000\n\t1\t1000\t0.785398163397\t0\t5000\t3000\n"
            + "\t1\t0\t100\t0\t9999\t9999\t1\n0 0 0 0 0 0 0 0\n1000 1100 0.785398163397 0.785398163397\n"
            + "\t1\t0\t-50\t122.474487\t9999\t300\t21\n0 0 0 0 0 0 0 0\n1100 1150 0.785398163397 0.868731497\n"
            + "\t1\t0\t-80\t0\t300\t300\t3\n0 0 0 0 0 0 0 0\n1150 1230 0.868731497 1.135398163\n"
            + "\t1\t0\t-50\t122.474487\t300\t9999\t22\n0 0 0 0 0 0 0 0\n1230 1280 1.135398163 1.218731497\n"
            + "\t1\t0\t100\t0\t9999\t9999\t1\n0 0 0 0 0 0 0 0\n1280 1380 1.218731497 1.218731497\n"
            + "\t0\t0.00000000\t0.000000000000\t0.00000000\t0.00000000\t         0\n";
        const string HintZdm = "HINTCAD5.83_ZDM_SHUJU\n     4\n1000\t100\t0\n1100\t102\t2000\nB1250\t100.5\t2000\nB1370\t101.7\t0\n";

        static string Prj(string name, int type, string breaks)
        {
            return "[项目设置]\n201项目名=" + name + "\n202项目类型=" + type + "\n[断链]\n" + breaks + "\n";
        }

        static FilePath TSCDYFiles(TestHost host, bool nei)
        {
            string pm = Book(host, "ts.xlsx", "平曲线表", "\n\n\n\nQD\t5000\t3000\t\t\t\tK1+000\nJD1\t" + JD + "\t\t\t\tK1+191.107\t\t\t\t\t\t300\t50\t50\t91.107243\t91.107243\t7.537618\t180\n终点\t" + END + "\t\t\t\tK1+370");
            string dl = Book(host, "tsdl.xlsx", "断链表", nei ? "断链表\n序号\t断链前\t断链后\n\n\t1200\t1190" : "断链表\n断链前\t断链后\n\n1200\t1190");
            string zd = Book(host, "tszd.xlsx", "纵坡度表", "\n\n\n\n1\tK1+000\t\t\t0\t\t\t\t\t100\n2\tK1+100\t\t\t2000\t\t\t\t\t102\n3\tK1+260\t\t\t2000\t\t\t\t\t100.5\n终点\tK1+380\t\t\t0\t\t\t\t\t101.7");
            return new FilePath { roadName = "A1", pmPath = pm, dlPath = dl, zdPath = zd, Nei = nei };
        }

        internal static LinearEntity2dInPlan CreateRoute(TestHost host, string name, double lastLength)
        {
            var route = new BMRoute_Data(name, "1000", 100) { StartX = 3000, StartY = 5000, LastLength = lastLength };
            var jd = new List<BMRoute_JDData> { new BMRoute_JDData { _jd_no = 1, _jd_x = 3135.133228, _jd_y = 5135.133228, _curve_dir = "R", _pre_trans_len = 50, _circular_radius = 300, _circular_len = 80, _post_trans_len = 50 } };
            var dl = new List<BMRoute_DlData> { new BMRoute_DlData { _no = 1, _pre_station = "1200", _post_station = "B1190" } };
            var slope = new List<BMRoute_SlopeData>
            {
                new BMRoute_SlopeData { _no = 1, _station = "K1+100", _length = 100, _slope = 0.02, _radius = 2000 },
                new BMRoute_SlopeData { _no = 2, _station = "BK1+250", _length = 160, _slope = -1.5 / 160, _radius = 2000 },
                new BMRoute_SlopeData { _no = 3, _station = "BK1+370", _length = 120, _slope = 0.01 },
            };
            return route.CreateRoute(jd, dl, slope, host.Model, host.FeatureFactory, host.ObjectSpace, host.PlanSpace);
        }

        /// <summary>The alignment the class comment describes, to the given number of decimals.</summary>
        internal static void AssertAlignment(LinearEntity2dInPlan road, int digits)
        {
            Assert.NotNull(road);
            LinearElement[] e = road.BaseGeometry.GetSubLinearElements();
            Assert.Equal(new[] { 100.0, 50, 80, 50, 100 }, e.Select(x => Math.Round(x.Length, digits)));
            Assert.IsType<Line>(e[0]);
            Assert.IsAssignableFrom<Spiral>(e[1]);
            Assert.IsAssignableFrom<Spiral>(e[3]);
            Assert.IsType<Line>(e[4]);
            CircularArc arc = Assert.IsAssignableFrom<CircularArc>(e[2]);
            Assert.Equal(300, arc.Radius, digits);
            Assert.True(arc.SweepAngle < 0);
            Assert.Equal(3314.518, road.BaseGeometry.EndPoint.Coordinates.X, digits);
            Assert.Equal(5201.034, road.BaseGeometry.EndPoint.Coordinates.Y, digits);

            Assert.Equal(1000, road.StationingEntity.StartStation, 6);
            StationEquation brk = road.StationingEntity.GetStationEquation(road.StationingEntity.StationEquationCount - 1);
            Assert.Equal(200, brk.AbsoluteStation, 6);
            Assert.Equal(1190, brk.EquivalentStation, 6);

            // Crest curve at 100 m (E = 29.375² / 4000), tangent at 210 m, sag curve at 260 m after the break, end.
            var profile = road.ActiveProfileGeometry;
            Assert.Equal(102 - 0.21572, profile.GetYAtX(100), 2);
            Assert.Equal(102 - 0.009375 * 110, profile.GetYAtX(210), 3);
            Assert.Equal(100.5 + 0.09385, profile.GetYAtX(260), 2);
            Assert.Equal(101.7, profile.GetYAtX(380), 6);
        }

        /// <summary>Writes a workbook of the given sheets: name, then rows split by '\n' and cells by '\t'.</summary>
        static string Book(TestHost host, string file, params string[] sheets)
        {
            string path = host.PathOf(file);
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart book = doc.AddWorkbookPart();
                book.Workbook = new Workbook(new Sheets());
                for (int s = 0; s < sheets.Length; s += 2)
                {
                    var data = new SheetData();
                    WorksheetPart part = book.AddNewPart<WorksheetPart>();
                    part.Worksheet = new Worksheet(data);
                    string[] rows = sheets[s + 1].Split('\n');
                    for (int r = 0; r < rows.Length; r++)
                    {
                        var row = new Row { RowIndex = (uint)r + 1 };
                        string[] cells = rows[r].Split('\t');
                        for (int c = 0; c < cells.Length; c++)
                        {
                            if (cells[c] != "")
                            {
                                row.Append(new Cell { CellReference = (char)('A' + c) + (r + 1).ToString(), DataType = CellValues.InlineString, InlineString = new InlineString(new Text(cells[c])) });
                            }
                        }
                        data.Append(row);
                    }
                    book.Workbook.Sheets.Append(new Sheet { Id = book.GetIdOfPart(part), SheetId = (uint)s / 2 + 1, Name = sheets[s] });
                }
            }
            return path;
        }
    }
}
