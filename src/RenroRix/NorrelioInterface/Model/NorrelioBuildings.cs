using System.Collections.Generic;
using System.Linq;

namespace RenroRix.NorrelioInterface.Model
{
    public class ExportedFloorConfiguration
    {
        public double FloorHeight { get; set; }
    }

    /// <summary>
    /// A part of a building: its floors from the bottom (from the top below ground), its footprint
    /// and the parts standing on it.
    /// </summary>
    public class NorrelioNestedBuildingPart
    {
        public bool IsUnderground { get; set; }
        public List<ExportedFloorConfiguration> Floors { get; set; } = new List<ExportedFloorConfiguration>();
        public List<string> FloorNames { get; set; } = new List<string>();
        public List<NorrelioPolygon> Polygons { get; set; } = new List<NorrelioPolygon>();
        public List<NorrelioNestedBuildingPart> Children { get; set; } = new List<NorrelioNestedBuildingPart>();

        public int NumberOfFloors => Floors.Count;

        /// <summary>
        /// The floor at the given level, counted from 1.
        /// </summary>
        public ExportedFloorConfiguration GetFloorAtLevel(int iLevel)
        {
            return Floors[iLevel - 1];
        }

        public double GetHeight()
        {
            return Floors.Sum(x => x.FloorHeight);
        }
    }

    public class NorrelioNestedBuilding
    {
        public string Name { get; set; }
        public double OffsetHeight { get; set; }
        public List<NorrelioNestedBuildingPart> Children { get; set; } = new List<NorrelioNestedBuildingPart>();
    }

    public class GenerateLevelsRequest
    {
        public List<NorrelioNestedBuilding> Buildings { get; set; } = new List<NorrelioNestedBuilding>();
        public string UserPreferredLengthUnits { get; set; }
    }

    public class NorrelioAngularPlane
    {
        public NorrelioLine Line { get; set; }
        public double OffsetHeight { get; set; }
        public double Length { get; set; }
        public double Angle { get; set; }
        public double Thickness { get; set; }
        public bool IsReversedInRendering { get; set; }
    }

    /// <summary>
    /// A grid of elevations: Elevations[i][j] lies i steps along X and j along Y.
    /// </summary>
    public class GenerateTopographyRequest
    {
        public string LengthUnit { get; set; }
        public double DistanceResolution { get; set; }
        public double[][] Elevations { get; set; }
        public double RotationAngle { get; set; }
    }

    public class NorrelioImport2DMapRequest
    {
        public string Base64Image { get; set; }
        public double RotationAngle { get; set; }
    }
}
