/*
 * The tab's request to generate masses: the buildings and angular planes to model, and the user's
 * preferred length units as text.
 */
using System.Collections.Generic;

namespace RenroRix.NorrelioInterface.Model.GenerateMass
{
    public class GenerateMassingRequest
    {
        public List<NorrelioNestedBuilding> Buildings { get; set; } = new List<NorrelioNestedBuilding>();
        public List<NorrelioAngularPlane> AngularPlanes { get; set; } = new List<NorrelioAngularPlane>();
        public string UserPreferredLengthUnits { get; set; }
    }
}
