namespace 뀄
{
    /// <summary>
    /// A level to create for a building part: two levels are the same when elevation and
    /// numeration are.
    /// </summary>
    public class BuildingPartLevel
    {
        private readonly string name;
        private readonly double elevation;
        private readonly int numeration;

        public BuildingPartLevel(string sName, double nElevation, int iNumeration)
        {
            name = sName;
            elevation = nElevation;
            numeration = iNumeration;
        }

        public double GetElevation()
        {
            return elevation;
        }

        public int GetNumeration()
        {
            return numeration;
        }

        public override bool Equals(object obj)
        {
            return obj is BuildingPartLevel oOther && oOther.elevation == elevation && oOther.numeration == numeration;
        }

        public override int GetHashCode()
        {
            return elevation.GetHashCode() ^ numeration;
        }
    }
}
