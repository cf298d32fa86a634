/*
 * Writes a report to a temporary .xlsx from a request parsed out of JSON. It then reads the file
 * back with MiniExcel and checks that each row's keys become header columns and that the values
 * come back unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using MiniExcelLibs;
using RenroRix.NorrelioInterface.Model.GenerateExcel;
using Xunit;
using 뀄;

namespace RenroRix.ZenlaNia.Tests
{
    public class ExcelReportTests
    {
        [Fact]
        public void ReportFromTheTabsRequestReadsBackWithColumnsAndValues()
        {
            // The request arrives as the tab's JSON, as the dispatcher reads it.
            GenerateExcelRequest oRequest = JsonSerializer.Deserialize<GenerateExcelRequest>(
                "{\"ProjectName\":\"P\",\"Rows\":[{\"Part\":\"A\",\"Area\":12.5},{\"Part\":\"B\",\"Area\":3}]}");
            // The Guid gives each run its own file name, and the finally block deletes the file
            // even when an assertion fails.
            string sPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                new 뀇().GenerateExcelReport(oRequest, sPath);

                List<IDictionary<string, object>> oRows = MiniExcel.Query(sPath, useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();
                Assert.Equal(2, oRows.Count);
                Assert.Equal("A", oRows[0]["Part"]);
                Assert.Equal(12.5, oRows[0]["Area"]);
                Assert.Equal("B", oRows[1]["Part"]);
                // The integer 3 in the JSON is expected back as the double 3.
                Assert.Equal(3d, oRows[1]["Area"]);
            }
            finally
            {
                File.Delete(sPath);
            }
        }
    }
}
