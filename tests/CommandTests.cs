/*
 * Checks the command field's conversions against a fresh stub project: level lists built from
 * nested building parts above and below ground, and the polygons, area and end points taken from a
 * filled region, a property line and a detail line. Each test builds its input with the private
 * helpers, calls one method and compares the result with hand-worked values. xUnit makes a new
 * instance for every test, so each test gets its own document and elements never carry over
 * between tests.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenroRix.NorrelioInterface.Model;
using Xunit;
using 뀄;

namespace RenroRix.ZenlaNia.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// There are 0.3048 metres in a foot, so one metre is about 3.28084 feet.
        /// </summary>
        private const double FeetPerMetre = 1 / 0.3048;

        private readonly 뀇 command = new 뀇();
        private readonly Document document = new UIApplication().ActiveUIDocument.Document;

        [Theory]
        [InlineData(true, FeetPerMetre)]
        [InlineData(false, 1)]
        public void LevelsAboveGroundSitAtEachFloorsBase_InTheTabsUnit(bool bMetres, double dScale)
        {
            // The base elevation of 10 is not scaled but the floor heights are: in metres the
            // levels sit at about 19.84 and 29.69, in feet at 13 and 16.
            List<BuildingPartLevel> oLevels = command.CreateBPLevelRecursively(Part(false, 3, 3, 3), 10, 0, false, bMetres ? Strings.끬() : "ft");

            AssertLevels(oLevels, (10, 1), (10 + 3 * dScale, 2), (10 + 6 * dScale, 3));
        }

        [Fact]
        public void LevelsBelowGroundSitAtEachFloorsBottom_CountingDownFromMinusOne()
        {
            AssertLevels(command.CreateBPLevelRecursively(Part(true, 3, 3), 0, 0, true, "ft"), (-3, -1), (-6, -2));
            // A starting numeration of 1 would give 0 to the first floor below ground; it is -1.
            AssertLevels(command.CreateBPLevelRecursively(Part(true, 3), 0, 1, true, "ft"), (-3, -1));
        }

        [Fact]
        public void NestedPartsContinueFromTheirParent_FloorsOfNoHeightAddNoLevel()
        {
            NorrelioNestedBuildingPart oTower = Part(false, 3, 0, 3);
            oTower.Children.Add(Part(false, 4));
            NorrelioNestedBuildingPart oBasement = Part(true, 3, 3);
            oBasement.Children.Add(Part(true, 2));

            // The parent's floors of 3, 0 and 3 end at 6, where the child's level sits; the child
            // is numbered 4, after all three parent floors, even though the zero-height floor gave
            // no level of its own.
            AssertLevels(command.CreateBPLevelRecursively(oTower, 0, 0, false, "ft"), (0, 1), (3, 2), (6, 4));
            // The basement's child continues down from -6 by its floor of 2, giving -8 and the
            // number -3.
            AssertLevels(command.CreateBPLevelRecursively(oBasement, 0, 0, true, "ft"), (-3, -1), (-6, -2), (-8, -3));
        }

        [Fact]
        public void FilledRegionWithAHole_GivesOnePolygonALoopInBoundaryOrder()
        {
            // The outer loop begins with its bottom edge in three collinear pieces.
            CurveLoop oOuter = Loop(new XYZ(0, 0, 0), new XYZ(3, 0, 0), new XYZ(6, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 10, 0), new XYZ(0, 10, 0));
            CurveLoop oHole = Loop(new XYZ(4, 4, 0), new XYZ(6, 4, 0), new XYZ(6, 6, 0), new XYZ(4, 6, 0));
            // First throws if the new project holds no filled region type.
            ElementId oTypeId = new FilteredElementCollector(document).OfClass(typeof(FilledRegionType)).First().Id;
            FilledRegion oRegion = FilledRegion.Create(document, oTypeId, document.ActiveView.Id, new List<CurveLoop>() { oOuter, oHole });

            NorrelioFilledRegion oResult = command.PickedToNorrelioFilledRegion("c1", oRegion, null);

            Assert.Equal("c1", oResult.NorrelioId);
            Assert.Equal(oRegion.Id.IntegerValue, oResult.ElementId);
            // The outer square less the hole: 10 × 10 - 2 × 2 = 96.
            Assert.Equal(96, oResult.Area, 6);
            Assert.Equal(2, oResult.Polygons.Count);
            // The three collinear bottom pieces come out as a single edge, so the polygon has four
            // corners, not six.
            AssertPoints(oResult.Polygons[0], (0, 0), (10, 0), (10, 10), (0, 10));
            AssertPoints(oResult.Polygons[1], (4, 4), (6, 4), (6, 6), (4, 6));
            Assert.Equal(8, oResult.TotalVertices());
        }

        [Fact]
        public void PropertyLineOfTwoLoops_GivesAPolygonEachInLoopOrderAndTheArea()
        {
            List<Curve> oCurves = Loop(new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 30, 0), new XYZ(0, 30, 0)).ToList();
            oCurves.AddRange(Loop(new XYZ(50, 0, 0), new XYZ(51, 0, 0), new XYZ(51, 1, 0), new XYZ(50, 1, 0)));
            PropertyLine oPropertyLine = PropertyLine.Create(document, oCurves);

            NorrelioFilledRegion oResult = command.PickedToNorrelioFilledRegion("p1", null, oPropertyLine);

            Assert.Equal(oPropertyLine.Id.IntegerValue, oResult.ElementId);
            // The second loop lies outside the first, so it is added and not subtracted: 20 × 30 +
            // 1 × 1 = 601.
            Assert.Equal(601, oResult.Area, 6);
            Assert.Equal(2, oResult.Polygons.Count);
            AssertPoints(oResult.Polygons[0], (0, 0), (20, 0), (20, 30), (0, 30));
            AssertPoints(oResult.Polygons[1], (50, 0), (51, 0), (51, 1), (50, 1));
            Assert.Null(command.PickedToNorrelioFilledRegion("none", null, null));
        }

        [Fact]
        public void DetailLine_GivesItsEndsRounded()
        {
            DetailLine oLine = (DetailLine)document.Create.NewDetailCurve(document.ActiveView, Line.CreateBound(new XYZ(1.123456, 2, 0), new XYZ(3, 4, 0)));

            NorrelioLine oResult = command.PickedToNorrelioLine("w1", oLine);

            Assert.Equal("w1", oResult.NorrelioId);
            Assert.Equal(oLine.Id.IntegerValue, oResult.ElementId);
            // 1.123456 comes back as 1.12346, rounded to five decimals.
            Assert.Equal(new NorrelioPoint() { X = 1.12346, Y = 2 }, oResult.StartPoint);
            Assert.Equal(new NorrelioPoint() { X = 3, Y = 4 }, oResult.EndPoint);
            Assert.Null(command.PickedToNorrelioLine("none", null));
        }

        private static NorrelioNestedBuildingPart Part(bool bUnderground, params double[] aFloorHeights)
        {
            NorrelioNestedBuildingPart oPart = new NorrelioNestedBuildingPart() { IsUnderground = bUnderground };
            foreach (double dHeight in aFloorHeights)
            {
                oPart.Floors.Add(new ExportedFloorConfiguration() { FloorHeight = dHeight });
                // One name per floor, so Floors and FloorNames always have the same count.
                oPart.FloorNames.Add("F" + oPart.Floors.Count);
            }

            return oPart;
        }

        private static CurveLoop Loop(params XYZ[] aCorners)
        {
            List<Curve> oCurves = new List<Curve>();
            for (int i = 0; i < aCorners.Length; i++)
            {
                // The modulo closes the loop: with four corners the last line runs from the fourth
                // corner back to the first.
                oCurves.Add(Line.CreateBound(aCorners[i], aCorners[(i + 1) % aCorners.Length]));
            }

            return CurveLoop.Create(oCurves);
        }

        private static void AssertLevels(List<BuildingPartLevel> oLevels, params (double Elevation, int Numeration)[] aExpected)
        {
            Assert.Equal(aExpected.Length, oLevels.Count);
            for (int i = 0; i < aExpected.Length; i++)
            {
                // Compared to six decimals, which leaves room for rounding in the metre cases.
                Assert.Equal(aExpected[i].Elevation, oLevels[i].GetElevation(), 6);
                Assert.Equal(aExpected[i].Numeration, oLevels[i].GetNumeration());
            }
        }

        private static void AssertPoints(NorrelioPolygon oPolygon, params (double X, double Y)[] aExpected)
        {
            // Compared as sequences, so both the order and the count of the points must match.
            Assert.Equal(aExpected.Select(p => new NorrelioPoint() { X = p.X, Y = p.Y }), oPolygon.Points);
        }
    }
}
