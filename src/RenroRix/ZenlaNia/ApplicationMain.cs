#nullable enable

#region Namespaces
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;


#endregion

namespace RenroRix.ZenlaNia
{
    public class ApplicationMain : IExternalApplication
    {




        public Result OnStartup(UIControlledApplication application)
        {
            // Lets Revit's process find the add-in's own DLLs in its folder.
            RevitToolkit.CommonUtil.DllAdd();
            // The panel name and this assembly register the add-in with the licence service; the
            // command's licence check looks the assembly up.
            new LicenseManager(Localize.NorrelioName, application, Assembly.GetAssembly(typeof(ApplicationMain)));
            // The builder puts the panel and its buttons on this application's Add-Ins tab.
            RevitToolkit.RibbonTabBuilder 톱로더Autoddk_Ribbon = new RevitToolkit.RibbonTabBuilder(application);


            List<RevitToolkit.PanelButtonData> buttonDataList = new List<RevitToolkit.PanelButtonData>();
            List<RevitToolkit.PanelButtonData> buttonDatas = buttonDataList;
            RevitToolkit.PanelButtonData norrelioButtonData = new RevitToolkit.PanelButtonData();
            norrelioButtonData.Name = Localize.NorrelioName;
            norrelioButtonData.Text = Localize.NorrelioText;
            norrelioButtonData.ToolTip = Localize.NorrelioToolTip;
            norrelioButtonData.LongDescription = Localize.NorrelioLongDescription;
            norrelioButtonData.ToolTipImage = Localize.NorrelioToolTipImage;
            norrelioButtonData.CommandType = typeof(뀄.뀇);
            buttonDatas.Add(norrelioButtonData);


            // Buttons go in as separate push buttons; with the split flag false the two trailing
            // description arguments are never read.
            톱로더Autoddk_Ribbon.RibbonTabCreate(
                   Localize.RibbonPanelName, // namespcae의 Localize에서 가져오는거
                   buttonDataList,
                   false,
                   null,
                   null);

            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {




            RevitToolkit.CommonUtil.DllRemove();
            return Result.Succeeded;
        }
    }
}
