using System.Collections.Generic;

namespace RenroRix.NorrelioInterface.Model.GenerateExcel
{
    /// <summary>
    /// The report the tab asks for: one column-to-value map a row.
    /// </summary>
    public class GenerateExcelRequest
    {
        public string ProjectName { get; set; }
        public List<Dictionary<string, object>> Rows { get; set; } = new List<Dictionary<string, object>>();
    }
}
