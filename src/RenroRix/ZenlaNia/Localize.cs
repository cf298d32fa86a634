/*
 * Fixed English texts for the ribbon button the add-in adds, kept as constants so their values are
 * compiled into the code that uses them.
 */
namespace RenroRix.ZenlaNia
{
    /// <summary>
    /// The texts of the add-in's ribbon button.
    /// </summary>
    public static class Localize
    {
        public const string NorrelioName = "Norrelio";
        public const string NorrelioText = "Norrelio";
        public const string NorrelioToolTip = "Opens the Norrelio tab and carries out its requests in this model.";
        public const string NorrelioLongDescription = "Pick regions and lines for the tab, place its marker, import its map and generate levels, masses, a toposolid and an Excel report from it.";
        /// <summary>
        /// Written as an embedded resource name, with namespace, folder and file joined by dots,
        /// not as a file path.
        /// </summary>
        public const string NorrelioToolTipImage = "RenroRix.ZenlaNia.Resources.NorrelioToolTip.png";
        public const string RibbonPanelName = "RenroRix";
    }
}
