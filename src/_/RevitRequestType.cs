namespace 뀄
{
    /// <summary>
    /// The requests that the tab, or the licence check, hands to Revit's main thread.
    /// </summary>
    public enum RevitRequestType
    {
        TestLicenseRequest,
        AddComponent,
        DeleteComponent,
        HighlightComponents,
        UpdateExternalAppConfiguration,
        ExitGracefully,
        GenerateExcel,
        GenerateLevelsRequest,
        GenerateMassingRequest,
        Import2DMap,
        ImportDuplicateFilledRegions,
        DuplicateFilledRegions,
        ComponentsChosen,
        GenerateTopographyRequest
    }
}
