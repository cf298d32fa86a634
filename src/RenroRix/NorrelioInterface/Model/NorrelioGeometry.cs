using System.Collections.Generic;
using System.Linq;

namespace RenroRix.NorrelioInterface.Model
{
    /// <summary>
    /// A point in plan; two points are the same when both coordinates are.
    /// </summary>
    public class NorrelioPoint
    {
        public double X { get; set; }
        public double Y { get; set; }

        public override bool Equals(object obj)
        {
            return obj is NorrelioPoint oOther && oOther.X == X && oOther.Y == Y;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }
    }

    public class NorrelioPolygon
    {
        public List<NorrelioPoint> Points { get; set; } = new List<NorrelioPoint>();
    }

    public class NorrelioLine
    {
        public string NorrelioId { get; set; }
        public long ElementId { get; set; }
        public NorrelioPoint StartPoint { get; set; }
        public NorrelioPoint EndPoint { get; set; }
    }

    /// <summary>
    /// A filled region or property line as the tab sees it: one polygon per boundary loop.
    /// </summary>
    public class NorrelioFilledRegion
    {
        public string NorrelioId { get; set; }
        public long ElementId { get; set; }
        public double Area { get; set; }
        public List<NorrelioPolygon> Polygons { get; set; } = new List<NorrelioPolygon>();

        public int TotalVertices()
        {
            return Polygons.Sum(x => x.Points.Count);
        }
    }
}
