using RenroRix.NorrelioInterface.Model;

namespace 뀄
{
    /// <summary>
    /// A polygon of a building part with the number of the part's other polygons that contain it.
    /// </summary>
    public class NestingPolygon
    {
        private readonly NorrelioPolygon polygon;
        private readonly int depth;

        public NestingPolygon(NorrelioPolygon oPolygon, int iDepth)
        {
            polygon = oPolygon;
            depth = iDepth;
        }

        public NorrelioPolygon GetPolygon()
        {
            return polygon;
        }

        public int GetDepth()
        {
            return depth;
        }
    }
}
