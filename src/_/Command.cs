/*
 * Connects the tab to the model. Init opens a TabBridge, whose sessions pass every recognised
 * request to DispatchTabRequest, which deserialises the payload into the request model for that
 * type and calls the matching Execute method. Dispatch happens inside the bridge's message
 * handler, on the thread the WebSocket server delivers messages on. GenerateExcelReport writes a
 * report request to a spreadsheet file at a given path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using MiniExcelLibs;
using RenroRix.NorrelioInterface.Model;
using RenroRix.NorrelioInterface.Model.GenerateExcel;
using RenroRix.NorrelioInterface.Model.GenerateMass;
using RenroRix.ZenlaNia;

namespace 뀄
{
    [Transaction(TransactionMode.Manual)]
    public partial class 뀇 : IExternalCommand
    {
        /// <summary>
        /// Set by Init; it stays open, and keeps its port, until its Close is called.
        /// </summary>
        TabBridge tabBridge;

        /// <summary>
        /// Opens the bridge to the tab; each request that arrives goes to its Execute method.
        /// </summary>
        private void Init()
        {
            tabBridge = new TabBridge(DispatchTabRequest);
        }

        private void DispatchTabRequest(RevitRequestType eRequestType, JsonElement oPayload)
        {
            // Deserialize uses default options, so property names must match the models' case, and
            // a JSON null payload gives a null request to the Execute method. A request type that
            // has no case here is ignored.
            switch (eRequestType)
            {
                case RevitRequestType.AddComponent:
                    ExecuteAddComponent(oPayload.Deserialize<NorrelioAddComponentRequest>());
                    break;
                case RevitRequestType.DeleteComponent:
                    ExecuteDeleteComponent(oPayload.Deserialize<NorrelioComponentDeleteRequest>());
                    break;
                case RevitRequestType.HighlightComponents:
                    // Highlight ids arrive as int, while the other request models carry element
                    // ids as long.
                    ExecuteHighlightComponents(oPayload.Deserialize<List<int>>());
                    break;
                // This case and the others that do not call Deserialize ignore any payload that
                // was sent.
                case RevitRequestType.UpdateExternalAppConfiguration:
                    ExecuteUpdateExternalAppConfiguration();
                    break;
                case RevitRequestType.ExitGracefully:
                    ExecuteExitGracefully();
                    break;
                case RevitRequestType.GenerateExcel:
                    ExecuteGenerateExcel(oPayload.Deserialize<GenerateExcelRequest>());
                    break;
                case RevitRequestType.GenerateLevelsRequest:
                    ExecuteGenerateLevels(oPayload.Deserialize<GenerateLevelsRequest>());
                    break;
                case RevitRequestType.GenerateMassingRequest:
                    ExecuteGenerateMassing(oPayload.Deserialize<GenerateMassingRequest>());
                    break;
                case RevitRequestType.Import2DMap:
                    ExecuteImport2DMap(oPayload.Deserialize<NorrelioImport2DMapRequest>());
                    break;
                case RevitRequestType.ImportDuplicateFilledRegions:
                    ExecuteImportDuplicateFilledRegions();
                    break;
                case RevitRequestType.DuplicateFilledRegions:
                    ExecuteDuplicateFilledRegions(oPayload.Deserialize<RevitDuplicateFilledRegionsRequest>());
                    break;
                case RevitRequestType.ComponentsChosen:
                    ExecuteComponentsChosen();
                    break;
                case RevitRequestType.GenerateTopographyRequest:
                    ExecuteTopography(oPayload.Deserialize<GenerateTopographyRequest>());
                    break;
            }
        }

        /// <summary>
        /// Writes the report's rows to the file, one column a key; the tab's numbers stay numbers.
        /// </summary>
        public void GenerateExcelReport(GenerateExcelRequest oRequest, string sPath)
        {
            // Each row becomes a dictionary of column name to value. JsonElement values, as
            // untyped JSON deserialises, become double when numeric and go through ToString
            // otherwise; other values pass through unchanged. For example, the row {"Floor": 3,
            // "Use": "Office"} is written as the number 3.0 and the text Office. overwriteFile
            // replaces an existing file instead of failing.
            MiniExcel.SaveAs(sPath, oRequest.Rows.Select(d => d.ToDictionary(p => p.Key, p => p.Value is JsonElement o
                ? (o.ValueKind == JsonValueKind.Number ? o.GetDouble() : (object)o.ToString())
                : p.Value)), overwriteFile: true);
        }
    }
}
