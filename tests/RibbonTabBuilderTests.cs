/*
 * Tests RibbonTabBuilder against a UIControlledApplication. Building the same panel name twice
 * reuses one Add-Ins panel and appends push buttons in call order. The split path puts all buttons
 * under one named SplitButton that carries contextual help. Button builds PanelButtonData aimed at
 * 뀇. AssertRunsCommand checks button names in order and that each button points at 뀇's full name
 * and assembly file.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using RevitToolkit;
using Xunit;
using 뀄;

namespace RenroRix.ZenlaNia.Tests
{
    public class RibbonTabBuilderTests
    {
        /// <summary>
        /// xUnit creates the class anew for each test, so every test starts with an application
        /// that has no panels.
        /// </summary>
        private readonly UIControlledApplication application = new UIControlledApplication();

        [Fact]
        public void PanelIsCreatedOnceAndTakesOnePushButtonPerData()
        {
            RibbonTabBuilder oBuilder = new RibbonTabBuilder(application);

            oBuilder.RibbonTabCreate("Panel", new List<PanelButtonData>() { Button("A") }, false);
            // The second call reuses the name "Panel". Assert.Single below shows it adds "B" to
            // the existing panel instead of making another.
            oBuilder.RibbonTabCreate("Panel", new List<PanelButtonData>() { Button("B") }, false);

            RibbonPanel oPanel = Assert.Single(application.GetRibbonPanels(Tab.AddIns));
            AssertRunsCommand(oPanel.GetItems(), "A", "B");
        }

        [Fact]
        public void SplitPathPutsTheButtonsUnderOneSplitButtonWithItsHelp()
        {
            new RibbonTabBuilder(application).RibbonTabCreate("Panel", new List<PanelButtonData>() { Button("A"), Button("B") }, true, "Split", "https://help");

            // The cast fails if the panel's only item is not a SplitButton.
            SplitButton oSplit = (SplitButton)Assert.Single(Assert.Single(application.GetRibbonPanels(Tab.AddIns)).GetItems());
            Assert.Equal("Split", oSplit.Name);
            Assert.Equal("https://help", oSplit.GetContextualHelp().HelpPath);
            AssertRunsCommand(oSplit.GetItems(), "A", "B");
        }

        private static PanelButtonData Button(string sName)
        {
            return new PanelButtonData() { Name = sName, Text = sName, ToolTip = sName, CommandType = typeof(뀇) };
        }

        private static void AssertRunsCommand(IEnumerable<RibbonItem> oItems, params string[] aNames)
        {
            // Cast throws if any item is not a PushButton, so this also checks the kind of each
            // item.
            List<PushButton> oButtons = oItems.Cast<PushButton>().ToList();
            Assert.Equal(aNames, oButtons.Select(x => x.Name));
            Assert.All(oButtons, x => Assert.Equal(typeof(뀇).FullName, x.ClassName));
            // AssemblyName is compared with the file location, not with the assembly's display
            // name.
            Assert.All(oButtons, x => Assert.Equal(typeof(뀇).Assembly.Location, x.AssemblyName));
        }
    }
}
