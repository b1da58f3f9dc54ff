/*
 * Tests the road-design helpers against a live model: corridor templates read from a template
 * library file, corridors and their parameter controls, superelevation sections, lanes and
 * transitions, terrain profiles, cell placement and the progress window. Most tests build a
 * TestHost, import road A1 from the plan text below through Import, and then call the helpers with
 * the host's model, object space and feature factory. Distances along the road are measured from
 * its start, and stations are turned into distances through the station break, so the numbers
 * asserted depend on the same plan and break data in every test. Each TestHost removes its scratch
 * folder when disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.CifNET.GeometryModel.SuperElevation;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.TerrainModel;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.TerrainModelNET;
using LORDEVEL.PublicFunc.Util;
using LORDEVEL.SDK.CivilSystem.ITL;
using Xunit;

namespace LORDEVEL.PublicFunc.Tests
{
    public class HostFeatureTests
    {
        // Lines of 100 m around two arcs R300 of 80 m (right, then left): curves at 100-180 and 280-360 of 460 m.
        // With ImportTests.DL the station drops from 1200 to 1190 at 200 m.
        const string ICD = "1000.000\n5000.000,3000.000,0.785398163397\n1,100.000\n2,300.000,80.000,1\n1,100.000\n2,300.000,80.000,-1\n1,100.000\n0,0\n";

        /// <summary>
        /// A template library with "Main" nested in Roads\Two Lane and two more templates at the
        /// top level; the top-level "Main" comes after the nested one in file order. LaneWidth
        /// appears on both points, which lets a test check that a write touches only the first
        /// match.
        /// </summary>
        const string ITL = "<TemplateLibrary><Category name=\"Roads\"><Category name=\"Two Lane\"><Template name=\"Main\"><Points>"
            + "<Point name=\"CL\"><Constraint parametricLabel=\"LaneWidth\" value=\"3.75\" /><Constraint parametricLabel=\"Crown\" value=\"-0.02\" /></Point>"
            + "<Point name=\"EP\"><Constraint parametricLabel=\"LaneWidth\" value=\"9\" /><Constraint parametricLabel=\"Shoulder\" value=\"0.75\" /></Point>"
            + "</Points></Template></Category></Category><Template name=\"Main\" /><Template name=\"Ramp\" /></TemplateLibrary>";

        /// <summary>
        /// Every road-based test imports through here, so all of them share the same 460 m plan,
        /// break and profile, and the distances in their assertions agree.
        /// </summary>
        static LinearEntity2dInPlan Import(TestHost host)
        {
            return host.ImportEICAD("A1", ICD, ImportTests.DL, ImportTests.SQX);
        }

        static double[] Transitions(SuperElevationNamedEntity lane)
        {
            // Flattens each transition into distance and cross slope, rounded to six decimals so
            // that floating-point noise from the station conversion and interpolation cannot fail
            // an exact array comparison.
            return lane.SuperTransitionsSortedList.SelectMany(t => new[] { Math.Round(t.Distance, 6), Math.Round(t.CrossSlope, 6) }).ToArray();
        }

        [Fact]
        public void CorridorTemplate_reads_a_template_from_an_itl_file_and_sets_the_label_value_read_next()
        {
            using (var host = new TestHost())
            {
                // The category is a backslash path, so "Roads\Two Lane" reaches the nested
                // template.
                ITLTemplate template = CorridorTemplate.GetTemplate(host.Write("lib.itl", ITL), "Main", "Roads\\Two Lane");
                Assert.Equal(3.75, CorridorTemplate.GetTemplateLableValue(template, "LaneWidth"));
                CorridorTemplate.SetTemplateLableValue(template, "Shoulder", 1.25);
                Assert.Equal(1.25, CorridorTemplate.GetTemplateLableValue(template, "Shoulder"));
            }
        }

        [Fact]
        public void CorridorTemplate_lookup_by_category_and_label_rules()
        {
            using (var host = new TestHost())
            {
                string itl = host.Write("lib.itl", ITL);
                // Naming only the outer category "Roads" does not find a template that sits one
                // level deeper.
                Assert.Null(CorridorTemplate.GetTemplate(itl, "Main", "Roads"));
                Assert.Null(CorridorTemplate.GetTemplate(host.PathOf("missing.itl"), "Main"));
                // A blank category does not help when no template has the requested name.
                Assert.Null(CorridorTemplate.GetTemplate(itl, "Other", "  "));
                // A blank category matches every category; the first in file order comes back.
                ITLTemplate template = CorridorTemplate.GetTemplate(itl, "Main", "  ");
                // Labels are trimmed before matching but compared with case, so " Crown " finds
                // the value while "crown" below reads as 0, as does a null template.
                Assert.Equal(-0.02, CorridorTemplate.GetTemplateLableValue(template, " Crown "));
                Assert.Equal(0, CorridorTemplate.GetTemplateLableValue(template, "crown"));
                Assert.Equal(0, CorridorTemplate.GetTemplateLableValue(null, "Crown"));
                // Only the first LaneWidth (point CL) changes.
                CorridorTemplate.SetTemplateLableValue(template, "LaneWidth", 4);
                // Only the first constraint of each point is compared: CL's LaneWidth becomes 4,
                // while EP's LaneWidth keeps 9.
                Assert.Equal(new[] { 4.0, 9.0 }, template.Points.Point.Select(p => p.Constraint[0].value));
            }
        }

        [Fact]
        public void CorridorUtil_creates_a_corridor_on_an_imported_road_with_an_itl_template_and_adds_parameter_controls()
        {
            using (var host = new TestHost())
            {
                LinearEntity2dInPlan road = Import(host);
                string itl = host.Write("lib.itl", ITL);
                // The template argument is a full path of categories ending in the template name.
                CorridorUtil.CreateCorridor("A1", "C1", 20, 400, itl, "Roads\\Two Lane\\Main", host.Model, host.ObjectSpace);

                Corridor corridor = CorridorUtil.GetCorridor("A1", "C1", host.Model, host.ObjectSpace);
                Assert.Same(road, corridor.BaseRule.BaseHorizontal);
                TemplateDrop drop = Assert.Single(corridor.CorridorRule.TemplateDrops);
                Assert.Equal("Main", drop.Template.Name);
                Assert.Contains("LaneWidth", drop.Template.Xml);
                Assert.Equal(itl, drop.Template.LibraryPath);
                // The drop covers the requested distances 20 to 400 with an interval of 25, and
                // the corridor's start and stop stations take the same 20 and 400.
                Assert.Equal(new[] { 20.0, 400, 25 }, new[] { drop.Range.StartDistance.Value, drop.Range.EndDistance.Value, drop.Interval });
                Assert.Equal(new[] { 20.0, 400 }, new[] { corridor.CorridorRule.StartStation, corridor.CorridorRule.StopStation });

                new CorridorUtil().AddParameterControl("A1", "C1", 50, 150, new List<string> { "LaneWidth", "Shoulder" },
                    new List<double> { 3.75, 0.75 }, new List<double> { 4.5, 1 }, host.Model, host.ObjectSpace);
                // Each label becomes one parametric constraint over 50 to 150, running from its
                // start value to its stop value, in the order the lists give.
                Assert.Equal(new[] { "LaneWidth 50-150 3.75-4.5", "Shoulder 50-150 0.75-1" }, corridor.BaseRule.ParametricConstraints.Select(
                    c => $"{c.Label} {c.Range.StartDistance.Value}-{c.Range.EndDistance.Value} {c.StartValue}-{c.StopValue}"));

                CorridorUtil.CreateCorridor("A1", "Bridge1", 150, 200, itl, "Main", host.Model, host.ObjectSpace);
                // Once "Bridge1" exists, the next free name with prefix "Bridge" is numbered 2.
                Assert.Equal("Bridge2", CorridorUtil.GetNextAvailableBridgeName("Bridge", host.Model));
            }
        }

        [Fact]
        public void CorridorUtil_reuses_a_corridor_by_road_and_name_falls_back_to_the_default_library_and_skips_unknown_roads()
        {
            using (var host = new TestHost())
            {
                Import(host);
                string itl = host.Write("lib.itl", ITL);
                CorridorUtil.CreateCorridor("A1", "C1", 0, 200, itl, "Main", host.Model, host.ObjectSpace);
                // The default library path is static, so it is restored in finally; a value left
                // behind would leak into any test that runs after this one.
                string saved = TemplateHelpers.DefaultTemplateLibraryPath;
                try
                {
                    TemplateHelpers.DefaultTemplateLibraryPath = itl;
                    // Same road and corridor name, so this call reuses C1 and adds a second drop;
                    // the missing library file falls back to the default path set above.
                    CorridorUtil.CreateCorridor("A1", "C1", 200, 460, host.PathOf("missing.itl"), "Ramp", host.Model, host.ObjectSpace);
                }
                finally
                {
                    TemplateHelpers.DefaultTemplateLibraryPath = saved;
                }
                // B9 is not an imported road, so this call creates nothing; the parameter control
                // on the unknown corridor C9 adds nothing either.
                CorridorUtil.CreateCorridor("B9", "C2", 0, 200, itl, "Main", host.Model, host.ObjectSpace);
                new CorridorUtil().AddParameterControl("A1", "C9", 0, 10, new List<string> { "LaneWidth" }, new List<double> { 1 }, new List<double> { 2 }, host.Model, host.ObjectSpace);

                Corridor corridor = Assert.Single(host.Model.CorridorSet.Corridors);
                Assert.Equal(new[] { "Main", "Ramp" }, corridor.CorridorRule.TemplateDrops.Select(d => d.Template.Name));
                Assert.Equal(itl, corridor.CorridorRule.TemplateDrops.Last().Template.LibraryPath);
                // Adding the 200-460 drop widens the existing corridor's stations from 0-200 to
                // 0-460.
                Assert.Equal(new[] { 0.0, 460 }, new[] { corridor.CorridorRule.StartStation, corridor.CorridorRule.StopStation });
                Assert.Empty(corridor.BaseRule.ParametricConstraints);
                Assert.Null(CorridorUtil.GetCorridor("B9", "C1", host.Model, host.ObjectSpace));

                // No corridor starts with "B", so numbering starts at 1; with no model at all the
                // bare prefix comes back.
                Assert.Equal("B1", CorridorUtil.GetNextAvailableBridgeName("B", host.Model));
                Assert.Equal("B", CorridorUtil.GetNextAvailableBridgeName("B", null));
            }
        }

        [Fact]
        public void SuperElevationUtil_splits_sections_between_curves_imports_lane_transitions_and_assigns_them_to_a_corridor()
        {
            using (var host = new TestHost())
            {
                LinearEntity2dInPlan road = Import(host);
                List<SuperElevationSectionNamedEntity> sections = SuperElevationUtil.CreateMultiSuperElevationSectionNamedEntity(road, "S", 0, 460, host.FeatureFactory, host.ObjectSpace, host.Model);
                // The road is split at the middle of the tangent between the two curves: the
                // tangent runs from 180 to 280, so the cut falls at 230.
                Assert.Equal(new[] { "mSect0-1 0-230", "mSect1-1 230-460" }, sections.Select(s => $"{s.Name} {s.StartDistance}-{s.EndDistance}"));
                LinearEntity horizontal = sections[0].Rule.BaseHorizontal;
                Assert.NotSame(road, horizontal);
                Assert.Equal(GeometryClass.Horizontal, horizontal.GeometryClass);
                // The sections sit on a horizontal copy of the road rather than the road itself,
                // and asking again returns that same copy.
                Assert.Same(horizontal, SuperElevationUtil.CreateLineRule(road, host.ObjectSpace, host.Model));

                SuperElevationSectionNamedEntity section = sections[0];
                SuperElevationNamedEntity left = SuperElevationUtil.CreateSuperElevationLaneNamedEntity(section, "L", SuperElevationType.Lane, Side.Left, 0, 3.75, -2, host.ObjectSpace);
                SuperElevationNamedEntity right = SuperElevationUtil.CreateSuperElevationLaneNamedEntity(section, "R", SuperElevationType.Lane, Side.Right, 0, 3.75, -2, host.ObjectSpace);
                // The lane's outside edge offset takes its sign from the side: a width of 3.75
                // gives -3.75 on the left and 3.75 on the right.
                Assert.Equal(new[] { -3.75, 3.75 }, new[] { left.OutsideEdgeOffset, right.OutsideEdgeOffset });

                // K1+215 and K1+240 lie after the break (1200 = 1190 at 200 m): 225 m and 250 m.
                SuperElevationUtil.ImportSuperElevation(section, host.Write("super.txt",
                    "L,K1+000,-2,LS\nL,K1+100,-2,LS\nL,K1+150,4,LS\nL,K1+215,4,LS\nL,K1+240,6,LS\n"
                    + "R,K1+000,-2,RS\nR,K1+100,-2,RS\nR,K1+150,-4,RS\nR,K1+240,-6,RS\n"), host.ObjectSpace);
                // The section ends at 230, so the last left record at 250 m (slope 6) is cut there
                // by interpolation from 225 m (4): 4 + 2 × 5/25 = 4.4.
                Assert.Equal(new[] { 0.0, -2, 100, -2, 150, 4, 225, 4, 230, 4.4 }, Transitions(left));
                // Right lane: between 150 m (-4) and 250 m (-6), the value at the section end 230
                // is -4 - 2 × 80/100 = -5.6.
                Assert.Equal(new[] { 0.0, -2, 100, -2, 150, -4, 230, -5.6 }, Transitions(right));
                Assert.All(left.SuperTransitionsSortedList, t => Assert.Equal(PivotEdgeType.LeftPivotEdge, t.PivotType));
                Assert.All(right.SuperTransitionsSortedList, t => Assert.Equal(PivotEdgeType.RightPivotEdge, t.PivotType));

                CorridorUtil.CreateCorridor("A1", "C1", 10, 450, host.Write("lib.itl", ITL), "Main", host.Model, host.ObjectSpace);
                Corridor corridor = CorridorUtil.GetCorridor("A1", "C1", host.Model, host.ObjectSpace);
                SuperElevationUtil.AssignSuperElevation(section, corridor, host.ObjectSpace, 0, 230, "EP_L", "EP_R", "CL_L", "CL_R");
                // Assigning the same section a second time leaves one point control per lane
                // rather than two.
                SuperElevationUtil.AssignSuperElevation(section, corridor, host.ObjectSpace, 0, 230, "EP_L", "EP_R", "CL_L", "CL_R");
                Assert.Equal(new[] { "L EP_L CL_L 0-230", "R EP_R CL_R 0-230" }, corridor.CorridorRule.PointControls.Select(
                    c => $"{c.Superelevation.Name} {c.PointName} {c.SuperelevationReferencePoint} {Math.Round(c.StartStation, 6)}-{Math.Round(c.StopStation, 6)}"));
            }
        }

        [Fact]
        public void SuperElevationUtil_single_sections_reuse_the_horizontal_copy_and_splits_need_a_whole_tangent_inside_the_range()
        {
            using (var host = new TestHost())
            {
                LinearEntity2dInPlan road = Import(host);
                SuperElevationSectionNamedEntity single = SuperElevationUtil.CreateSingerSuperElevationSectionNamedEntity(road, "S", 50, 300, host.FeatureFactory, host.ObjectSpace, host.Model);
                // A single section takes the name suffix "-1" and keeps the requested range of 50
                // to 300.
                Assert.Equal("S-1 50-300", $"{single.Name} {single.StartDistance}-{single.EndDistance}");
                // The section sits on a horizontal copy of the whole road, with its stations; later calls reuse that copy.
                LinearEntity2dInPlan copy = SuperElevationUtil.CreateLineRule(road, host.ObjectSpace, host.Model);
                Assert.Same(single.Rule.BaseHorizontal, copy);
                // The copy keeps the road's length, its start station of 1000 and a station
                // equation at 200 m.
                Assert.Equal(road.BaseGeometry.Length, copy.BaseGeometry.Length, 6);
                Assert.Equal(1000, copy.StationingEntity.StartStation, 6);
                Assert.Equal(200, copy.StationingEntity.GetStationEquation(copy.StationingEntity.StationEquationCount - 1).AbsoluteStation, 6);
                // A second single section on the same road reuses the existing copy instead of
                // making another.
                Assert.Same(copy, SuperElevationUtil.CreateSingerSuperElevationSectionNamedEntity(road, "T", 300, 460, host.FeatureFactory, host.ObjectSpace, host.Model).Rule.BaseHorizontal);

                // The tangent 180-280 must lie strictly inside the range to split it.
                Assert.Equal(new[] { "mSect0-1 200-460" }, SuperElevationUtil.CreateMultiSuperElevationSectionNamedEntity(road, "M", 200, 460, host.FeatureFactory, host.ObjectSpace, host.Model)
                    .Select(s => $"{s.Name} {s.StartDistance}-{s.EndDistance}"));
                // From 200 the tangent's start at 180 lies outside the range, so no split happens;
                // from 150 to 300 the whole tangent fits inside and the cut at 230 gives two
                // sections.
                Assert.Equal(new[] { 150.0, 230, 230, 300 }, SuperElevationUtil.CreateMultiSuperElevationSectionNamedEntity(road, "M", 150, 300, host.FeatureFactory, host.ObjectSpace, host.Model)
                    .SelectMany(s => new[] { s.StartDistance, s.EndDistance }));
            }
        }

        [Fact]
        public void SuperElevationUtil_ImportTransitions_skips_unknown_lanes_and_pivots_and_returns_one_rule_per_lane()
        {
            using (var host = new TestHost())
            {
                LinearEntity2dInPlan road = Import(host);
                SuperElevationSectionNamedEntity section = SuperElevationUtil.CreateSingerSuperElevationSectionNamedEntity(road, "S", 100, 300, host.FeatureFactory, host.ObjectSpace, host.Model);
                SuperElevationNamedEntity left = SuperElevationUtil.CreateSuperElevationLaneNamedEntity(section, "L", SuperElevationType.Lane, Side.Left, 0, 3.75, -2, host.ObjectSpace);
                // 50 m (-2) to 150 m (4): 100 m gets -2 + 3; K1+250 is 260 m; a record of an unknown pivot or lane, or with too few fields, adds nothing.
                List<SuperElevationNamedEntityRule> rules = SuperElevationUtil.ImportTransitions(section, host.Write("super.txt",
                    "L,1050,-2,LS\nL,1150,4,RS,RC,PC,20\nL,1160,5,XX\nX,1170,6,LS\nL,1180\nL,K1+250,8,LS\n"));
                // Only the left lane received records, so a single rule comes back, and it is that
                // lane's own rule.
                Assert.Same(left.Rule, Assert.Single(rules));
                // The record at 50 m lies before the section start of 100 and is interpolated onto
                // it: -2 + 6 × 50/100 = 1. K1+250 maps to 200 + (1250 - 1190) = 260 m.
                Assert.Equal(new[] { 100.0, 1, 150, 4, 260, 8 }, Transitions(left));
                SuperElevationTransitionEntity curve = left.SuperTransitionsSortedList.ElementAt(1);
                // The optional fields after the pivot set the point type, a parabolic transition
                // and a curve length of 20.
                Assert.Equal($"{PivotEdgeType.RightPivotEdge} {RDSuperPointType.ReverseCrown} {SuperElevationTransitionType.Parabolic} 20", $"{curve.PivotType} {curve.RDPointType} {curve.Type} {curve.NonLinearCurveLength}");
                // A missing transition file yields an empty list rather than an exception.
                Assert.Empty(SuperElevationUtil.ImportTransitions(section, host.PathOf("missing.txt")));
            }
        }

        [Fact]
        public void DTMUtil_GetActiveDTM_returns_the_default_terrain_of_the_model()
        {
            using (var host = new TestHost())
            {
                Assert.Null(DTMUtil.GetActiveDTM(host.Model));
                Import(host);
                // Importing a road alone does not create a terrain; only the model's default
                // terrain entity is returned.
                Assert.Null(DTMUtil.GetActiveDTM(host.Model));
                var terrain = new DTMEntity("Ground", new DTM());
                host.Model.ThreeDSpace.DefaultDTMEntity = terrain;
                Assert.Same(terrain, DTMUtil.GetActiveDTM(host.Model));
            }
        }

        [Fact]
        public void DTMUtil_GetDTMProfielElement_drapes_the_alignment_on_the_terrain()
        {
            using (var host = new TestHost())
            {
                // Two triangles of the plane Z = 90 + 0.01 E over E 2900-3700, N 4900-5700.
                DTM dtm = new DTM();
                // Corner heights follow Z = 90 + 0.01 E: E 2900 gives 119 and E 3700 gives 127.
                dtm.AddTriangle(new DPoint3d(2900, 4900, 119), new DPoint3d(3700, 4900, 127), new DPoint3d(3700, 5700, 127));
                dtm.AddTriangle(new DPoint3d(2900, 4900, 119), new DPoint3d(3700, 5700, 127), new DPoint3d(2900, 5700, 119));
                LinearElement road = host.ImportEICAD("G1", "0.000\n5000.000,3000.000,0.785398163397\n1,100.000\n3,122.474487,250.000,1\n2,250.000,90.000,1\n4,122.474487,250.000,1\n1,150.000\n0,0\n", null, null).BaseGeometry;
                ProfileElement ground = DTMUtil.GetDTMProfielElement(dtm, road);
                // The profile runs along the alignment's length: it starts at E 3000 (height 120)
                // and ends at 460 m with height 123.998, that is at E 3399.8.
                Assert.Equal(new[] { 0, 120, 460, 123.998 }, new[] { ground.StartPoint.Coordinates.X, ground.StartPoint.Coordinates.Y, ground.EndPoint.Coordinates.X, ground.EndPoint.Coordinates.Y }.Select(v => Math.Round(v, 3)));
                for (double d = 0; d <= 460; d += 2.5)
                {
                    // Every 2.5 m the profile height must match the plane at that point of the
                    // alignment to within 5 mm.
                    Assert.InRange(ground.GetYAtX(d) - 90 - 0.01 * road.GetPointAtDistanceOffset(d, 0).Coordinates.X, -0.005, 0.005);
                }
                // A line that leaves the terrain at E 3700 ends there; one off the terrain has no profile.
                ProfileElement edge = DTMUtil.GetDTMProfielElement(dtm, new Line(new DPoint3d(3500, 5000), new DPoint3d(3900, 5000)));
                // The line starts at E 3500 (height 125); 100 m along it is E 3600 (height 126),
                // and it stops at 200 m, where it reaches the terrain's edge at E 3700.
                Assert.Equal(new[] { 125.0, 126, 200 }, new[] { edge.StartPoint.Coordinates.Y, edge.GetYAtX(100), edge.EndPoint.Coordinates.X }.Select(v => Math.Round(v, 3)));
                Assert.Null(DTMUtil.GetDTMProfielElement(dtm, new Line(new DPoint3d(5000, 5000), new DPoint3d(5100, 5000))));
            }
        }

        [Fact]
        public void MSUtil_attaches_a_cell_library_and_places_its_shared_cell_in_the_active_model()
        {
            // Not wrapped in a TestHost: the cell goes into the session's active model and is
            // found below as the last shared cell there.
            MSUtil.AttchOtherDgn("/lib/signs.cel");
            Matrix3d rot = new Matrix3d { RowX = new Point3d { X = 0, Y = 1 }, RowY = new Point3d { X = -1, Y = 0 }, RowZ = new Point3d { Z = 1 } };
            MSUtil.PalceCellFromOtherDgn("Stop", new Point3d { X = 3000, Y = 5000, Z = 12 }, 2, rot, null);

            SharedCellElement cell = Session.Instance.GetActiveDgnModel().Elements.OfType<SharedCellElement>().Last();
            Assert.Equal("/lib/signs.cel Stop", cell.CellLibraryPath + " " + cell.CellName);
            Assert.Equal(DPoint3d.FromXYZ(3000, 5000, 12), cell.Origin);
            Assert.Equal(DMatrix3d.FromRows(DVector3d.FromXYZ(0, 1, 0), DVector3d.FromXYZ(-1, 0, 0), DVector3d.FromXYZ(0, 0, 1)), cell.Rotation);
            // The single scale factor 2 is applied on all three axes, and the rotation rows pass
            // through unchanged.
            Assert.Equal(DPoint3d.FromXYZ(2, 2, 2), cell.Scale);
        }

        [Fact]
        public void PrograssTools_opens_updates_and_closes_the_progress_window()
        {
            PrograssTools.StartProgressBar("Importing", 0, 10);
            // The progress window is found among the open forms by its title, which is the text
            // passed to StartProgressBar.
            Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().Single(f => f.Text == "Importing");
            PrograssTools.UpdateProgressBar(4, "Line 4");
            // An update sets both the bar value and the label text shown under it.
            Assert.Equal(4, form.Controls.OfType<ProgressBar>().Single().Value);
            Assert.Equal("Line 4", form.Controls.OfType<Label>().Single().Text);
            PrograssTools.EndProgressBar();
            Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f.Text == "Importing");
        }
    }
}
