using Autodesk.Revit.UI;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RevitToolkit
{
    /// <summary>
    /// Builds Add-Ins tab panels and buttons, reaching into the underlying Autodesk.Windows ribbon
    /// objects for tooltip features the Revit API does not expose.
    /// </summary>
    class RibbonTabBuilder
    {

        private UIControlledApplication PannelUIControlledApplication = null;

        /// <param name="uiControlApp"></param>
        public RibbonTabBuilder(UIControlledApplication uiControlApp)
        {
            PannelUIControlledApplication = uiControlApp;
        }

        /// <summary>
        /// 리본메뉴(패널) 생성
        /// </summary>
        /// <param name="ribbonPanelName"></param>
        /// <param name="panelButtonDatas"></param>
        /// <param name="isSplitButton"></param>
        /// <param name="description"></param>
        /// <param name="longDescription"></param>
        public void RibbonTabCreate(string ribbonPanelName, List<PanelButtonData> panelButtonDatas, bool isSplitButton, string description = null, string longDescription = null)
        {

            // tab에서 panel 만들기 (panel은 ==> ribbonPanelName)
            //   1. tabName에서 해당 이름의 panel 찾기 시작
            //   2. 1.번에서 못찾으면 tabName에서 해당 이름의 panel 생성
            //   3. panelButtonDatas를 panel 에 추가하기

            List<RibbonPanel> ribbonPanels = PannelUIControlledApplication.GetRibbonPanels(Tab.AddIns);
            // Reusing a panel with the same name lets several add-ins or repeated calls share one
            // panel instead of failing on a duplicate name.
            RibbonPanel ribbonPanel = ribbonPanels.Where(x => x.Name == ribbonPanelName).FirstOrDefault();

            // 1. tabName에서 해당 이름의 panel 찾기 시작
            if (ribbonPanel == null)
            {
                // 2. 1.번에서 못찾으면 tabName에서 해당 이름의 panel 생성
                ribbonPanel = PannelUIControlledApplication.CreateRibbonPanel(ribbonPanelName);
            }

            // 분할 버튼(드롭다운 메뉴버튼)
            if (isSplitButton)
            {
                // 참조에 필요한 어샘블리
                Assembly assem = Assembly.GetAssembly(typeof(RibbonTabBuilder));

                // 버튼 프로퍼티 설정
                SplitButtonData splitButtonData = new SplitButtonData(description, description);
                // The split button's name and text both come from the description argument, so it
                // must be non-null when the split flag is true.
                var sSplitButton = ribbonPanel.AddItem(splitButtonData) as SplitButton;

                // Split버튼 내부에 버튼 추가
                foreach (PanelButtonData buttonData in panelButtonDatas)
                {
                    var tDataData = this.ConvertToTagetButtonData(buttonData);
                    var pushButtonData = tDataData.makeButtonData();
                    sSplitButton.AddPushButton(pushButtonData);
                }

                // 해당 버튼의 Description tag를 설정
                sSplitButton.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, longDescription));

            }
            // 단일 버튼
            else
            {
                foreach (PanelButtonData buttonData in panelButtonDatas)
                {
                    // PushButtonData ==> BrirenorButtonData (새로만듬 )
                    RibbonButtonData tDataData = this.ConvertToTagetButtonData(buttonData);

                    // Each button is added and then given its tooltip video, in that order,
                    // because the tooltip object only exists after AddItem.
                    var pushbuttonItem = this.RibbonToolTipCreate(ribbonPanel, tDataData);
                }
            }


        }

        /// <summary>
        /// PushButtonData ==> BrirenorButtonData (새로만듬 )
        /// </summary>
        /// <returns></returns>
        private BrirenorButtonData ConvertToTagetButtonData(PanelButtonData panelButtonData)
        {
            // The last constructor argument is null, so converted buttons carry no tooltip video
            // and the video step in RibbonButtonToolTipAdd is skipped for them.
            BrirenorButtonData tDataData = new BrirenorButtonData
                                                    (
                                                        panelButtonData.makeButtonData(),
                                                        panelButtonData.Name,
                                                        panelButtonData.Text,
                                                        panelButtonData.ImagePath,
                                                        panelButtonData.ToolTip,
                                                        panelButtonData.LongDescription,
                                                        panelButtonData.ToolTipImage,
                                                        panelButtonData.CommandType,
                                                        null
                                                    );

            return tDataData;

        }

        /// <summary>
        /// 버튼추가하고, 그버튼에 Tooltip을 추가
        /// </summary>
        /// <param name="ribbonPanel"></param>
        /// <param name="tDataData"></param>
        private Autodesk.Revit.UI.RibbonItem RibbonToolTipCreate(RibbonPanel ribbonPanel, RibbonButtonData tDataData)
        {


            // 일단 기본 버튼을 만들고 tooltip을 삽입한다.
            var ribbonItem = ribbonPanel.AddItem(tDataData.makeButtonData());
            this.RibbonButtonToolTipAdd(ribbonItem, tDataData);

            return ribbonItem;
        }

        /// <summary>
        /// 분할 버튼을 추가하고, 내부 버튼마다 Tooltip을 추가
        /// </summary>
        /// <param name="ribbonPanel"></param>
        /// <param name="splitButtonName"></param>
        /// <param name="tDataDatas"></param>
        private SplitButton RibbonSplitButtonCreate(RibbonPanel ribbonPanel, string splitButtonName, List<RibbonButtonData> tDataDatas)
        {
            SplitButtonData splitButtonData = new SplitButtonData(splitButtonName, splitButtonName);
            var sSplitButton = ribbonPanel.AddItem(splitButtonData) as SplitButton;

            foreach (RibbonButtonData tDataData in tDataDatas)
            {
                var pushButtonItem = sSplitButton.AddPushButton(tDataData.makeButtonData());
                this.RibbonButtonToolTipAdd(pushButtonItem, tDataData);
            }

            return sSplitButton;
        }


        /// <summary>
        /// ribbonButton = RevitApi버튼을 Windows 커스텀버튼으로 캐스팅 => tooltip을 추가하기 위해
        /// </summary>
        /// <param name="ribbonButton"></param>
        /// <param name="tDataData"></param>
        /// <exception cref="ArgumentException"></exception>
        private void RibbonButtonToolTipAdd(RibbonItem ribbonButton, RibbonButtonData tDataData)
        {
            // Revit버튼을 Windows 버튼 타입으로 캐스팅해서 버튼을 꺼냄 (tooltip을 추가하기 위해)
            var ribbonItem = RibbonButtonConvertCustomRibbonButton(ribbonButton);

            // The video name only gates the step; the file actually loaded comes from VideoUri,
            // which must be an absolute URI.
            if (!String.IsNullOrEmpty(tDataData.VideoName))
            {
                // 이코드는 캐스팅해서 꺼낸 Windows버튼에 Tooltip을 추가하는 과정
                var fileUri = new System.Uri(tDataData.VideoUri);

                // A missing video file throws instead of being skipped, so a bad install fails
                // during ribbon creation.
                if (!File.Exists(fileUri.LocalPath))
                {
                    // 예외
                    throw new ArgumentException(Localize.ButtonCreateProcessError + fileUri.LocalPath + Localize.ButtonCreateProcessCheckDir);
                }
                // 추가
                ((Autodesk.Windows.RibbonToolTip)ribbonItem.ToolTip).ExpandedVideo = fileUri; // 이 속성에만 추가하면 됨
            }

        }


        /// <summary>
        /// AddItem으로 만들어진 기본 버튼,
        /// 그 버튼 내부 사정을 보면 Windows버튼 캐스팅 객체를 내장함. 기본 버튼에는 Tooltip과 연동되는 메서드들이 없어서
        /// 그 안에 있는 Windows 버튼 캐스팅 객체를 리플렉션으로 꺼냄
        /// </summary>
        /// <param name="ribbonItem"></param>
        /// <returns></returns>
        private Autodesk.Windows.RibbonItem RibbonButtonConvertCustomRibbonButton(RibbonItem ribbonItem)
        {

            // Revit버튼 내부에 있는 진짜 windows 버튼을 리플렉션으로 꺼내온다.

            var ribbonButtonType = ribbonItem.GetType();

            // The non-public Instance getter is reached by reflection; if it is renamed, GetMethod
            // returns null and the Invoke below throws.
            System.Reflection.MethodInfo MI = ribbonButtonType.GetMethod("get_Instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);   //"get_Instance" 프로퍼티 이름 
            var ribbonItemInstance = MI.Invoke(ribbonItem, null);  // 프로퍼티를 실행해서 오브젝트 값을 가져옴

            // 추출된 윈도우즈 버튼 객체  <=== tooltip을 추가해주기 위해 winow버튼 객체로 캐스팅
            var resultRibbonItem = ribbonItemInstance as Autodesk.Windows.RibbonItem;

            // 추출된 윈도우즈 버튼 객체를 반환 => 
            return resultRibbonItem;
        }

    }
}
