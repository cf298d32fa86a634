/*
 * Runs as a Revit command that stays active after it returns, and handles requests that arrive
 * from outside Revit's main thread. Each Execute* method stores its payload in a field and calls
 * RaiseRequest. RaiseRequest records the request type and raises the external event, and Revit
 * then runs Execute(UIApplication), which dispatches on that type. An AutoResetEvent lets only one
 * request be pending at a time. Three lists hold the picked or duplicated elements, each keyed by
 * tab id and component id; they are refreshed on document changes and sent out through tabBridge.
 * Exit undoes the subscriptions made at start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using RenroRix.NorrelioInterface.Model;
using RenroRix.NorrelioInterface.Model.GenerateExcel;
using RenroRix.NorrelioInterface.Model.GenerateMass;
using RenroRix.ZenlaNia;
using RenroRix.ZenlaNia.Common.Licensing.Pojo;
using RenroRix.ZenlaNia.PluginCommands.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RevitToolkit;
using UnitsNet.Units;

namespace 뀄
{
    public partial class 뀇 : IExternalEventHandler
    {
        /// <summary>
        /// Win32 SetWindowPos flag bits. Activate combines them to 3, so SetWindowPos changes only
        /// the z-order and leaves the window's size and position as they are.
        /// </summary>
        private const uint SwpNoSize = 1;
        private const uint SwpNoMove = 2;
        /// <summary>
        /// The pickers compare a region's total vertex count against this limit. A count above it
        /// asks the user to confirm through ConfirmManyVertices. A count of exactly 500 passes
        /// without asking.
        /// </summary>
        private const uint MaxVertexCount = 500;

        /// <summary>
        /// These are the standard Win32 insert-after handles. Activate first makes the main window
        /// topmost and then non-topmost, so the window comes to the front without staying above
        /// other windows.
        /// </summary>
        private static readonly IntPtr HwndTopmost = new IntPtr(-1);
        private static readonly IntPtr HwndNoTopmost = new IntPtr(-2);

        /// <summary>
        /// A group type with this name marks the marker group. FindExternalAppMarker looks groups
        /// up by this name, and the ImportDuplicateFilledRegions case creates a type with it. If
        /// the group type is renamed in the model, no marker is found. The value is read once, when
        /// the type is initialised.
        /// </summary>
        private static readonly string ArchitectureIdGroupName = Strings.뀳();

        /// <summary>
        /// Activate calls this between its two SetWindowPos calls to give the main window the input
        /// focus.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Used only with SwpNoSize | SwpNoMove, so the window keeps its size and position and only
        /// moves in the z-order.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Captured when the command starts. Helpers called outside the dispatch, such as
        /// GenerateTopography, the pickers and the family builders, use this instead of the
        /// UIApplication that Revit passes to Execute.
        /// </summary>
        UIApplication uiApplication;
        /// <summary>
        /// Used only to attach and detach DocumentClosing, so Exit detaches from the same document
        /// that Execute attached to.
        /// </summary>
        UIDocument uiDocument;
        /// <summary>
        /// Kept so that Exit removes exactly the handler that Execute added to
        /// Application.DocumentChanged.
        /// </summary>
        EventHandler<DocumentChangedEventArgs> documentChangedHandler;

        /// <summary>
        /// Created in Execute with this object as handler. Exit disposes it and sets it to null,
        /// and the null-conditional in RaiseRequest then skips the raise.
        /// </summary>
        ExternalEvent externalEvent;

        /// <summary>
        /// RaiseRequest writes this under its lock, and Execute(UIApplication) reads it when Revit
        /// runs the event. Only the latest value counts, which is why requests are serialised
        /// through requestDone.
        /// </summary>
        RevitRequestType pendingRequestType;
        /// <summary>
        /// Starts signalled, so the first RaiseRequest does not wait. RaiseRequest consumes the
        /// signal and the finally block of Execute(UIApplication) restores it. A second request
        /// therefore blocks its caller until the previous handler run has finished.
        /// </summary>
        AutoResetEvent requestDone = new AutoResetEvent(true);

        /// <summary>
        /// Each entry pairs a tab id (GroupKey), a component id (Name) and a Revit element.
        /// AddComponent and DuplicateFilledRegions add entries. DeleteComponent and DocumentChanged
        /// rebuild the lists without the removed entries. UpdateExternalAppConfiguration clears
        /// them, and SendComponentUpdate serialises them. The selection filters receive the current
        /// list objects when a pick starts.
        /// </summary>
        List<RegionElementData> filledRegions = new List<RegionElementData>();
        List<PropertyLineElementData> propertyLines = new List<PropertyLineElementData>();
        List<DetailLineElementData> detailLines = new List<DetailLineElementData>();
        /// <summary>
        /// When false, SendComponentUpdate returns at once. DuplicateFilledRegions turns it off
        /// only around its Commit and back on right after. Execute sets it to true when the command
        /// starts.
        /// </summary>
        bool sendUpdates;
        /// <summary>
        /// Each payload field is set by its Execute* method just before RaiseRequest and read in
        /// the matching case. Most cases set their field back to null when they finish.
        /// </summary>
        NorrelioImport2DMapRequest import2DMapRequest;

        /// <summary>
        /// Static, so it is shared by every instance of the command. A second start while a session
        /// is active shows a message and fails. Exit clears the flag.
        /// </summary>
        static bool isRunning;
        /// <summary>
        /// True when the license check returned a result other than Valid that was still allowed to
        /// continue. LicenseValidated keeps it up to date. It is sent in the license status message
        /// and in the configuration message.
        /// </summary>
        bool licenseKeyInvalid;

        /// <summary>
        /// Filled by license validation. Its SubscriptionId and DisplayName are sent in the
        /// configuration message.
        /// </summary>
        EndUserInformation endUser;

        /// <summary>
        /// The generate requests are consumed by their cases in Execute and set back to null there,
        /// including on the cancel and error paths.
        /// </summary>
        GenerateMassingRequest generateMassingRequest;
        RevitDuplicateFilledRegionsRequest duplicateFilledRegionsRequest;
        GenerateLevelsRequest generateLevelsRequest;
        GenerateExcelRequest generateExcelRequest;
        GenerateTopographyRequest generateTopographyRequest;
        NorrelioComponentDeleteRequest componentDeleteRequest;
        /// <summary>
        /// Integer element ids that HighlightComponents turns into the new selection.
        /// </summary>
        List<int> highlightIds;
        NorrelioAddComponentRequest addComponentRequest;

        /// <summary>
        /// Command entry point. It checks the running flag and the license, stores the UI objects
        /// and the end user, and calls Init. It then subscribes to DocumentClosing, creates the
        /// external event, subscribes to DocumentChanged and starts license auto-update with
        /// LicenseValidated as callback. It returns Succeeded while the session continues through
        /// those handlers.
        /// </summary>
        public Result Execute(
            ExternalCommandData eExternalCommandData,
            ref string sMessage,
            ElementSet eElements)
        {
            // Stops a second concurrent session. Nothing is subscribed yet, so failing here needs
            // no cleanup.
            if (isRunning)
            {
                MessageBox.Show(Strings.뀥());
                return Result.Failed;
            }

            // The license is checked against the assembly that contains ApplicationMain. The end
            // user and the license type come back as out values.
            LicenseValidationResult eLicenseValidationResult = LicenseManager.Validate(
                Assembly.GetAssembly(typeof(ApplicationMain)),
                out EndUserInformation oEndUser,
                out UserLicenseType eLicenseType);

            // An Undefined license type always fails. For other types, Valid passes, and any other
            // result passes only when IsContinuable accepts it. Example: a result that is not
            // Valid but continuable lets the session run with licenseKeyInvalid set to true.
            if (eLicenseType == UserLicenseType.Undefined ||
                (eLicenseValidationResult != LicenseValidationResult.Valid &&
                 !LicenseValidationResultHelper.IsContinuable(eLicenseValidationResult)))
                return Result.Failed;

            licenseKeyInvalid = eLicenseValidationResult != LicenseValidationResult.Valid;

            // Set only after the license check has passed, so a rejected start leaves the flag
            // false and the command can be run again.
            isRunning = true;
            sendUpdates = true;

            uiApplication = eExternalCommandData.Application;

            endUser = oEndUser;

            uiDocument = uiApplication.ActiveUIDocument;

            // Init runs after uiApplication, uiDocument and endUser are set, and before any
            // document event handler is attached or the external event exists.
            Init();

            // Closing the active document calls Exit(true), which also runs tabBridge.Cleanup.
            uiDocument.Document.DocumentClosing += DocumentClosing;

            // Revit calls Execute(UIApplication) on this object each time RaiseRequest raises this
            // event.
            externalEvent = ExternalEvent.Create(this);
            documentChangedHandler = DocumentChanged;
            eExternalCommandData.Application.Application.DocumentChanged += documentChangedHandler;

            // LicenseValidated is called back with later validation results. Exit stops this
            // through StopValidationThreadSafe.
            LicenseManager.AutoUpdateLicenseData(Assembly.GetAssembly(typeof(ApplicationMain)), LicenseValidated);

            return Result.Succeeded;
        }

        /// <summary>
        /// Queues one request type for the external event. The lock means only one caller at a time
        /// waits on requestDone. A caller that arrives while a request is still being handled
        /// blocks here until the finally block in Execute(UIApplication) signals completion.
        /// </summary>
        private void RaiseRequest(RevitRequestType eRequestType)
        {
            lock (requestDone)
            {
                // WaitOne on an AutoResetEvent consumes the signal. The Reset that follows keeps
                // the event unsignalled until the handler runs.
                requestDone.WaitOne();
                requestDone.Reset();
                pendingRequestType = eRequestType;

                // Raise only queues the event. The work happens later, when Revit calls
                // Execute(UIApplication) on its own thread.
                externalEvent?.Raise();
            }
        }

        /// <summary>
        /// Runs on Revit's main thread when the external event is raised.
        /// </summary>
        public void Execute(UIApplication eUIApplication)
        {
            // Filled by CreateMassFamily and LoadAndPlaceFamily in the massing case and passed on
            // by reference. The variable lives across the whole building loop and is not reset
            // between buildings.
            string sMessage = null;
            // The outer finally signals requestDone on every path, including the early returns
            // inside the cases and any exception, so the next RaiseRequest can go ahead.
            try
            {
                // The inner catch shows the exception type and message for anything that a case
                // does not catch itself.
                try
                {
                    // Each case reads the payload field that the matching Execute* method set
                    // before raising.
                    switch (pendingRequestType)
                    {
                        // Sends the current license flag, for example after LicenseValidated saw
                        // the flag change.
                        case RevitRequestType.TestLicenseRequest:
                            tabBridge.Send(new ExternalAppLicenseStatus() { LicenseKeyInvalid = licenseKeyInvalid });
                            break;
                        case RevitRequestType.AddComponent:
                        {
                            // Handles each pick action in turn. An action with an ElementId is
                            // looked up directly; any other action makes the user pick an element.
                            // Every action adds exactly one entry to the response, found or not,
                            // and one response is sent after the loop.
                            NorrelioAddComponentResponse response = new NorrelioAddComponentResponse { AreaUnits = Strings.끟(), LengthUnits = Strings.끊() };

                            foreach (PickComponentAction pickComponentAction in addComponentRequest.PickActions)
                            {
                                NorrelioFilledRegion oNorrelioFilledRegion = null;
                                NorrelioLine oNorrelioLine = null;
                                // Direct-id path. If no element has that id, the component is
                                // still reported, with a null element id and no geometry.
                                if (pickComponentAction.ElementId.HasValue)
                                {
                                    long? elementId = null;
                                    // The stored id is passed straight to the ElementId
                                    // constructor. The reported elementId is this same raw value,
                                    // not a BrirenorHash result.
                                    Element oElement = eUIApplication.ActiveUIDocument.Document.GetElement(new ElementId(pickComponentAction.ElementId.Value));
                                    if (oElement != null)
                                    {
                                        elementId = pickComponentAction.ElementId.Value;

                                        // The element goes into the tracked list that matches its
                                        // type. An element of any other type is reported but not
                                        // tracked.
                                        if (oElement is FilledRegion)
                                        {
                                            filledRegions.Add(new RegionElementData(pickComponentAction.NorrelioTabId, pickComponentAction.NorrelioComponentId, oElement as FilledRegion));
                                        }

                                        if (oElement is PropertyLine)
                                        {
                                            propertyLines.Add(new PropertyLineElementData(pickComponentAction.NorrelioTabId, pickComponentAction.NorrelioComponentId, oElement as PropertyLine));
                                        }

                                        if (oElement is DetailLine)
                                        {
                                            detailLines.Add(new DetailLineElementData(pickComponentAction.NorrelioTabId, pickComponentAction.NorrelioComponentId, oElement as DetailLine));
                                        }

                                        // Both conversions take as-casts, so the one whose type
                                        // does not match gets null arguments and returns null. At
                                        // most one of FilledRegion and Line ends up set.
                                        oNorrelioFilledRegion = PickedToNorrelioFilledRegion(pickComponentAction.NorrelioComponentId, oElement as FilledRegion, oElement as PropertyLine);
                                        oNorrelioLine = PickedToNorrelioLine(pickComponentAction.NorrelioComponentId, oElement as DetailLine);
                                    }

                                    NorrelioPickedComponent pickedComponent = new NorrelioPickedComponent(pickComponentAction.NorrelioComponentId, elementId, (List<long>)null);
                                    pickedComponent.FilledRegion = oNorrelioFilledRegion;
                                    pickedComponent.Line = oNorrelioLine;
                                    response.PickedComponents.Add(pickedComponent);
                                }
                                else
                                {
                                    // Interactive path. Activate brings Revit to the front so the
                                    // user can pick right away.
                                    Activate();
                                    Element oElement = null;

                                    FilledRegion oFilledRegion = null;
                                    PropertyLine oPropertyLine = null;
                                    DetailLine oDetailLine = null;

                                    // FloorArea accepts a filled region or a property line. Both
                                    // WallPropertyLine types accept only a filled region, and Wall
                                    // accepts a detail line. Any other type leaves oElement null.
                                    switch (pickComponentAction.Type)
                                    {
                                        case PickComponentType.FloorArea:
                                            oElement = Pick_FilledRegion_or_PropertyLine(pickComponentAction.NorrelioTabId);
                                            break;
                                        case PickComponentType.WallPropertyLine:
                                        case PickComponentType.WallPropertyLine2:
                                            oElement = PickFilledRegion(pickComponentAction.NorrelioTabId);
                                            break;
                                        case PickComponentType.Wall:
                                            oElement = PickDetailLine(pickComponentAction.NorrelioTabId);
                                            break;
                                    }

                                    // Null when the pick was cancelled or the user declined the
                                    // large-vertex confirmation. The component is then reported
                                    // with a null id and no geometry.
                                    if (oElement != null)
                                    {
                                        if (oElement is FilledRegion)
                                        {
                                            oFilledRegion = oElement as FilledRegion;
                                            filledRegions.Add(new RegionElementData(pickComponentAction.NorrelioTabId, pickComponentAction.NorrelioComponentId, oFilledRegion));
                                        }
                                        else if (oElement is PropertyLine)
                                        {
                                            oPropertyLine = oElement as PropertyLine;
                                            propertyLines.Add(new PropertyLineElementData(pickComponentAction.NorrelioTabId, pickComponentAction.NorrelioComponentId, oPropertyLine));
                                        }
                                        else
                                        {
                                            oDetailLine = oElement as DetailLine;
                                            detailLines.Add(new DetailLineElementData(pickComponentAction.NorrelioTabId, pickComponentAction.NorrelioComponentId, oDetailLine));
                                        }
                                    }

                                    oNorrelioFilledRegion = PickedToNorrelioFilledRegion(pickComponentAction.NorrelioComponentId, oFilledRegion, oPropertyLine);
                                    oNorrelioLine = PickedToNorrelioLine(pickComponentAction.NorrelioComponentId, oDetailLine);

                                    long? elementId = null;
                                    if (oElement != null)
                                    {
                                        // Ids of picked elements are sent in BrirenorHash form,
                                        // the same form PickedToNorrelioLine and
                                        // PickedToNorrelioFilledRegion use for their ElementId.
                                        elementId = oElement.Id.BrirenorHash();
                                    }

                                    NorrelioPickedComponent pickedComponent = new NorrelioPickedComponent(pickComponentAction.NorrelioComponentId, elementId, (List<long>)null);
                                    pickedComponent.FilledRegion = oNorrelioFilledRegion;
                                    pickedComponent.Line = oNorrelioLine;
                                    response.PickedComponents.Add(pickedComponent);
                                }
                            }

                            tabBridge.Send(response);

                            // Cleared after the response is sent. A later AddComponent must set a
                            // new payload before raising.
                            addComponentRequest = null;
                            break;
                        }
                        // Removes entries whose tab id equals the request's tab id and whose
                        // component id is in the deleted list. An entry with the same component id
                        // under another tab is kept. Where...ToList creates new list objects, so a
                        // selection filter built earlier still holds the old lists.
                        case RevitRequestType.DeleteComponent:
                            filledRegions = filledRegions
                                .Where(x => !(x.GroupKey == componentDeleteRequest.NorrelioTabId && componentDeleteRequest.DeletedComponentNorrelioIds.Contains(x.Name)))
                                .ToList();
                            propertyLines = propertyLines
                                .Where(x => !(x.GroupKey == componentDeleteRequest.NorrelioTabId && componentDeleteRequest.DeletedComponentNorrelioIds.Contains(x.Name)))
                                .ToList();
                            detailLines = detailLines
                                .Where(x => !(x.GroupKey == componentDeleteRequest.NorrelioTabId && componentDeleteRequest.DeletedComponentNorrelioIds.Contains(x.Name)))
                                .ToList();

                            componentDeleteRequest = null;
                            break;
                        // Replaces the current selection with the given ids. An empty list leaves
                        // nothing selected.
                        case RevitRequestType.HighlightComponents:
                        {
                            List<ElementId> oIdList = new List<ElementId>();
                            foreach (int selectId in highlightIds)
                            {
                                oIdList.Add(new ElementId(selectId));
                            }

                            eUIApplication.ActiveUIDocument.Selection.SetElementIds(oIdList);
                            break;
                        }
                        // Reports the assembly version as Major, Minor and Build, the
                        // subscription, the display name, the license flag and the length units.
                        // When a marker group exists, its location is added too. The tracked lists
                        // are then cleared.
                        case RevitRequestType.UpdateExternalAppConfiguration:
                        {
                            Assembly assembly = Assembly.GetAssembly(typeof(뀇));
                            Version version = assembly.GetName().Version;
                            SetExternalAppConfiguration configuration = new SetExternalAppConfiguration()
                            {
                                ExternalAppType = ExternalAppType.Revit,
                                NorrelioVersion = string.Format(Strings.뀉(), version.Major, version.Minor, version.Build),
                                SubscriptionId = endUser.SubscriptionId,
                                ComputerName = endUser.DisplayName,
                                LicenseKeyInvalid = licenseKeyInvalid,
                                ExternalAppMarkerLengthUnits = Strings.끊(),
                            };

                            Group oExternalAppMarkerGroup = FindExternalAppMarker(eUIApplication.ActiveUIDocument.Document);
                            if (oExternalAppMarkerGroup != null)
                            {
                                // Assumes the marker group has a point location. Only X and Y are
                                // sent; Z is dropped.
                                XYZ position = (oExternalAppMarkerGroup.Location as LocationPoint).Point;
                                configuration.ExternalAppMarkerLocation = new NorrelioPoint() { X = position.X, Y = position.Y, };
                            }

                            tabBridge.Send(configuration);

                            // The tracked components belong to the previous tab.
                            filledRegions.Clear();
                            propertyLines.Clear();
                            detailLines.Clear();
                            break;
                        }
                        // ExitGracefully passes false, so tabBridge.Cleanup is skipped. The other
                        // steps in Exit still run.
                        case RevitRequestType.ExitGracefully:
                            Exit(false);
                            break;
                        // The save dialog is shown only when a payload exists. ExcelGenerated is
                        // sent in every case, whether the file was written, the user cancelled, or
                        // there was no payload.
                        case RevitRequestType.GenerateExcel:
                            Activate();

                            if (generateExcelRequest != null)
                            {
                                Microsoft.Win32.SaveFileDialog oSaveFileDialog = new Microsoft.Win32.SaveFileDialog();
                                oSaveFileDialog.FileName = generateExcelRequest.ProjectName;
                                oSaveFileDialog.DefaultExt = Strings.꿼();
                                oSaveFileDialog.Filter = Strings.뀴();

                                // ShowDialog returns bool?. GetValueOrDefault treats null the same
                                // as a cancel.
                                if (oSaveFileDialog.ShowDialog().GetValueOrDefault())
                                {
                                    GenerateExcelReport(generateExcelRequest, oSaveFileDialog.FileName);
                                }
                            }

                            tabBridge.ExcelGenerated();

                            generateExcelRequest = null;
                            break;
                        // Asks for a base level, then creates the levels of every building in one
                        // transaction. The finally block always sends LevelsGenerated and clears
                        // the payload, even if the transaction throws.
                        case RevitRequestType.GenerateLevelsRequest:
                        {
                            Activate();

                            LevelChooserForm levelChooserForm = new LevelChooserForm(GetLevels(eUIApplication.ActiveUIDocument.Document));
                            levelChooserForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            levelChooserForm.ShowDialog();

                            // Only an explicit false counts as a cancel. A null DialogResult falls
                            // through and the levels are generated.
                            if (levelChooserForm.DialogResult != null)
                            {
                                if (levelChooserForm.DialogResult.Value == false)
                                {
                                    tabBridge.LevelsGenerated();
                                    generateLevelsRequest = null;
                                    return;
                                }
                            }

                            try
                            {
                                // All buildings share one transaction. An exception before Commit
                                // disposes the transaction without committing, so Revit rolls back
                                // every level created so far.
                                using (Transaction oTransaction = new Transaction(eUIApplication.ActiveUIDocument.Document))
                                {
                                    oTransaction.Start(Strings.꿮());

                                    foreach (NorrelioNestedBuilding oNestedBuilding in generateLevelsRequest.Buildings)
                                    {
                                        // Every building uses the same selected level as its base.
                                        // Each building adds its own offset height inside
                                        // GenerateBuildingLevels.
                                        GenerateBuildingLevels(oNestedBuilding, levelChooserForm.GetSelectedLevel(), generateLevelsRequest.UserPreferredLengthUnits);
                                    }

                                    oTransaction.Commit();
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message + Strings.끫() + ex.StackTrace);
                            }
                            finally
                            {
                                tabBridge.LevelsGenerated();
                                generateLevelsRequest = null;
                            }

                            break;
                        }
                        // Asks for a name and a level, makes the family name unique, builds and
                        // places one mass family per building, then one family per angular plane.
                        // The first element created is shown in a 3D view.
                        case RevitRequestType.GenerateMassingRequest:
                        {
                            Activate();

                            string sDefaultName = Strings.끪();

                            NameAndLevelChooserForm oNameAndLevelChooserForm = new NameAndLevelChooserForm(sDefaultName, GetLevels(eUIApplication.ActiveUIDocument.Document));
                            oNameAndLevelChooserForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            oNameAndLevelChooserForm.ShowDialog();

                            if (oNameAndLevelChooserForm.DialogResult != null)
                            {
                                // Same cancel rule as the levels case: only an explicit false ends
                                // the request early, after MassingGenerated is sent.
                                if (oNameAndLevelChooserForm.DialogResult.Value == false)
                                {
                                    tabBridge.MassingGenerated();
                                    generateMassingRequest = null;
                                    return;
                                }
                            }

                            // FamilyNameExists matches any family whose name starts with the
                            // candidate, so the suffix grows until no family name begins with the
                            // current candidate. Example: if "Mass" and "Mass" with suffix 1 are
                            // both taken, suffix 2 is tried next.
                            string sFamilyName = oNameAndLevelChooserForm.txtName.Text;

                            int iSuffixNumber = 0;
                            while (FamilyNameExists(sFamilyName))
                            {
                                iSuffixNumber++;
                                sFamilyName = string.Format(Strings.끭(), oNameAndLevelChooserForm.txtName.Text, iSuffixNumber);
                            }

                            ElementId generatedMassSymbolId = null;

                            // This check needs DialogResult to be exactly true. A null result
                            // passed the cancel check above but skips both loops here, and so ends
                            // at the nothing-generated message.
                            if (oNameAndLevelChooserForm.DialogResult != null && (bool)oNameAndLevelChooserForm.DialogResult)
                            {
                                Level oSelected3dMassLevel = oNameAndLevelChooserForm.GetSelectedLevel();
                                int iRevitBuildingIndex = 1;
                                foreach (NorrelioNestedBuilding oNestedBuilding in generateMassingRequest.Buildings)
                                {
                                    // A single building uses the base name. With several
                                    // buildings, each gets the separator and a 1-based index.
                                    // Example: three buildings with base name M are named M,
                                    // separator, then 1, 2 and 3.
                                    string sCurrentFamilyName = generateMassingRequest.Buildings.Count == 1 ? sFamilyName : sFamilyName + Strings.끒() + iRevitBuildingIndex.ToString();
                                    try
                                    {
                                        // Returns the path of the saved family file and an offset
                                        // equal to the negated minimum corner in XY. An empty path
                                        // means the template was missing, and the building is
                                        // skipped.
                                        CreateMassFamily(oNestedBuilding, generateMassingRequest.UserPreferredLengthUnits, sCurrentFamilyName, ref sMessage, out string sRFAPath, out XYZ oCentroid);

                                        if (string.IsNullOrEmpty(sRFAPath))
                                        {
                                            continue;
                                        }

                                        // Sets Z to the negated level elevation so that the
                                        // negation below places the family at that height.
                                        // Example: offset (-10, -20, 0) with level elevation 12
                                        // becomes (-10, -20, -12), and the family is placed at
                                        // (10, 20, 12). Without a selected level, Z stays 0.
                                        if (oSelected3dMassLevel != null)
                                        {
                                            oCentroid = new XYZ(oCentroid.X, oCentroid.Y, -oSelected3dMassLevel.Elevation);
                                        }

                                        // The family geometry was shifted by minus the minimum
                                        // corner, so placing it at plus the minimum corner puts
                                        // the building back at its original XY position.
                                        ElementId oMassSymbol = LoadAndPlaceFamily(-oCentroid, sRFAPath, ref sMessage);

                                        // Keeps only the first element created. That element is
                                        // the one shown in 3D at the end.
                                        if (generatedMassSymbolId == null)
                                        {
                                            generatedMassSymbolId = oMassSymbol;
                                        }

                                        if (sMessage != null)
                                        {
                                            MessageBox.Show(sMessage);
                                        }

                                        // The temporary family file is deleted once it has been
                                        // loaded into the document.
                                        File.Delete(sRFAPath);

                                        iRevitBuildingIndex++;
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(Strings.뀸() + ex.Message + Strings.끫() + ex.StackTrace, Strings.뀇());
                                        tabBridge.MassingGenerated();
                                        generateMassingRequest = null;
                                        return;
                                    }
                                }

                                // Angular-plane families take the unique base name plus a suffix,
                                // and get an index when there is more than one, the same way
                                // buildings do.
                                int iAngularPlaneIndex = 1;
                                string sAngularPlaneFamilyName = sFamilyName + Strings.끀();
                                foreach (NorrelioAngularPlane angularPlane in generateMassingRequest.AngularPlanes)
                                {
                                    try
                                    {
                                        string sCurrentFamilyName = generateMassingRequest.AngularPlanes.Count == 1 ? sAngularPlaneFamilyName : sAngularPlaneFamilyName + Strings.끒() + iAngularPlaneIndex.ToString();
                                        // CreateAngularPlane builds, loads and places its own
                                        // family. It reads the selected level's elevation as the
                                        // base height. Its message output is discarded.
                                        ElementId oAngularPlaneId = CreateAngularPlane(angularPlane, oSelected3dMassLevel, generateMassingRequest.UserPreferredLengthUnits, sCurrentFamilyName, out string _);

                                        if (generatedMassSymbolId == null)
                                        {
                                            generatedMassSymbolId = oAngularPlaneId;
                                        }

                                        iAngularPlaneIndex++;
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(Strings.뀸() + ex.Message + Strings.끫() + ex.StackTrace, Strings.뀇());
                                        tabBridge.MassingGenerated();
                                        generateMassingRequest = null;
                                        return;
                                    }
                                }
                            }

                            // When nothing was created, for example because every template was
                            // missing or the dialog result was null, a message is shown instead of
                            // the 3D view.
                            if (generatedMassSymbolId != null)
                            {
                                ShowIn3DView(generatedMassSymbolId);
                            }
                            else
                            {
                                MessageBox.Show(Strings.뀁());
                            }

                            tabBridge.MassingGenerated();
                            generateMassingRequest = null;

                            break;
                        }
                        // Needs a plan view as the active view. The image is decoded, written to
                        // the module folder and inserted at the marker point. In the non-plan case
                        // the handler returns without sending any reply.
                        case RevitRequestType.Import2DMap:
                        {
                            Activate();

                            if (!IsViewPlan(eUIApplication.ActiveUIDocument.Document.ActiveView))
                            {
                                MessageBox.Show(Strings.뀆());
                                return;
                            }

                            // Convert.FromBase64String throws FormatException on malformed input,
                            // and the catch of the dispatch reports it.
                            byte[] imageBytes = Convert.FromBase64String(import2DMapRequest.Base64Image);

                            string sModuleImageFolder = CommonUtil.ChildFolder();
                            string sImageFilename = Path.Combine(sModuleImageFolder, Strings.뀪());
                            // WriteAllBytes overwrites any earlier image with the same file name
                            // in that folder.
                            File.WriteAllBytes(sImageFilename, imageBytes);

                            Group oController = FindExternalAppMarker(eUIApplication.ActiveUIDocument.Document);
                            XYZ oLocation = (oController.Location as LocationPoint).Point;
                            // The rotation is passed with its sign flipped, as GenerateTopography
                            // also negates its rotation angle.
                            RevitUtils.ImageRegionInsert(eUIApplication.ActiveUIDocument.Document, sImageFilename, oLocation, -import2DMapRequest.RotationAngle);

                            break;
                        }
                        // Places or moves the marker group at a point the user picks in a plan
                        // view, then sends a full component update that includes the new marker
                        // position. ArchitectureIdPlaced is sent on the not-a-plan path, on a
                        // cancelled pick, and after a successful commit.
                        case RevitRequestType.ImportDuplicateFilledRegions:
                        {
                            Activate();

                            Document oCurrentDocument = eUIApplication.ActiveUIDocument.Document;
                            // Not a plan view: the tab is still told the placement is finished, so
                            // it does not keep waiting.
                            if (!IsViewPlan(oCurrentDocument.ActiveView))
                            {
                                MessageBox.Show(Strings.끋());
                                tabBridge.ArchitectureIdPlaced();
                                return;
                            }

                            Selection oSelection = eUIApplication.ActiveUIDocument.Selection;
                            XYZ oNewArchitectureIdLocation;
                            // PickPoint throws OperationCanceledException when the user presses
                            // Escape. This is treated as a cancel, and the tab is notified.
                            try
                            {
                                oNewArchitectureIdLocation = oSelection.PickPoint(ObjectSnapTypes.None, Strings.뀩());
                            }
                            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                            {
                                tabBridge.ArchitectureIdPlaced();
                                return;
                            }

                            // Disposed in the finally block. If anything throws before Commit,
                            // disposing rolls the changes back, the exception reaches the catch of
                            // the dispatch, and ArchitectureIdPlaced is not sent.
                            Transaction oTransaction = new Transaction(oCurrentDocument);
                            try
                            {
                                oTransaction.Start(Strings.뀽());

                                // Uses any existing solid fill pattern, and creates one only when
                                // the document has none.
                                FillPatternElement oSolidFillPattern = new FilteredElementCollector(oCurrentDocument)
                                    .OfClass(typeof(FillPatternElement))
                                    .Where(element => ((FillPatternElement)element).GetFillPattern().IsSolidFill).FirstOrDefault() as FillPatternElement;
                                if (oSolidFillPattern == null)
                                {
                                    FillPattern oFillPattern = new FillPattern(Strings.꿯(), FillPatternTarget.Drafting, FillPatternHostOrientation.ToView);
                                    oSolidFillPattern = FillPatternElement.Create(oCurrentDocument, oFillPattern);
                                }

                                // Looks up the filled region type by name. If it is missing, the
                                // first filled region type in the document is duplicated under
                                // that name and given the solid foreground, a fixed RGB color and
                                // masking.
                                FilledRegionType eDefaultFilledRegionType = (FilledRegionType)new FilteredElementCollector(oCurrentDocument)
                                    .OfClass(typeof(FilledRegionType))
                                    .FirstOrDefault(e => e.Name == Strings.끐());

                                if (eDefaultFilledRegionType == null)
                                {
                                    eDefaultFilledRegionType = (FilledRegionType)((FilledRegionType)new FilteredElementCollector(oCurrentDocument)
                                        .OfClass(typeof(FilledRegionType)).FirstOrDefault()).Duplicate(Strings.끐());
                                    eDefaultFilledRegionType.ForegroundPatternId = oSolidFillPattern.Id;
                                    eDefaultFilledRegionType.ForegroundPatternColor = new Color(58, 103, 157);
                                    eDefaultFilledRegionType.IsMasking = true;
                                }

                                // The marker group type is built only the first time. Later runs
                                // find it by name and go straight to placing or moving the group.
                                IEnumerable<GroupType> oGroupTypes = new FilteredElementCollector(oCurrentDocument).OfClass(typeof(GroupType)).Cast<GroupType>();
                                GroupType oArchitectureIdGroupType = oGroupTypes.Where(x => x.Name == ArchitectureIdGroupName).FirstOrDefault();
                                if (oArchitectureIdGroupType == null)
                                {
                                    // The values named as diameters are passed to Arc.Create as
                                    // radii, so the ring runs from radius 3 to radius 5 in Revit's
                                    // internal units (feet). dRadian equals π. The arcs from 0 to
                                    // π and from -π to 0 together close a full circle, which a
                                    // CurveLoop needs.
                                    double dDiameter = 5;
                                    double dOuterDiameter = 3;
                                    double dRadian = 180 * Math.PI / 180;
                                    Arc eHalfOuterCircle_Top = Arc.Create(oNewArchitectureIdLocation, dDiameter, 0, dRadian, XYZ.BasisX, XYZ.BasisY);
                                    Arc eHalfOuterCircle_Bottom = Arc.Create(oNewArchitectureIdLocation, dDiameter, 0 - dRadian, 0, XYZ.BasisX, XYZ.BasisY);

                                    Arc eHalfInnerCircle_Top = Arc.Create(oNewArchitectureIdLocation, dOuterDiameter, 0, dRadian, XYZ.BasisX, XYZ.BasisY);
                                    Arc eHalfInnerCircle_Bottom = Arc.Create(oNewArchitectureIdLocation, dOuterDiameter, 0 - dRadian, 0, XYZ.BasisX, XYZ.BasisY);

                                    List<Curve> aOuterBoundaryCurves = new List<Curve>()
                                        { eHalfOuterCircle_Top, eHalfOuterCircle_Bottom };

                                    CurveLoop oOuterBoundaryLoop = CurveLoop.Create(aOuterBoundaryCurves);

                                    List<Curve> aInnerBoundaryCurves = new List<Curve>()
                                        { eHalfInnerCircle_Top, eHalfInnerCircle_Bottom };

                                    CurveLoop oInnerBoundaryLoop = CurveLoop.Create(aInnerBoundaryCurves);

                                    // With the outer and inner circles as two loops, the filled
                                    // region is a ring with a hole in the middle.
                                    FilledRegion oFilledRegionCircle = FilledRegion.Create(
                                        oCurrentDocument,
                                        eDefaultFilledRegionType.Id,
                                        oCurrentDocument.ActiveView.Id,
                                        new List<CurveLoop>() { oOuterBoundaryLoop, oInnerBoundaryLoop });

                                    // A cross of two lines, each spanning ±3 feet from the picked
                                    // point, across the full inner circle.
                                    XYZ oTopPoint = new XYZ(0, -dOuterDiameter, 0) + oNewArchitectureIdLocation;
                                    XYZ oBottomPoint = new XYZ(0, dOuterDiameter, 0) + oNewArchitectureIdLocation;
                                    Line oVerticalLine = Line.CreateBound(oTopPoint, oBottomPoint);

                                    DetailCurve oVerticalDetailLine = oCurrentDocument.Create.NewDetailCurve(oCurrentDocument.ActiveView, oVerticalLine);

                                    XYZ oLeftPoint = new XYZ(-dOuterDiameter, 0, 0) + oNewArchitectureIdLocation;
                                    XYZ oRightPoint = new XYZ(dOuterDiameter, 0, 0) + oNewArchitectureIdLocation;
                                    Line oHorizontalLine = Line.CreateBound(oLeftPoint, oRightPoint);

                                    DetailCurve oHorizontalDetailLine = oCurrentDocument.Create.NewDetailCurve(oCurrentDocument.ActiveView, oHorizontalLine);

                                    // A group is created from the ring and the two lines so that
                                    // its group type can be renamed and kept. Then the members and
                                    // the group instance are deleted, which leaves only the type,
                                    // and that type is placed further down.
                                    Group oArchitectureID = oCurrentDocument.Create.NewGroup(new List<ElementId>() { oFilledRegionCircle.Id, oVerticalDetailLine.Id, oHorizontalDetailLine.Id });
                                    oArchitectureID.GroupType.Name = ArchitectureIdGroupName;

                                    oArchitectureIdGroupType = oArchitectureID.GroupType;
                                    oCurrentDocument.Delete(oArchitectureID.UngroupMembers());
                                    oCurrentDocument.Delete(oArchitectureID.Id);
                                }

                                // A marker already in the active view is moved. A marker in
                                // another view is deleted, and a new one is placed in this view.
                                Group oExistingArchitectureId = FindExternalAppMarker(oCurrentDocument);
                                if (oExistingArchitectureId != null && eUIApplication.ActiveUIDocument.ActiveView.Id != oExistingArchitectureId.OwnerViewId)
                                {
                                    eUIApplication.ActiveUIDocument.Document.Delete(oExistingArchitectureId.Id);
                                    oExistingArchitectureId = null;
                                }

                                if (oExistingArchitectureId != null)
                                {
                                    XYZ oPreviousCircleLoc = (oExistingArchitectureId.Location as LocationPoint).Point;
                                    // Moves by the difference between the new and old points.
                                    // Example: an old point (10, 0, 0) and a new point (12, 5, 0)
                                    // give a move of (2, 5, 0).
                                    XYZ oMove = oNewArchitectureIdLocation - oPreviousCircleLoc;
                                    ElementTransformUtils.MoveElement(oCurrentDocument, oExistingArchitectureId.Id, oMove);
                                }
                                else
                                {
                                    oCurrentDocument.Create.PlaceGroup(oNewArchitectureIdLocation, oArchitectureIdGroupType);
                                }

                                oTransaction.Commit();
                            }
                            finally
                            {
                                oTransaction?.Dispose();
                            }

                            tabBridge.ArchitectureIdPlaced();

                            // The payload is built the same way as in SendComponentUpdate, but
                            // without the sendUpdates check. Filled regions and property lines
                            // both go into the FilledRegions list.
                            List<NorrelioFilledRegion> oAllSelectedFilledRegions = filledRegions.Select(x => PickedToNorrelioFilledRegion(x.Name, x.Element, null)).ToList();
                            oAllSelectedFilledRegions.AddRange(propertyLines.Select(x => PickedToNorrelioFilledRegion(x.Name, null, x.Element)).ToList());

                            List<NorrelioLine> oAllSelectedDetailLines = detailLines.Select(x => PickedToNorrelioLine(x.Name, x.Element)).ToList();

                            NorrelioFilledRegionUpdateRequest oRevitOutput = new NorrelioFilledRegionUpdateRequest();
                            oRevitOutput.FilledRegions = oAllSelectedFilledRegions;
                            oRevitOutput.Lines = oAllSelectedDetailLines;
                            oRevitOutput.AreaUnits = Strings.끟();
                            oRevitOutput.LengthUnits = Strings.끊();

                            Group oExternalAppMarkerGroup1 = FindExternalAppMarker(eUIApplication.ActiveUIDocument.Document);
                            if (oExternalAppMarkerGroup1 != null)
                            {
                                XYZ position = (oExternalAppMarkerGroup1.Location as LocationPoint).Point;
                                oRevitOutput.ExternalAppMarkerLocation = new NorrelioPoint() { X = position.X, Y = position.Y, };
                            }

                            tabBridge.Send(oRevitOutput);
                            break;
                        }
                        // Copies the given elements from their own views into a plan view the user
                        // chooses. The copies are tracked under the new tab id with fresh uuids,
                        // the source and copy id pairs are reported, and the target view is zoomed
                        // to the copies. A null response is sent on cancel or error.
                        case RevitRequestType.DuplicateFilledRegions:
                        {
                            Activate();

                            // The ids from the request are cast to int before ElementId is built.
                            List<ElementId> oElementIds = duplicateFilledRegionsRequest.IdsToCopy.Select(e => new ElementId((int)e)).ToList();
                            List<ElementId> oDuplicatedElementIds = new List<ElementId>();
                            List<ElementId> oSourceElementIds = new List<ElementId>();

                            // Template views are dropped. The plan views that are open in the UI
                            // are passed separately, in the order of the open UI views.
                            List<View> allPlans = new FilteredElementCollector(eUIApplication.ActiveUIDocument.Document).OfClass(typeof(ViewPlan)).Cast<View>().ToList();
                            allPlans = allPlans.Where(x => !x.IsTemplate).ToList();

                            IList<UIView> allOpenUIViews = eUIApplication.ActiveUIDocument.GetOpenUIViews();
                            List<View> allOpenPlans = new List<View>();

                            foreach (UIView oUIView in allOpenUIViews)
                            {
                                var view = allPlans.FirstOrDefault(currView => currView.Id == oUIView.ViewId);
                                if (view != null)
                                {
                                    allOpenPlans.Add(view);
                                }
                            }

                            ViewChooserForm viewChooserForm = new ViewChooserForm(allOpenPlans, allPlans);

                            viewChooserForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            viewChooserForm.ShowDialog();

                            // Only an explicit false cancels. A null response is then sent and the
                            // payload cleared.
                            if (viewChooserForm.DialogResult != null)
                            {
                                if (viewChooserForm.DialogResult.Value == false)
                                {
                                    tabBridge.Send((RevitDuplicateFilledRegionsResponse)null);
                                    duplicateFilledRegionsRequest = null;
                                    return;
                                }
                            }

                            View oToView = viewChooserForm.GetSelectedView();

                            CopyPasteOptions oCopyPasteOptions = new CopyPasteOptions();

                            try
                            {
                                // Ids are grouped by owner view because the view-to-view
                                // CopyElements overload needs the source view.
                                Dictionary<ElementId, List<ElementId>> idsGroupedByOriginalView = new Dictionary<ElementId, List<ElementId>>();
                                foreach (ElementId oFilledRegionId in oElementIds)
                                {
                                    Element currElement = eUIApplication.ActiveUIDocument.Document.GetElement(oFilledRegionId);
                                    if (!idsGroupedByOriginalView.ContainsKey(currElement.OwnerViewId))
                                    {
                                        idsGroupedByOriginalView[currElement.OwnerViewId] = new List<ElementId>();
                                    }

                                    idsGroupedByOriginalView[currElement.OwnerViewId].Add(oFilledRegionId);
                                }

                                using (Transaction oTransaction1 = new Transaction(eUIApplication.ActiveUIDocument.Document))
                                {
                                    oTransaction1.Start(Strings.뀰());

                                    foreach (KeyValuePair<ElementId, List<ElementId>> kv in idsGroupedByOriginalView)
                                    {
                                        View oFromView = eUIApplication.ActiveUIDocument.Document.GetElement(kv.Key) as View;
                                        foreach (ElementId oFilledRegionId in kv.Value)
                                        {
                                            // Each element is copied on its own, so every returned
                                            // id list belongs to exactly one source. The Repeat
                                            // call keeps the source list aligned index by index
                                            // with the copy list. Example: a source A that yields
                                            // two copies adds A to the source list twice.
                                            List<ElementId> duplicatedFilledRegionIdsInCurrView = ElementTransformUtils.CopyElements(
                                                oFromView,
                                                new List<ElementId>() { oFilledRegionId },
                                                oToView,
                                                Transform.Identity,
                                                oCopyPasteOptions).ToList();
                                            oDuplicatedElementIds.AddRange(duplicatedFilledRegionIdsInCurrView);
                                            oSourceElementIds.AddRange(Enumerable.Repeat(oFilledRegionId, duplicatedFilledRegionIdsInCurrView.Count));
                                        }
                                    }

                                    // SendComponentUpdate is turned off while this commit runs,
                                    // then turned back on.
                                    sendUpdates = false;
                                    oTransaction1.Commit();
                                    sendUpdates = true;
                                }

                                RevitDuplicateFilledRegionsResponse oResponse = new RevitDuplicateFilledRegionsResponse();

                                // The bounding rectangle is gathered from the endpoints of the
                                // copied region boundaries and lines, and then padded before
                                // zooming.
                                double nMinX = double.MaxValue;
                                double nMinY = double.MaxValue;

                                double nMaxX = double.MinValue;
                                double nMaxY = double.MinValue;
                                List<XYZ> oAllPoints = new List<XYZ>();

                                for (int i = 0; i < oDuplicatedElementIds.Count; i++)
                                {
                                    ElementId oDuplicatedElementId = oDuplicatedElementIds[i];
                                    Element oDuplicatedElement = eUIApplication.ActiveUIDocument.Document.GetElement(oDuplicatedElementId);
                                    // One new uuid per copy. It is both the metadata id in the
                                    // reported pair and the component id of the newly tracked
                                    // entry.
                                    string sMetadataIdentifier = CommonUtil.makeUuid();

                                    oResponse.ReplacedIds.Add(new RevitDuplicateIdPair(
                                        oSourceElementIds[i].BrirenorHash(),
                                        oDuplicatedElementIds[i].BrirenorHash(),
                                        sMetadataIdentifier));

                                    // Copies that are neither filled regions nor detail lines are
                                    // still reported as pairs, but they are not tracked and add no
                                    // points to the zoom rectangle.
                                    if (oDuplicatedElement is FilledRegion)
                                    {
                                        FilledRegion oDuplicatedFilledRegion = oDuplicatedElement as FilledRegion;
                                        filledRegions.Add(new RegionElementData(duplicateFilledRegionsRequest.NewNorrelioTabId, sMetadataIdentifier, oDuplicatedFilledRegion));

                                        IList<CurveLoop> oCurrentLoops = oDuplicatedFilledRegion.GetBoundaries();

                                        foreach (CurveLoop oCurrentLoop in oCurrentLoops)
                                        {
                                            foreach (Curve oCurrentCurve in oCurrentLoop)
                                            {
                                                oAllPoints.Add(oCurrentCurve.GetEndPoint(0));
                                                oAllPoints.Add(oCurrentCurve.GetEndPoint(1));
                                            }
                                        }
                                    }
                                    else if (oDuplicatedElement is DetailLine)
                                    {
                                        DetailLine oDetailLine = oDuplicatedElement as DetailLine;
                                        detailLines.Add(new DetailLineElementData(duplicateFilledRegionsRequest.NewNorrelioTabId, sMetadataIdentifier, oDetailLine));

                                        oAllPoints.Add(oDetailLine.GeometryCurve.GetEndPoint(0));
                                        oAllPoints.Add(oDetailLine.GeometryCurve.GetEndPoint(1));
                                    }
                                }

                                foreach (XYZ oInnerCtrl in oAllPoints)
                                {
                                    if (oInnerCtrl.X < nMinX)
                                    {
                                        nMinX = oInnerCtrl.X;
                                    }

                                    if (oInnerCtrl.Y < nMinY)
                                    {
                                        nMinY = oInnerCtrl.Y;
                                    }

                                    if (oInnerCtrl.X > nMaxX)
                                    {
                                        nMaxX = oInnerCtrl.X;
                                    }

                                    if (oInnerCtrl.Y > nMaxY)
                                    {
                                        nMaxY = oInnerCtrl.Y;
                                    }
                                }

                                // The target view is made active first, so that it is among the
                                // open UI views when its UIView is looked up on the next line.
                                eUIApplication.ActiveUIDocument.ActiveView = oToView;

                                UIView oCurrUIView = eUIApplication.ActiveUIDocument.GetOpenUIViews().Where(x => x.ViewId == oToView.Id).FirstOrDefault();

                                // Pads the rectangle by 2 feet on each side. Example: X from 10 to
                                // 20 gives a zoom range of 8 to 22.
                                double dRectOffset = 2;
                                XYZ oLowerLeft = new XYZ(nMinX - dRectOffset, nMinY - dRectOffset, 0);
                                XYZ oUpperRight = new XYZ(nMaxX + dRectOffset, nMaxY + dRectOffset, 0);

                                oCurrUIView.ZoomAndCenterRectangle(oLowerLeft, oUpperRight);

                                tabBridge.Send(oResponse);
                                duplicateFilledRegionsRequest = null;
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(Strings.뀂() + ex.Message + Strings.끫() + ex.StackTrace);
                                tabBridge.Send((RevitDuplicateFilledRegionsResponse)null);
                                duplicateFilledRegionsRequest = null;
                            }
                            break;
                        }
                        // Sends the current tracked components on request. The sendUpdates flag
                        // still applies.
                        case RevitRequestType.ComponentsChosen:
                            SendComponentUpdate();
                            break;
                        case RevitRequestType.GenerateTopographyRequest:
                            GenerateTopography();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format(Strings.꿺(), ex.GetType(), ex.Message), Strings.뀇());
                }
            }
            finally
            {
                // Lets the next RaiseRequest caller go ahead.
                requestDone.Set();
            }
        }

        /// <summary>
        /// Builds a toposolid from the request's grid of elevations. The grid is centred on the
        /// origin, lifted so its lowest sample is at Z 0, shifted and rotated, and finally moved to
        /// the marker point. TopographyGenerated is sent in every case through the finally block.
        /// </summary>
        private void GenerateTopography()
        {
            try
            {
                // A marker group is required, because its point fixes where the surface is placed.
                Group oExternalAppMarker = FindExternalAppMarker(uiApplication.ActiveUIDocument.Document);
                if (oExternalAppMarker == null)
                {
                    Activate();
                    MessageBox.Show(Strings.꿴());
                    return;
                }

                // Grid values are read as meters when the request's unit string equals the
                // compared constant. Any other value means feet. Revit lengths are always in feet.
                LengthUnit norrelioUnit = generateTopographyRequest.LengthUnit == Strings.끬()
                    ? LengthUnit.Meter
                    : LengthUnit.Foot;

                LengthUnit revitUnit = LengthUnit.Foot;

                // The null-conditional yields null when the marker has no point location, and that
                // case is reported.
                XYZ oCentroid = (oExternalAppMarker.Location as LocationPoint)?.Point;
                if (oCentroid == null)
                {
                    Activate();
                    MessageBox.Show(Strings.뀨());
                    return;
                }

                // Grid spacing is converted once to feet. All sample positions are multiples of
                // it.
                double dHorizontalGridSpacing = UnitsNet.Length.From(generateTopographyRequest.DistanceResolution, norrelioUnit).As(revitUnit);

                List<XYZ> oVertices = new List<XYZ>();
                // Half extents centre the sample grid on the origin before rotation. Width comes
                // from the column count along Y and length from the row count along X; X is offset
                // by the half length and Y by the half width.
                double dHalfWidth = dHorizontalGridSpacing * generateTopographyRequest.Elevations[0].Length / 2;
                // Rows run along X and the samples within a row run along Y. Every row is assumed
                // to be as long as row 0.
                double dHalfLength = dHorizontalGridSpacing * generateTopographyRequest.Elevations.Length / 2;

                double dCurrX = 0;
                double dCurrY = 0;

                // The middle sample is taken at row Length/2 and column [0].Length/2. Example: a 5
                // by 4 grid uses the sample at [2][2].
                double dTopographyElevation = generateTopographyRequest.Elevations[generateTopographyRequest.Elevations.Length / 2][generateTopographyRequest.Elevations[0].Length / 2];
                // Starts at double.MaxValue, so the first sample always replaces it.
                double dMinElevation = double.MaxValue;

                for (int i = 0; i < generateTopographyRequest.Elevations.Length; i++)
                {
                    for (int j = 0; j < generateTopographyRequest.Elevations[0].Length; j++)
                    {
                        if (generateTopographyRequest.Elevations[i][j] < dMinElevation)
                        {
                            dMinElevation = generateTopographyRequest.Elevations[i][j];
                        }
                    }
                }

                dMinElevation = UnitsNet.Length.From(dMinElevation, norrelioUnit).As(revitUnit);
                // Both values end up in feet, and the middle sample becomes its height above the
                // lowest sample. Example: lowest 40 ft and middle 46 ft give 6 ft.
                dTopographyElevation = UnitsNet.Length.From(dTopographyElevation, norrelioUnit).As(revitUnit) - dMinElevation;

                // X grows by one spacing per row and Y by one spacing per column, each shifted by
                // its half extent. Example: spacing 10 ft with 3 rows of 2 samples gives
                // dHalfLength 15 and dHalfWidth 10, so X takes -15, -5 and 5, and Y takes -10 and
                // 0.
                for (int i = 0; i < generateTopographyRequest.Elevations.Length; i++)
                {
                    dCurrY = 0;
                    for (int j = 0; j < generateTopographyRequest.Elevations[0].Length; j++)
                    {
                        double dCurrZ = UnitsNet.Length.From(generateTopographyRequest.Elevations[i][j], norrelioUnit).As(revitUnit);
                        // Every Z is measured from the lowest sample, so the lowest point of the
                        // grid is at Z 0 before the moves.
                        dCurrZ = dCurrZ - dMinElevation;

                        oVertices.Add(new XYZ(dCurrX - dHalfLength, dCurrY - dHalfWidth, dCurrZ));
                        dCurrY += dHorizontalGridSpacing;
                    }

                    dCurrX += dHorizontalGridSpacing;
                }

                IList<Element> oTopographyTypes = new FilteredElementCollector(uiApplication.ActiveUIDocument.Document)
                    .OfCategory(BuiltInCategory.OST_Toposolid)
                    .WhereElementIsElementType()
                    .ToElements();
                // Uses the first toposolid type found. If the document has none, the indexer
                // throws and the catch below reports it.
                ElementId oType = oTopographyTypes[0].Id;

                IEnumerable<Level> oAllLevels = new FilteredElementCollector(uiApplication.ActiveUIDocument.Document)
                    .OfCategory(BuiltInCategory.OST_Levels)
                    .WhereElementIsNotElementType()
                    .ToElements()
                    .Cast<Level>();

                Level oSelectedLevel = null;
                // A level at elevation exactly 0 is preferred. Otherwise the first level found is
                // used, and with no levels at all the user gets a message.
                foreach (Level oLevel in oAllLevels)
                {
                    if (oLevel.Elevation == 0)
                    {
                        oSelectedLevel = oLevel;
                        break;
                    }
                }

                if (oSelectedLevel == null)
                {
                    oSelectedLevel = oAllLevels.FirstOrDefault();
                }

                if (oSelectedLevel == null)
                {
                    Activate();
                    MessageBox.Show(Strings.뀗());
                    return;
                }

                using (Transaction oTransaction1 = new Transaction(uiApplication.ActiveUIDocument.Document))
                {
                    oTransaction1.Start(Strings.뀡());
                    Toposolid oTopography = Toposolid.Create(uiApplication.ActiveUIDocument.Document, oVertices, oType, oSelectedLevel.Id);

                    // After this move the middle sample sits at Z 0. The later move by the full
                    // marker point brings it to marker height. Example: middle sample 12 ft above
                    // the minimum and marker Z 3: moved down by 12, then up by 3, so the middle
                    // sample ends at Z 3.
                    ElementTransformUtils.MoveElement(uiApplication.ActiveUIDocument.Document, oTopography.Id, new XYZ(0, 0, -dTopographyElevation));

                    Line oAxis = Line.CreateBound(XYZ.Zero, new XYZ(0, 0, 1));
                    // The angle arrives in degrees, is converted to radians, and is applied with a
                    // negative sign.
                    double dCounterClockwiseRadians = generateTopographyRequest.RotationAngle * Math.PI / 180;
                    // Rotating about the vertical axis through the origin before the final move
                    // turns the surface about the grid's own centre rather than about the marker
                    // point.
                    ElementTransformUtils.RotateElement(uiApplication.ActiveUIDocument.Document, oTopography.Id, oAxis, -dCounterClockwiseRadians);

                    ElementTransformUtils.MoveElement(uiApplication.ActiveUIDocument.Document, oTopography.Id, oCentroid);

                    oTransaction1.Commit();
                }

                Activate();
            }
            catch (Exception e)
            {
                Activate();
                MessageBox.Show(string.Format(Strings.끄(), e.GetType(), e.Message, e.StackTrace), Strings.뀇());
            }
            finally
            {
                // Sent after the success path, the early returns and errors alike, so the tab
                // never waits forever.
                tabBridge.TopographyGenerated();
            }
        }

        /// <summary>
        /// Builds the level name from a prefix, the building name, a separator and the level's
        /// numeration. If that name is taken, a numbered suffix from 2 up is tried until a free
        /// name is found. Example: if both the plain name and suffix 2 exist, suffix 3 is used. It
        /// must run inside an open transaction, which the levels case provides.
        /// </summary>
        public void CreateLevel(string sBaseName, BuildingPartLevel nLevel)
        {
            string sDefaultLevelName = Strings.뀞() + sBaseName + Strings.끠() + nLevel.GetNumeration();
            string sLevelName = sDefaultLevelName;

            Level oLevel = GetLevelFromName(sDefaultLevelName);
            int iSuffixNumber = 2;
            while (oLevel != null)
            {
                sLevelName = string.Format(Strings.뀋(), sDefaultLevelName, iSuffixNumber);
                oLevel = GetLevelFromName(sLevelName);
                iSuffixNumber++;
            }

            // Creates the level at the elevation computed by CreateBPLevelRecursively, in feet.
            Level newLevel = Level.Create(uiApplication.ActiveUIDocument.Document, nLevel.GetElevation());
            newLevel.Name = sLevelName;
        }

        /// <summary>
        /// Scans all levels for an exact, case-sensitive name match and returns the first, or null
        /// when there is none.
        /// </summary>
        private Level GetLevelFromName(string sName)
        {
            FilteredElementCollector oFilteredElementCollector = new FilteredElementCollector(uiApplication.ActiveUIDocument.Document);
            List<Level> aAllLevels = oFilteredElementCollector.OfClass(typeof(Level)).Cast<Level>().ToList();
            foreach (Level level in aAllLevels)
            {
                if (level.Name == sName)
                {
                    return level;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the building's base elevation to the selected level's elevation plus the building's
        /// own offset converted to feet. Each top-level part is then walked with starting
        /// numeration 0. The gathered levels are deduplicated and created.
        /// </summary>
        public void GenerateBuildingLevels(NorrelioNestedBuilding oBuilding, Level oSelectedLevel, string sUserPreferredLengthUnits)
        {
            LengthUnit norrelioUnit = sUserPreferredLengthUnits == Strings.끬()
                ? LengthUnit.Meter
                : LengthUnit.Foot;

            LengthUnit revitUnit = LengthUnit.Foot;

            double nBuildingElevation = oSelectedLevel.Elevation +
                                        UnitsNet.Length.From(oBuilding.OffsetHeight, norrelioUnit).As(revitUnit);

            List<BuildingPartLevel> oBuildingPartLevels = new List<BuildingPartLevel>();
            foreach (NorrelioNestedBuildingPart oChild in oBuilding.Children)
            {
                List<BuildingPartLevel> oBPLevels = CreateBPLevelRecursively(oChild, nBuildingElevation, 0, oChild.IsUnderground, sUserPreferredLengthUnits);
                oBuildingPartLevels.AddRange(oBPLevels);
            }

            // Distinct uses the equality that BuildingPartLevel defines, so which duplicates
            // collapse across parts depends on that type.
            oBuildingPartLevels = oBuildingPartLevels.Distinct().ToList();

            foreach (BuildingPartLevel oLevel in oBuildingPartLevels)
            {
                CreateLevel(oBuilding.Name, oLevel);
            }
        }

        /// <summary>
        /// Returns one level for each floor of this part, then recurses into the part's children.
        /// Above-ground levels are recorded at the floor's base before the elevation rises.
        /// Underground levels are recorded after the elevation drops. The children start where this
        /// part ended.
        /// </summary>
        public List<BuildingPartLevel> CreateBPLevelRecursively(NorrelioNestedBuildingPart oChild, double nBeginningElevation, int iDefaultNummeration, bool bIsUnderground, string sUserPreferredLengthUnits)
        {
            double nBuildingElevation = nBeginningElevation;
            LengthUnit norrelioUnit = sUserPreferredLengthUnits == Strings.끬()
                ? LengthUnit.Meter
                : LengthUnit.Foot;

            LengthUnit revitUnit = LengthUnit.Foot;

            List<BuildingPartLevel> oBPLevel = new List<BuildingPartLevel>();

            for (int i = 0; i < oChild.NumberOfFloors; i++)
            {
                ExportedFloorConfiguration floor = oChild.GetFloorAtLevel(i + 1);

                // Underground floors have a negative height, so the running elevation moves down.
                // Example: 3 m floors give -9.84 ft for each step down.
                double nDoubleHeight = oChild.IsUnderground ? -floor.FloorHeight : floor.FloorHeight;
                nDoubleHeight = UnitsNet.Length
                    .From(nDoubleHeight, norrelioUnit).As(revitUnit);

                // Above-ground example: 3 floors of 3 m from 0 ft with default numeration 0 give
                // levels 1, 2 and 3 at 0, 9.84 and 19.69 ft, and the children start at 29.53 ft.
                // Underground example: 2 floors give -1 at -9.84 ft and -2 at -19.69 ft.
                int iCurrentLevelNumeration;
                if (oChild.IsUnderground)
                {
                    iCurrentLevelNumeration = -i - 1;

                    nBuildingElevation += nDoubleHeight;
                }
                else
                {
                    iCurrentLevelNumeration = i + 1;
                }

                iCurrentLevelNumeration += iDefaultNummeration;
                // Skips a floor whose elevation, compared as an exact double, is already in this
                // part's own list. Duplicates across different parts are removed later by
                // Distinct.
                if (!oBPLevel.Where(e => e.GetElevation() == nBuildingElevation).Any())
                {
                    if (oChild.IsUnderground)
                    {
                        // Underground numbering skips 0: a computed 0 becomes -1.
                        if (iCurrentLevelNumeration == 0)
                        {
                            iCurrentLevelNumeration = -1;
                        }
                    }

                    // Needs at least NumberOfFloors entries in FloorNames.
                    string sUpperPartName = oChild.FloorNames[i];
                    oBPLevel.Add(new BuildingPartLevel(sUpperPartName, nBuildingElevation, iCurrentLevelNumeration));
                }

                if (oChild.IsUnderground == false)
                {
                    nBuildingElevation += nDoubleHeight;
                }
            }

            // Children continue the numbering. Above ground, they start after this part's floors.
            // Underground, they count further down from the default numeration, with a default of
            // 1 treated as 0. Example: an underground part with 2 floors and default 0 gives its
            // children a start of -2.
            foreach (NorrelioNestedBuildingPart oOverlappingChild in oChild.Children)
            {
                int iStartingLevelNumeration;
                if (oChild.IsUnderground)
                {
                    int iDefaultLevelNum = (iDefaultNummeration == 1) ? 0 : iDefaultNummeration;
                    iStartingLevelNumeration = iDefaultLevelNum - oChild.NumberOfFloors;
                }
                else
                {
                    iStartingLevelNumeration = iDefaultNummeration + oChild.NumberOfFloors;
                }

                List<BuildingPartLevel> childrenLevels = CreateBPLevelRecursively(oOverlappingChild, nBuildingElevation, iStartingLevelNumeration, bIsUnderground, sUserPreferredLengthUnits);
                oBPLevel.AddRange(childrenLevels);
            }

            return oBPLevel;
        }

        /// <summary>
        /// A closing document ends the session and also runs tabBridge.Cleanup.
        /// </summary>
        private void DocumentClosing(object eIgnored, DocumentClosingEventArgs eIgnored2)
        {
            Exit(true);
        }

        /// <summary>
        /// Clears the running flag first, so a new session can start later. It then optionally
        /// cleans up, stops license validation, removes both document handlers, closes the bridge
        /// and disposes the external event. With tabBridge set to null, LicenseValidated no longer
        /// raises requests.
        /// </summary>
        private void Exit(bool triggerCleanup)
        {
            isRunning = false;
            if (triggerCleanup)
            {
                tabBridge.Cleanup();
            }
            LicenseManager.StopValidationThreadSafe();

            uiApplication.Application.DocumentChanged -= documentChangedHandler;
            uiDocument.Document.DocumentClosing -= DocumentClosing;

            tabBridge.Close();

            externalEvent.Dispose();
            externalEvent = null;
            tabBridge = null;
        }

        private bool IsViewPlan(View eView)
        {
            // Any ViewPlan counts, including ceiling and area plans. A null view gives false.
            return eView != null && eView is ViewPlan;
        }

        /// <summary>
        /// Makes the first non-template 3D view the active view and shows the element there. If the
        /// document has no such view, a message is shown instead.
        /// </summary>
        private void ShowIn3DView(ElementId oElementId)
        {
            View3D oView3D;
            using (FilteredElementCollector oCollector = new FilteredElementCollector(uiApplication.ActiveUIDocument.Document))
            {
                oView3D = oCollector.OfClass(typeof(View3D)).Cast<View3D>().Where(x => !x.IsTemplate).FirstOrDefault();
            }

            if (oView3D == null)
            {
                MessageBox.Show(Strings.꿾());
            }
            else
            {
                try
                {
                    uiApplication.ActiveUIDocument.ActiveView = oView3D;
                    if (oElementId != null)
                    {
                        uiApplication.ActiveUIDocument.ShowElements(oElementId);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Strings.끈() + ex.Message + Strings.끫() + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Finds the marker group type by name, then returns the first group of that type in
        /// collector order. Returns null when the type or any instance of it is missing.
        /// </summary>
        private Group FindExternalAppMarker(Document oDocument)
        {
            IEnumerable<GroupType> oGroupTypes = new FilteredElementCollector(oDocument).OfClass(typeof(GroupType)).Cast<GroupType>();
            GroupType oMarkerGroupType = oGroupTypes.Where(x => x.Name == ArchitectureIdGroupName).FirstOrDefault();
            if (oMarkerGroupType == null)
            {
                return null;
            }

            IEnumerable<Group> oGroups = new FilteredElementCollector(oDocument).OfClass(typeof(Group)).Cast<Group>();
            return oGroups.Where(x => x.GroupType.Id == oMarkerGroupType.Id).FirstOrDefault();
        }

        /// <summary>
        /// Brings the Revit main window to the front.
        /// </summary>
        public void Activate()
        {
            Process oCurrentProcess = Process.GetCurrentProcess();
            IntPtr oMainHandle = oCurrentProcess.MainWindowHandle;

            // Topmost, then focus, then non-topmost: the window ends up in front and receives
            // input without staying above other windows.
            SetWindowPos(oMainHandle, HwndTopmost, 0, 0, 0, 0, SwpNoSize | SwpNoMove);
            SetForegroundWindow(oMainHandle);
            SetWindowPos(oMainHandle, HwndNoTopmost, 0, 0, 0, 0, SwpNoSize | SwpNoMove);
        }

        /// <summary>
        /// Turns a detail line into its transfer form: the given component id, the element id in
        /// BrirenorHash form, and both endpoints rounded through ToNorrelioPoint. A null line gives
        /// null.
        /// </summary>
        public NorrelioLine PickedToNorrelioLine(string sNorrelioId, DetailLine oDetailLine)
        {
            if (oDetailLine == null)
            {
                return null;
            }

            return new NorrelioLine()
            {
                NorrelioId = sNorrelioId,
                ElementId = oDetailLine.Id.BrirenorHash(),
                StartPoint = ToNorrelioPoint(oDetailLine.GeometryCurve.GetEndPoint(0)),
                EndPoint = ToNorrelioPoint(oDetailLine.GeometryCurve.GetEndPoint(1)),
            };
        }

        /// <summary>
        /// A filled region wins when both arguments are given, and null is returned when neither
        /// is. Filled regions give one polygon per boundary loop. Property lines are split into
        /// polygons wherever a curve ends back at the start of its loop.
        /// </summary>
        public NorrelioFilledRegion PickedToNorrelioFilledRegion(string sNorrelioId, FilledRegion oFilledRegion, PropertyLine oPropertyLine)
        {
            if (oFilledRegion == null && oPropertyLine == null)
            {
                return null;
            }

            NorrelioFilledRegion oNorrelioFilledRegion = new NorrelioFilledRegion();
            oNorrelioFilledRegion.NorrelioId = sNorrelioId;
            if (oFilledRegion != null)
            {
                oNorrelioFilledRegion.ElementId = oFilledRegion.Id.BrirenorHash();
                // The computed area is read in Revit's internal units (square feet) and sent
                // without conversion.
                oNorrelioFilledRegion.Area = oFilledRegion.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                IList<CurveLoop> oBoundaries = oFilledRegion.GetBoundaries();
                foreach (CurveLoop oLoop in oBoundaries)
                {
                    NorrelioPolygon oPolygon = new NorrelioPolygon();
                    List<Curve> oCurves = oLoop.ToList();
                    // The loop's curves are reordered by CommonUtil.RevitCurveArrangeModel before
                    // tessellation, so the points follow the order that this method produces.
                    oCurves = CommonUtil.RevitCurveArrangeModel(oCurves);
                    foreach (Curve oCurve in oCurves)
                    {
                        // Tessellation returns both ends of each curve plus intermediate points
                        // for arcs and splines, so curved edges become several polygon points.
                        IList<XYZ> oTessellated = oCurve.Tessellate();
                        foreach (XYZ oPoint in oTessellated)
                        {
                            NorrelioPoint oNorrelioPoint = ToNorrelioPoint(oPoint);
                            // Consecutive curves share endpoints, and tessellation returns both
                            // ends, so duplicates are skipped. Rounding to 5 decimals in
                            // ToNorrelioPoint lets nearly equal endpoints collapse. Contains uses
                            // NorrelioPoint's own equality.
                            if (!oPolygon.Points.Contains(oNorrelioPoint))
                            {
                                oPolygon.Points.Add(oNorrelioPoint);
                            }
                        }
                    }

                    oNorrelioFilledRegion.Polygons.Add(oPolygon);
                }
            }
            else
            {
                GeometryElement oGeometry = oPropertyLine.get_Geometry(new Options());
                // Assumes every object in the property line's geometry is a Curve. Cast throws
                // otherwise.
                List<Curve> oCurves = oGeometry.Cast<Curve>().ToList();
                oCurves = CommonUtil.RevitCurveArrangeModel(oCurves);
                oNorrelioFilledRegion.ElementId = oPropertyLine.Id.BrirenorHash();
                // The area comes from the property line's PROPERTY_AREA parameter, in internal
                // units.
                oNorrelioFilledRegion.Area = oPropertyLine.get_Parameter(BuiltInParameter.PROPERTY_AREA).AsDouble();
                XYZ oLoopStart = null;
                NorrelioPolygon oPolygon = new NorrelioPolygon();
                foreach (Curve oCurve in oCurves)
                {
                    if (oLoopStart == null)
                    {
                        oLoopStart = oCurve.GetEndPoint(0);
                    }

                    IList<XYZ> oTessellated = oCurve.Tessellate();
                    foreach (XYZ oPoint in oTessellated)
                    {
                        NorrelioPoint oNorrelioPoint = ToNorrelioPoint(oPoint);
                        if (!oPolygon.Points.Contains(oNorrelioPoint))
                        {
                            oPolygon.Points.Add(oNorrelioPoint);
                        }
                    }

                    // A polygon is closed when a curve ends within tolerance of the first point of
                    // the current loop. Curves after the last closure that never return to their
                    // start are not added.
                    if (oLoopStart.IsAlmostEqualTo(oCurve.GetEndPoint(1)))
                    {
                        oNorrelioFilledRegion.Polygons.Add(oPolygon);
                        oPolygon = new NorrelioPolygon();
                        oLoopStart = null;
                    }
                }
            }

            return oNorrelioFilledRegion;
        }

        /// <summary>
        /// Drops Z and rounds X and Y to 5 decimals. Example: 1.234567 becomes 1.23457. Rounding
        /// lets nearly equal points compare equal in the deduplication above.
        /// </summary>
        public NorrelioPoint ToNorrelioPoint(XYZ oPoint)
        {
            NorrelioPoint oNorrelioPoint = new NorrelioPoint();
            oNorrelioPoint.X = Math.Round(oPoint.X, 5);
            oNorrelioPoint.Y = Math.Round(oPoint.Y, 5);
            return oNorrelioPoint;
        }

        /// <summary>
        /// A prefix match: an existing family whose name merely starts with the candidate also
        /// counts as a clash.
        /// </summary>
        private bool FamilyNameExists(string sFamilyName)
        {
            Document oDocument = uiApplication.ActiveUIDocument.Document;
            FilteredElementCollector oCollector = new FilteredElementCollector(oDocument);
            IEnumerable<Family> oFamilies = oCollector.OfClass(typeof(Family)).ToElements().Cast<Family>().Where(x => x.Name.StartsWith(sFamilyName));
            return oFamilies.Any();
        }

        public string GetName()
        {
            return Strings.끕();
        }

        /// <summary>
        /// Runs for every document change. For deletions, it finds the component ids of tracked
        /// entries whose element hash was deleted, prunes the lists and sends those ids. It then
        /// always sends a full update, subject to sendUpdates.
        /// </summary>
        private void DocumentChanged(object sender, DocumentChangedEventArgs eEventArgs)
        {
            if (uiApplication.ActiveUIDocument == null)
            {
                return;
            }

            if (eEventArgs.GetDeletedElementIds().Count > 0)
            {
                List<long> oDeletedElementIds = eEventArgs.GetDeletedElementIds().Select(id => id.BrirenorHash()).ToList();

                List<string> oListOfDeletedNorrelioComponentIds = filledRegions
                    .Where(f => oDeletedElementIds.Contains(f.ElementHash))
                    .Select(f => f.Name)
                    .ToList();

                oListOfDeletedNorrelioComponentIds.AddRange(propertyLines
                    .Where(x => oDeletedElementIds.Contains(x.ElementHash))
                    .Select(x => x.Name)
                    .ToList());

                oListOfDeletedNorrelioComponentIds.AddRange(detailLines
                    .Where(x => oDeletedElementIds.Contains(x.ElementHash))
                    .Select(x => x.Name)
                    .ToList());

                // An entry is removed when its element is no longer valid, or when its component
                // id was in the deleted set, even if it belongs to another tab.
                filledRegions = filledRegions
                    .Where(x => x.Element.IsValidObject && !oListOfDeletedNorrelioComponentIds.Contains(x.Name))
                    .ToList();

                detailLines = detailLines
                    .Where(x => x.Element.IsValidObject && !oListOfDeletedNorrelioComponentIds.Contains(x.Name))
                    .ToList();

                propertyLines = propertyLines
                    .Where(x => x.Element.IsValidObject && !oListOfDeletedNorrelioComponentIds.Contains(x.Name))
                    .ToList();

                // Sent whenever something was deleted, even when the list of component ids is
                // empty.
                tabBridge.Send(oListOfDeletedNorrelioComponentIds);
            }

            SendComponentUpdate();
        }

        /// <summary>
        /// Rebuilds every tracked entry from the live elements and sends them with area and length
        /// units and, when a marker exists, its XY position. sendUpdates gates the whole send.
        /// </summary>
        private void SendComponentUpdate()
        {
            if (sendUpdates == false)
            {
                return;
            }

            List<NorrelioFilledRegion> oAllSelectedFilledRegions = filledRegions.Select(x => PickedToNorrelioFilledRegion(x.Name, x.Element, null)).ToList();
            oAllSelectedFilledRegions.AddRange(propertyLines.Select(x => PickedToNorrelioFilledRegion(x.Name, null, x.Element)).ToList());

            List<NorrelioLine> oAllSelectedDetailLines = detailLines.Select(x => PickedToNorrelioLine(x.Name, x.Element)).ToList();

            NorrelioFilledRegionUpdateRequest oRevitOutput = new NorrelioFilledRegionUpdateRequest();
            oRevitOutput.FilledRegions = oAllSelectedFilledRegions;
            oRevitOutput.Lines = oAllSelectedDetailLines;
            oRevitOutput.AreaUnits = Strings.끟();
            oRevitOutput.LengthUnits = Strings.끊();

            Group oExternalAppMarker = FindExternalAppMarker(uiApplication.ActiveUIDocument.Document);
            if (oExternalAppMarker != null)
            {
                XYZ position = (oExternalAppMarker.Location as LocationPoint).Point;
                oRevitOutput.ExternalAppMarkerLocation = new NorrelioPoint() { X = position.X, Y = position.Y, };
            }

            tabBridge.Send(oRevitOutput);
        }

        /// <summary>
        /// Breadth-first walk over every part of a building, collecting the points of all polygons.
        /// Top-level Children is used as it is, while nested Children is checked for null.
        /// </summary>
        private List<NorrelioPoint> CollectBuildingPoints(NorrelioNestedBuilding oBuilding)
        {
            Queue<NorrelioNestedBuildingPart> oQueue = new Queue<NorrelioNestedBuildingPart>();
            List<NorrelioPoint> oPoints = new List<NorrelioPoint>();
            foreach (NorrelioNestedBuildingPart oChild in oBuilding.Children)
            {
                oQueue.Enqueue(oChild);
            }

            while (oQueue.Count > 0)
            {
                NorrelioNestedBuildingPart oPart = oQueue.Dequeue();
                foreach (NorrelioPolygon oPolygon in oPart.Polygons)
                {
                    oPoints.AddRange(oPolygon.Points);
                }

                if (oPart.Children != null)
                {
                    foreach (NorrelioNestedBuildingPart oChild in oPart.Children)
                    {
                        oQueue.Enqueue(oChild);
                    }
                }
            }

            return oPoints;
        }

        /// <summary>
        /// Opens a new family from the template that matches the product version, builds the forms
        /// of every part in feet, saves the family to the working folder and closes it. On success
        /// it returns the saved path and an offset equal to minus the minimum XY of all points.
        /// </summary>
        private void CreateMassFamily(NorrelioNestedBuilding oBuilding, string sUserPreferredLengthUnits, string sFamilyName, ref string sMessage, out string sRFAPath, out XYZ oOffset)
        {
            sRFAPath = null;
            string sWorkingFolder = CommonUtil.ChildFolder();
            string sRevitVersion = UIFrameworkServices.InfoCenterService.ProductNameVersion;
            // Keeps the last four characters of the product name and version string. These form
            // part of the template file path.
            sRevitVersion = sRevitVersion.Substring(sRevitVersion.Length - 4);
            string sFamilyPath = Path.Combine(sWorkingFolder, sFamilyName + Strings.끉());
            string sAssemblyLocation = Assembly.GetAssembly(typeof(뀇)).Location;
            string sAssemblyFolder = Path.GetDirectoryName(sAssemblyLocation);
            string sTemplatePath = sAssemblyFolder + Strings.뀣() + sRevitVersion + Strings.끢();

            // With no template, the path and offset come back null. The caller treats an empty
            // path as "skip this building".
            if (!File.Exists(sTemplatePath))
            {
                MessageBox.Show(Strings.뀷() + sTemplatePath);
                sRFAPath = null;
                oOffset = null;
                return;
            }

            Document oFamilyDocument = uiApplication.Application.NewFamilyDocument(sTemplatePath);
            if (oFamilyDocument == null)
            {
                sMessage = Strings.뀍();
            }

            List<XYZ> oPoints = ToXyzList(CollectBuildingPoints(oBuilding));
            List<XYZ> oConvertedPoints = new List<XYZ>();
            LengthUnit revitUnit = LengthUnit.Foot;
            LengthUnit norrelioUnit = sUserPreferredLengthUnits == Strings.끬()
                ? LengthUnit.Meter
                : LengthUnit.Foot;

            foreach (XYZ oPoint in oPoints)
            {
                oConvertedPoints.Add(new XYZ(
                    UnitsNet.Length.From(oPoint.X, norrelioUnit).As(revitUnit),
                    UnitsNet.Length.From(oPoint.Y, norrelioUnit).As(revitUnit),
                    0));
            }

            // The building's offset height becomes the base elevation of its forms inside the
            // family.
            double dOffsetHeight = UnitsNet.Length.From(oBuilding.OffsetHeight, norrelioUnit).As(revitUnit);
            double dMinX = double.MaxValue;
            double dMinY = double.MaxValue;
            foreach (XYZ oPoint in oConvertedPoints)
            {
                if (oPoint.X < dMinX)
                {
                    dMinX = oPoint.X;
                }

                if (oPoint.Y < dMinY)
                {
                    dMinY = oPoint.Y;
                }
            }

            // Moves the minimum corner to the origin. Example: a minimum of (5, -3) gives an
            // offset of (-5, 3, 0).
            oOffset = new XYZ(-dMinX, -dMinY, 0);

            // The family document is closed also when building or saving it throws.
            try
            {
                using (Transaction oTransaction = new Transaction(oFamilyDocument))
                {
                    oTransaction.Start(Strings.끅());
                    foreach (NorrelioNestedBuildingPart oPart in oBuilding.Children)
                    {
                        CreateBuildingPartForms(oFamilyDocument, norrelioUnit, oOffset, oPart, dOffsetHeight);
                    }

                    oTransaction.Commit();
                }

                SaveAsOptions oSaveAsOptions = new SaveAsOptions();
                oSaveAsOptions.OverwriteExistingFile = true;
                oFamilyDocument.SaveAs(sFamilyPath, oSaveAsOptions);
            }
            finally
            {
                // The family document is closed without saving again, because SaveAs has already
                // written the file.
                oFamilyDocument.Close(false);
            }
            sRFAPath = sFamilyPath;
        }

        /// <summary>
        /// Builds a tilted rectangle that starts on a base line and rises by Length at the
        /// request's angle, then extrudes it by a thickness normal to its plane. The rectangle is
        /// shifted so its minimum XY is at the origin and saved as a family. It is then loaded,
        /// placed at the origin and moved back to the minimum corner at the base elevation.
        /// </summary>
        private ElementId CreateAngularPlane(NorrelioAngularPlane oAngularPlane, Level oLevel, string sUserPreferredLengthUnits, string sFamilyName, out string sMessage)
        {
            sMessage = null;
            string sRevitVersion = UIFrameworkServices.InfoCenterService.ProductNameVersion;
            sRevitVersion = sRevitVersion.Substring(sRevitVersion.Length - 4);
            string sAssemblyLocation = Assembly.GetAssembly(typeof(뀇)).Location;
            string sAssemblyFolder = Path.GetDirectoryName(sAssemblyLocation);
            string sTemplatePath = sAssemblyFolder + Strings.뀣() + sRevitVersion + Strings.끢();

            if (!File.Exists(sTemplatePath))
            {
                MessageBox.Show(Strings.뀷() + sTemplatePath);
                return null;
            }

            string sWorkingFolder = CommonUtil.ChildFolder();
            string sFamilyPath = Path.Combine(sWorkingFolder, sFamilyName + Strings.끉());
            Document oFamilyDocument = uiApplication.Application.NewFamilyDocument(sTemplatePath);
            if (oFamilyDocument == null)
            {
                sMessage = Strings.뀍();
            }

            LengthUnit revitUnit = LengthUnit.Foot;
            LengthUnit norrelioUnit = sUserPreferredLengthUnits == Strings.끬()
                ? LengthUnit.Meter
                : LengthUnit.Foot;

            NorrelioLine oLine = oAngularPlane.Line;
            // The base elevation is the level elevation plus the plane's offset height converted
            // to feet.
            double dElevation = oLevel.Elevation + UnitsNet.Length.From(oAngularPlane.OffsetHeight, norrelioUnit).As(revitUnit);
            double dLength = UnitsNet.Length.From(oAngularPlane.Length, norrelioUnit).As(revitUnit);
            XYZ oStart = new XYZ(
                UnitsNet.Length.From(oLine.StartPoint.X, norrelioUnit).As(revitUnit),
                UnitsNet.Length.From(oLine.StartPoint.Y, norrelioUnit).As(revitUnit),
                0);
            XYZ oEnd = new XYZ(
                UnitsNet.Length.From(oLine.EndPoint.X, norrelioUnit).As(revitUnit),
                UnitsNet.Length.From(oLine.EndPoint.Y, norrelioUnit).As(revitUnit),
                0);
            XYZ oDirection = oEnd - oStart;
            // BasisZ × direction is the horizontal perpendicular that points to the left of the
            // line. Example: a direction of (1, 0, 0) gives (0, 1, 0).
            XYZ oPerpendicular = XYZ.BasisZ.CrossProduct(oDirection).Normalize();
            Line oBaseLine = Line.CreateBound(XYZ.Zero, oPerpendicular * dLength);

            double dAngle;
            // Reversed planes use the angle as given. Others use its supplement. Example: an angle
            // of 60 without reversal gives 120 degrees.
            if (oAngularPlane.IsReversedInRendering)
            {
                dAngle = oAngularPlane.Angle;
            }
            else
            {
                dAngle = 180 - oAngularPlane.Angle;
            }

            double dRadians = dAngle * Math.PI / 180;
            // Rotates the perpendicular about the line direction through the origin. The
            // normalised endpoint is the tilt. Example: with direction X, a 90 degree rotation
            // turns Y into Z, giving a vertical plane.
            Transform oRotation = Transform.CreateRotation(oDirection, dRadians);
            Curve oRotatedLine = oBaseLine.CreateTransformed(oRotation);
            XYZ oTilt = oRotatedLine.GetEndPoint(1).Normalize();
            // The top edge is the base line moved along the tilt by the converted length.
            XYZ oStartTop = oStart + oTilt * dLength;
            XYZ oEndTop = oEnd + oTilt * dLength;
            // Thickness is converted to feet like the other lengths, then floored at 0.5, so a
            // zero or negative thickness still gives a valid extrusion.
            double dThickness = Math.Max(0.5, UnitsNet.Length.From(oAngularPlane.Thickness, norrelioUnit).As(revitUnit));
            // The thickness vector is normal to the tilted plane and flipped so its Z is not
            // negative. For a vertical plane its Z is 0 and it stays as computed.
            XYZ oThicknessVector = oDirection.Normalize().CrossProduct(oTilt).Normalize() * dThickness;
            if (oThicknessVector.Z < 0)
            {
                oThicknessVector = oThicknessVector.Negate();
            }

            // The order start, end, end top, start top walks the rectangle's perimeter, so
            // consecutive corners form its edges.
            List<XYZ> oCorners = new List<XYZ>() { oStart, oEnd, oEndTop, oStartTop };
            double dMinX = double.MaxValue;
            double dMinY = double.MaxValue;
            foreach (XYZ oCorner in oCorners)
            {
                if (oCorner.X < dMinX)
                {
                    dMinX = oCorner.X;
                }

                if (oCorner.Y < dMinY)
                {
                    dMinY = oCorner.Y;
                }
            }

            XYZ oMinCorner = new XYZ(dMinX, dMinY, 0);
            for (int i = 0; i < oCorners.Count; i++)
            {
                // Shifts the corners by the minimum corner. Placement later moves the instance by
                // the same amount, which puts the rectangle back in place.
                oCorners[i] = oCorners[i] - oMinCorner;
            }

            // The family document is closed also when building or saving it throws.
            try
            {
                using (Transaction oTransaction = new Transaction(oFamilyDocument))
                {
                    oTransaction.Start(Strings.뀭());
                    // The first three corners are not collinear whenever the line and the length
                    // are non-zero, so they define the rectangle's plane.
                    Plane oPlane = Plane.CreateByThreePoints(oCorners[0], oCorners[1], oCorners[2]);
                    SketchPlane oSketchPlane = SketchPlane.Create(oFamilyDocument, oPlane);
                    ReferenceArray oReferences = new ReferenceArray();
                    for (int i = 0; i < oCorners.Count; i++)
                    {
                        XYZ oFrom = oCorners[i];
                        // The modulo closes the loop: the last corner connects back to the first.
                        XYZ oTo = oCorners[(i + 1) % oCorners.Count];
                        Line oEdge = Line.CreateBound(oFrom, oTo);
                        ModelCurve oModelCurve = oFamilyDocument.FamilyCreate.NewModelCurve(oEdge, oSketchPlane);
                        oReferences.Append(oModelCurve.GeometryCurve.Reference);
                    }

                    oFamilyDocument.FamilyCreate.NewExtrusionForm(true, oReferences, oThicknessVector);
                    oTransaction.Commit();
                }

                SaveAsOptions oSaveAsOptions = new SaveAsOptions();
                oSaveAsOptions.OverwriteExistingFile = true;
                oFamilyDocument.SaveAs(sFamilyPath, oSaveAsOptions);
            }
            finally
            {
                oFamilyDocument.Close(false);
            }

            Document oDocument = uiApplication.ActiveUIDocument.Document;
            ElementId oInstanceId;
            using (Transaction oTransaction = new Transaction(oDocument, Strings.끂()))
            {
                oTransaction.Start();
                // If LoadFamily gives no family, the method returns null from inside the using
                // block, so the transaction is disposed without commit and rolled back.
                oDocument.LoadFamily(sFamilyPath, out Family oFamily);
                if (oFamily == null)
                {
                    sMessage = Strings.뀺();
                    return null;
                }

                // Places the first symbol of the loaded family, activating it first if it is
                // inactive.
                FamilySymbol oSymbol = oDocument.GetElement(oFamily.GetFamilySymbolIds().First()) as FamilySymbol;
                StructuralType eStructuralType = StructuralType.UnknownFraming;
                if (!oSymbol.IsActive)
                {
                    oSymbol.Activate();
                }

                FamilyInstance oInstance = oDocument.Create.NewFamilyInstance(XYZ.Zero, oSymbol, eStructuralType);
                oInstanceId = oInstance.Id;
                // Example: a minimum corner of (4, 7) with a level at 10 ft and an offset of 2 ft
                // moves the instance to (4, 7, 12).
                ElementTransformUtils.MoveElement(oDocument, oInstance.Id, new XYZ(oMinCorner.X, oMinCorner.Y, dElevation));
                oTransaction.Commit();
            }

            return oInstanceId;
        }

        /// <summary>
        /// Moves every point in place so the combined minimum X and Y of all regions lands on the
        /// target. Example: a minimum of (3, 5) and a target of (0, 0) subtract 3 from every X and
        /// 5 from every Y.
        /// </summary>
        private void TranslateFilledRegions(List<NorrelioFilledRegion> oFilledRegions, XYZ oTarget)
        {
            double dMinX = double.MaxValue;
            double dMinY = double.MaxValue;
            foreach (NorrelioFilledRegion oFilledRegion in oFilledRegions)
            {
                foreach (NorrelioPolygon oPolygon in oFilledRegion.Polygons)
                {
                    foreach (NorrelioPoint oPoint in oPolygon.Points)
                    {
                        if (oPoint.X < dMinX)
                        {
                            dMinX = oPoint.X;
                        }

                        if (oPoint.Y < dMinY)
                        {
                            dMinY = oPoint.Y;
                        }
                    }
                }
            }

            foreach (NorrelioFilledRegion oFilledRegion in oFilledRegions)
            {
                foreach (NorrelioPolygon oPolygon in oFilledRegion.Polygons)
                {
                    foreach (NorrelioPoint oPoint in oPolygon.Points)
                    {
                        oPoint.X = oPoint.X - dMinX + oTarget.X;
                        oPoint.Y = oPoint.Y - dMinY + oTarget.Y;
                    }
                }
            }
        }

        /// <summary>
        /// Loads a family file and places its first symbol at the location in a single transaction.
        /// Returns the instance id, or null with a message set when loading gives no family.
        /// </summary>
        private ElementId LoadAndPlaceFamily(XYZ oLocation, string sFamilyPath, ref string sMessage)
        {
            Document oDocument = uiApplication.ActiveUIDocument.Document;
            ElementId oInstanceId;
            using (Transaction oTransaction = new Transaction(oDocument, Strings.뀃()))
            {
                oTransaction.Start();
                oDocument.LoadFamily(sFamilyPath, out Family oFamily);
                if (oFamily == null)
                {
                    sMessage = Strings.뀺();
                    return null;
                }

                FamilySymbol oSymbol = oDocument.GetElement(oFamily.GetFamilySymbolIds().First()) as FamilySymbol;
                StructuralType eStructuralType = StructuralType.UnknownFraming;
                if (!oSymbol.IsActive)
                {
                    oSymbol.Activate();
                }

                FamilyInstance oInstance = oDocument.Create.NewFamilyInstance(oLocation, oSymbol, eStructuralType);
                oInstanceId = oInstance.Id;
                oTransaction.Commit();
            }

            return oInstanceId;
        }

        /// <summary>
        /// Sorts each polygon of a part into outer or hole by nesting parity. It extrudes them by
        /// the part's signed height, subtracts deeper holes from each outer solid and turns the
        /// result into free-form elements. Then it deletes the temporary forms and repeats for the
        /// children, stacked on top.
        /// </summary>
        private void CreateBuildingPartForms(Document oFamilyDocument, LengthUnit norrelioUnit, XYZ oOffset, NorrelioNestedBuildingPart oPart, double dBaseElevation)
        {
            double dHeight = UnitsNet.Length.From(oPart.GetHeight(), norrelioUnit).As(LengthUnit.Foot);
            // Underground parts extrude downward.
            if (oPart.IsUnderground)
            {
                dHeight = -dHeight;
            }

            List<NestingPolygon> oOuterPolygons = new List<NestingPolygon>();
            List<NestingPolygon> oHolePolygons = new List<NestingPolygon>();
            foreach (NorrelioPolygon oPolygon in oPart.Polygons)
            {
                // Counts how many other polygons contain this polygon's first point. Even counts
                // mean outer and odd counts mean hole. Example: a polygon inside one other is a
                // hole, and one inside two others is an island inside a hole.
                int iContainingCount = 0;
                foreach (NorrelioPolygon oOther in oPart.Polygons)
                {
                    if (oOther != oPolygon && IsPointInPolygon(oPolygon.Points[0], oOther))
                    {
                        iContainingCount++;
                    }
                }

                if (iContainingCount % 2 == 0)
                {
                    oOuterPolygons.Add(new NestingPolygon(oPolygon, iContainingCount));
                }
                else
                {
                    oHolePolygons.Add(new NestingPolygon(oPolygon, iContainingCount));
                }
            }

            List<Form> oForms = new List<Form>();
            List<Solid> oHoleSolids = new List<Solid>();
            for (int i = 0; i < oHolePolygons.Count; i++)
            {
                NorrelioPolygon oPolygon = oHolePolygons[i].GetPolygon();
                List<XYZ> oPoints = ToXyzList(oPolygon.Points);
                List<XYZ> oConvertedPoints = new List<XYZ>();
                foreach (XYZ oPoint in oPoints)
                {
                    oConvertedPoints.Add(new XYZ(
                        UnitsNet.Length.From(oPoint.X, norrelioUnit).As(LengthUnit.Foot),
                        UnitsNet.Length.From(oPoint.Y, norrelioUnit).As(LengthUnit.Foot),
                        0));
                }

                // The offset from CreateMassFamily is in feet, so it is added after the unit
                // conversion.
                for (int j = 0; j < oConvertedPoints.Count; j++)
                {
                    oConvertedPoints[j] = oConvertedPoints[j].Add(oOffset);
                }

                ReferenceArray oReferences = new ReferenceArray();
                for (int j = 0; j < oConvertedPoints.Count; j++)
                {
                    ModelCurve oModelCurve = CreateModelCurve(oFamilyDocument, oConvertedPoints[j], oConvertedPoints[(j + 1) % oConvertedPoints.Count]);
                    oReferences.Append(oModelCurve.GeometryCurve.Reference);
                }

                Form oForm = oFamilyDocument.FamilyCreate.NewExtrusionForm(true, oReferences, new XYZ(0, 0, dHeight));
                oForms.Add(oForm);
                GeometryElement oGeometry = oForm.get_Geometry(new Options() { ComputeReferences = true });
                // The first geometry object of the form is taken as its solid.
                oHoleSolids.Add((Solid)oGeometry.First());
            }

            // Outer polygons are processed from the outermost nesting level inward.
            List<NestingPolygon> oOrderedOuterPolygons = oOuterPolygons.OrderBy(x => x.GetDepth()).ToList();
            for (int i = 0; i < oOrderedOuterPolygons.Count; i++)
            {
                NestingPolygon oOuter = oOrderedOuterPolygons[i];
                NorrelioPolygon oPolygon = oOuter.GetPolygon();
                List<XYZ> oPoints = ToXyzList(oPolygon.Points);
                List<XYZ> oConvertedPoints = new List<XYZ>();
                foreach (XYZ oPoint in oPoints)
                {
                    oConvertedPoints.Add(new XYZ(
                        UnitsNet.Length.From(oPoint.X, norrelioUnit).As(LengthUnit.Foot),
                        UnitsNet.Length.From(oPoint.Y, norrelioUnit).As(LengthUnit.Foot),
                        0));
                }

                for (int j = 0; j < oConvertedPoints.Count; j++)
                {
                    oConvertedPoints[j] = oConvertedPoints[j].Add(oOffset);
                }

                ReferenceArray oReferences = new ReferenceArray();
                for (int j = 0; j < oConvertedPoints.Count; j++)
                {
                    ModelCurve oModelCurve = CreateModelCurve(oFamilyDocument, oConvertedPoints[j], oConvertedPoints[(j + 1) % oConvertedPoints.Count]);
                    oReferences.Append(oModelCurve.GeometryCurve.Reference);
                }

                Form oForm = oFamilyDocument.FamilyCreate.NewExtrusionForm(true, oReferences, new XYZ(0, 0, dHeight));
                oForms.Add(oForm);
                GeometryElement oGeometry = oForm.get_Geometry(new Options() { ComputeReferences = true });
                Solid oSolid = (Solid)oGeometry.First();
                // Hole solids and hole polygons share their index, because both lists were filled
                // in the same order. Only holes nested deeper than this outer one are subtracted.
                // Example: an outer at depth 2 subtracts a hole at depth 3 but not one at depth 1.
                for (int j = 0; j < oHoleSolids.Count; j++)
                {
                    NestingPolygon oHole = oHolePolygons[j];
                    if (oHole.GetDepth() > oOuter.GetDepth())
                    {
                        Solid oHoleSolid = oHoleSolids[j];
                        oSolid = BooleanOperationsUtils.ExecuteBooleanOperation(oSolid, oHoleSolid, BooleanOperationsType.Difference);
                    }
                }

                FreeFormElement oFreeForm = FreeFormElement.Create(oFamilyDocument, oSolid);
                // The free form starts at the family's base, so a non-zero base elevation moves it
                // up or down.
                if (dBaseElevation != 0)
                {
                    ElementTransformUtils.MoveElement(oFamilyDocument, oFreeForm.Id, new XYZ(0, 0, dBaseElevation));
                }
            }

            // Both the hole forms and the outer forms were only needed for their solids. Deleting
            // them leaves only the free-form elements.
            for (int i = 0; i < oForms.Count; i++)
            {
                oFamilyDocument.Delete(oForms[i].Id);
            }

            foreach (NorrelioNestedBuildingPart oChild in oPart.Children)
            {
                // Children start where this part ends. Example: a base of 0 with a height of 30 ft
                // starts the children at 30 ft. An underground part, with its negative height,
                // starts its children below it.
                CreateBuildingPartForms(oFamilyDocument, norrelioUnit, oOffset, oChild, dBaseElevation + dHeight);
            }
        }

        /// <summary>
        /// Ray-casting test toward +X: each polygon edge the ray crosses flips the result. Points
        /// exactly on an edge may fall either way.
        /// </summary>
        private bool IsPointInPolygon(NorrelioPoint oPoint, NorrelioPolygon oPolygon)
        {
            bool bInside = false;
            List<NorrelioPoint> oPoints = oPolygon.Points;
            for (int i = 0, j = oPoints.Count - 1; i < oPoints.Count; j = i++)
            {
                double dXi = oPoints[i].X;
                double dYi = oPoints[i].Y;
                double dXj = oPoints[j].X;
                double dYj = oPoints[j].Y;
                // When the first test is true, yi and yj lie on opposite sides of the point's Y,
                // so they differ and the division is never by zero.
                bool bIntersects = dYi > oPoint.Y != dYj > oPoint.Y && oPoint.X < (dXj - dXi) * (oPoint.Y - dYi) / (dYj - dYi) + dXi;
                if (bIntersects)
                {
                    bInside = !bInside;
                }
            }

            return bInside;
        }

        private List<XYZ> ToXyzList(List<NorrelioPoint> oPoints)
        {
            List<XYZ> oResult = new List<XYZ>();
            foreach (NorrelioPoint oPoint in oPoints)
            {
                oResult.Add(new XYZ(oPoint.X, oPoint.Y, 0));
            }

            return oResult;
        }

        /// <summary>
        /// Lets the user pick one filled region through a filter built from the tab id and the
        /// current tracked list. Returns null on Escape, or when a region with more than
        /// MaxVertexCount points is declined.
        /// </summary>
        public FilledRegion PickFilledRegion(string sNorrelioTabId)
        {
            FilledRegionSelectionFilter oFilter = new FilledRegionSelectionFilter(uiApplication.ActiveUIDocument.Document, sNorrelioTabId, filledRegions);
            Reference oReference;
            Selection oSelection = uiApplication.ActiveUIDocument.Selection;
            try
            {
                oReference = oSelection.PickObject(ObjectType.Element, oFilter, Strings.뀓());
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return null;
            }

            FilledRegion oFilledRegion = (FilledRegion)uiApplication.ActiveUIDocument.Document.GetElement(oReference);
            // Converted only to count its vertices. The component id is not needed here.
            NorrelioFilledRegion oNorrelioFilledRegion = PickedToNorrelioFilledRegion(null, oFilledRegion, null);
            int iVertexCount = oNorrelioFilledRegion.TotalVertices();
            if (iVertexCount > MaxVertexCount)
            {
                MessageBoxResult eResult = ConfirmManyVertices();
                if (eResult == MessageBoxResult.No)
                {
                    return null;
                }
            }

            return oFilledRegion;
        }

        /// <summary>
        /// Yes keeps the large region, and No makes the picker return null.
        /// </summary>
        public MessageBoxResult ConfirmManyVertices()
        {
            return MessageBox.Show(Strings.뀑() + Environment.NewLine + Strings.뀶() + Environment.NewLine + Strings.뀛(), Strings.뀈(), MessageBoxButton.YesNo);
        }

        /// <summary>
        /// Same as PickFilledRegion, but the filter also receives the tracked property lines, and
        /// the element returned can be either type.
        /// </summary>
        public Element Pick_FilledRegion_or_PropertyLine(string sNorrelioTabId)
        {
            PanelBoundarySelectionFilter oFilter = new PanelBoundarySelectionFilter(uiApplication.ActiveUIDocument.Document, sNorrelioTabId, filledRegions, propertyLines);
            Reference oReference;
            Selection oSelection = uiApplication.ActiveUIDocument.Selection;
            try
            {
                oReference = oSelection.PickObject(ObjectType.Element, oFilter, Strings.뀫());
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return null;
            }

            Element oElement = uiApplication.ActiveUIDocument.Document.GetElement(oReference);
            NorrelioFilledRegion oNorrelioFilledRegion = PickedToNorrelioFilledRegion(null, oElement as FilledRegion, oElement as PropertyLine);
            int iVertexCount = oNorrelioFilledRegion.TotalVertices();
            if (iVertexCount > MaxVertexCount)
            {
                MessageBoxResult eResult = ConfirmManyVertices();
                if (eResult == MessageBoxResult.No)
                {
                    return null;
                }
            }

            return oElement;
        }

        /// <summary>
        /// Detail lines have no vertex limit, so no confirmation is asked.
        /// </summary>
        public DetailLine PickDetailLine(string sNorrelioTabId)
        {
            DetailLineSelectionFilter oFilter = new DetailLineSelectionFilter(uiApplication.ActiveUIDocument.Document, sNorrelioTabId, detailLines);
            Reference oReference;
            Selection oSelection = uiApplication.ActiveUIDocument.Selection;
            try
            {
                oReference = oSelection.PickObject(ObjectType.Element, oFilter, Strings.끤());
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return null;
            }

            DetailLine oDetailLine = (DetailLine)uiApplication.ActiveUIDocument.Document.GetElement(oReference);
            return oDetailLine;
        }

        /// <summary>
        /// The sketch plane must contain the line. Its normal, start × end, is perpendicular to
        /// both position vectors, so a plane through the end point also contains the start.
        /// Example: (1, 0, 0) and (0, 1, 0) give a normal of (0, 0, 1). Points that are collinear
        /// with the origin give a zero vector, and BasisZ is used instead.
        /// </summary>
        public ModelCurve CreateModelCurve(Document oDocument, XYZ oStart, XYZ oEnd)
        {
            Line oLine = Line.CreateBound(oStart, oEnd);
            XYZ oNormal = oStart.CrossProduct(oEnd);
            if (oNormal.IsZeroLength())
            {
                oNormal = XYZ.BasisZ;
            }

            Plane oPlane = Plane.CreateByNormalAndOrigin(oNormal, oEnd);
            SketchPlane oSketchPlane = SketchPlane.Create(oDocument, oPlane);
            ModelCurve oModelCurve = oDocument.FamilyCreate.NewModelCurve(oLine, oSketchPlane);
            return oModelCurve;
        }

        /// <summary>
        /// Returns false for a missing file. Otherwise it expands the path to a full path and
        /// starts a process with it as a formatted argument.
        /// </summary>
        public bool OpenFile(string sPath)
        {
            if (!File.Exists(sPath))
            {
                return false;
            }

            sPath = Path.GetFullPath(sPath);
            Process.Start(Strings.뀎(), string.Format(Strings.뀟(), sPath));
            return true;
        }

        private List<Level> GetLevels(Document oDocument)
        {
            FilteredElementCollector oCollector = new FilteredElementCollector(oDocument);
            IList<Element> oElements = oCollector.OfClass(typeof(Level)).ToElements();
            // Null elements are dropped before the cast to Level.
            return oElements.Where(x => x != null).Cast<Level>().ToList();
        }

        /// <summary>
        /// Runs FocusGroupInExplorer on a new thread, so the caller is not blocked by its sleep and
        /// key sending.
        /// </summary>
        public void StartFocusGroupInExplorer()
        {
            Thread oThread = new Thread(FocusGroupInExplorer);
            oThread.Start();
        }

        /// <summary>
        /// Valid and KeepAliveSuccessfully count as a valid license, and any other result marks it
        /// invalid. A request is raised only when the flag actually changes and tabBridge still
        /// exists.
        /// </summary>
        private void LicenseValidated(LicenseValidationResult eLicenseValidationResult)
        {
            bool bOldLicenseKeyInvalid = licenseKeyInvalid;
            if (eLicenseValidationResult != LicenseValidationResult.Valid
                && eLicenseValidationResult != LicenseValidationResult.KeepAliveSuccessfully)
            {
                licenseKeyInvalid = true;
            }
            else
            {
                licenseKeyInvalid = false;
            }

            if (bOldLicenseKeyInvalid != licenseKeyInvalid)
            {
                if (tabBridge != null)
                {
                    RaiseRequest(RevitRequestType.TestLicenseRequest);
                }
            }
        }

        /// <summary>
        /// Every Execute* method follows the same pattern: store the payload, then call
        /// RaiseRequest, which blocks until any earlier request has finished.
        /// </summary>
        private void ExecuteAddComponent(NorrelioAddComponentRequest request)
        {
            addComponentRequest = request;
            RaiseRequest(RevitRequestType.AddComponent);
        }

        private void ExecuteUpdateExternalAppConfiguration()
        {
            RaiseRequest(RevitRequestType.UpdateExternalAppConfiguration);
        }

        private void ExecuteImportDuplicateFilledRegions()
        {
            RaiseRequest(RevitRequestType.ImportDuplicateFilledRegions);
        }

        private void ExecuteComponentsChosen()
        {
            RaiseRequest(RevitRequestType.ComponentsChosen);
        }

        private void ExecuteImport2DMap(NorrelioImport2DMapRequest request)
        {
            import2DMapRequest = request;
            RaiseRequest(RevitRequestType.Import2DMap);
        }

        private void ExecuteDuplicateFilledRegions(RevitDuplicateFilledRegionsRequest request)
        {
            duplicateFilledRegionsRequest = request;
            RaiseRequest(RevitRequestType.DuplicateFilledRegions);
        }

        private void ExecuteGenerateExcel(GenerateExcelRequest request)
        {
            generateExcelRequest = request;
            RaiseRequest(RevitRequestType.GenerateExcel);
        }

        private void ExecuteGenerateMassing(GenerateMassingRequest request)
        {
            generateMassingRequest = request;
            RaiseRequest(RevitRequestType.GenerateMassingRequest);
        }

        private void ExecuteGenerateLevels(GenerateLevelsRequest request)
        {
            generateLevelsRequest = request;
            RaiseRequest(RevitRequestType.GenerateLevelsRequest);
        }

        private void ExecuteDeleteComponent(NorrelioComponentDeleteRequest request)
        {
            componentDeleteRequest = request;
            RaiseRequest(RevitRequestType.DeleteComponent);
        }

        private void ExecuteHighlightComponents(List<int> ids)
        {
            highlightIds = ids;
            RaiseRequest(RevitRequestType.HighlightComponents);
        }

        /// <summary>
        /// ExitGracefully ends the session without tabBridge.Cleanup.
        /// </summary>
        private void ExecuteExitGracefully()
        {
            RaiseRequest(RevitRequestType.ExitGracefully);
        }

        private void ExecuteTopography(GenerateTopographyRequest request)
        {
            generateTopographyRequest = request;
            RaiseRequest(RevitRequestType.GenerateTopographyRequest);
        }

        /// <summary>
        /// Assumes we're in a group
        /// </summary>
        private void FocusGroupInExplorer()
        {
            // The short sleep gives the window switch from Activate time to finish before the
            // keystrokes go to the foreground window.
            Activate();

            Thread.Sleep(50);

            // SendWait returns once the keys have been processed, and Flush handles any messages
            // still queued.
            System.Windows.Forms.SendKeys.SendWait(Strings.뀀());
            System.Windows.Forms.SendKeys.Flush();
        }
    }
}
