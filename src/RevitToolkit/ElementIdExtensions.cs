using Autodesk.Revit.DB;

using System.Net.Http;
using System.Security.Policy;
using System.Text.Json;
using static RevitToolkit.PanelBoundarySelectionFilter;
using Autodesk.Revit.UI;

namespace RevitToolkit
{
    /// <summary>
    /// Gives the element id as a long so the selection-data classes can store and compare it.
    /// </summary>
    public static class ElementIdExtensions
    {
        /// <summary>
        /// ElementId의 IntegerValue를 long 해쉬로 반환
        /// </summary>
        /// <param name="elId"></param>
        /// <returns>ElementId의 IntegerValue</returns>
        public static long BrirenorHash(this ElementId elId)
        {
            // IntegerValue is 32-bit, so the widening to long never changes the value.
            return elId.IntegerValue;
        }
    }



}
