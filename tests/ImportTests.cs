using System;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using LORDEVEL.PublicData;
using LORDEVEL.PublicFunc.Util;
using Xunit;

namespace LORDEVEL.PublicFunc.Tests
{
    public class ImportTests
    {
        // A line, a spiral, an arc R300, a spiral and a line, turning right, from E 3000 N 5000 at a bearing of 45°.
        internal const string ICD = "1000.000\n5000.000,3000.000,0.785398163397\n1,100.000\n3,122.474487,300.000,1\n2,300.000,80.000,1\n4,122.474487,300.000,1\n1,100.000\n0,0\n";
        internal const string DL = "1200.000 1190.000\n";
        internal const string SQX = "1000.000 100.000\n1100.000 102.000 2000\n1250.000_2 100.500 2000\n1370.000_2 101.700\n";

        [Fact]
        public void EICAD_files_import_into_the_alignment_they_describe()
        {
            using (var host = new TestHost())
            {
                var path = new FilePath { roadName = "A1", pmPath = host.Write("a.ICD", ICD), dlPath = host.Write("a.DL", DL), zdPath = host.Write("a.SQX", SQX) };
                LinearEntity2dInPlan road = ImportPMX.ImportPMXToPC(path, host.Model, host.FeatureFactory, host.ObjectSpace, LORDEVELRoadEnum1.EICAD, host.PlanSpace);

                LinearElement[] elements = road.BaseGeometry.GetSubLinearElements();
                Assert.Equal(new[] { 100.0, 50, 80, 50, 100 }, elements.Select(e => Math.Round(e.Length, 3)));
                Assert.IsType<Line>(elements[0]);
                Assert.IsAssignableFrom<Spiral>(elements[1]);
                Assert.Equal(300, ((CircularArc)elements[2]).Radius, 3);
                Assert.True(((CircularArc)elements[2]).SweepAngle < 0);
                Assert.Equal(3314.518, road.BaseGeometry.EndPoint.Coordinates.X, 3);
                Assert.Equal(5201.034, road.BaseGeometry.EndPoint.Coordinates.Y, 3);

                Assert.Equal(1000, road.StationingEntity.StartStation, 6);
                // LordevelDl puts an equation carrying the start station at distance 0 before the break.
                Assert.Equal(2, road.StationingEntity.StationEquationCount);
                Assert.Equal(200, road.StationingEntity.GetStationEquation(1).AbsoluteStation, 6);
                Assert.Equal(1190, road.StationingEntity.GetStationEquation(1).EquivalentStation, 6);

                // 1250 after the break is 260 m along; the grade from 1100 (102.0) falls 1.5 m over 160 m.
                Assert.Equal(102.0 - 1.5 * 110 / 160, road.ActiveProfileGeometry.GetYAtX(210), 1);
                Assert.Equal(101.7, road.ActiveProfileGeometry.GetYAtX(380), 6);
            }
        }
    }
}
