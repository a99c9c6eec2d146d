/*
 * Runs the info-viewer window for one bill run. It opens the window for a run key, loads the run
 * through an IBillRun component held in CompList, and renders four tabs: status, bills, exceptions
 * and batch log. The public On* methods respond to buttons, tabs, links and message-box replies
 * (generate, resume, continue after exceptions, halt, reverse, undo). They change the run or its
 * batch schedule, then redraw the affected section. Values that must survive between requests are
 * kept as applet state under the keys declared below and cleared in CleanUpStateSettings.
 * SetDefaultValues registers the components; any method that later finds one missing returns a
 * NULLComponent result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.UI;
using Welririx.Billing;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;
using Welririx.Core.BatchProcessing;
using Welririx.Core.Extensions;
using Welririx.Resources;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Billing
{
    /// <summary>
    /// Applet whose public On* methods act as handlers, several of them passed as EventDelegate
    /// callbacks to message boxes. The private helpers draw the UI through queued Page commands,
    /// DynamicGUI and SwapView, and read or write the run through the IBillRun registered in
    /// CompList. Results are built up with += and checked with IsSuccess before each later step.
    /// </summary>
    public class BillRunInfoviewerApplet : Welririx.UI.Web.InfoViewerApplet
    {
        #region Constants

        /// <summary>
        /// Key under which SetDefaultValues registers the IBillRun in CompList. Every method that
        /// needs the run fetches it with CompList.GetByID(Billrun), so this one value ties them all
        /// to the same component.
        /// </summary>
        private const string Billrun = "BillRun";
        /// <summary>
        /// CompList key for the IBillCollection registered in SetDefaultValues.
        /// </summary>
        private const string Bills = "Bills";
        /// <summary>
        /// The .ascx names below are joined to PagePath with "/" and passed to FillTab or SwapView
        /// by the render methods.
        /// </summary>
        private const string BillRunLogPage = "BillRunInfoviewerBatchLogTab.ascx";
        /// <summary>
        /// Batch log grid that LoadBatchLogs binds through BindGrid.
        /// </summary>
        private const string BatchLogsGrid = "grdBatchLog";
        /// <summary>
        /// Full type name passed to CallChildApplet by OnClickHistoricalActivities to open the run
        /// history detail window.
        /// </summary>
        private const string BillRunHistoryDetailApplet = "Welririx.Billing.BillRunInfoviewerBillRunHistoryDetailApplet";
        private const string BillRunInfoViewerPage = "BillRunInfoviewer.aspx";
        private const string BillRunStatusPage = "BillRunInfoviewerStatusTab.ascx";
        private const string BillRunBillPage = "BillRunInfoviewerBillTab.ascx";
        private const string BillRunExceptionPage = "BillrunInfoviewerExceptionTab.ascx";
        /// <summary>
        /// Control swapped into the UCCResumeReverseUndo slot by DisplayLinksMainSection, which
        /// then looks up the lblResume, lblReverse and lblUndo labels to show or hide them.
        /// </summary>
        private const string ResumeReverseLink = "BillRunInfoviewerResumeReverseLink.ascx";

        //viewstate variables contants
        private const string CurrentTab = "CurrentTab";
        /// <summary>
        /// State key for the accumulated run time in ticks. UpdateTotalRunTime adds each activity's
        /// duration to it and DisplayTotalRunTime formats it; InitView and ResetStateValue reset it
        /// before a fresh render.
        /// </summary>
        private const string TotalRunTime = "TotalRunTime";
        /// <summary>
        /// State key for the flag DisplayTotalBillRun sets once it has moved the DynamicGUI parent
        /// back to the status group. It is reset together with TotalRunTime.
        /// </summary>
        private const string TotalRunTimeFlag = "DisplayTotalRunTime";
        private const string ScheduledTaskInfo = "BillRunScheduledTaskInfo";
        /// <summary>
        /// State key for an ArrayList created in InitialLoad(), emptied by ReloadStatusTab and
        /// handed to the history detail applet by OnClickHistoricalActivities.
        /// </summary>
        private const string BillRunActivityKeys = "BillRunActivityKeys";
        /// <summary>
        /// State key for the ClientID prefix saved in InitialLoad(tabId) and put in front of the
        /// progress slot ID by SwapProgressControl.
        /// </summary>
        private const string DecoratorId = "DecoratorId";
        /// <summary>
        /// State key for the resume flag. It is saved either as NullDefault.BoolDefault or as the
        /// string "True", so readers pass it through Converter.CastToString and
        /// Converter.StringToBoolean instead of casting to bool.
        /// </summary>
        private const string ResumeMode = "ResumeMode";

        //Instance of CurrentTab from Viewstate
        private const string BillsTab = "Bills";
        /// <summary>
        /// Tab values stored under CurrentTab by the render methods.
        /// DisplaySelectedBillRunInformation switches on them to redraw the same tab for another
        /// run. InitialLoad(tabId) disables Continue unless the stored value is ExceptionTab.
        /// </summary>
        private const string StatusTab = "Status";
        private const string ExceptionTab = "Exception";
        private const string LogTab = "Log";

        #region Resource Titles

        /// <summary>
        /// Resource string IDs passed to ServerApplication.Strings.LoadLocalString with format
        /// arguments. TotalRunTimeTitle has the same text as the TotalRunTime state key but is only
        /// used as a string ID.
        /// </summary>
        private const string TimeTaken = "TimeTaken";
        private const string TotalTime = "TotalTime";
        private const string TotalRunTimeTitle = "TotalRunTime";
        private const string NumberOfBills = "NumberOfBills";
        private const string TotalPrincipalCharges = "TotalPrincipalCharges";
        private const string TotalException = "TotalException";
        private const string IsHalted = "IsHalted";
        private const string IsReversed = "IsReversed";
        private const string IsScheduled = "IsScheduled";
        private const string Activity = "Activity";

        #endregion

        #region AppletResultCodes

        /// <summary>
        /// Codes attached to Results created in this class. UndoBillRun returns GeneratedInBatch
        /// with Information severity when it hands the undo to a batch task.
        /// OnConfirmationPopupClose checks for that code and then skips the immediate success
        /// message.
        /// </summary>
        public struct AppletResultCodes
        {

            public const Int64 NULLComponent = 1;
            public const Int64 EXCEPTIONBillRun = 3;
            public const Int64 FAILEDGeneric = 4;
            public const Int64 EXCEPTIONSystem = 5;
            public const Int64 FAILEDload = 6;
            //generated in batch
            public const Int64 GeneratedInBatch = 7;
            public static long NOTFOUNDControl = 0;
            public static long NULLObject = 2;

        }

        #endregion

        /// <summary>
        /// Width and height passed to OpenWindow by InitView.
        /// </summary>
        private const int WindowHeight = 830;
        private const int WindowWidth = 1000;

        // Names of Applet controls
        private const string TabPaneControl = "tpBillRun";
        private const string BillRunKeyControl = "lblBillRunKey";
        private const string BillRunDescriptionControl = "ebDescription";
        private const string StartDateTimeControl = "ebBillRunStartDateTime";
        /// <summary>
        /// Progress slot ID. SwapProgressControl prefixes it with the saved decorator ID before
        /// swapping BillRunInfoviewerProgress.ascx into it.
        /// </summary>
        private const string ProgressSwapControl = "uccBillRunProgress";
        //swap controls
        private const string BillRunProgress = "BillRunInfoviewerProgress.ascx";
        /// <summary>
        /// Labels in the progress view that CalculateRunningValues and ProcessScheduleStatus fill.
        /// Each is first looked up by decorated name with FindControl and written through
        /// SetControlValueContaining when that returns null.
        /// </summary>
        private const string BillsPerMinuteControl = "lblBPM";
        private const string BillsProcessedControl = "lblProcessedBillsNo";
        private const string TotalBillsControl = "lblTotalBill";
        private const string PercentProgressControl = "lblPercentageProgress";
        /// <summary>
        /// Internal navigation buttons toggled through DisableNavigationButton, where passing true
        /// disables the button.
        /// </summary>
        private const string CancelButtonControl = "btnCancel";
        private const string GenerateButtonControl = "btnGenerate";
        /// <summary>
        /// Exception grids read by OnClickContinue. The user grid supplies AccountKey and BillKey
        /// cells; the system grid supplies the gc-prefixed copies added by
        /// SystemExceptions_AfterPage.
        /// </summary>
        private const string UserExceptionGrid = "grdException";
        private const string ContinueButtonControl = "btnContinue";
        private const string editButtonControl = "btnEdit";
        private const string printButtonControl = "btnPrint";
        // Radiobutton control names
        private const string ProcessingMethodControl = "rbProcessingMethod";
        // CheckBoxes control names
        private const string ReCalculateButtonControl = "chkCalculateBill";
        /// <summary>
        /// The four activity checkboxes. SetBillRunActivityFlag copies their values onto the
        /// IBillRun flags and ResetToSavedParameters copies the stored flags back onto them.
        /// </summary>
        private const string PostBillsButtonControl = "chkPostBills";
        private const string OutputBillButtonControl = "chkOutputBill";
        private const string RefreshMailToButtonControl = "chkRefreshBillMail";
        // Label control names
        private const string ResumeLinkControl = "lblResume";
        /// <summary>
        /// Action links that DisplayLinksMainSection shows or hides after evaluating the run.
        /// ResumeBillRun, UndoBillRun and SetBillRunReversed hide them again after acting.
        /// </summary>
        private const string ReverseLinkControl = "lblReverse";
        private const string UndoLinkControl = "lblUndo";
        /// <summary>
        /// Slot that receives the resume/reverse/undo link control in DisplayLinksMainSection.
        /// </summary>
        private const string ResumeReverseUndo = "UCCResumeReverseUndo";
        //grid control names
        private const string SystemExceptionsGrid = "grdSystemExceptions";
        //Group Areas
        private const string StatusSection = "gaStatusSection";
        /// <summary>
        /// GroupArea IDs that the Display*Section methods look up with FindControl. The status area
        /// also hosts the DynamicGUI that draws the activity rows.
        /// </summary>
        private const string DetailSection = "gaDetailSection";
        private const string ExceptionSection = "gaExceptionSection";
        private const string ParameterSection = "gaParameterSection";
        // Edit Box control names
        private const string BillingPeriodFromEditBox = "ebBillingPeriodFrom";
        /// <summary>
        /// Billing period edit boxes cleared by DisableBillingPeriod.
        /// </summary>
        private const string BillingPeriodToEditBox = "ebBillingPeriodTo";


        #endregion

        #region Properties Accessors

        /// <summary>
        /// Full URL of the viewer page, built from PagePath; InitView opens it through OpenWindow.
        /// </summary>
        protected override string PageUrl
        {
            get { return PagePath + "/" + BillRunInfoViewerPage; }
        }

        /// <summary>
        /// True unless the processing-method radio reports "1". A missing control value also counts
        /// as run now. The form is read again on every access, so UpdateBillRun and
        /// PostScheduleBillRun see the radio as it was posted in their own request.
        /// </summary>
        private bool RunNow
        {
            get
            {
                if ((GetControlValueContaining(ProcessingMethodControl) != null))
                {

                    if ((GetControlValueContaining(ProcessingMethodControl)).ToString() == "1")
                    {

                        // The value "1" is the scheduled choice: OnProcessingMethodChange enables
                        // the start date field for it and UpdateBillRun applies that date through
                        // SetBillRunTimeSchedule.
                        return false;
                    }
                    return true;
                }
                else
                {
                    return true;
                }
            }
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Gets or save default values that are program supplied based on the current state of the applet. 
        /// </summary>
        protected override Welririx.Core.Result SetDefaultValues()
        {
            // Components are registered only when the base call succeeds. The IBillRun gets
            // AutoLoad off, so it holds no data until a BillRunKey is set and LoadByKey runs. A
            // null component is simply not registered, and the methods that look it up later
            // report NULLComponent.
            Welririx.Core.Result result = Welririx.Core.Result.Success;

            result += base.SetDefaultValues();
            if (result.IsSuccess)
            {
                IBillRun billRun = NewComponent<IBillRun>(CurrentUser);
                if (billRun != null)
                {
                    billRun.AutoLoad = false;
                    CompList.Add(billRun, Billrun);
                }

                IBillCollection billCollection = this.NewComponent<IBillCollection>(this.CurrentUser);

                if (billCollection != null)
                    this.CompList.Add(billCollection, Bills);

            }

            return result;
        }

        /// <summary>
        /// Cleans up the state variables used during InfoView of object
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            // The base cleanup runs first. Then every state key this applet writes is cleared, so
            // the next run viewed starts without a stale tab, run time, decorator prefix, activity
            // list or resume flag.
            base.CleanUpStateSettings();

            this.ClearStateValue(CurrentTab);
            this.ClearStateValue(TotalRunTime);
            this.ClearStateValue(TotalRunTimeFlag);
            this.ClearStateValue(ScheduledTaskInfo);
            this.ClearStateValue(BillRunActivityKeys);
            this.ClearStateValue(DecoratorId);
            this.ClearStateValue(ResumeMode);

        }

        /// <summary>
        /// Method to view an existing Bill Run.
        /// </summary>
        public override Welririx.Core.Result InitView(object billRunKey)
        {
            // Opens the viewer with the info viewer initialised; see the two-argument overload.
            return InitView(billRunKey, true);
        }

        /// <summary>
        /// Opens the window for one run. If the HasAccess check fails, nothing happens and Success
        /// is returned. InitInfoViewer runs only when enableInfoViewer is true, and a failure there
        /// keeps the window closed. The key is stored on the IBillRun before the window opens so
        /// the page load can load that run. The run-time state is reset whenever the component
        /// exists, even when the key was null.
        /// </summary>
        public Welririx.Core.Result InitView(object billRunKey, bool enableInfoViewer)
        {
            Welririx.Core.Result result = Welririx.Core.Result.Success;

            if (CurrentUser.HasAccess(8468))
            {
                IBillRun dbBillRun = CompList.GetByID(Billrun) as IBillRun;

                if (dbBillRun != null)
                {
                    if (billRunKey != null)
                    {
                        if (enableInfoViewer)
                        {
                            result += InitInfoViewer(billRunKey, Billrun);
                        }

                        if (result.IsSuccess)
                        {
                            // Only the key is set here; DisplayBillRunKeyDescription and
                            // LoadBillRun load the run later during the page load.
                            dbBillRun.BillRunKey = Converter.CastToInt(billRunKey);
                            result += OpenWindow(PageUrl, WindowWidth, WindowHeight);
                        }
                    }
                    else
                    {
                        result += new Result(this,
                             AppletResultCodes.NULLObject,
                             ResultSeverity.Abort,
                            "BillRunKey is null in InitView");
                    }

                    SaveStateValue(TotalRunTime, NullDefault.DoubleDefault);
                    SaveStateValue(TotalRunTimeFlag, false);
                }
                else
                {
                    result += new Result(this,
                   AppletResultCodes.NULLComponent,
                   ResultSeverity.Abort,
                  "BillRun component is null in Initview");
                }
            }
            return result;
        }

        /// <summary>
        /// First page load: base load, then the run header, which itself loads the run. A
        /// NoDataFound result shows RecordNotFound instead of rendering the action links. The
        /// activity key list is stored only when every step succeeded; ReloadStatusTab relies on it
        /// and reports FAILEDGeneric when it is missing.
        /// </summary>
        protected override Welririx.Core.Result InitialLoad()
        {
            Result result = Result.Success;
            result += base.InitialLoad();
            if (result.IsSuccess)
            {
                if (result.IsSuccess)
                {
                    result += DisplayBillRunKeyDescription();

                    if (result.IsNoDataFound)
                    {
                        // BillRun not found exception.
                        result += DisplayMessage("RecordNotFound", NullDefault.StringDefault, CmdShowMessageBox.MessageBoxType.Information);
                    }
                    else if (result.IsSuccess)
                    {
                        result += DisplayLinksMainSection();
                    }
                }

                if (result.IsSuccess)
                {
                    // A fresh empty list is stored on each first load, so activity keys from a run
                    // viewed earlier are not carried over.
                    SaveStateValue(BillRunActivityKeys, new ArrayList());
                }
            }

            return result;
        }

        /// <summary>
        /// Per-tab load. For the tpBillRun pane the historical activities button is hidden.
        /// Continue is disabled unless the saved tab is ExceptionTab, the decorator prefix is
        /// captured from ebBillType, and the run is reloaded. ResumeMode is reset only when that
        /// reload succeeds.
        /// </summary>
        protected override Welririx.Core.Result InitialLoad(string p_TabId)
        {
            Result result = Result.Success;
            Button historicalActivitiesButton;
            if (p_TabId != null && p_TabId.Equals(TabPaneControl))
            {
                // Looked up by a fixed ID and hidden only when found.
                historicalActivitiesButton = FindControl("btnHistoricalActivity") as Button;
                if (historicalActivitiesButton != null)
                {
                    historicalActivitiesButton.Visible = false;
                }

            }

            string tabValue = NullDefault.StringDefault;
            GetStringStateValue(CurrentTab, ref tabValue);
            if (tabValue != ExceptionTab)
            {
                // Continue works on selections in the exception grids, which only the exception
                // tab shows; LoadBillRunExceptions enables it again there.
                result += DisableNavigationButton(ContinueButtonControl, true);
            }
            EditBox typeEditBox = FindControl("ebBillType") as EditBox;
            if (typeEditBox != null)
            {
                // The prefix that ASP.NET places in front of "ebBillType" in its ClientID is saved
                // for later use. SwapProgressControl joins it to the progress control ID to reach
                // the same naming container.
                int i = typeEditBox.ClientID.IndexOf("ebBillType");
                // The check i > 0 also covers an ID that starts with the name (i == 0) or lacks it
                // (i == -1). In those cases no prefix is saved, and SwapProgressControl then uses
                // the bare slot ID.
                if (i > 0)
                {
                    string decoratorId = typeEditBox.ClientID.Substring(0, i);
                    SaveStateValue(DecoratorId, decoratorId);
                }
            }
            IBillRun dbBillRun = CompList.GetByID(Billrun) as IBillRun;

            if (dbBillRun != null)
            {
                result += LoadBillRun();
                if (result.IsSuccess)
                {
                    SaveStateValue(ResumeMode, NullDefault.BoolDefault);
                }
            }
            else
            {
                result += new Result(this,
              2519980L,
           ResultSeverity.Abort,
           "Unable to allocate BillRun object in InitialLoad( TabId ).");
            }

            return result;

        }

        #endregion

        #region Infoviewer Buttons

        /// <summary>
        /// BillRun Info Viewer "Next Button Click" button listener.
        /// </summary>
        public override Welririx.Core.Result InfoNextButtonClicked(object p_objBillRunKey, bool p_bWindowClosed)
        {
            // Runs the base navigation first. The selected run is redisplayed only if that
            // succeeds and the new key is positive; a key of 0 or below leaves the window as it is
            // and returns Success. NoDataFound shows RecordNotFound; any other success rebuilds
            // the action links for the new run.
            Welririx.Core.Result result = Welririx.Core.Result.Success;
            if (p_objBillRunKey != null)
            {
                result += base.InfoNextButtonClicked(p_objBillRunKey, p_bWindowClosed);

                if (result.IsSuccess)
                {
                    Int32 billRunKey = Converter.CastToInt(p_objBillRunKey);

                    if (billRunKey > 0)
                    {

                        result += DisplaySelectedBillRunInformation(billRunKey);

                        if (result.IsNoDataFound)
                        {
                            // BillRun not found exception.
                            result += DisplayMessage("RecordNotFound", NullDefault.StringDefault, CmdShowMessageBox.MessageBoxType.Information);
                        }
                        else if (result.IsSuccess)
                        {
                            result += DisplayLinksMainSection();
                        }
                    }
                }
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLObject, ResultSeverity.Abort,
                   "BillRunKey is null in InfoNextButtonClicked");
            }
            return (result);
        }

        /// <summary>
        /// BillRun Info Viewer "Previous Button Click" button listener.
        /// </summary>
        public override Welririx.Core.Result InfoPreviousButtonClicked(object p_objBillRunKey, bool p_bWindowClosed)
        {
            // Mirror of InfoNextButtonClicked for the previous record, with the same checks in the
            // same order.
            Welririx.Core.Result result = Welririx.Core.Result.Success;
            if (p_objBillRunKey != null)
            {
                result += base.InfoPreviousButtonClicked(p_objBillRunKey, p_bWindowClosed);

                if (result.IsSuccess)
                {
                    Int32 billRunKey = Converter.CastToInt(p_objBillRunKey);

                    if (billRunKey > 0)
                    {
                        result += DisplaySelectedBillRunInformation(billRunKey);

                        if (result.IsNoDataFound)
                        {
                            // BillRun not found exception.
                            result += DisplayMessage("RecordNotFound", NullDefault.StringDefault, CmdShowMessageBox.MessageBoxType.Information);
                        }
                        else if (result.IsSuccess)
                        {
                            result += DisplayLinksMainSection();
                        }
                    }
                }
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLObject, ResultSeverity.Abort,
                   "BillRunKey is null in InfoPreviousButtonClicked");
            }
            return (result);
        }

        #endregion

        #region Tabs [Status, Log, Bill, Exception]

        /// <summary>
        /// Placeholder tab fill handler that does nothing.
        /// </summary>
        public Welririx.Core.Result DummyTabFill(params object[] p_objKeys)
        {
            Welririx.Core.Result result = Welririx.Core.Result.Success;
            return result;
        }

        /// <summary>
        /// Handles on click event for the Bill Run Info Viewer Bill Tab 
        /// </summary>
        public Welririx.Core.Result OnClickBillsTab(params object[] p_objKeys)
        {
            // A null key array returns Success without rendering. Otherwise the first key, when
            // present, names the tab to fill (see RenderBillsTab).
            Welririx.Core.Result result = Welririx.Core.Result.Success;
            if (p_objKeys != null)
            {
                result += RenderBillsTab(p_objKeys);
            }
            return result;

        }

        /// <summary>
        /// Handles clients' confirmation message popup box response 
        /// when clicked "Cancel" button.
        /// </summary>
        public Welririx.Core.Result OnClickCancel()
        {
            // Only opens the Yes/No box. The halt itself happens in OnConfirmationCancel, which
            // the box calls back with the button chosen. The box result replaces the initial
            // Success.
            Welririx.Core.Result result = Welririx.Core.Result.Success;
            String message = Welririx.Core.ServerApplication.Strings.LoadLocalString("CancelProcess", this);
            result = OpenMessageBox(
            message,
            new EventDelegate(OnConfirmationCancel),
            CmdShowMessageBox.MessageBoxButton.YesNo);
            return result;
        }




        /// <summary>
        /// If Yes button is clicked on the confirmation
        /// message popup window then call step methods
        /// to cancel any BillRun activity in progress.
        /// </summary>
        public Welririx.Core.Result OnConfirmationCancel(params object[] keys)
        {
            // keys[0] holds the button chosen in the message box. Anything other than "Yes", or an
            // empty array, leaves the run alone. The Cancel button is disabled only after
            // HaltBillRun succeeds, so after a failed halt it stays available.
            Result result = Result.Success;

            if (keys.Length > 0 && keys[0].ToString().Equals("Yes"))
            {
                result += HaltBillRun();
                if (result.IsSuccess)
                {
                    result += DisableNavigationButton(CancelButtonControl, true);
                }
            }
            return result;
        }

        /// <summary>
        /// Method enables / disables API checkboxes based on user selected
        /// option. In the case of resume if any checkbox has been set to unchecked then
        /// uncheck all checkboxes.
        /// </summary>
        /// <returns>Result</returns>
        public Welririx.Core.Result OnClickRecalculate()
        {
            // Unchecking Recalculate disables the processing-method radio. In resume mode it also
            // disables all four activity checkboxes, shows the Resume link, keeps ResumeMode at
            // "True" and sets the checkboxes back to the flags stored on the run. Checking the box
            // enables the radio again. A missing checkbox value returns NOTFOUNDControl and
            // nothing changes.
            Result result = Result.Success;

            bool isRecalculateChecked = NullDefault.BoolDefault;
            result += GetFormControlValue(ReCalculateButtonControl, ref isRecalculateChecked);

            if (result.IsSuccess)
            {
                if (!(isRecalculateChecked))
                {
                    result += SetStartTaskOptions(false);
                    if (Converter.StringToBoolean(Converter.CastToString(GetStateValue(ResumeMode))))
                    {
                        IList<string> controls = new List<string>() { ReCalculateButtonControl, RefreshMailToButtonControl, PostBillsButtonControl, OutputBillButtonControl };
                        result += EnableBillRunActivityParameters(controls, false);
                        if (result.IsSuccess)
                        {
                            result += SetControlAttribute(GetDecoratedName(ResumeLinkControl), "Visible", true);
                            if (result.IsSuccess)
                            {
                                SaveStateValue(ResumeMode, "True");
                                result += ResetToSavedParameters();
                            }
                        }
                    }
                }
                else
                {
                    result += SetStartTaskOptions(true);
                }
            }
            return result;
        }

        /// <summary>
        /// Handles on click event for the Bill Run Info Viewer Exceptions Tab 
        /// </summary>
        public Welririx.Core.Result OnClickExceptionTab(params object[] p_objKeys)
        {
            // Marks the exception tab current and binds both exception grids; see
            // RenderExceptionTab and LoadBillRunExceptions.
            Welririx.Core.Result result = Welririx.Core.Result.Success;
            result += RenderExceptionTab(p_objKeys);
            return result;
        }

        /// <summary>
        /// BillRun infoviewer's Generate button onclick event is handled by this method to 
        /// perform Generate BillRun process.
        /// </summary>
        public Welririx.Core.Result OnClickGenerate()
        {

            // Generation starts only when IsBillRunProcessRunning succeeds and finds the task not
            // Processing; when it is Processing, that method has already shown PROCESSRunning. The
            // Edit button is disabled before UpdateBillRun, and ProcessComplete enables it again
            // once the run has finished.
            Result result = Result.Success;

            bool isProcessRunning = NullDefault.BoolDefault;

            result += IsBillRunProcessRunning(ref isProcessRunning);

            if (result.IsSuccess && !isProcessRunning)
            {
                DisableNavigationButton(editButtonControl, true);
                result += GenerateBillRun();
            }

            return result;
        }

        /// <summary>
        /// Method  to continue Bill Run
        /// </summary>
        public Welririx.Core.Result OnClickContinue()
        {
            // Both exception grids must be present, or the method aborts with NULLComponent. The
            // selected rows of both grids are merged into one list of account keys: user rows for
            // accounts 5 and 7 plus a system row for account 7 give [5, 7] after Distinct. The run
            // is reloaded before ContinueBillRun and again after it, then the exception grids are
            // bound again.
            Result result = Result.Success;

            var accountKeys = new List<int>();
            var userExceptions = GetControlValue(GetDecoratedName(UserExceptionGrid)) as GridState;
            var systemExceptions = GetControlValue(GetDecoratedName(SystemExceptionsGrid)) as GridState;

            if (userExceptions != null && systemExceptions != null)
            {
                if (ValidateSelectedRowsForContinue(userExceptions, systemExceptions))
                {

                    accountKeys.AddRange(userExceptions.SelectedRows.Cast<GridState.GridRow>().Select(x => Converter.CastToInt(x.Cells["AccountKey"].Value)));
                    accountKeys.AddRange(systemExceptions.SelectedRows.Cast<GridState.GridRow>().Select(x => Converter.CastToInt(x.Cells["gcAccountKey"].Value)));

                    accountKeys = accountKeys.Distinct().ToList();

                    var billRun = CompList.GetByID(Billrun) as IBillRun;

                    result += LoadBillRun();
                    if (result.IsSuccess)
                    {
                        // ContinueBillRun receives the distinct account keys gathered from both
                        // grids.
                        result += billRun.ContinueBillRun(accountKeys);
                    }

                    if (result.IsSuccess)
                    {
                        result += LoadBillRun();
                    }

                    if (result.IsSuccess)
                    {
                        result += LoadBillRunExceptions();
                    }

                }
                else
                {
                    string errorMsgIdForContinue = "SelectAnExceptionForContinue";
                    // LoadLocalString overwrites the ID variable with its localized text, which
                    // the warning box then shows.
                    result += LoadLocalString(ref errorMsgIdForContinue, errorMsgIdForContinue);
                    result += OpenMessageBox(errorMsgIdForContinue, CmdShowMessageBox.MessageBoxType.Warning);
                }
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Abort,
                      "GridState is Null in OnClickContinue");
            }

            return result;
        }

        /// <summary>
        /// Passes when any selected user-exception row has a BillKey cell that converts to 1. Only
        /// if none does are the selected system rows checked the same way on gcBillKey. With
        /// nothing selected in either grid it returns false.
        /// </summary>
        private bool ValidateSelectedRowsForContinue(GridState userExceptions, GridState systemExceptions)
        {

            if ((from GridState.GridRow x in userExceptions.SelectedRows where Converter.CastToInt(x.Cells["BillKey"].Value) == 1 select x).Count() <= 0)
                return (from GridState.GridRow x in systemExceptions.SelectedRows where Converter.CastToInt(x.Cells["gcBillKey"].Value) == 1 select x).Count() > 0;
            return true;
        }

        /// <summary>
        /// Method to handle historical actvities button click.
        /// </summary>
        public Welririx.Core.Result OnClickHistoricalActivities()
        {
            // The activity list is read from state with an as cast, so a missing list reaches the
            // child applet as null. The run's current key goes with it.
            Result result = Result.Success;
            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;

            if (billRun != null)
            {
                var activityKeys = GetStateValue(BillRunActivityKeys) as ArrayList;

                result += CallChildApplet(BillRunHistoryDetailApplet, null, activityKeys, billRun.BillRunKey);
            }
            else
            {
                result += new Result(this,
                AppletResultCodes.NULLComponent,
                ResultSeverity.Abort,
               "BillRun component is null in OnClickHistoricalActivities()");
            }

            return result;
        }

        /// <summary>
        /// Handles the Tab Click event for Status Tab 
        /// </summary>
        public Welririx.Core.Result OnClickStatusTab(params object[] p_objKeys)
        {
            // Cancel and Generate are enabled before rendering. The status render then disables
            // them again where the run's state requires it; for example, HideShowOnError disables
            // Generate.
            Welririx.Core.Result result = Welririx.Core.Result.Success;

            result += DisableNavigationButton(CancelButtonControl, false);
            result += DisableNavigationButton(GenerateButtonControl, false);
            result += RenderStatusTab(p_objKeys);

            return result;
        }

        /// <summary>
        /// refresh button to refresh the progress section.
        /// </summary>
        public Welririx.Core.Result OnClickRefreshBillRun()
        {
            // Reloads the run and either updates the running counters or decides whether the
            // finished run can be shown normally; see RefreshProgressStatistics.
            Result result = Result.Success;

            result += RefreshProgressStatistics();

            return result;
        }


        /// <summary>
        /// Handler for the Resume link; the validation and scheduling are in ResumeBillRun.
        /// </summary>
        public Welririx.Core.Result OnClickResumeLink()
        {
            Result result = Result.Success;

            result += ResumeBillRun();

            return result;

        }

        /// <summary>
        /// Reverse is offered only for a posted run; for any other run the click does nothing. The
        /// confirmation box calls OnConfirmationReverseBillRun with the button chosen.
        /// </summary>
        public Welririx.Core.Result OnClickReverseBillsLink()
        {
            Result result = Result.Success;
            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {
                if (billRun.IsPosted)
                {
                    result += OpenMessageBox(Welririx.Core.ServerApplication.Strings.LoadLocalString("ReverseBillQuestion", this),
                        CmdShowMessageBox.MessageBoxType.Warning, Welririx.Core.ServerApplication.Strings.LoadLocalString("ReverseBillRun", this), null, 550, 200, false,
                        new EventDelegate(OnConfirmationReverseBillRun), CmdShowMessageBox.MessageBoxButton.YesNo);
                }
            }
            return result;
        }

        /// <summary>
        /// Reverse Undo Bill Run.
        /// </summary>
        public Welririx.Core.Result OnConfirmationPopupClose(params object[] keys)
        {
            // Callback for the undo confirmation box. After "Yes", code 2519029 is turned into
            // Success plus the CannotTransfer message. Any other successful result shows
            // UndoBillSuccess and disables Generate, Cancel, Edit and Print. The exception is
            // GeneratedInBatch: there the batch status window was already opened by
            // CreateReverseUndoBillRunTask.
            Welririx.Core.Result result = Result.Success;

            if (keys.Length > 0 && keys[0].ToString().Equals("Yes"))
            {
                result += UndoBillRun();
                if (result.Code == 2519029L)
                {
                    // Replacing result drops the failure, so the caller gets Success along with
                    // the message shown next.
                    result = Result.Success;
                    result += DisplayMessage("CannotTransfer", NullDefault.StringDefault, CmdShowMessageBox.MessageBoxType.Information);
                }
                else if (result.IsSuccess && result.Code != AppletResultCodes.GeneratedInBatch)
                {
                    result += DisplayMessage("UndoBillSuccess", NullDefault.StringDefault, CmdShowMessageBox.MessageBoxType.Information);
                    result += DisableNavigationButton(GenerateButtonControl, true);
                    result += DisableNavigationButton(CancelButtonControl, true);
                    result += DisableNavigationButton(editButtonControl, true);
                    result += DisableNavigationButton(printButtonControl, true);
                }
            }
            return result;
        }

        /// <summary>
        /// Callback for the reverse confirmation box; only "Yes" reverses. Code 2519029 is handled
        /// as in OnConfirmationPopupClose. No success message is shown, because ReverseBillRun
        /// redraws the run view itself.
        /// </summary>
        public Welririx.Core.Result OnConfirmationReverseBillRun(params object[] keys)
        {
            Result result = Result.Success;

            if (keys.Length > 0 && keys[0].ToString().Equals("Yes"))
            {
                result += ReverseBillRun();
                if (result.Code == 2519029L)
                {
                    result = Result.Success;
                    result += DisplayMessage("CannotTransfer", NullDefault.StringDefault, CmdShowMessageBox.MessageBoxType.Information);
                }

            }
            return result;
        }

        /// <summary>
        /// Opens the undo confirmation whenever the run component exists. Whether the Undo link was
        /// visible was decided earlier by DisplayLinksMainSection.
        /// </summary>
        public Welririx.Core.Result OnClickUndoBillsLink()
        {
            Result result = Result.Success;
            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {

                result += OpenMessageBox(Welririx.Core.ServerApplication.Strings.LoadLocalString("UndoBillQuestion", this),
                         CmdShowMessageBox.MessageBoxType.Warning, Welririx.Core.ServerApplication.Strings.LoadLocalString("UndoBillRun", this), null, 450, 200, false,
                         new EventDelegate(OnConfirmationPopupClose), CmdShowMessageBox.MessageBoxButton.YesNo);
            }
            return result;
        }

        public Welririx.Core.Result OnClickSendAction()
        {
            Welririx.Core.Result result = Welririx.Core.Result.Success;
            GridState sysExceptionGrid = GetControlValueContaining(GetDecoratedName(SystemExceptionsGrid)) as GridState;
            if (sysExceptionGrid != null)
            {
                StringBuilder messageString = new StringBuilder();
                if (sysExceptionGrid.SelectedRows.Count > 0)
                {

                    foreach (GridState.GridRow selectedRow in sysExceptionGrid.SelectedRows)
                    {
                        messageString.Append(Converter.CastToString(selectedRow.Cells["gcErrorMessage"].Value));

                        messageString.Append("\\n");

                    }
                }
            }
            else
            {
                result += new Result(this,
                AppletResultCodes.NOTFOUNDControl,
                ResultSeverity.Abort,
               "grdSystemExceptions was not found in OnClickSendAction().");
            }
            return result;
        }

        /// <summary>
        /// Keeps the start date field in step with the processing-method radio: disabled for run
        /// now, enabled for a scheduled start. Success is returned whatever SetControlAttribute
        /// reports.
        /// </summary>
        public Welririx.Core.Result OnProcessingMethodChange()
        {
            if (RunNow)
            {
                SetControlAttribute(GetDecoratedName(StartDateTimeControl), "Enabled", "enabled", "False");
            }
            else
            {
                SetControlAttribute(GetDecoratedName(StartDateTimeControl), "Enabled", "enabled", "True");
            }
            return Result.Success;
        }

        /// <summary>
        /// The Post, Output and Refresh handlers share one rule: the processing-method radio is
        /// enabled exactly when the clicked box is checked. For example, unchecking Post disables
        /// the radio.
        /// </summary>
        public Welririx.Core.Result OnClickPost()
        {
            Result result = Result.Success;

            bool isPostBillsChecked = NullDefault.BoolDefault;
            result += GetFormControlValue(PostBillsButtonControl, ref isPostBillsChecked);

            if (result.IsSuccess)
            {
                result += SetStartTaskOptions(isPostBillsChecked);
            }

            return result;
        }

        /// <summary>
        /// Same rule as OnClickPost, driven by the Output checkbox.
        /// </summary>
        public Welririx.Core.Result OnClickOutput()
        {
            Result result = Result.Success;

            bool isOutputBillsChecked = NullDefault.BoolDefault;
            result += GetFormControlValue(OutputBillButtonControl, ref isOutputBillsChecked);

            if (result.IsSuccess)
            {
                result += SetStartTaskOptions(isOutputBillsChecked);
            }

            return result;
        }

        /// <summary>
        /// Same rule as OnClickPost, driven by the Refresh Mail To checkbox.
        /// </summary>
        public Welririx.Core.Result OnClickRefresh()
        {
            Result result = Result.Success;

            bool isRefreshMailToChecked = NullDefault.BoolDefault;
            result += GetFormControlValue(RefreshMailToButtonControl, ref isRefreshMailToChecked);

            if (result.IsSuccess)
            {
                result += SetStartTaskOptions(isRefreshMailToChecked);
            }

            return result;
        }

        /// <summary>
        /// A null key array renders nothing; otherwise see RenderBatchLogTab.
        /// </summary>
        public Welririx.Core.Result OnClickBatchLogTab(params object[] keys)
        {
            Result result = Result.Success;
            if (keys != null)
            {
                result += RenderBatchLogTab(keys);
            }
            return result;
        }

        #endregion


        #region SWITCHERS

        /// <summary>
        /// Queues a command setting the processing-method radio's "enabled" attribute to isEnabled.
        /// </summary>
        private Welririx.Core.Result SetStartTaskOptions(bool isEnabled)
        {
            Welririx.Core.Result result = Result.Success;

            result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(ProcessingMethodControl), "enabled", isEnabled));

            return result;
        }

        #endregion

        #region GRID METHODS

        /// <summary>
        /// Tries a server-side Grid found by FindControl first. If there is none, it falls back to
        /// the GridState returned by GetControlValContaining and adds the data there. When neither
        /// is found, the result is Abort with NOTFOUNDControl.
        /// </summary>
        private Welririx.Core.Result BindGrid(string gridName, object data)
        {
            Result result = Welririx.Core.Result.Success;
            Grid grid = FindControl(gridName) as Grid;
            if (grid != null)
            {
                result += grid.AddData(data);
            }
            else
            {
                GridState gridState = GetControlValContaining<GridState>(gridName);
                if (gridState != null)
                {
                    result += gridState.AddData(data, false, false, true);
                }
                else
                {
                    result += new Result(this,
                    AppletResultCodes.NOTFOUNDControl,
                    ResultSeverity.Abort,
                   "Grid control not found in BindGrid().");
                }
            }

            return result;
        }


        #endregion

        #region RENDER TABS AND SECTIONS

        /// <summary>
        /// This method creats/initializes a label in a text template.
        /// </summary>
        private Welririx.Core.Result CreateTextTemplateLabel(DynamicGUI dynamicGui, string parentId, string labelId,
                                                        string textTemplateId, int templateWidth,
                                                        string labelText, bool isParentTextTemplate, bool displayBullets,
                                                        int labelWidth, int column, int row, string toolTipText)
        {
            // Builds one cell of the status layout: a "{0}" text template under parentId at
            // (column, row), then a label inside it. Afterwards the DynamicGUI parent stays on the
            // template when isParentTextTemplate is true and goes back to parentId otherwise.
            // Every call in this class passes false. If adding the template fails, no label is
            // added and the parent stays on parentId.
            Welririx.Core.Result result = Result.Success;

            dynamicGui.SetParent(parentId);
            result += dynamicGui.AddTextTemplate(textTemplateId, "{0}", templateWidth, displayBullets, column, row);

            if (result.IsSuccess)
            {
                dynamicGui.SetParent(textTemplateId);
                result += dynamicGui.AddLabel(labelId, labelText, "", true,
                                DynamicGUI.ControlAlignment.Middle, false, labelWidth, toolTipText);
            }

            if (result.IsSuccess)
            {
                if (isParentTextTemplate)
                {
                    dynamicGui.SetParent(textTemplateId);
                }
                else
                {
                    dynamicGui.SetParent(parentId);
                }
            }

            return result;

        }

        /// <summary>
        /// Adds the scheduled line in column 1 of the given row: start date, start time and
        /// initiator name from the run's schedule.
        /// </summary>
        private Welririx.Core.Result CreateScheduleTemplate(IBillRun billRun, DynamicGUI dynamicGui, int row)
        {
            Result result = Result.Success;

            string scheduledInfoTrackMessage = ServerApplication.Strings.LoadLocalString(IsScheduled, this, new[] { billRun.Schedule.TimeSchedule.StartingDate.ToShortDateString(), billRun.Schedule.TimeSchedule.StartingDate.ToShortTimeString(), billRun.InitiatedBy.Name });

            result += CreateTextTemplateLabel(dynamicGui,
                                     StatusSection, "lblSchedule",
                                     "ttSchedule", 325, scheduledInfoTrackMessage, false, true, 300, 1, row, "");
            return result;

        }

        /// <summary>
        /// Queues an "enabled" attribute command for each decorated control name. The bool becomes
        /// the attribute value itself, so callers pass false to disable the controls and true to
        /// enable them.
        /// </summary>
        private Welririx.Core.Result EnableBillRunActivityParameters(IEnumerable<string> controls, bool disableControl)
        {
            Result result = Result.Success;

            foreach (string controlName in controls)
            {
                result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(controlName), "enabled", disableControl));
            }

            return result;
        }

        /// <summary>
        /// Queued client commands set the four checkboxes back to IsCalculated,
        /// IsRefreshBillMailToInfo, IsPosted and IsOutputted from the component as it is now,
        /// without reloading it.
        /// </summary>
        private Welririx.Core.Result ResetToSavedParameters()
        {
            Result result = Result.Success;
            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {

                result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(ReCalculateButtonControl), "checked", billRun.IsCalculated));
                result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(RefreshMailToButtonControl), "checked", billRun.IsRefreshBillMailToInfo));
                result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(PostBillsButtonControl), "checked", billRun.IsPosted));
                result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(OutputBillButtonControl), "checked", billRun.IsOutputted));

            }
            else
            {
                result += new Result(this,
                2519980L,
                ResultSeverity.Abort,
               "Unable to allocate BillRun object in ResetToSavedParameters( ).");
            }

            return result;
        }

        #endregion

        #region STATUS SECTION

        #region Refresh Progress

        /// <summary>
        /// Reloads the run by the BillRunKey already set on it; InitView and
        /// DisplaySelectedBillRunInformation set that key first. The component's own result,
        /// NoDataFound included, is passed back to the caller.
        /// </summary>
        private Welririx.Core.Result LoadBillRun()
        {
            Result result = Result.Success;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {
                result += billRun.LoadByKey();
            }
            else
            {
                result += new Result(this,
                AppletResultCodes.NULLComponent,
                ResultSeverity.Abort,
               "BillRun component is null in LoadBillRun");
            }

            return result;
        }

        /// <summary>
        /// Assumes that BillRunKey is already set before calling this method
        /// </summary>
        private Welririx.Core.Result RefreshProgressStatistics()
        {
            // The run is reloaded each time so IsProcessing and the schedule reflect the batch
            // task's current state. A processing run gets the progress view and counters.
            // Otherwise ProcessComplete decides from the last invocation status and the schedule's
            // start date.
            Result result = Result.Success;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {
                result += billRun.LoadByKey();

                if (billRun.IsProcessing)
                {
                    result += ProcessStillRunning();
                }
                else
                {
                    result += ProcessComplete(billRun.Schedule.LastInvocationStatus, billRun.Schedule.TimeSchedule.StartingDate);
                }

            }
            else
            {
                result += new Result(this,
               AppletResultCodes.NULLComponent,
               ResultSeverity.Abort,
              "BillRun component is null in RefreshProgressStatistics");
            }

            return result;

        }

        /// <summary>
        /// Shows the progress view and, only if that swap worked, updates the counters or status
        /// text inside it.
        /// </summary>
        private Welririx.Core.Result ProcessStillRunning()
        {
            Welririx.Core.Result result = Welririx.Core.Result.Success;

            result += SwapProgressStatistics();

            if (result.IsSuccess)
            {
                result += ProcessScheduleStatus();
            }

            return result;
        }

        /// <summary>
        /// After 90 seconds past the schedule date a finished task status is displayed back as normal
        /// </summary>
        private Welririx.Core.Result ProcessComplete(BatchTaskLastInvocationStatus lastInvocationStatus, DateTime scheduleDate)
        {
            // Edit is re-enabled first. Finished statuses lead to a reloaded status tab and Failed
            // or Error to ProcessError, but only once the start is more than 1.5 minutes in the
            // past. Before that, and for any other status, the run is still shown as running.
            // Example: start 10:00:00 with Success at 10:01:00 keeps the progress view; at
            // 10:01:31 the tab is reloaded.
            Welririx.Core.Result result = Welririx.Core.Result.Success;


            DisableNavigationButton(editButtonControl, false);
            if (lastInvocationStatus == BatchTaskLastInvocationStatus.Success
                || lastInvocationStatus == BatchTaskLastInvocationStatus.GracefullyCancelled
                || lastInvocationStatus == BatchTaskLastInvocationStatus.AbortCancel
                || lastInvocationStatus == BatchTaskLastInvocationStatus.ForceCancel
                || lastInvocationStatus == BatchTaskLastInvocationStatus.Terminated
                  || lastInvocationStatus == BatchTaskLastInvocationStatus.WarningCancel)
            {

                if (scheduleDate.AddMinutes(1.5) < DateTime.Now)
                {
                    result += ReloadStatusTab();
                }
                else
                {
                    result += ProcessStillRunning();
                }
            }

            else if (lastInvocationStatus == BatchTaskLastInvocationStatus.Failed
                || lastInvocationStatus == BatchTaskLastInvocationStatus.Error)
            {
                if (scheduleDate.AddMinutes(1.5) < DateTime.Now)
                {
                    result += ProcessError();
                }
                else
                    result += ProcessStillRunning();
            }
            else
            {
                result += ProcessStillRunning();
            }
            return result;
        }

        /// <summary>
        /// Empties the activity key list, re-enables Cancel and Generate, and renders the status
        /// tab with no key, which fills the default tpBillRun/tabStatus pair. If InitialLoad never
        /// stored the list, FAILEDGeneric is returned and nothing is redrawn.
        /// </summary>
        private Welririx.Core.Result ReloadStatusTab()
        {

            Result result = Result.Success;

            ArrayList billRunActivityKeys = GetStateValue(BillRunActivityKeys) as ArrayList;
            if (billRunActivityKeys != null)
            {
                billRunActivityKeys.Clear();
                // The cleared list is saved back so the next reader of the state gets the emptied
                // list.
                SaveStateValue(BillRunActivityKeys, billRunActivityKeys);
                result += DisableNavigationButton(CancelButtonControl, false);
                result += DisableNavigationButton(GenerateButtonControl, false);
                result += RenderStatusTab();
            }
            else
            {
                result += new Result
                    (this,
                    AppletResultCodes.FAILEDGeneric,
                    ResultSeverity.Abort,
                   "Unable to fetch list from saved state in ReloadStatusTab.");
            }
            return result;
        }

        #endregion

        #region RENDER UCC Control

        /// <summary>
        /// Handles tab click event for Status Tab in Billrun Info Viewer
        /// </summary>
        private Welririx.Core.Result RenderStatusTab(params object[] keys)
        {
            // Marks the status tab current before filling it. With a key, the tab named by keys[0]
            // within VContext.SourceID is filled. With none, as from ReloadStatusTab or
            // DisplaySelectedBillRunInformation, the default tpBillRun/tabStatus pair is used. A
            // failed fill adds FAILEDGeneric and skips the sections.
            Welririx.Core.Result result = Result.Success;

            SaveStateValue(CurrentTab, StatusTab);
            if (keys.Length > 0)
            {
                result += FillTab(VContext.SourceID, Converter.CastToString(keys[0]), PagePath + "/" + BillRunStatusPage);
            }
            else
            {
                result += FillTab(TabPaneControl, "tabStatus", PagePath + "/" + BillRunStatusPage);
            }
            if (result.IsSuccess)
            {
                result += RenderEachSection();
            }
            else
            {
                result += new Result(this,
                AppletResultCodes.FAILEDGeneric,
                ResultSeverity.Abort,
               "Error calling Filltab in RenderStatusTab");
            }
            return result;
        }

        /// <summary>
        /// Renders the sections in a fixed order (status, details, exceptions, parameters) and
        /// stops at the first failure.
        /// </summary>
        private Welririx.Core.Result RenderEachSection()
        {
            Welririx.Core.Result result = Result.Success;

            // Swap the controls under Progress statictics only 
            // if the client has not clicked on the historical canceled
            // activity of previous run.
            if (Converter.StringToBoolean(Converter.CastToString(GetStateValue(ResumeMode))))
            {
                result += SwapProgressControl();
            }

            if (result.IsSuccess)
            {
                result += DisplayStatusSection();

                if (result.IsSuccess)
                {
                    result += DisplayDetailsSection();
                }

                if (result.IsSuccess)
                {
                    result += DisplayExceptionSection();
                }

                if (result.IsSuccess)
                {
                    result += DisplayParameterSection();
                }
            }
            else
            {
                result += new Result(this,
                   AppletResultCodes.FAILEDGeneric,
                   ResultSeverity.Abort,
                  "Failed to swap Progress Statistics control.");
            }
            return result;
        }

        /// <summary>
        /// Interim runs pass the component straight to DisplayInterimBillRunActivityStatus. Other
        /// run types use DisplayBillRunActivityStatus, which fetches the component again from
        /// CompList.
        /// </summary>
        private Welririx.Core.Result DisplayStatusSection()
        {
            Result result = Result.Success;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;

            if (billRun != null)
            {

                if (billRun.RunType == BillRunType.Interim)
                {
                    result += DisplayInterimBillRunActivityStatus(billRun);
                }

                else
                {
                    result += DisplayBillRunActivityStatus();
                }
            }
            else
            {
                result += new Result(this,
                 AppletResultCodes.NULLComponent,
                 ResultSeverity.Abort,
                "BillRun component is null in RenderStatusTab");
            }
            return result;
        }

        /// <summary>
        /// The run-time total is reset before drawing, because RenderActivityDetails adds each
        /// activity's duration to it. The DynamicGUI is built over the status GroupArea. Its parent
        /// is set back to that area afterwards, whether or not loading the activities worked.
        /// </summary>
        private Welririx.Core.Result DisplayInterimBillRunActivityStatus(IBillRun billRun)
        {
            Result result = Result.Success;

            ResetStateValue();

            GroupArea statusArea = FindControl(StatusSection) as GroupArea;

            if (statusArea != null)
            {
                DynamicGUI dynamicGui = new DynamicGUI(statusArea);

                IBillRunActivityCollection billRunActivities = NewComponent<IBillRunActivityCollection>(CurrentUser);

                if (billRunActivities == null)
                {
                    result += new Result(this,
                    AppletResultCodes.NULLComponent,
                    ResultSeverity.Abort,
                   "BillRunActivityCollection component is null in DisplayBillRunActivityStatus");
                }
                else
                {
                    result += billRunActivities.LoadBillRunActivityCollection(billRun.BillRunKey);
                    if (result.IsSuccess)
                    {
                        result += RenderActivityDetails(billRunActivities, billRun, ref dynamicGui);
                    }
                }
                dynamicGui.SetParent(StatusSection);
            }
            else
            {
                result += new Result(this,
                AppletResultCodes.NOTFOUNDControl,
                ResultSeverity.Abort,
               "Status GroupArea not found in DisplayBillRunActivityStatus().");
            }

            return result;
        }

        /// <summary>
        /// Same steps as the interim variant, for every other run type: reset the run time, load
        /// the run's activities and draw them into the status GroupArea.
        /// </summary>
        private Welririx.Core.Result DisplayBillRunActivityStatus()
        {
            Result result = Result.Success;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;

            if (billRun != null)
            {
                ResetStateValue();

                GroupArea statusArea = FindControl(StatusSection) as GroupArea;

                if (statusArea != null)
                {
                    DynamicGUI dynamicGui = new DynamicGUI(statusArea);

                    IBillRunActivityCollection billRunActivities = NewComponent<IBillRunActivityCollection>(CurrentUser);

                    if (billRunActivities == null)
                    {
                        result += new Result(this,
                        AppletResultCodes.NULLComponent,
                        ResultSeverity.Abort,
                       "BillRunActivityCollection component is null in DisplayBillRunActivityStatus");
                    }
                    else
                    {
                        result += billRunActivities.LoadBillRunActivityCollection(billRun.BillRunKey);
                        if (result.IsSuccess)
                        {
                            result += RenderActivityDetails(billRunActivities, billRun, ref dynamicGui);
                        }
                    }
                    dynamicGui.SetParent(StatusSection);
                }
                else
                {
                    result += new Result(this,
                    AppletResultCodes.NOTFOUNDControl,
                    ResultSeverity.Abort,
                   "Status GroupArea not found in DisplayBillRunActivityStatus().");
                }
            }
            else
            {
                result += new Result(this,
                AppletResultCodes.NULLComponent,
                ResultSeverity.Abort,
               "BillRun component is null in DisplayBillRunActivityStatus");
            }

            return result;
        }

        /// <summary>
        /// Draws one row per distinct activity, keyed by type plus start time as text, so a
        /// repeated entry is skipped without taking a row. Row numbers and label/template suffixes
        /// advance together: the third distinct activity uses row 2 and lblActivityType3. A Posted
        /// activity adds to the total only when WasSecondStepPosted is true. The loop stops at the
        /// first failed row, and the checkbox/status rows follow on the next free row.
        /// </summary>
        private Welririx.Core.Result RenderActivityDetails(IBillRunActivityCollection billRunActivities, IBillRun billRun, ref DynamicGUI dynamicGui)
        {
            Welririx.Core.Result result = Welririx.Core.Result.Success;

            int activityCount = 1;
            IList<string> activityNames = new List<string>();
            int row = 0;
            foreach (IBillRunActivity activity in billRunActivities)
            {
                var nameKey = activity.ActivityType + activity.StartDateTime.ToString();
                if (!(activityNames.Contains(nameKey)))
                {
                    string labelName = "lblActivityType" + activityCount;
                    string templateName = "tmpActivityType" + activityCount;
                    string activityString = ServerApplication.Strings.LoadLocalString(Activity, this, new[] { GetActivityTypeString(activity.ActivityType), activity.StartDateTime.ToShortDateString(), activity.StartDateTime.ToShortTimeString() });
                    bool updateTotalTime = true;
                    if (activity.ActivityType == BillRunActivityType.Posted)
                    {

                        if (!(billRun.WasSecondStepPosted))
                        {
                            updateTotalTime = false;
                        }
                    }
                    result += CreateActivityTypes(ref dynamicGui, ref activityString, billRun.NumberOfBillsInRun,
                        GetTotalTimeOfBillRunActivityProcess(activity.StartDateTime, activity.StopDateTime), ref labelName,
                        ref templateName, activity.StartDateTime, activity.StopDateTime, row, updateTotalTime, activity.AverageBPM);
                    if (result.HasFailed)
                    {
                        break;
                    }
                    row = row + 1;
                    activityCount = activityCount + 1;
                    activityNames.Add(nameKey);
                }
            }

            if (result.IsSuccess)
            {
                result += DisplayActivityCheckBoxes(billRun, dynamicGui, row);
            }

            return result;
        }

        /// <summary>
        /// Adds the activity text in column 1 and its duration with average bills per minute in
        /// column 2 of the same row. The run total is updated only after both labels were added,
        /// and only when updateTotalTime is true.
        /// </summary>
        private Welririx.Core.Result CreateActivityTypes(ref DynamicGUI dynamicGui, ref string activityType, int totalNumberOfBills,
                                                        string totalTime, ref string labelName, ref string templateName,
                                                        DateTime latestStartDate, DateTime latestStopDate, int row, bool updateTotalTime, double averageBPM)
        {
            Result result = Result.Success;

            result += CreateTextTemplateLabel(dynamicGui,
                                    StatusSection, labelName,
                                    templateName + "_1", 350, activityType, false, true, 300, 1, row, "");

            if (result.IsSuccess)
            {
                // TimeTaken is filled with the formatted duration and the activity's AverageBPM as
                // text.
                string timeTakenString = ServerApplication.Strings.LoadLocalString(TimeTaken, this, new[] { totalTime, averageBPM.ToString() });

                result += CreateTextTemplateLabel(dynamicGui,
                                        StatusSection, labelName + "_1",
                                        templateName + "_2", 280, timeTakenString, false,
                                        false, 270, 2, row, "");
                if (result.IsSuccess)
                {
                    if (updateTotalTime)
                    {
                        UpdateTotalRunTime(latestStartDate, latestStopDate);
                    }
                }
                else
                {
                    result += new Result(this,
                    AppletResultCodes.FAILEDGeneric,
                    ResultSeverity.Abort,
                   "Error calling AddLabel() of DynamicGUI in CreateActivityTypes().");
                }
            }
            else
            {
                result += new Result(this,
                AppletResultCodes.FAILEDGeneric,
                ResultSeverity.Abort,
               "Error calling CreateTextTemplateLabel() in CreateActivityTypes().");
            }
            return result;
        }

        /// <summary>
        /// Maps an activity type to a padded word for the Activity string. The checks are separate
        /// ifs on one value, so at most one word is appended, and a type with no match gives an
        /// empty string.
        /// </summary>
        private string GetActivityTypeString(BillRunActivityType activityType)
        {
            StringBuilder resultString = new StringBuilder();

            if (activityType == BillRunActivityType.Calculated)
            {
                resultString.Append(" Calculated ");
            }
            if (activityType == BillRunActivityType.Recalculated)
            {
                resultString.Append(" Recalculated ");
            }
            if (activityType == BillRunActivityType.Outputted)
            {
                resultString.Append(" Output ");
            }
            if (activityType == BillRunActivityType.Posted)
            {
                resultString.Append(" Posted ");
            }

            if (activityType == BillRunActivityType.BillBalances)
            {
                resultString.Append(" Bill Balances ");
            }

            if (activityType == BillRunActivityType.BillMailTo)
            {
                resultString.Append(" Bill MailTo ");
            }
            if (activityType == BillRunActivityType.Final)
            {
                resultString.Append(" Finalized Accounts ");
            }

            return (resultString.ToString());
        }

        /// <summary>
        /// An activity with no stop time (still the DateTime default) is treated as stopping at its
        /// start, so its duration is zero instead of a span measured against that default.
        /// </summary>
        private string GetTotalTimeOfBillRunActivityProcess(DateTime startDate, DateTime stopDate)
        {
            if (stopDate.Equals(NullDefault.DateTimeDefault))
            {
                stopDate = startDate;
            }

            TimeSpan ts = new TimeSpan(stopDate.Ticks - startDate.Ticks);

            return GetFormatedTime(ts);
        }

        /// <summary>
        /// Adds the activity's duration in ticks to the TotalRunTime state. Example: an activity
        /// from 10:00 to 10:05 adds 3,000,000,000 ticks (5 minutes × 60 s × 10,000,000). A missing
        /// stop time adds nothing, as above.
        /// </summary>
        private void UpdateTotalRunTime(DateTime startDate, DateTime stopDate)
        {
            if (stopDate.Equals(NullDefault.DateTimeDefault))
            {
                stopDate = startDate;
            }
            TimeSpan ts = new TimeSpan(stopDate.Ticks - startDate.Ticks);

            Int64 totalRunTimeValue = 0;

            GetLongStateValue(TotalRunTime, ref totalRunTimeValue);

            totalRunTimeValue = totalRunTimeValue + ts.Ticks;

            SaveStateValue(TotalRunTime, totalRunTimeValue);
        }

        /// <summary>
        /// Show check boxes if run has not yet posted.
        /// </summary>
        private Welririx.Core.Result DisplayActivityCheckBoxes(IBillRun billRun, DynamicGUI dynamicGui, int lastRow)
        {
            // Picks one branch in priority order: a cancelled or errored schedule, then a reversed
            // run, then a posted run, else a run not posted. Every branch except the posted one
            // draws a row at lastRow and moves lastRow on, so the total run-time line goes below
            // it. For a posted run the total goes straight onto the next free row.
            // displayTotalBillrunParentCtrl receives the template name of the status row, if one
            // was set.
            Result result = Result.Success;
            string displayTotalBillrunParentCtrl = NullDefault.StringDefault;

            if (billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.GracefullyCancelled
                || billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.AbortCancel
                || billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.ForceCancel
                || billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Error)
            {
                result += HideShowOnError(billRun, dynamicGui, ref displayTotalBillrunParentCtrl, lastRow);
                lastRow = lastRow + 1;
            }

            else if (billRun.IsReversed)
            {
                result += HideShowOnReverse(billRun, dynamicGui, ref displayTotalBillrunParentCtrl, lastRow);
                lastRow = lastRow + 1;
            }

            else if (billRun.IsPosted)
            {
                result += RunIsPosted(billRun);
            }

            else
            {
                result += RunIsNotPosted(billRun, dynamicGui, ref displayTotalBillrunParentCtrl, lastRow);
                lastRow = lastRow + 1;
            }

            if (result.IsSuccess)
            {
                result += DisplayTotalBillRun(dynamicGui, displayTotalBillrunParentCtrl, lastRow);
            }


            return result;
        }

        /// <summary>
        /// Halted layout: writes the IsHalted line with the initiated date and initiator, and
        /// disables all four activity checkboxes and Generate. When the run has no bills it also
        /// enables Continue. ttHalted is passed back as the parent for the total run-time line.
        /// </summary>
        private Welririx.Core.Result HideShowOnError(IBillRun billRun, DynamicGUI dynamicGui, ref string displayTotalBillrunParentCtrl, int lastRow)
        {
            Result result = Result.Success;

            displayTotalBillrunParentCtrl = "ttHalted";
            string statusDesc = ServerApplication.Strings.LoadLocalString(IsHalted, this, new[] { billRun.InitiatedDateTime.ToShortDateString(), billRun.InitiatedBy.Name });

            result += CreateTextTemplateLabel(dynamicGui,
                          StatusSection, "lblHalted",
                          "ttHalted", 325, statusDesc, false, true, 300, 1, lastRow, "");

            IList<string> controls = new List<string>() { ReCalculateButtonControl, RefreshMailToButtonControl, PostBillsButtonControl, OutputBillButtonControl };
            if (result.IsSuccess)
            {
                result += EnableBillRunActivityParameters(controls, false);
                if (result.IsSuccess)
                {
                    result += DisableNavigationButton(GenerateButtonControl, true);
                    // Continue is enabled here only for a halted run that has no bills.
                    if (billRun.Bills.Count == 0)
                    {
                        result += DisableNavigationButton(ContinueButtonControl, false);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reversed layout: the same as the halted one with the IsReversed text, except that
        /// Continue is left untouched.
        /// </summary>
        private Welririx.Core.Result HideShowOnReverse(IBillRun billRun, DynamicGUI dynamicGui, ref string displayTotalBillrunParentCtrl, int lastRow)
        {
            Result result = Result.Success;

            displayTotalBillrunParentCtrl = "ttReversed";
            string statusDescription = ServerApplication.Strings.LoadLocalString(IsReversed, this, new[] { billRun.InitiatedDateTime.ToShortDateString(), billRun.InitiatedBy.Name });

            result += CreateTextTemplateLabel(dynamicGui,
                           StatusSection, "lblReversed",
                          "ttReversed", 325, statusDescription, false, true, 300, 1, lastRow, "");

            IList<string> controls = new List<string>() { ReCalculateButtonControl, RefreshMailToButtonControl, PostBillsButtonControl, OutputBillButtonControl };
            if (result.IsSuccess)
            {
                result += EnableBillRunActivityParameters(controls, false);
                if (result.IsSuccess)
                {
                    result += DisableNavigationButton(GenerateButtonControl, true);
                }
            }

            return result;
        }

        /// <summary>
        /// Nothing changes while the schedule is Processing. Otherwise Recalculate is always
        /// disabled, Post is disabled once the run is fully posted, and Output once it is
        /// outputting or outputted. Generate is disabled only when both Post and Output are locked;
        /// a fully posted run that is not yet output keeps Generate enabled.
        /// </summary>
        private Welririx.Core.Result RunIsPosted(IBillRun billRun)
        {
            Result result = Result.Success;
            if (billRun.Schedule.TaskStatus != BatchTaskStatus.Processing)
            {
                IList<string> controls = new List<string>() { ReCalculateButtonControl };
                if (billRun.IsFullyPosted)
                {
                    controls.Add(PostBillsButtonControl);
                }
                if (billRun.IsOutputting || billRun.IsOutputted)
                {
                    controls.Add(OutputBillButtonControl);
                }


                result += EnableBillRunActivityParameters(controls, false);
                if (result.IsSuccess)
                {
                    bool disableGenerateButton = (controls.Contains(PostBillsButtonControl) &&
                    controls.Contains(OutputBillButtonControl));
                    result += DisableNavigationButton(GenerateButtonControl, disableGenerateButton);
                }
            }

            return result;
        }

        /// <summary>
        /// Four cases for a run not yet posted. Processing: draw the scheduled line, lock the
        /// checkboxes and Generate, show progress. Ended (Success, WarningCancel, Failed,
        /// Terminated): with no bills enable Continue and lock Generate and the checkboxes,
        /// otherwise unlock the checkboxes. Waiting (ScheduledThroughManager, StartingProcess,
        /// Enqueued): draw the scheduled line; while the start is in the future, show progress and
        /// lock Generate. Anything else unlocks the checkboxes. Only the Processing case sets the
        /// parent template for the total line.
        /// </summary>
        private Welririx.Core.Result RunIsNotPosted(IBillRun billRun, DynamicGUI dynamicGui, ref string displayTotalBillrunParentCtrl, int lastRow)
        {
            Result result = Result.Success;

            if (billRun.Schedule.TaskStatus == BatchTaskStatus.Processing)
            {
                displayTotalBillrunParentCtrl = "ttSchedule";
                string scheduledInfoTrackMessage = ServerApplication.Strings.LoadLocalString(IsScheduled, this, new[] {billRun.Schedule.TimeSchedule.StartingDate.ToShortDateString(),
                    billRun.Schedule.TimeSchedule.StartingDate.ToShortTimeString(),billRun.InitiatedBy.Name});

                result += CreateTextTemplateLabel(dynamicGui,
                                         StatusSection, "lblSchedule",
                                         "ttSchedule", 325, scheduledInfoTrackMessage, false, true, 300, 1, lastRow, "");
                if (result.IsSuccess)
                {
                    IList<string> controls = new List<string>() { ReCalculateButtonControl, RefreshMailToButtonControl, PostBillsButtonControl, OutputBillButtonControl };
                    result += EnableBillRunActivityParameters(controls, false);
                    if (result.IsSuccess)
                    {
                        result += DisableNavigationButton(GenerateButtonControl, true);
                        if (result.IsSuccess)
                        {
                            result += SwapProgressStatistics();
                        }
                    }
                    else
                    {
                        result += new Result(this,
                      AppletResultCodes.FAILEDGeneric,
                      ResultSeverity.Abort,
                     "Error calling EnableBillRunActivityParameters() in DisplayActivitiesNCheckBoxes().");
                    }
                }

            }
            else if (billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Success
                     || billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.WarningCancel
                     || billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Failed
                     || billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Terminated
                     )
            {
                IList<string> controls = new List<string>() { ReCalculateButtonControl, RefreshMailToButtonControl, PostBillsButtonControl, OutputBillButtonControl };
                if (billRun.Bills.Count == 0)
                {
                    result += DisableNavigationButton(ContinueButtonControl, false);
                    result += DisableNavigationButton(GenerateButtonControl, true);
                    result += EnableBillRunActivityParameters(controls, false);
                }
                else
                {
                    result += EnableBillRunActivityParameters(controls, true);
                }
            }
            else if (billRun.Schedule.TaskStatus == BatchTaskStatus.ScheduledThroughManager
                     || billRun.Schedule.TaskStatus == BatchTaskStatus.StartingProcess
                      || billRun.Schedule.TaskStatus == BatchTaskStatus.Enqueued)
            {
                result += CreateScheduleTemplate(billRun, dynamicGui, lastRow);

                // DateTime.Compare greater than zero means the schedule's start is later than the
                // server's current time.
                if (result.IsSuccess && DateTime.Compare(billRun.Schedule.TimeSchedule.StartingDate, ServerApplication.GetDateNow()) > 0)
                {
                    result += SwapProgressStatistics();
                    if (result.IsSuccess)
                    {
                        result += DisableNavigationButton(GenerateButtonControl, true);
                    }

                }
            }
            else
            {
                IList<string> controls = new List<string>() { ReCalculateButtonControl, RefreshMailToButtonControl, PostBillsButtonControl, OutputBillButtonControl };

                result += EnableBillRunActivityParameters(controls, true);
            }

            return result;
        }

        /// <summary>
        /// On the first call after a reset, the DynamicGUI parent is moved back to the status group
        /// and the flag is saved, so later calls in the same view skip that step. The total line
        /// itself is drawn on every call.
        /// </summary>
        private Welririx.Core.Result DisplayTotalBillRun(DynamicGUI dynamicGui,
                        string displayTotalBillrunParentCtrl, int lastRow)
        {
            Result result = Result.Success;

            bool displayTotalRunTimeFlag = false;
            GetBoolStateValue(TotalRunTimeFlag, ref displayTotalRunTimeFlag);

            if (!displayTotalRunTimeFlag)
            {
                dynamicGui.SetParent(StatusSection);
                SaveStateValue(TotalRunTimeFlag, true);
            }

            result += DisplayTotalRunTime(dynamicGui, displayTotalBillrunParentCtrl, lastRow);

            return result;
        }

        /// <summary>
        /// Turns the accumulated ticks into a TimeSpan, formats it with GetFormatedTime and fills
        /// the TotalRunTime string with it and the run's average bills per minute. Two cells go on
        /// lastRow: an empty title cell in column 1 and the text in column 2. The DynamicGUI then
        /// returns to its default parent.
        /// </summary>
        private Welririx.Core.Result DisplayTotalRunTime(DynamicGUI dynamicGui,
                       string displayTotalBillrunParentCtrl, int lastRow)
        {
            Result result = Result.Success;
            var billRun = CompList.GetByID(Billrun) as IBillRun;

            if (billRun != null)
            {

                long totalRunTimeValue = 0;
                GetLongStateValue(TotalRunTime, ref totalRunTimeValue);

                TimeSpan timeSpan = new TimeSpan(totalRunTimeValue);

                string totalTime = GetFormatedTime(timeSpan);

                string totalRunTimeString = ServerApplication.Strings.LoadLocalString(TotalRunTimeTitle, this, new[] { totalTime, billRun.RunAverageBPM.ToString() });

                // When no template name was set (still NullDefault.StringDefault), the current
                // parent is kept.
                if (displayTotalBillrunParentCtrl != NullDefault.StringDefault)
                {
                    dynamicGui.SetParent(displayTotalBillrunParentCtrl);
                }
                if (result.IsSuccess)
                {
                    result += CreateTextTemplateLabel(dynamicGui,
                                                    StatusSection, "lblRunTimeTitle",
                                                    "ttRunTimeTitle", 325, "", false, false, 300, 1, lastRow, "");
                }

                if (result.IsSuccess)
                {
                    result += CreateTextTemplateLabel(dynamicGui,
                                                    StatusSection, "lblTotalRunTime1",
                                                     "ttRunTimeTitle1", 250, totalRunTimeString, false, false, 240, 2, lastRow, "");
                }

                dynamicGui.SetToDefaultParent();
            }
            else
            {
                result += new Result(this,
                              AppletResultCodes.NULLComponent,
                              ResultSeverity.Abort,
                             "BillRun component is null in DisplayTotalPrincipalChargesAndAverageBpm().");
            }

            return result;
        }

        /// <summary>
        /// Disables Cancel and returns an Abort result with EXCEPTIONBillRun, which ends the
        /// caller's chain of IsSuccess checks.
        /// </summary>
        private Welririx.Core.Result ProcessError()
        {
            Result result = Result.Success;

            result += DisableNavigationButton(CancelButtonControl, true);

            result += new Result(this,
                 AppletResultCodes.EXCEPTIONBillRun,
                 ResultSeverity.Abort,
                "Error occurred in BillRun process. Close and restart BillRun");

            return result;
        }

        /// <summary>
        /// While the task is Processing, Cancel stays enabled and the counters are shown. For any
        /// other status Cancel is disabled and the percentage label gets a short status text.
        /// Enqueued, StartingProcess and HaltCancel/Halting each have their own text; any other
        /// status writes NullDefault.StringDefault.
        /// </summary>
        private Welririx.Core.Result ProcessScheduleStatus()
        {
            Result result = Result.Success;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {
                if (billRun.Schedule.TaskStatus == BatchTaskStatus.Processing)
                {
                    result += DisableNavigationButton(CancelButtonControl, false);
                    result += CalculateRunningValues();
                }
                else
                {
                    string taskStatus = NullDefault.StringDefault;
                    result += DisableNavigationButton(CancelButtonControl, true);

                    if (billRun.Schedule.TaskStatus == BatchTaskStatus.Enqueued)
                    {
                        taskStatus = " ...Scheduled.";
                    }
                    else if (billRun.Schedule.TaskStatus == BatchTaskStatus.StartingProcess)
                    {
                        taskStatus = "Intializing...";
                    }
                    else if (billRun.Schedule.TaskStatus == BatchTaskStatus.HaltCancel ||
                                        billRun.Schedule.TaskStatus == BatchTaskStatus.Halting)
                    {
                        taskStatus = "Halting...";
                    }

                    Label percentageProgress = FindControl(GetDecoratedName(PercentProgressControl)) as Label;

                    if (percentageProgress != null)
                        percentageProgress.Text = taskStatus;
                    else
                        result += SetControlValueContaining(PercentProgressControl, taskStatus);

                }
            }
            else
            {
                result += new Result(this,
              AppletResultCodes.NULLComponent,
              ResultSeverity.Abort,
             "BillRun component is null in ProcessScheduleStatus");
            }

            return result;
        }

        /// <summary>
        /// With a positive total, fills the processed, bills-per-minute and total labels and the
        /// percentage, rounded up: 37 of 120 bills gives 30.83, shown as "31 % progress". With a
        /// total of 0 or less only "Running..." is shown. Each label is set directly when
        /// FindControl finds it, else through SetControlValueContaining.
        /// </summary>
        private Welririx.Core.Result CalculateRunningValues()
        {
            Result result = Result.Success;
            string progressLabel = "Running...";
            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {
                if (result.IsSuccess)
                {
                    if (billRun.TotalNumberOfBills > 0)
                    {
                        Label label = FindControl(GetDecoratedName(BillsProcessedControl)) as Label;

                        if (label != null)
                            label.Text = Converter.CastToString(billRun.NumberOfBillsInRun);
                        else
                            result += SetControlValueContaining(BillsProcessedControl, billRun.NumberOfBillsInRun);

                        label = FindControl(GetDecoratedName(BillsPerMinuteControl)) as Label;

                        if (label != null)
                            label.Text = Converter.CastToString(billRun.RunAverageBPM);
                        else
                            result += SetControlValueContaining(BillsPerMinuteControl, billRun.RunAverageBPM);

                        label = FindControl(GetDecoratedName(TotalBillsControl)) as Label;

                        if (label != null)
                            label.Text = Converter.CastToString(billRun.TotalNumberOfBills);
                        else
                            result += SetControlValueContaining(TotalBillsControl, billRun.TotalNumberOfBills);

                        double progressPercentage = NullDefault.DoubleDefault;
                        if (billRun.TotalNumberOfBills > 0)
                        {
                            progressPercentage = ((double)billRun.NumberOfBillsInRun / (double)billRun.TotalNumberOfBills) * (100);
                        }
                        if (billRun.TotalNumberOfBills.Equals(NullDefault.IntDefault))
                        {
                            progressPercentage = 100;
                        }

                        label = FindControl(GetDecoratedName(PercentProgressControl)) as Label;

                        if (label != null)
                            label.Text = Math.Ceiling(progressPercentage) + " % progress";
                        else
                            result += SetControlValueContaining(PercentProgressControl, (Math.Ceiling(progressPercentage)) + " % progress");
                    }
                    else
                    {
                        // Display Process Running
                        Label label = FindControl(GetDecoratedName(PercentProgressControl)) as Label;

                        if (label != null)
                            label.Text = progressLabel;
                        else
                            result += SetControlValueContaining(PercentProgressControl, progressLabel);

                    }
                }
            }
            else
            {
                result += new Result(this,
                  AppletResultCodes.NULLComponent,
                  ResultSeverity.Abort,
                 "BillRun component is null in ProcessScheduleStatus");
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Fills the bill count and the principal total. NumberOfBills gets the count and the
        /// suffix from IsPlural; the principal total uses the "C" currency format of the current
        /// culture. The GroupArea is only checked for existence.
        /// </summary>
        private Welririx.Core.Result DisplayDetailsSection()
        {
            Welririx.Core.Result result = Result.Success;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;

            if (billRun != null)
            {
                GroupArea statusArea = FindControl(DetailSection) as GroupArea;

                if (statusArea != null)
                {

                    string totalBillString = ServerApplication.Strings.LoadLocalString(NumberOfBills, this,
                        new[] { Converter.CastToString(billRun.NumberOfBillsInRun), IsPlural(billRun.NumberOfBillsInRun) });
                    if (result.IsSuccess)
                    {
                        result += SetControlValue(TotalBillsControl, totalBillString);
                    }

                    string totalPrincipalCharges = ServerApplication.Strings.LoadLocalString(TotalPrincipalCharges, this, new[] { billRun.PrincipalTotal.ToString("C") });
                    if (result.IsSuccess)
                    {
                        result += SetControlValue("lblTotalPrincipalCharges", totalPrincipalCharges);
                    }
                }
                else
                {
                    result += new Result(this,
                     AppletResultCodes.NOTFOUNDControl,
                     ResultSeverity.Abort,
                    "Status GroupArea not found in DisplayBillRunActivityStatus().");
                }
            }
            else
            {
                result += new Result(this,
              AppletResultCodes.NULLComponent,
              ResultSeverity.Abort,
             "BillRun component is null in DisplayDetailsSection");
            }

            return result;
        }

        /// <summary>
        /// The exception area is hidden when the run has no exceptions. Otherwise its label gets
        /// the count and the plural suffix, so 3 exceptions pass "3" and "s".
        /// </summary>
        private Welririx.Core.Result DisplayExceptionSection()
        {
            Welririx.Core.Result result = Result.Success;
            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;

            if (billRun != null)
            {
                GroupArea statusArea = FindControl(ExceptionSection) as GroupArea;
                if (statusArea != null)
                {
                    if (billRun.NumberOfExceptions > 0)
                    {
                        string totalExceptionString = ServerApplication.Strings.LoadLocalString(TotalException, this,
                                                        new[] { Converter.CastToString(billRun.NumberOfExceptions), IsPlural(billRun.NumberOfExceptions) });
                        result += SetControlValue("lblTotalException", totalExceptionString);
                    }
                    else
                    {
                        statusArea.Visible = false;
                    }
                }
                else
                {
                    result += new Result(this,
                     AppletResultCodes.NOTFOUNDControl,
                     ResultSeverity.Abort,
                    "Status GroupArea not found in DisplayBillRunActivityStatus().");
                }
            }
            else
            {
                result += new Result(this,
              AppletResultCodes.NULLComponent,
              ResultSeverity.Abort,
             "BillRun component is null in DisplayExceptionSection");
            }

            return result;
        }

        /// <summary>
        /// When the user has the CDR Billing server license but not Utility Billing, the billing
        /// period fields are cleared through DisableBillingPeriod.
        /// </summary>
        private Welririx.Core.Result DisplayParameterSection()
        {
            Welririx.Core.Result result = Result.Success;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;

            if (billRun != null)
            {
                GroupArea statusArea = FindControl(ParameterSection) as GroupArea;
                if (statusArea != null)
                {
                    if (!CurrentUser.HasPurchasedServerLicense("Utility Billing") &&
                        CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                    {
                        result += DisableBillingPeriod();
                    }
                }
            }
            else
            {
                result += new Result(this,
              AppletResultCodes.NULLComponent,
              ResultSeverity.Abort,
             "BillRun component is null in DisplayParametersSection");
            }

            return result;
        }

        /// <summary>
        /// Suffix for the count strings: 1 gives "", any other count, including 0, gives "s".
        /// </summary>
        private string IsPlural(int count)
        {
            if (count == 1)
            {
                return "";
            }
            else
            {
                return "s";
            }
        }

        /// <summary>
        /// Resets the run-time total and the total-line flag before a status render rebuilds the
        /// rows.
        /// </summary>
        private void ResetStateValue()
        {

            SaveStateValue(TotalRunTime, NullDefault.DoubleDefault);
            SaveStateValue(TotalRunTimeFlag, false);

        }

        /// <summary>
        /// Clears Bind and Text on each billing period box. Each missing box adds its own
        /// NOTFOUNDControl result, and the other box is still handled.
        /// </summary>
        private Welririx.Core.Result DisableBillingPeriod()
        {
            Result result = Result.Success;
            EditBox billingPeriodFrom = FindControl(BillingPeriodFromEditBox) as EditBox;

            if (billingPeriodFrom != null)
            {
                billingPeriodFrom.Bind = NullDefault.StringDefault;
                billingPeriodFrom.Text = NullDefault.StringDefault;
            }
            else
            {
                result += new Result(this,
                AppletResultCodes.NOTFOUNDControl,
                ResultSeverity.Abort,
               "BillingPerodFrom Control not found in DisableBillingPeriod().");
            }

            EditBox billingPeriodTo = FindControl(BillingPeriodToEditBox) as EditBox;

            if (billingPeriodTo != null)
            {
                billingPeriodTo.Bind = NullDefault.StringDefault;
                billingPeriodTo.Text = NullDefault.StringDefault;
            }
            else
            {
                result += new Result(this,
                AppletResultCodes.NOTFOUNDControl,
                ResultSeverity.Abort,
               "BillingPerodTo Control not found in DisableBillingPeriod().");
            }

            return result;
        }
        #endregion

        #region LOAD AND POPULATE THE BILLS

        /// <summary>
        /// Perform paging after the data source 
        /// has been filled but before the records are rendered.
        /// (Handles the AFTER SOURCE PAGE EVENT TO RETRIEVE 
        /// THE NEXT PAGE OF THE DATA SOURCE
        /// </summary>
        private void AfterDataSourcePage(object sender, PagerEventArgs e)
        {
            // Called by the pager when it moves to another page of bills. An event handler cannot
            // return a Result, so a failed PopulateGrid is raised as a ResultException.
            var result = this.PopulateGrid((DataTablePager)e.Pager);

            if (result.HasFailed)
                throw new ResultException(result);
        }

        /// <summary>
        /// show all the bills in current billrun
        /// </summary>
        private Welririx.Core.Result LoadBills()
        {
            // Asks the run for a paged data set of its bills. AfterDataSourcePage is attached to
            // the first table before the first page goes into the grid, and auto paging is enabled
            // last, so each later page also passes through PopulateGrid.
            Welririx.Core.Result result = Welririx.Core.Result.Success;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;

            if (billRun != null)
            {
                DataSetPager pager = null;
                result += billRun.LoadBillsInBillRun(ref pager);

                pager.Tables[0].AfterPage += new EventHandler<PagerEventArgs>(this.AfterDataSourcePage);

                result += PopulateGrid(pager.Tables[0]);

                pager.Tables[0].EnableAutoPage();
            }
            else
            {
                result += new Result(this,
               AppletResultCodes.NULLComponent,
               ResultSeverity.Abort,
              "BillRun component is Null in LoadBillsInBillRun");
            }

            return result;
        }

        /// <summary>
        /// Adds the page to the server-side Grid when found. Otherwise it adds the page to the
        /// grdBills GridState, then marks the pager clean and refreshes the grid state. When
        /// neither is found, Success is returned and no rows are added.
        /// </summary>
        private Welririx.Core.Result PopulateGrid(DataTablePager dt_Billspager)
        {
            Result result = Result.Success;

            Grid grid = FindControl("grdBills") as Grid;

            if (grid != null)
                result += grid.AddData(dt_Billspager);
            else
            {
                GridState gridState = GetControlValContaining(GetDecoratedName("grdBills")) as GridState;

                if (gridState != null)
                {
                    result = gridState.AddData(dt_Billspager, false, false);
                    dt_Billspager.SetClean();
                    gridState.Refresh(true);
                }
            }

            return result;
        }

        #endregion

        #region DISPLAY MODULES TABS [BILLS, EXCEPTIONS, LOGTAB]

        /// <summary>
        /// Handles tab click event for Bill Tab in Billrun Info Viewer
        /// </summary>
        private Welririx.Core.Result RenderBillsTab(params object[] p_objKeys)
        {
            // Marks the Bills tab current, fills it (from the tab ID in p_objKeys[0], or the
            // default tabBills), loads the bills and sets the grid title. Each step runs only if
            // the earlier ones succeeded.
            Welririx.Core.Result result = Result.Success;
            SaveStateValue(CurrentTab, BillsTab);
            if (p_objKeys.Length > 0)
            {
                result += FillTab(VContext.SourceID, Converter.CastToString(p_objKeys[0]), PagePath + "/" + BillRunBillPage);
            }
            else
            {
                result += FillTab(TabPaneControl, "tabBills", PagePath + "/" + BillRunBillPage);
            }
            if (result.IsSuccess)
            {
                result += LoadBills();
            }
            if (result.IsSuccess)
            {
                result += SetGridTitle("grdBills", " BILLS");
            }
            return result;
        }

        /// <summary>
        /// Handles tab click event for Exceptions Tab in Billrun Info Viewer
        /// </summary>
        private Welririx.Core.Result RenderExceptionTab(params object[] p_objKeys)
        {
            // Marks the exception tab current, fills it the same way as the other tabs, then binds
            // the exception grids.
            Welririx.Core.Result result = Result.Success;
            SaveStateValue(CurrentTab, ExceptionTab);
            if (p_objKeys.Length > 0)
            {
                result += FillTab(VContext.SourceID, Converter.CastToString(p_objKeys[0]), PagePath + "/" + BillRunExceptionPage);
            }
            else
            {
                result += FillTab(TabPaneControl, "tabExceptions", PagePath + "/" + BillRunExceptionPage);
            }
            if (result.IsSuccess)
            {
                result += LoadBillRunExceptions();
            }
            return result;
        }

        /// <summary>
        /// Cancel and Generate are disabled and Continue enabled before binding, since Continue
        /// acts on the selections made here. The user grid is bound only if those commands were
        /// queued, and the system grid only if the user grid bound. The system pager gets
        /// SystemExceptions_AfterPage so every page carries the gc-prefixed columns.
        /// </summary>
        private Welririx.Core.Result LoadBillRunExceptions()
        {
            Result result = Result.Success;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;

            result += DisableNavigationButton(CancelButtonControl, true);
            result += DisableNavigationButton(GenerateButtonControl, true);
            result += DisableNavigationButton(ContinueButtonControl, false);
            if (result.IsSuccess) result += BindGrid(UserExceptionGrid, billRun.GetUserExceptions());
            if (result.IsSuccess)
            {
                var pager = billRun.GetSystemExceptions();
                pager.AfterPage += SystemExceptions_AfterPage;
                result += BindGrid(SystemExceptionsGrid, pager);
            }

            return result;
        }

        /// <summary>
        /// Copies BillKey, BillNumber, AccountKey, AccountNumber and Adddttm into gc-prefixed
        /// columns, which OnClickContinue and ValidateSelectedRowsForContinue read from the system
        /// grid. The columns are added only when gcBillKey is absent, so a table handled again gets
        /// no duplicate columns. AcceptChanges then marks the copied values as unchanged.
        /// </summary>
        private void SystemExceptions_AfterPage(object sender, PagerEventArgs e)
        {
            FreeFormPager pager = (FreeFormPager)e.Pager;
            if (!pager.DataTable.Columns.Contains("gcBillKey"))
            {
                pager.DataTable.Columns.Add("gcBillKey", typeof(int));
                pager.DataTable.Columns.Add("gcBillNumber", typeof(String));
                pager.DataTable.Columns.Add("gcAccountKey", typeof(int));
                pager.DataTable.Columns.Add("gcAccountNumber", typeof(String));
                pager.DataTable.Columns.Add("gcAdddttm", typeof(DateTime));
            }


            (from DataRow x in pager.DataTable.Rows
             select x).ToList().ForEach(
                x =>
                {
                    x["gcBillKey"] = x["BillKey"];
                    x["gcBillNumber"] = x["BillNumber"]; x["gcAccountKey"] = x["AccountKey"]; x["gcAccountNumber"] = x["AccountNumber"]; x["gcAdddttm"] = x["Adddttm"];
                });

            pager.DataTable.AcceptChanges();
        }


        /// <summary>
        /// Handles tab click event for BatchLog Tab in Billrun Info Viewer
        /// </summary>
        private Welririx.Core.Result RenderBatchLogTab(params object[] keys)
        {
            // Marks the log tab current, fills it, binds the batch log, then disables Cancel and
            // Generate.
            Welririx.Core.Result result = Result.Success;
            SaveStateValue(CurrentTab, LogTab);
            if (keys.Length > 0)
            {
                result += FillTab(VContext.SourceID, Converter.CastToString(keys[0]), PagePath + "/" + BillRunLogPage);
            }
            else
            {
                result += FillTab(TabPaneControl, "tabLogs", PagePath + "/" + BillRunLogPage);
            }
            if (result.IsSuccess)
            {
                result += LoadBatchLogs();
            }
            if (result.IsSuccess)
            {
                result += DisableNavigationButton(CancelButtonControl, true);
                result += DisableNavigationButton(GenerateButtonControl, true);
            }
            return result;

        }

        /// <summary>
        /// Binds whatever LoadBatchManagerLog returns to grdBatchLog through BindGrid.
        /// </summary>
        private Welririx.Core.Result LoadBatchLogs()
        {
            Result result = Result.Success;

            //populates BatchLog grid

            IBillRun dbBillRun = CompList.GetByID(Billrun) as IBillRun;
            if (dbBillRun != null)
            {
                result += BindGrid(BatchLogsGrid, dbBillRun.LoadBatchManagerLog());
            }
            else
            {
                result += new Result(this,
                AppletResultCodes.NULLComponent,
                ResultSeverity.Abort,
               "Null object Bill Run in CompList in LoadBatchLogs().");
            }

            return result;
        }

        #endregion

        /// <summary>
        /// halt the batch task
        /// </summary>
        private Welririx.Core.Result HaltBillRun()
        {
            // The run is loaded if needed. HaltThisRun then reports through its ref arguments
            // whether the task could be halted and, if not, a message. DisplayMessage looks that
            // message up as a string ID, and it is shown only when halting was refused and the
            // message is not blank.
            Result result = Result.Success;

            bool taskCanBeHalted = true;

            string dispFatalErrMsg = NullDefault.StringDefault;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {
                if (!(billRun.IsLoaded))
                {
                    result += billRun.LoadByKey();
                }

                result += billRun.HaltThisRun(ref dispFatalErrMsg, ref taskCanBeHalted);

                if (!(taskCanBeHalted) && dispFatalErrMsg.Trim() != NullDefault.StringDefault)
                {
                    result += DisplayMessage(dispFatalErrMsg, NullDefault.StringDefault, CmdShowMessageBox.MessageBoxType.Information);
                }
            }
            else
            {
                result += new Result(this,
               AppletResultCodes.NULLComponent,
               ResultSeverity.Abort,
              "BillRun component is null in HaltBillRun");
            }

            return result;

        }

        #region IToDoActions Members

        /// <summary>
        /// Returns Success without acting; the other members of this region do the same.
        /// </summary>
        public Welririx.Core.Result InitializeToDoListGrid(Grid p_grid, Welririx.Core.AccessControl.IAccessUser p_user, System.Collections.Specialized.StringDictionary p_parameters)
        {
            Result result = Result.Success;
            return result;

        }

        public override Welririx.Core.Result OnValidate()
        {
            Result result = Result.Success;

            return result;
        }

        public Welririx.Core.Result PopulateToDoListActionCommands(Welririx.UI.Web.Controls.MenuCommandCollection p_commands)
        {
            Result result = Result.Success;
            return result;
        }

        public Welririx.Core.Result UpdateToDoListGrid(string p_gridId, Welririx.UI.Web.Controls.GridState p_gsState, Welririx.Core.AccessControl.IAccessUser p_user, System.Collections.Specialized.StringDictionary p_parameters)
        {
            Result result = Result.Success;

            return result;
        }

        #endregion

        #region REVERSE UNDO BILLRUN

        /// <summary>
        /// EvaluateReverseUndoProcessType decides between a batch task for a large run and
        /// reversing all bills in this request. On success the Undo and Reverse links are hidden
        /// and the whole run view is redrawn through DisplaySelectedBillRunInformation.
        /// </summary>
        private Welririx.Core.Result ReverseBillRun()
        {
            Result result = Result.Success;
            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {
                bool isLargeBillRun = false;
                result += billRun.EvaluateReverseUndoProcessType(ref isLargeBillRun);
                if (isLargeBillRun)
                {
                    result += CreateReverseUndoBillRunTask(billRun.BillRunKey, BillRunType.ReverseBillRun);
                }
                else
                {
                    result += billRun.ReverseAllBills();
                }
                if (result.IsSuccess)
                {
                    result += SetBillRunReversed();
                    if (result.IsSuccess)
                    {
                        result += DisplaySelectedBillRunInformation(billRun.BillRunKey);
                    }
                }
            }
            else
            {
                result = new Result(2519980L, ResultSeverity.Abort,
               "Bill Run Component is NULL in ReverseBillRun()");

            }
            return (result);
        }


        /// <summary>
        /// Hides the Undo and Reverse links through queued attribute commands; Reverse is hidden
        /// only if hiding Undo succeeded.
        /// </summary>
        private Welririx.Core.Result SetBillRunReversed()
        {
            Result result = Result.Success;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {
                result += SetControlAttribute(GetDecoratedName(UndoLinkControl), "Visible", false);
                if (result.IsSuccess)
                {
                    result += SetControlAttribute(GetDecoratedName(ReverseLinkControl), "Visible", false);
                }
            }
            else
            {
                result = new Result(2519980L, ResultSeverity.Abort,
               "Bill Run Component is NULL in SetBillRunReversed()");

            }
            return (result);
        }

        /// <summary>
        /// A large run is handed to a batch task and the GeneratedInBatch information result is
        /// added; a small run is undone here. The Undo link is hidden in both cases, even when the
        /// direct undo failed. Reverse and Resume are hidden only while the result is still
        /// successful.
        /// </summary>
        private Welririx.Core.Result UndoBillRun()
        {
            Result result = Result.Success;
            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {
                bool isLargeBillRun = false;
                result += billRun.EvaluateReverseUndoProcessType(ref isLargeBillRun);
                if (result.IsSuccess)
                {
                    if (isLargeBillRun)
                    {
                        result += CreateReverseUndoBillRunTask(billRun.BillRunKey, BillRunType.UndoBillRun);
                        if (result.IsSuccess)
                        {
                            result += new Result(this, AppletResultCodes.GeneratedInBatch, ResultSeverity.Information,
                           "Undo Bill Run was done in batch.");
                        }
                    }
                    else
                    {
                        result += billRun.UndoBillRun();
                        // On code 2519029 the message is shown and the failure is kept for the caller.
                        if (!result.IsSuccess && result.Code == 2519029L)
                        {
                            var message = "TransferUndo";
                            result += LoadLocalString(ref message, message);
                            result += OpenMessageBox(
                                   message);
                        }
                    }

                    result += SetControlAttribute(GetDecoratedName(UndoLinkControl), "Visible", false);
                    if (result.IsSuccess)
                    {
                        result += SetControlAttribute(GetDecoratedName(ReverseLinkControl), "Visible", false);
                        result += SetControlAttribute(GetDecoratedName(ResumeLinkControl), "Visible", false);
                    }
                }
            }
            else
            {
                result = new Result(2519980L, ResultSeverity.Abort,
               "Bill Run Component is NULL in UndoBillRun()");

            }
            return (result);
        }
        #endregion

        /// <summary>
        /// Loads the run if needed and flags it as running, with the PROCESSRunning message, only
        /// when the schedule's task status is Processing. Otherwise isProcessRunning keeps the
        /// caller's value.
        /// </summary>
        private Welririx.Core.Result IsBillRunProcessRunning(ref bool isProcessRunning)
        {
            Result result = Result.Success;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;

            if (billRun != null)
            {
                if (!(billRun.IsLoaded))
                {
                    result += billRun.LoadByKey();
                }

                if (result.IsSuccess && billRun.Schedule.TaskStatus == BatchTaskStatus.Processing)
                {
                    isProcessRunning = true;
                    result += DisplayMessage("PROCESSRunning", NullDefault.StringDefault, CmdShowMessageBox.MessageBoxType.Exclamation);
                }
            }
            else
            {
                result += new Result(this,
                2519980L,
                ResultSeverity.Abort,
               "Unable to allocate BillRun object in IsBillRunProcessRunning().");
            }

            return result;

        }

        /// <summary>
        /// Method to Generate BillRun
        /// </summary>
        private Welririx.Core.Result GenerateBillRun()
        {
            // Generating means saving the checkbox choices and schedule for the run; see
            // UpdateBillRun.
            Result result = Result.Success;
            result += UpdateBillRun();
            return result;
        }

        /// <summary>
        /// Method to Resume BillRun
        /// </summary>
        private Welririx.Core.Result ResumeBillRun()
        {
            // Resume goes ahead only if the run passes ValidateResumeBillRun; otherwise the
            // CannotResume error box replaces the result. After a successful update, Generate is
            // disabled, all three links are hidden and the progress view is shown.
            Result result = Result.Success;
            var billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {


                if (billRun.ValidateResumeBillRun())
                {
                    result += UpdateBillRunForResume(billRun);
                    if (result.IsSuccess)
                    {
                        result += DisableNavigationButton(GenerateButtonControl, true);
                        result += SetControlAttribute(GetDecoratedName(ResumeLinkControl), "Visible", false);
                        result += SetControlAttribute(GetDecoratedName(ReverseLinkControl), "Visible", false);
                        result += SetControlAttribute(GetDecoratedName(UndoLinkControl), "Visible", false);


                        result += SwapProgressStatistics();
                    }

                }
                else
                {
                    result = OpenMessageBox(ServerApplication.Strings.LoadLocalString("CannotResume", this),
                                                        CmdShowMessageBox.MessageBoxType.Error);
                }
            }
            return result;
        }

        #region UPDATE BILL RUN

        /// <summary>
        /// Method to update resume BillRun
        /// </summary>
        private Welririx.Core.Result UpdateBillRunForResume(IBillRun billRun)
        {

            // Order matters. The schedule is set to start now, and the run is saved with task
            // status Processing. IsResumeMode is then set on the component, which
            // SwapProgressStatistics reads later in this request. Next the task condition gets the
            // run key and resume flag and is saved. Only after that succeeds is the task enqueued,
            // the start date shown and SUCCESSFULLResumed displayed with "now" appended.
            Result result = Result.Success;

            result += SetToRunNow();

            if (result.IsSuccess)
            {
                if (billRun != null)
                {
                    billRun.Schedule.TaskStatus = BatchTaskStatus.Processing;
                    result += billRun.Update();
                    billRun.IsResumeMode = true;

                    // GetCondition and SetCondition are both keyed by the run key, so the changed
                    // condition is written back under the same key before the task is saved.
                    BillRunTaskCondition taskCondition = billRun.Schedule.Task.GetCondition<BillRunTaskCondition>(billRun.BillRunKey);
                    taskCondition.BillRunKey = billRun.BillRunKey;
                    taskCondition.IsResumeMode = true;
                    billRun.Schedule.Task.SetCondition(taskCondition, billRun.BillRunKey);

                    result += billRun.Schedule.Task.Update();

                    if (result.IsSuccess)
                    {

                        BatchManagerProxy.EnqueueWelririxBatchTask(billRun.BillRunKey, billRun.Schedule);
                    }

                    if (result.IsSuccess)
                    {
                        SetControlValueContaining(StartDateTimeControl, billRun.Schedule.TimeSchedule.StartingDate);
                        String message = "SUCCESSFULLResumed";
                        result += LoadLocalString(ref message, message);
                        result += OpenMessageBox(message + "now",
                                     CmdShowMessageBox.MessageBoxType.Information);
                    }
                }
                else
                {
                    result += new Result(this,
                   AppletResultCodes.NULLComponent,
                   ResultSeverity.Abort,
                  "BillRun component is null in UpdateBillRunSchedule");
                }
            }

            return result;

        }

        /// <summary>
        /// Changes only the in-memory schedule (start now, immediate type, active status); saving
        /// is left to the caller's Update calls.
        /// </summary>
        private Welririx.Core.Result SetToRunNow()
        {
            Result result = Result.Success;
            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {
                billRun.Schedule.TimeSchedule.StartingDate = DateTime.Now;
                billRun.Schedule.TimeSchedule.ScheduleType = TimeScheduleType.Immediate;
                billRun.Schedule.ScheduleStatus = BatchScheduleStatus.Active;
            }
            else
            {
                result += new Result(this,
               AppletResultCodes.NULLComponent,
               ResultSeverity.Abort,
              "BillRun component is null in SetToRunNow");
            }

            return result;
        }


        /// <summary>
        /// Copies the checkbox choices onto the run and makes sure the task condition holds the run
        /// key, then branches on the schedule record. With a schedule, the start is applied to the
        /// task when scheduling for later; if any activity is ticked, the run is saved and a
        /// success box opens whose OK calls PostScheduleBillRun. Without a schedule record,
        /// ProcessBillRun runs in this request and either outcome opens a box whose OK calls
        /// ShowProgressSection.
        /// </summary>
        private Welririx.Core.Result UpdateBillRun()
        {
            Result result = Result.Success;
            bool isBillRunActivitySelected = false;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {

                result += SetBillRunActivityFlag(billRun, out isBillRunActivitySelected);

                if (result.IsSuccess)
                {
                    result += ValidateExistingBillRunKeyInCondition(billRun);

                    if (result.IsSuccess && !(billRun.Schedule.IsNullRec))
                    {
                        DateTime scheduled = ServerApplication.GetDateNow();
                        // scheduled starts as the server's current time and is replaced by the
                        // form's date only when the start is scheduled for later.
                        if (!(RunNow))
                        {
                            result += SetBillRunTimeSchedule(out scheduled);

                        }
                        if (result.IsSuccess)
                        {
                            if (isBillRunActivitySelected)
                            {
                                // Update is used when running now, UpdateBillRunSchedule when a
                                // later start was chosen.
                                result += RunNow == true ? billRun.Update() : billRun.UpdateBillRunSchedule();
                                if (result.IsSuccess)
                                {
                                    SetControlValueContaining(StartDateTimeControl, billRun.Schedule.TimeSchedule.StartingDate);
                                    string message = ServerApplication.Strings.LoadLocalString("SUCCESSFULLScheduled", this);
                                    // The message text is followed directly by the scheduled
                                    // DateTime in its default string form.
                                    result += OpenMessageBox(message + scheduled,
                                                        CmdShowMessageBox.MessageBoxType.Information,
                                                        PostScheduleBillRun, CmdShowMessageBox.MessageBoxButton.OK);
                                }

                            }
                            else
                            {
                                result += DisplayMessage("NOTSELECTEDBillRunActivity", NullDefault.StringDefault, CmdShowMessageBox.MessageBoxType.Information);

                            }
                        }
                    }
                    else if (result.IsSuccess && (billRun.Schedule.IsNullRec))
                    {
                        result += billRun.ProcessBillRun();
                        if (!result.IsSuccess)
                        {
                            string message = ServerApplication.Strings.LoadLocalString("ProcessFailed", this);
                            result += OpenMessageBox(message,
                                                 CmdShowMessageBox.MessageBoxType.Exclamation,
                                                ShowProgressSection, CmdShowMessageBox.MessageBoxButton.OK);
                        }
                        else
                        {
                            string message = ServerApplication.Strings.LoadLocalString("ProcessFinished", this);
                            result += OpenMessageBox(message,
                                                 CmdShowMessageBox.MessageBoxType.Information,
                                                 ShowProgressSection, CmdShowMessageBox.MessageBoxButton.OK);
                        }

                    }
                }
            }
            else
            {
                result += new Result(this,
               AppletResultCodes.NULLComponent,
               ResultSeverity.Abort,
              "BillRun component is null in UpdateBillRunSchedule");
            }

            return result;
        }

        /// <summary>
        /// OK callback of the scheduled message. Only a run-now request is enqueued here, followed
        /// by the progress view; this method does not enqueue a scheduled run.
        /// </summary>
        public Welririx.Core.Result PostScheduleBillRun(params object[] args)
        {
            Result result = Result.Success;

            if (RunNow)
            {
                IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
                BatchManagerProxy.EnqueueWelririxBatchTask(billRun.BillRunKey, billRun.Schedule);
                this.ShowProgressSection();
            }

            return result;
        }

        /// <summary>
        /// Disables Generate and shows the progress view. It is the OK callback after
        /// ProcessBillRun and is also called after a run-now request is enqueued.
        /// </summary>
        public Welririx.Core.Result ShowProgressSection(params object[] args)
        {
            Welririx.Core.Result result = DisableNavigationButton(GenerateButtonControl, true);
            result += SwapProgressStatistics();
            return result;
        }

        /// <summary>
        /// When the task key is not 1 and the condition's run key is 1 or less, the condition gets
        /// this run's key and the task is saved, with the save result replacing Success. Otherwise
        /// nothing is written.
        /// </summary>
        private Welririx.Core.Result ValidateExistingBillRunKeyInCondition(IBillRun billRun)
        {
            Result result = Result.Success;

            BillRunTaskCondition billRunCondition = billRun.Schedule.Task.GetCondition<BillRunTaskCondition>(billRun.BillRunKey);

            if (billRun.Schedule.Task.TaskKey != 1 && billRunCondition.BillRunKey <= 1)
            {
                billRunCondition.BillRunKey = billRun.BillRunKey;
                billRun.Schedule.Task.SetCondition(billRunCondition, billRun.BillRunKey);
                result = billRun.Schedule.Task.Update();
            }

            return result;
        }

        /// <summary>
        /// Reads the start date from the form; the DateTime default is taken as the server's
        /// current time. VerifyScheduleDate may adjust the value through its ref argument. The task
        /// is then scheduled to run at that date and saved, and the final date is passed back
        /// through scheduled for the success message.
        /// </summary>
        private Welririx.Core.Result SetBillRunTimeSchedule(out DateTime scheduled)
        {

            Result result = Result.Success;
            scheduled = NullDefault.DateTimeDefault;
            result += GetFormControlValue(StartDateTimeControl, ref scheduled);

            if (result.IsSuccess)
            {
                if (scheduled.Equals(NullDefault.DateTimeDefault))
                {
                    scheduled = ServerApplication.GetDateNow();
                }

                IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;

                if (billRun != null)
                {

                    result += scheduled.VerifyScheduleDate(ref scheduled);

                    if (result.IsSuccess)
                    {
                        result += billRun.Schedule.Task.ScheduleToRun(scheduled, billRun.BillRunKey, billRun.Schedule);

                        result += billRun.Schedule.Task.Update();

                    }
                }
                else
                {
                    result += new Result(this,
                   AppletResultCodes.NULLComponent,
                   ResultSeverity.Abort,
                  "BillRun component is null in SetBillRunTimeSchedule");
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the checkboxes in order: Recalculate, Refresh Mail To, Output, Post. Each value is
        /// copied to its flag only while every read so far succeeded, so after a missing control
        /// the remaining flags keep their old values. A successful Recalculate read always sets
        /// IsCalculated to true. isBillRunActivitySelected is true when any copied box was checked.
        /// </summary>
        private Welririx.Core.Result SetBillRunActivityFlag(IBillRun billRun, out bool isBillRunActivitySelected)
        {
            Result result = Result.Success;
            bool booleanResult = false;
            bool isActivitySelected = false;

            result += GetFormControlValue(ReCalculateButtonControl, ref booleanResult);

            if (result.IsSuccess)
            {
                billRun.IsCalculating = booleanResult;
                billRun.IsCalculated = true;
                isActivitySelected = isActivitySelected || booleanResult;
            }

            result += GetFormControlValue(RefreshMailToButtonControl, ref booleanResult);

            if (result.IsSuccess)
            {
                billRun.IsRefreshBillMailToInfo = booleanResult;
                isActivitySelected = isActivitySelected || booleanResult;
            }

            result += GetFormControlValue(OutputBillButtonControl, ref booleanResult);

            if (result.IsSuccess)
            {
                billRun.IsOutputting = booleanResult;
                isActivitySelected = isActivitySelected || booleanResult;
            }

            result += GetFormControlValue(PostBillsButtonControl, ref booleanResult);

            if (result.IsSuccess)
            {
                billRun.IsPosting = booleanResult;
                isActivitySelected = isActivitySelected || booleanResult;
            }

            isBillRunActivitySelected = isActivitySelected;
            return result;
        }
        #endregion

        #region Swap

        /// <summary>
        /// Locks the four checkboxes and the start date field first, then swaps the progress view
        /// in. The swap is skipped only when ResumeMode is true and the run's IsResumeMode is
        /// false. Both false, or both true, still swap.
        /// </summary>
        private Welririx.Core.Result SwapProgressStatistics()
        {
            Welririx.Core.Result result = Result.Success;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;

            bool resumeMode = Converter.StringToBoolean(Converter.CastToString(GetStateValue(ResumeMode)));

            if (result.IsSuccess)
            {
                IList<string> controls = new List<string>() { ReCalculateButtonControl, RefreshMailToButtonControl, PostBillsButtonControl, OutputBillButtonControl, StartDateTimeControl };
                result += EnableBillRunActivityParameters(controls, false);
            }

            if (result.IsSuccess)
            {
                // Swap the UCC controls under Progress statictics only if the client has not clicked on 
                // the historical canceled selected run or new BillRun process has been started.
                if ((!(resumeMode)) || (billRun.IsResumeMode))
                {
                    result += SwapProgressControl();
                }
            }

            return result;
        }

        /// <summary>
        /// The slot ID is the saved decorator prefix plus uccBillRunProgress. The slot receives the
        /// blank control first and the progress control only if that swap worked.
        /// </summary>
        private Welririx.Core.Result SwapProgressControl()
        {
            Result result = Result.Success;

            string decoratorControlId = NullDefault.StringDefault;

            GetStringStateValue(DecoratorId, ref decoratorControlId);

            result += this.SwapView(decoratorControlId + ProgressSwapControl, PagePath + "/BillRunAppletBlank.ascx");

            if (result.IsSuccess)
            {
                result += this.SwapView(decoratorControlId + ProgressSwapControl, PagePath + "/" + BillRunProgress);
            }
            return result;
        }

        #endregion

        #region UTILITY METHOD

        /// <summary>
        /// Queues a client command for an internal button; true disables it, false enables it.
        /// </summary>
        private Welririx.Core.Result DisableNavigationButton(string p_strBtnName, bool p_bDisable)
        {
            Welririx.Core.Result result = Result.Success;

            result += Page.AddCommand(new CmdSetInternalButtonDisabled(p_strBtnName, p_bDisable));

            return result;
        }

        /// <summary>
        /// Displays exception messages on the UI.
        /// </summary>
        private Welririx.Core.Result DisplayMessage(string messageId, string controlId, CmdShowMessageBox.MessageBoxType boxType)
        {
            // Looks up messageId as a local string. With no control ID the text opens in a message
            // box; every call in this class passes NullDefault.StringDefault. Otherwise the text
            // is set as that control's validation message. Any failure adds an Abort result with
            // FAILEDGeneric.
            Result result = Result.Success;

            string message = ServerApplication.Strings.LoadLocalString(messageId, this);

            if (controlId.Equals(NullDefault.StringDefault))
            {
                result += OpenMessageBox(message, boxType);
            }
            else
            {
                result += Page.AddCommand(new CmdSetValidationMsg(controlId, message));
            }

            if (!(result.IsSuccess))
            {
                result += new Result(this,
                AppletResultCodes.FAILEDGeneric,
                ResultSeverity.Abort,
               "Display Message failed in DisplayMessage.");
            }

            return result;
        }

        /// <summary>
        /// Prepares the BillRun for display purpose
        /// </summary>
        private Welririx.Core.Result DisplayBillRunKeyDescription()
        {
            // Loads the run, then writes "RUN # " plus its key (for example "RUN # 42") and the
            // description into the header. The load result, NoDataFound included, is returned so
            // callers can show RecordNotFound. Each control is set directly when FindControl finds
            // it, else through SetControlValue.
            Result result = Result.Success;
            result += LoadBillRun();
            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;

            if (billRun != null)
            {
                string resultString = "RUN # " + Converter.CastToString(billRun.BillRunKey);

                Label billRunKey = FindControl(BillRunKeyControl) as Label;
                if (billRunKey != null)
                {
                    billRunKey.Text = resultString;
                }
                else
                {
                    result += SetControlValue(BillRunKeyControl, resultString);
                }

                EditBox billRunDescription = FindControl(BillRunDescriptionControl) as EditBox;
                if (billRunDescription != null)
                {
                    billRunDescription.Text = billRun.Description;
                }
                else
                {
                    result += SetControlValue(BillRunDescriptionControl, billRun.Description);
                }
            }
            else
            {
                result += new Result(this,
               AppletResultCodes.NULLComponent,
               ResultSeverity.Abort,
              "BillRun component is null in DisplayBillRunKeyDescription");
            }

            return result;
        }

        /// <summary>
        /// Method to display tabs under the BRM infoviewer
        /// </summary>
        private Welririx.Core.Result DisplaySelectedBillRunInformation(int billRunKey)
        {
            // Points the component at the new key, reloads the header and returns early on failure
            // or NoDataFound. The tab saved under CurrentTab is then rendered again with no key,
            // so its default tab ID is filled. With no saved tab, or an unknown value, no tab is
            // redrawn.
            Result result = Result.Success;

            IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;
            if (billRun != null)
            {
                billRun.BillRunKey = billRunKey;

                if (!result.IsSuccess) { return result; }

                result += DisplayBillRunKeyDescription();

                if (!result.IsSuccess || result.IsNoDataFound) { return result; }
                // Refresh which tab (Satus, Bill, Exceptions, Log ?)
                string tabValue = NullDefault.StringDefault;
                GetStringStateValue(CurrentTab, ref tabValue);

                switch (tabValue)
                {
                    case StatusTab:
                        result += RenderStatusTab();
                        break;
                    case BillsTab:
                        result += RenderBillsTab();
                        break;
                    case ExceptionTab:
                        result += RenderExceptionTab();
                        break;
                    case LogTab:
                        result += RenderBatchLogTab();
                        break;
                }

            }
            else
            {
                result += new Result(this,
               AppletResultCodes.NULLComponent,
               ResultSeverity.Abort,
              "BillRun component is null in DisplaySelectedBillRunInformation");

            }

            return result;

        }

        /// <summary>
        /// Missing state reads as false. A stored value is cast straight to Boolean, so it must
        /// have been saved as a bool.
        /// </summary>
        private void GetBoolStateValue(string p_strStateObject, ref bool p_bStateValue)
        {
            Boolean bool_Value = false;

            Object obj_StateValue = GetStateValue(p_strStateObject);

            if (obj_StateValue != null)
            {
                bool_Value = (Boolean)obj_StateValue;
            }

            p_bStateValue = bool_Value;
        }

        /// <summary>
        /// Missing state reads as 0; any stored numeric value is converted with Convert.ToInt64.
        /// </summary>
        private void GetLongStateValue(string p_strStateObject, ref Int64 p_dStateValue)
        {
            Int64 dLong_value = 0;
            Object obj_StateValue = GetStateValue(p_strStateObject);

            if (obj_StateValue != null)
            {
                dLong_value = Convert.ToInt64(obj_StateValue);
            }

            p_dStateValue = dLong_value;
        }

        /// <summary>
        /// Method to convert control value to form
        /// </summary>
        private Welririx.Core.Result GetFormControlValue(string controlId, ref bool controlValue)
        {
            // Reads the decorated control's value and casts it to bool. A null value leaves
            // controlValue unchanged and adds NOTFOUNDControl with Abort severity.
            Result result = Result.Success;

            object controlValueContaining = GetControlValue(GetDecoratedName(controlId));
            if (controlValueContaining != null)
            {
                controlValue = (Boolean)controlValueContaining;
            }
            else
            {
                result += new Result(this,
                AppletResultCodes.NOTFOUNDControl,
                ResultSeverity.Abort,
               "Control " + controlId + " value is null in GetFormControlValue");
            }
            return result;
        }

        /// <summary>
        /// Method to get control
        /// </summary>
        private Welririx.Core.Result GetFormControlValue(string p_ControlID, ref DateTime p_ControlValue)
        {
            // DateTime counterpart of the bool overload, converting with Convert.ToDateTime.
            Result result = Result.Success;

            object controlValueContaining = GetControlValue(GetDecoratedName(p_ControlID));
            if (controlValueContaining != null)
            {
                p_ControlValue = Convert.ToDateTime(controlValueContaining);
            }
            else
            {
                result += new Result(this,
                AppletResultCodes.NOTFOUNDControl,
                ResultSeverity.Abort,
               "Control " + p_ControlID + " value is null in GetFormControlValue");
            }

            return result;
        }

        /// <summary>
        /// Method to get stored State value
        /// </summary>
        private void GetStringStateValue(string p_strStateObject, ref string p_strStateValue)
        {
            // Missing state reads as NullDefault.StringDefault; any stored value is converted with
            // Converter.CastToString.
            string str_Value = NullDefault.StringDefault;

            Object obj_StateValue = GetStateValue(p_strStateObject);

            if (obj_StateValue != null)
            {
                str_Value = Converter.CastToString(obj_StateValue);
            }

            p_strStateValue = str_Value;
        }

        /// <summary>
        ///Determines the total time of BillRun
        /// </summary>
        private String GetFormatedTime(TimeSpan timeSpan)
        {

            // Fills the TotalTime string with the hours, the minutes within the hour and the
            // seconds within the minute. Each comes from Math.Abs, so a negative span prints as
            // positive. For 1 h 30 min 45 s, TotalMinutes is 90.75 and 90.75 % 60 gives 30.75
            // before conversion to int; TotalSeconds 5445 % 60 gives 45.
            return ServerApplication.Strings.LoadLocalString(TotalTime, this, new[] { Converter.CastToInt(Math.Abs(timeSpan.TotalHours)).ToString(),
                  Converter.CastToInt(Math.Abs(timeSpan.TotalMinutes) % 60).ToString(), Converter.CastToInt(Math.Abs(timeSpan.TotalSeconds) % 60).ToString() });
        }

        /// <summary>
        /// set the grid for titles
        /// </summary>
        private Welririx.Core.Result SetGridTitle(string p_strGridName, string p_strTitle)
        {
            // Sets the title only on a server-side Grid; when none is found, NOTFOUNDControl with
            // Abort severity is returned.
            Result result = Result.Success;

            Grid grid = FindControl(p_strGridName) as Grid;
            if (grid != null)
            {
                grid.Title = p_strTitle;
            }
            else
            {
                result += new Result(this,
                    AppletResultCodes.NOTFOUNDControl,
                    ResultSeverity.Abort,
                   "Unable to get grid in  SetGridTitle().");
            }
            return result;
        }

        #endregion

        #region Action links rendering


        /// <summary>
        /// Render ResumeReverseUndo Link ucc.
        /// </summary>
        private Welririx.Core.Result DisplayLinksMainSection()
        {
            // Swaps the link control into its slot, hides Resume, Reverse and Undo, then shows
            // links according to the run. Interim and other run types follow separate rules.
            // Afterwards, when CheckBillLatest says the run is not the latest, Reverse and Undo
            // are hidden again while Resume keeps its state.
            Result result = Result.Success;
            result += SwapView(ResumeReverseUndo, PagePath + "/" + ResumeReverseLink);
            if (result.IsSuccess)
            {
                Label resumeLabel = FindControl(ResumeLinkControl) as Label;
                Label reverseLabel = FindControl(ReverseLinkControl) as Label;
                Label undoLabel = FindControl(UndoLinkControl) as Label;

                if ((resumeLabel != null) && (reverseLabel != null) && (undoLabel != null))
                {

                    // Every link starts hidden; the rules below set the ones that apply.
                    resumeLabel.Visible = false;
                    reverseLabel.Visible = false;
                    undoLabel.Visible = false;

                    IBillRun billRun = CompList.GetByID(Billrun) as IBillRun;

                    if (billRun != null)
                    {
                        if (!(billRun.IsLoaded))
                        {
                            result += billRun.LoadByKey();
                        }

                        if (result.IsSuccess && (!(result.IsNoDataFound)))
                        {
                            bool canBeReversed = false;
                            bool billIsReversed = false;

                            // CheckBillReversed runs only when BillIsInDelinquent succeeded;
                            // otherwise billIsReversed stays false.
                            result += billRun.BillIsInDelinquent(ref canBeReversed);
                            if (result.IsSuccess)
                            {
                                result += billRun.CheckBillReversed(ref billIsReversed);
                            }

                            // Interim rules: a reversed run shows nothing. When canBeReversed,
                            // only Undo is shown, and only for an unposted run whose bills are not
                            // reversed. Otherwise, if the run has any activity, Reverse is shown,
                            // plus Undo unless bills were reversed. Resume is never shown for
                            // interim runs.
                            if (billRun.RunType == BillRunType.Interim)
                            {
                                var billRunActivities = NewComponent<IBillRunActivityCollection>(CurrentUser);

                                if (billRunActivities == null)
                                {
                                    result += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Abort,
                                       "BillRunActivityCollection component is null in DisplayLinksMainSection");
                                }
                                else
                                {
                                    result += billRunActivities.LoadBillRunActivityCollection(billRun.BillRunKey);

                                    if (billRun.IsReversed)
                                    {
                                        resumeLabel.Visible = false;
                                        undoLabel.Visible = false;
                                        reverseLabel.Visible = false;
                                    }
                                    else if (canBeReversed)
                                    {
                                        resumeLabel.Visible = false;
                                        if (!(billRun.IsPosted)
                                            && !(billIsReversed))
                                        {
                                            undoLabel.Visible = true;
                                        }
                                        reverseLabel.Visible = false;
                                    }
                                    else if (result.IsSuccess && billRunActivities.Count > 0)
                                    {
                                        resumeLabel.Visible = false;
                                        reverseLabel.Visible = true;
                                        if (!(billIsReversed))
                                        {
                                            undoLabel.Visible = true;
                                        }
                                    }
                                }

                            }
                            else
                            {
                                var billRunActivities = NewComponent<IBillRunActivityCollection>(CurrentUser);

                                if (billRunActivities == null)
                                {
                                    result += new Result(this,
                                      AppletResultCodes.NULLComponent,
                                      ResultSeverity.Abort,
                                     "BillRunActivityCollection component is null in DisplayLinksMainSection");
                                }
                                else
                                {
                                    result += billRunActivities.LoadBillRunActivityCollection(billRun.BillRunKey);
                                    if (result.IsSuccess)
                                    {
                                        // Non-interim: Resume is shown whenever
                                        // CheckIfResumeApplicable says so, and ResumeMode is
                                        // stored as "True" for OnClickRecalculate and the status
                                        // render.
                                        bool resumeApplicable = false;
                                        result = billRun.CheckIfResumeApplicable(ref resumeApplicable);
                                        if (resumeApplicable)
                                        {
                                            resumeLabel.Visible = true;
                                            SaveStateValue(ResumeMode, "True");
                                        }

                                        // The first matching rule applies. A reversed run hides
                                        // Undo and Reverse. canBeReversed hides Resume and shows
                                        // Undo for an unposted run with unreversed bills. A posted
                                        // run follows the block below. A Processing run without
                                        // resume hides both. Any other run shows Undo unless its
                                        // bills were reversed.
                                        if (billRun.IsReversed)
                                        {
                                            undoLabel.Visible = false;
                                            reverseLabel.Visible = false;
                                        }
                                        else if (canBeReversed)
                                        {
                                            resumeLabel.Visible = false;
                                            if (!(billRun.IsPosted)
                                                && !(billIsReversed))
                                            {
                                                undoLabel.Visible = true;
                                            }
                                            reverseLabel.Visible = false;
                                        }
                                        else if (billRun.IsPosted)
                                        {
                                            // Posted and not processing: Reverse is shown only
                                            // when Resume is hidden. Undo is shown unless bills
                                            // were reversed, and for a run without a second
                                            // posting step only when the run type is not
                                            // ReverseBillRun. Posted and processing: Reverse, and
                                            // Undo unless bills were reversed.
                                            if (billRun.Schedule.TaskStatus != BatchTaskStatus.Processing)
                                            {
                                                if (!(resumeLabel.Visible))
                                                {
                                                    reverseLabel.Visible = true;
                                                }
                                                if (billRun.WasSecondStepPosted)
                                                {
                                                    if (!(billIsReversed))
                                                    {
                                                        undoLabel.Visible = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (billRun.RunType != BillRunType.ReverseBillRun)
                                                        if (!(billIsReversed))
                                                        {
                                                            undoLabel.Visible = true;
                                                        }
                                                }
                                            }
                                            else
                                            {
                                                reverseLabel.Visible = true;
                                                if (!(billIsReversed))
                                                {
                                                    undoLabel.Visible = true;
                                                }
                                            }
                                        }
                                        else if ((billRun.Schedule.TaskStatus == BatchTaskStatus.Processing) && (!(resumeApplicable)))
                                        {
                                            undoLabel.Visible = false;
                                            reverseLabel.Visible = false;
                                        }
                                        else if (!(billIsReversed))
                                        {
                                            undoLabel.Visible = true;
                                        }
                                    }
                                    else
                                    {
                                        result += new Result(this,
                            AppletResultCodes.FAILEDload,
                            ResultSeverity.Abort,
                           "Unable to load BillRunActivityCollection in DisplayLinksMainSection().");

                                    }
                                }
                            }

                            if (result.IsSuccess)
                            {
                                bool recentBillRun = false;
                                // Applies to both run types: a run that is not the latest loses
                                // its Reverse and Undo links.
                                result += billRun.CheckBillLatest(ref recentBillRun);
                                if (!(recentBillRun))
                                {
                                    reverseLabel.Visible = false;
                                    undoLabel.Visible = false;
                                }
                            }
                        }
                        else
                        {
                            result += new Result(this,
                            AppletResultCodes.FAILEDload,
                            ResultSeverity.Abort,
                           "Unable to load BillRun object in DisplayLinksMainSection().");
                        }
                    }
                    else
                    {
                        result += new Result(this,
                            AppletResultCodes.NULLComponent,
                            ResultSeverity.Abort,
                           "BillRun object is null in complist in DisplayLinksMainSection().");
                    }
                }
                else
                {
                    result += new Result(this,
                    AppletResultCodes.NOTFOUNDControl,
                    ResultSeverity.Abort,
                   "Either Resume  or Reverese or Undo link controls not found in DisplayLinksMainSection().");
                }
            }
            else
            {
                result += new Result(this,
                AppletResultCodes.NOTFOUNDControl,
                ResultSeverity.Abort,
               "UCCResumeReverseUndo was not found in DisplayLinksMainSection().");
            }

            return result;
        }
        #endregion


        #region CreateBillRunBatchTask
        /// <summary>
        /// Create a billrun batch task to perform the reverse/undo bill run operation.
        /// </summary>
        private Result CreateReverseUndoBillRunTask(int billRunKey, BillRunType runtype)
        {
            // Builds and starts a batch job. An immediate time schedule is saved first to get its
            // key. A task named for the undo or reverse job is saved next and given the run key as
            // its condition. Then a schedule tying task, time schedule and server is saved as
            // Active, and only after that is it enqueued and the batch status applet opened. A
            // failed time schedule or task save stops everything after it.
            Result result = Result.Success;
            ISchedule schedule = (ISchedule)this.NewComponent("Welririx.Core.BatchProcessing.Schedule", this.CurrentUser);

            ITask task = (ITask)this.NewComponent("Welririx.Core.BatchProcessing.Task", this.CurrentUser);
            schedule.TimeSchedule.ScheduleType = TimeScheduleType.Immediate;
            schedule.TimeSchedule.NextScheduleDate = DateTime.Now;
            schedule.TimeSchedule.StartingDate = DateTime.Now;
            result = schedule.TimeSchedule.Add();
            if (result.IsSuccess)
            {
                int timeScheduleKey = schedule.TimeSchedule.TimeScheduleKey;

                // Any run type other than UndoBillRun produces the reverse task.
                if (runtype == BillRunType.UndoBillRun)
                {
                    task.TaskName = "UndoBillRun";
                    task.Moniker = "Welririx.Billing.UndoBillRun";
                    task.TaskType = "UndoBill";
                }
                else
                {
                    task.TaskName = "ReverseBillRun";
                    task.Moniker = "Welririx.Billing.ReverseBillRun";
                    task.TaskType = "RevBill";
                }
                result += task.Add();
                if (result.IsSuccess)
                {
                    //Updating billrun key.
                    task.Condition = billRunKey.ToString();
                    result += task.Update();

                    // Task and time schedule keys come from the records saved above. The server
                    // key comes from GetServer and is 0 when no server was found.
                    schedule.Task.TaskKey = task.TaskKey;
                    schedule.TimeSchedule.TimeScheduleKey = timeScheduleKey;
                    schedule.ScheduleStatus = BatchScheduleStatus.OnHold;
                    schedule.Server.ServerKey = GetServer();
                    schedule.ScheduleStatus = BatchScheduleStatus.Active;
                    result += schedule.Add();
                    if (result.IsSuccess)
                    {
                        // Enqueued only after the schedule was saved. The child applet is opened
                        // with this task key and server key.
                        BatchManagerProxy.EnqueueWelririxBatchTask(schedule);
                        result += CallChildApplet(
                           "Welririx.Core.BatchProcessing.BatchManagerStatusApplet", null,
                       schedule.Task.TaskKey, schedule.Server.ServerKey, true);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the defaut batch server.
        /// If not found the task will be queued to the first available server.
        /// </summary>
        private Int32 GetServer()
        {
            // Returns the key of the first server flagged as default, else the first server in the
            // loaded collection, else 0 when the collection is empty or could not be created.
            Int32 serverK = 0;
            //get collection of servers
            IServerCollection serverColl = ServerApplication.NewComponent("Welririx.Core.BatchProcessing.ServerCollection", this.CurrentUser) as IServerCollection;
            if (serverColl != null)
            {
                serverColl.Load();
                //Get the default server from the server collection
                foreach (IServer server in serverColl)
                {
                    if (server.IsDefault)
                    {
                        serverK = server.ServerKey;
                        break;
                    }
                }
                //If default server not found then get the first available server from the collection.
                if (serverK == 0 && serverColl.Cast<IServer>().Any())
                {
                    serverK = serverColl[0].ServerKey;
                }
            }
            return serverK;
        }
        #endregion



    }
}
