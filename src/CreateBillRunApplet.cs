/*
 * Drives a web screen that sets up, starts and monitors billing runs. It keeps one bill-run
 * component in the applet's component list under a fixed ID and fills it from form controls and
 * popup results. It then either schedules the run as a batch task or, in interim mode, processes
 * it at once for a single account. A boolean state flag selects the mode: SetDefaultValues creates
 * the component and sets the flag to false, and the one-argument InitView sets it to true and
 * stores the account key. InitialLoad uses the stored current-page value to lay out either the
 * creation page or the summary page. The refresh handler reloads the run and, depending on its
 * status, either moves to the summary page after saving elapsed and completion times in state, or
 * updates progress labels in place.
 */
using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Extensions;
using Welririx.Core.Business;
using Welririx.Core.BatchProcessing;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.MeterManagement.Water;
using Welririx.Resources;

namespace Welririx.Billing
{
	public class CreateBillRunApplet : Welririx.UI.Web.VisualApplet
	{
        #region Members

		/// <summary>
		/// Codes given to each Result this applet builds for its own failures, such as a missing
		/// component, a missing control, a failed message display or a caught cast exception.
		/// </summary>
		private struct AppletResultCodes
			{
				public const Int64 NULLComponent	= 0;
				public const Int64 NOTFOUNDControl	= 1;
				public const Int64	FAILGeneric		= 2;
				public const Int64	EXCEPTIONSystem	= 3;
				public const Int64 EXPIREDDateTime	= 4;
				public const Int64 EXCEPTIONBillRun = 5;
				public const Int64 NOTFOUNDData = 6;
			}

        // Component Section
        private const string _BILLRUN = "BillRun";
		/// <summary>
		/// Moniker passed to NewComponent in SetDefaultValues; the created component is stored in
		/// CompList under the "BillRun" ID, and every other method fetches it back by that ID
		/// rather than keeping a field.
		/// </summary>
		private const string _BILLRUN_Moniker = "Welririx.Billing.BillRun";
		/// <summary>
		/// Each of ValidateBillType, AssignFirstInterimBillType and LoadBillTypeFamily creates a
		/// fresh collection from this moniker, so no bill type list is cached between requests.
		/// </summary>
		private const string _BILLTYPES_Moniker = "Welririx.Billing.BillTypeCollection";
		private const string _TASKLOG_Moniker = "Welririx.Core.BatchProcessing.TaskLog";
        
        // External Section
        
        private const string _INFOVIEWERAPPLET_Moniker = "Welririx.Billing.BillRunInfoviewerApplet";
		/// <summary>
		/// Opened by OnClickBillTypePopup; its selection comes back through OnBillTypePopupClose as
		/// a GridState in the first parameter.
		/// </summary>
		private const string _BILLTYPEPOPUPAPPLET_Moniker = "Welririx.Billing.TransactionLookupBillTypePopupApplet";
		/// <summary>
		/// Opened by OnClickRoutePopup with a page title and the current route ID;
		/// OnRoutePopupClose reads the chosen route key from its result.
		/// </summary>
		private const string _ROUTEPOPUPAPPLET_Moniker = "Welririx.Billing.BillRunRoutePopupApplet";
        
        // Configuration File Section
        private const string _TASKNAME_XMLNode = "CreateBillRunInputs";
		/// <summary>
		/// Written to billRun.Schedule.Task.Moniker in CreateTimeSchedule, together with the task
		/// name and server key read from configuration.
		/// </summary>
		private const string _RUNMoniker = "Welririx.Billing.BillRunSchedule";

		private enum BillRunSchedule
		{
			Schedule = 1,
			Timeout = 2
		} 
        // Page URL / Windows Forms Assembly Name Section
        private const string _BILLRUN_Page = "/CreateBillRunPage.aspx";
		private const string _SUMMARY_Page = "/BillRunSummary.aspx";
        
        // User Control Section
       private const string _BILLRUNSCHEDULE_UC				= "/BillRunSchedulePage.ascx";
		private const string _BILLRUNPROGRESS_UC				= "/BillRunProgress.ascx";
		/// <summary>
		/// Unlike its neighbours this is the ID of the container control, not a path; the three
		/// .ascx paths below are what SwapView loads into it, chosen by run type or billing family.
		/// </summary>
		private const string _CRITERIA_UC						= "uccCriteria";
		private const string _BILLRUNCriteria					= "/BillRunCriteria.ascx";
		private const string _BILLRUNCDRCriteria				= "/BillRunCDRCriteria.ascx";
		private const string _BILLRUNBlankCriteria				= "/BillRunAppletBlank.ascx";
        
        // State Management Section
        private const string _COMPLETIONTIME_State = "CompletionTime";
		private const string _ELAPSEDTIME_State = "ElapsedTime";
		/// <summary>
		/// Holds which page the applet last showed. InitialLoad compares it with _BILLRUN_Page and
		/// _SUMMARY_Page to choose its layout, so each successful SetViewPage in this class is
		/// followed by saving the matching page value here.
		/// </summary>
		private const string _CURRENTPAGE_State = "CurrentPage";
        
        // UI Controls Section
    	private const string _NAVBAR_ControlId					= "nbBillRun";
		private const string _ADDRESSROUTE_ControlId			= "ebAddressRoute";
    	/// <summary>
    	/// InitialLoad(string) looks for this ID inside the ID of the user control being loaded,
    	/// and OnClickGenerate swaps the progress control into it after a run starts.
    	/// </summary>
    	private const string _UCCPROGRESS_ControlId				= "uccBillRunProgress";
    	private const string _UCCSCHEDULE_ControlId				= "uccBillRunSchedule";
		private const string _DESCRIPTION_ControlId				= "ebDescription";
		private const string _BILLINGTODATE_ControlId			= "ebBillingToDate";
		private const string _BILLINGFROMDATE_ControlId			= "ebBillingFromDate";
		private const string _OUTPUTBILLS_ControlId				= "cbOutputBills";
		private const string _POSTBILLS_ControlId				= "cbPostBills";
		private const string _PRESELECTEDACCOUNTS_ControlId		= "cbPreSelected";
		private const string _BILLDATE_ControlId				= "ebBillDate";
		private const string _DUEDATE_ControlId					= "ebDueDate";
		private const string _BILLINGSTATUS_ControlId			= "ebBillingStatus";
		private const string _ACCOUNTCLASS_ControlId			= "ebAccountClass";  
		private const string _ACCOUNTAREA_ControlId				= "ebAccountArea";  
		private const string _CYCLE_ControlId					= "ebCycle";  
		private const string _BILLTYPE_ControlId				= "ebBillType"; 
		private const string _STARTDATETIME_ControlId			= "ebBillRunStartDateTime"; 
		private const string _BILLSPERMINUTE_ControlId			= "lblBPM"; 
		private const string _BILLSPROCESSED_ControlId			= "lblProcessedBillsNo";
		private const string _TOTALBILLS_ControlId				= "lblTotalBill";
		private const string _PERCENTPROGRESS_ControlId			= "lblPercentageProgress";
		private const string _PERCENT_ControlId					= "lblPercent";
		/// <summary>
		/// The dropdown's values are BillRunType names; several methods turn the value back into
		/// the enum with Enum.Parse, which throws on any string that is not an enum name.
		/// </summary>
		private const string _RUNTYPE_ControlId					= "dbRunType";
        
        // Map Section
		private const string _INTERIMFROMMAP_BILLRUN			= "InterimBillRun";
        
        // Navbar Buttons Section
		private const string _NAVBARCancel_ControlId			= "btnCancel";
        // Constants
		private const string _SELECTEDRUNTYPE					= "SelectedRunType";
        
        #endregion

        #region Properties

		/// <summary>
		/// Page for the creation screen, relative to the applet's PagePath; InitView, InitView(int)
		/// and RenderCreateBillRun all open it.
		/// </summary>
		protected override string PageUrl
		{
			get
			{
				return this.PagePath + _BILLRUN_Page;
			}
		}

        #endregion

        #region Public Methods
        
        #region Set/Initial/Refresh/Page
        
        /// <summary>
        /// Runs the base defaults first and creates the bill-run component only if they succeeded;
        /// a null component adds a NULLComponent error instead of being stored.
        /// </summary>
        protected override Result SetDefaultValues()
		{
			Result result = Result.Success;

			result += base.SetDefaultValues();
			
			if (result.IsSuccess)
			{
				IBillRun billRun = this.NewComponent(_BILLRUN_Moniker, this.CurrentUser) as IBillRun;
				if (billRun != null)
				{
                    // Every later lookup uses CompList.GetByID(_BILLRUN), so this ID and the
                    // component stored here are shared by the whole applet.
                    CompList.Add(billRun, _BILLRUN);
					// Regular mode is the default; the (bool) casts on this state value elsewhere
					// need it to have been saved, either here or in InitView(int).
					SaveStateValue(_INTERIMFROMMAP_BILLRUN, false);
				}
				else
				{
					result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "Bill Run component is null in SetDefaultValues");
				}
			}
			return result;
		}

		/// <summary>
		/// Clears every state key this applet writes, including the run type saved by
		/// OnClickBillTypePopup, so a new session of the applet starts without stale page or timing
		/// values.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue(_COMPLETIONTIME_State);
			ClearStateValue(_ELAPSEDTIME_State);
			ClearStateValue(_CURRENTPAGE_State);
			ClearStateValue(_INTERIMFROMMAP_BILLRUN);
			ClearStateValue(_SELECTEDRUNTYPE);
		}

		/// <summary>
		/// Shows the creation page in the current view and records it as the current page only when
		/// SetViewPage succeeded.
		/// </summary>
		public override Result InitView()
		{
			Result result = Result.Success;

			result += this.SetViewPage(this.PageUrl);

			if (result.IsSuccess)
			{
				SaveStateValue(_CURRENTPAGE_State, _BILLRUN_Page); 
			}
            
            return result;
		}

		/// <summary>
		/// Opens the creation page in a 710 by 736 window and switches to interim mode, so
		/// InitialLoad will build the single-account layout.
		/// </summary>
		public Result InitView(int iAccountKey)
		{
			Result result = Result.Success;

			result += this.OpenWindow(this.PageUrl, 710, 736);

			if (result.IsSuccess)
			{
				SaveStateValue(_CURRENTPAGE_State, _BILLRUN_Page); 
				SaveStateValue(_INTERIMFROMMAP_BILLRUN, true);
			}
			
			// This runs whether or not OpenWindow succeeded; when no component is found, nothing
			// is set and the result reflects only the window call.
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
			if (billRun != null)
			{
				billRun.Account.AccountKey = iAccountKey;
				billRun.RunType = BillRunType.InterimBillRun;
			}

			return result;
		}

		/// <summary>
		/// After the base load, chooses the layout from the stored current page: on the creation
		/// page the interim flag decides between interim and regular setup, and on the summary page
		/// the saved times are shown. Any other page value adds nothing.
		/// </summary>
		protected override Result InitialLoad()
		{
			Result result = Result.Success;

			result += base.InitialLoad();
			if (result.IsSuccess)
			{
				// CastToString turns the stored page into a string so the Equals calls below can
				// compare it with the two page constants.
				string sCurrentPage = Converter.CastToString(this.GetStateValue(_CURRENTPAGE_State));
				if (sCurrentPage.Equals(_BILLRUN_Page))
				{
					if ((bool)this.GetStateValue(_INTERIMFROMMAP_BILLRUN))
					{
						((Welririx.UI.Web.Controls.Page)this.Page).HeaderTitle = "Create Interim Bill Run";
						// Interim mode gets its own header title and hides the account-selection
						// fields.
						result += this.LoadInterimBillRun();
					}
					else
					{
						result += this.LoadRegularBillRun();
					}
				}
				else if (sCurrentPage.Equals(_SUMMARY_Page))
				{
					// The summary page only shows values that a refresh saved into state before it
					// switched pages.
					result += this.SetBillRunCompletionTime();
				}
			}
			return result;
		}

		/// <summary>
		/// Called when a user control loads; when that control is the progress control, every input
		/// on the creation form is disabled through client commands so the run's settings cannot be
		/// changed while it is shown.
		/// </summary>
		protected override Result InitialLoad(string p_UCCID)
		{
			Result result = Result.Success;
			// IndexOf matches a decorated control ID that contains the plain progress ID, so the
			// prefix added by decoration does not stop the match.
			if (p_UCCID != null && p_UCCID.IndexOf(_UCCPROGRESS_ControlId) >= 0)
			{
				string[] controlIds = new string[] { _BILLTYPE_ControlId, _DESCRIPTION_ControlId, _BILLINGTODATE_ControlId, _BILLINGFROMDATE_ControlId, _OUTPUTBILLS_ControlId, _POSTBILLS_ControlId, _PRESELECTEDACCOUNTS_ControlId, _BILLDATE_ControlId, _DUEDATE_ControlId, _BILLINGSTATUS_ControlId, _ACCOUNTCLASS_ControlId, _ACCOUNTAREA_ControlId, _ADDRESSROUTE_ControlId, _CYCLE_ControlId, _DESCRIPTION_ControlId, _STARTDATETIME_ControlId, _RUNTYPE_ControlId, "rbProcessingMethod" };
                
				for (int i = 0; i < controlIds.Length; i++)
				{
					if (controlIds[i].Equals(_BILLTYPE_ControlId))
					{
						// The bill type box gets an extra attribute so its popup is not offered
						// once the box is disabled.
						result += this.Page.AddCommand(new CmdSetControlAttribute(this.GetDecoratedName(controlIds[i]), "ShowPopupWhenDisabled", false));
					}
					result += this.Page.AddCommand(new CmdSetControlAttribute(this.GetDecoratedName(controlIds[i]), "enabled", false));
				}
			}
			return result;
		}

		/// <summary>
		/// Stores the run type chosen in the dropdown on the component and re-lays out the form:
		/// CDR loads CDR bill types and criteria; Utility and Interim share the utility setup. Any
		/// other value, such as NA, only changes RunType.
		/// </summary>
		public Result OnClickRunType( params object[] items)
		{
			Result result = Result.Success;
			string sRunType = NullDefault.StringDefault;
			result += this.GetFormControlValue(_RUNTYPE_ControlId, ref sRunType);
			if (result.IsSuccess)
			{
				IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
				// Enum.Parse needs the dropdown value to be an exact BillRunType name, which
				// LoadRunTypeDropDown provides by using the names as item values.
				billRun.RunType = (BillRunType)Enum.Parse(typeof(BillRunType), sRunType);
				if (billRun.RunType == BillRunType.CDRBillRun)
				{
					result += this.CDRRunType();
				}
				else if (billRun.RunType == BillRunType.UtilityRun || billRun.RunType == BillRunType.InterimBillRun)
				{
					result += this.UtilityRunType(billRun);
				}
				// Set only when the control value was read successfully.
				this.PerformToWindow = true;
			}
			return result;
		}

		/// <summary>
		/// Handles the bill type popup's close. The first parameter must be a GridState with at
		/// least one selected row; any other input leaves the component unchanged.
		/// </summary>
		public Result OnBillTypePopupClose( params object[] p_BillType)
		{
			Result result = Result.Success;
            
			if(p_BillType != null && p_BillType.Length > 0)
			{
				// The as-cast yields null for anything that is not a GridState, and the null check
				// below then skips loading.
				GridState gridstate = p_BillType[0] as GridState;
                if (gridstate != null && gridstate.SelectedRows.Count > 0)
				{
					result += this.LoadSelectedBillType(ref gridstate);
				}
			}
			// Set even when nothing was selected.
			this.PerformToWindow = true;
            
			return result;
		}

		/// <summary>
		/// Clears the component and returns to an empty creation page so another run can be set up
		/// in the same applet.
		/// </summary>
		public Result OnClickAddAnotherBillRun()
		{
			Result result = Result.Success;
			
			result += this.RenderCreateBillRun();

			return result;
		}

		/// <summary>
		/// Opens the info viewer for the current run's key; when that child closes with any
		/// parameters, OnInfoViewerPopupClose closes this view too.
		/// </summary>
		public Result OnClickBillRunInfoviewer()
		{
			Result result = Result.Success;
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
            if (billRun != null)
            {
                result += this.CallChildApplet(_INFOVIEWERAPPLET_Moniker, new EventDelegate(this.OnInfoViewerPopupClose), new object[1] { billRun.BillRunKey });
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in OnClickBillRunInfoviewer");
            }

			return result;
		}

		/// <summary>
		/// Any non-empty parameter array closes this view; its contents are not inspected.
		/// </summary>
		public Result OnInfoViewerPopupClose(params object[] parameters)
		{
			Result result = Result.Success;

			if (parameters != null && parameters.Length > 0)
			{
				this.CloseView();
			}

			return result;
		}

		/// <summary>
		/// Opens the bill type lookup with the typed text and a second argument that depends on
		/// mode. Interim mode passes the InterimBillRun name. Otherwise the dropdown decides: CDR
		/// passes the int value of BillingFamily.CDR, Utility passes BillingFamily.Utility as an
		/// int, and InterimBillRun passes the run type string. Any other run type opens no popup.
		/// </summary>
		public Result OnClickBillTypePopup()
		{
			Result result = Result.Success;
			string sEntityId = NullDefault.StringDefault;

			// The current text of the bill type box becomes the popup's first argument.
			result += this.GetFormControlValue(_BILLTYPE_ControlId, ref sEntityId);
			
			if ((bool)this.GetStateValue(_INTERIMFROMMAP_BILLRUN))
			{
				// Interim mode skips the dropdown entirely, since LoadInterimBillRun hides it.
				result += this.CallChildApplet(_BILLTYPEPOPUPAPPLET_Moniker, new EventDelegate(this.OnBillTypePopupClose), new object[2] { sEntityId, BillRunType.InterimBillRun.ToString() });
			}
			else
			{
				string sRunType = NullDefault.StringDefault;
				if (result.IsSuccess)
				{
					result += this.GetFormControlValue(_RUNTYPE_ControlId, ref sRunType);
					if (result.IsSuccess)
					{
						// Saved before the popup opens because LoadSelectedBillType and
						// PopulateRunType read the run type from state, not from the dropdown,
						// when the selection comes back.
						this.SaveStateValue(_SELECTEDRUNTYPE, sRunType);
						BillRunType runType = (BillRunType)Enum.Parse(typeof(BillRunType), sRunType);
						if (runType == BillRunType.CDRBillRun)
						{
							// CDR and Utility pass the family as an int, while the interim case
							// passes a string.
							result += this.CallChildApplet(_BILLTYPEPOPUPAPPLET_Moniker, new EventDelegate(this.OnBillTypePopupClose), new object[2] { sEntityId, (int)BillingFamily.CDR });
						}
						else if (runType == BillRunType.InterimBillRun)
						{
							result += this.CallChildApplet(_BILLTYPEPOPUPAPPLET_Moniker, new EventDelegate(this.OnBillTypePopupClose), new object[2] { sEntityId, sRunType });
						}
						else if (runType == BillRunType.UtilityRun)
						{
							result += this.CallChildApplet(_BILLTYPEPOPUPAPPLET_Moniker, new EventDelegate(this.OnBillTypePopupClose), new object[2] { sEntityId, (int)BillingFamily.Utility });
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Runs ValidateBillType so an unknown or wrong-family code gets its validation message
		/// when the field changes.
		/// </summary>
		public Result OnBillTypeChange()
		{
			Result result = Result.Success;
			bool bValid = true;
			result += this.ValidateBillType(out bValid);
			return result;
		}

		/// <summary>
		/// Checks the typed bill type code against the database for the current run type and, on a
		/// match, replaces the component's code and key with those of the first row found. bValid
		/// stays true when there is no component or no code. Once a code is present, bValid becomes
		/// false and turns true only on a match.
		/// </summary>
		public Result ValidateBillType(out bool bValid)
		{
			Result result = Result.Success;
			bValid = true;
			
            IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
			// An unset code counts as valid here; whether the field may be left empty is governed
			// by its Required attribute instead.
			if (billRun != null && billRun.BillType.BillType != NullDefault.StringDefault)
			{
				IBillTypeCollection billTypeCollection = this.NewComponent(_BILLTYPES_Moniker, this.CurrentUser) as IBillTypeCollection;
				string sErrorMsgID = NullDefault.StringDefault;
				// From here on every path that does not find a usable row leaves bValid false.
				bValid = false;
				if (billTypeCollection != null)
				{
					// Interim runs need an active bill type flagged as interim; a match of another
					// kind gets the InvalidInterimBillType message beside the bill type box.
					if (billRun.RunType == BillRunType.InterimBillRun)
					{
						// Loads only ACTIVE bill types matching the code; only the first row of
						// the result is examined.
						result += billTypeCollection.LoadBillTypes(billRun.BillType.BillType, "ACTIVE");
						if (((ICollection)billTypeCollection).Count > 0)
						{
							IBillType interimBillType = (IBillType)((IComponentCollection)billTypeCollection)[0];
							if (interimBillType.IsInterimType)
							{
								billRun.BillType.BillType = interimBillType.BillType;
								billRun.BillType.BillTypeKey = interimBillType.BillTypeKey;
								bValid = true;
							}
							else
							{
								result += this.DisplayMessage("InvalidInterimBillType", _BILLTYPE_ControlId, CmdShowMessageBox.MessageBoxType.Ok);
							}
						}
						else
						{
							result += this.DisplayMessage("InterimBillTypeNotFound", _BILLTYPE_ControlId, CmdShowMessageBox.MessageBoxType.Ok);
						}
					}
					else
					{
						// Maps the run type to a billing family for the lookup: CDR to CDR,
						// Utility to Utility, and anything else to None.
						BillingFamily family;
						if (billRun.RunType == BillRunType.CDRBillRun)
						{
							family = BillingFamily.CDR;
						}
						else if (billRun.RunType == BillRunType.UtilityRun)
						{
							family = BillingFamily.Utility;
						}
						else
						{
							family = BillingFamily.None;
						}
						// When nothing is found, only Utility and CDR runs get a message; other
						// run types just return bValid false with no message.
						result += billTypeCollection.LoadBillTypes(billRun.BillType.BillType, family, 3);
						if (((ICollection)billTypeCollection).Count > 0)
						{
							IBillType billType = (IBillType)((IComponentCollection)billTypeCollection)[0];
							billRun.BillType.BillType = billType.BillType;
							billRun.BillType.BillTypeKey = billType.BillTypeKey;
							bValid = true;
						}
						else if (billRun.RunType == BillRunType.UtilityRun)
						{
							result += this.DisplayMessage("UtilityBillTypeNotFound", _BILLTYPE_ControlId, CmdShowMessageBox.MessageBoxType.Ok);
						}
						else if (billRun.RunType == BillRunType.CDRBillRun)
						{
							result += this.DisplayMessage("CDRBillTypeNotFound", _BILLTYPE_ControlId, CmdShowMessageBox.MessageBoxType.Ok);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Loads a localized message by ID, then moves focus to the control and shows the message
		/// as its validation text; each command is sent only if the previous step succeeded.
		/// </summary>
		private Result SetLocalValidationMessage(string sControlID, string sMessageID)
		{
			Result result = Result.Success;

            string sMessage = Welririx.Core.Business.NullDefault.StringDefault;
            result += Welririx.Core.ServerApplication.Strings.LoadLocalString(ref sMessage, this, sMessageID);

			if (result.IsSuccess)
			{
				result += this.Page.AddCommand(new CmdSetFocus(sControlID));
			}
			if (result.IsSuccess)
			{
				result += this.Page.AddCommand(new CmdSetValidationMsg(sControlID,sMessage));
			}

			return result;
		}

		/// <summary>
		/// Validates the bill type first, so the component holds the resolved code and key, then
		/// checks the page's own control validation. Only when both pass does it start an interim
		/// or a regular run. A run that starts disables Generate and swaps the progress control
		/// into view.
		/// </summary>
		public Result OnClickGenerate()
		{
			Result result = Result.Success;
			bool bValid = true;

			// The returned bValid is what later gates the run; the page validation below is
			// checked separately.
			result += this.ValidateBillType(out bValid);
			// When page validation fails nothing further happens, and the result holds only what
			// ValidateBillType produced.
			if (this.ValidatePageControls())
			{
				if (bValid == true)
				{
					bool bSuccess = false;
					if ((bool)this.GetStateValue(_INTERIMFROMMAP_BILLRUN))
					{
						result += this.GenerateInterimRunForAccount(ref bSuccess);
						if (result.IsSuccess)
						{
							result += this.Page.AddCommand(new CmdSetInternalButtonVisible("btnClose", false));
						}
					}
					else
					{
						result += this.CreateBillRun(out bSuccess);
					}
					// Both the Result and the out flag must report success; CreateBillRun can
					// succeed with the flag false when validation rejected the inputs.
					if (result.IsSuccess && bSuccess != false)
					{
						result += this.DisableNavigationButton(_NAVBAR_ControlId, "btnGenerate", true);
						if (result.IsSuccess)
						{
							result += this.SwapView(_UCCPROGRESS_ControlId, this.PagePath + _BILLRUNPROGRESS_UC);
						}
					}
					else if (result.Code == 2519973L)
					{
						// For this one result code the accumulated result is replaced by the
						// message box's result, so the caller sees the box outcome and the failure
						// description is shown to the user instead.
						result = this.OpenMessageBox(result.Description, CmdShowMessageBox.MessageBoxType.OkCancel);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Cancel halts the run in process.
		/// </summary>
		public Result OnClickCancel()
		{
			return this.HaltBillRun();
		}

		/// <summary>
		/// Interim runs are checked through their activity records, and regular runs through their
		/// batch schedule status.
		/// </summary>
		public Result OnClickRefresh()
		{
			Result result = Result.Success;
            
			if ((bool)this.GetStateValue(_INTERIMFROMMAP_BILLRUN))
			{
				result += this.RefreshInterimBillRun();
			}
			else
			{
				result += this.RefreshRegularBillRun();
			}
			return result;
		}

		/// <summary>
		/// Loads the popup title from the Welririx.Billing resource file and passes it with the
		/// current route ID.
		/// </summary>
		public Result OnClickRoutePopup()
		{
			Result result = Result.Success;
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
            if (billRun != null)
            {
                string sPageTitle = "";
                Welririx.Core.ServerApplication.Strings.LoadStringFromResourceFile(ref sPageTitle, "AddressRoutePopup_PageTitle", "Welririx.Billing");
                result += this.CallChildApplet(_ROUTEPOPUPAPPLET_Moniker, new EventDelegate(this.OnRoutePopupClose), new object[2] { sPageTitle, billRun.Route.RouteId });
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in OnClickRoutePopup");
            }
            
			return result;
		}

		/// <summary>
		/// Reads the value of whichever control raised the event (VContext.SourceID), not a fixed
		/// control ID, and passes it to the account class lookup.
		/// </summary>
		public Result OnClickAccountClassPopup()
		{
			Result result = Result.Success;
			string sAccountClass = NullDefault.StringDefault;

			// The direct string cast needs that control's value to be a string or null.
			sAccountClass = (string)this.GetControlValue(this.VContext.SourceID);
			result += this.CallChildApplet("Welririx.Billing.LookupAccountClassApplet", new EventDelegate(this.OnAccoutClassPopupClose), new object[1] { sAccountClass });
            
			return result;
		}

		/// <summary>
		/// Copies the Code cell of the first selected row into the component's account class; no
		/// selection, or a parameter that is not a GridState, leaves it unchanged.
		/// </summary>
		public Result OnAccoutClassPopupClose(params object[] p_AccountClass)
		{
			Result result = Result.Success;
			object oGridState = p_AccountClass != null && p_AccountClass.Length > 0 ? p_AccountClass[0] : null;
			if (oGridState != null && oGridState is GridState && ((GridState)oGridState).SelectedRows.Count >= 1)
			{
				IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
				billRun.AccountClass.Code = ((GridState)oGridState).SelectedRows[0].Cells.GetByInternalColumnID("Code").Value.ToString();
			}
			return result;
		}

		/// <summary>
		/// Stores the route key of the first selected row on the component; a missing or empty
		/// selection changes nothing.
		/// </summary>
		public Result OnRoutePopupClose( params object[] p_SelectedRoute)
		{
			Result result = Result.Success;

			if(p_SelectedRoute != null && p_SelectedRoute.Length > 0)
			{
				GridState state = p_SelectedRoute[0] as GridState;
				int routeKey = NullDefault.IntDefault;
				if (state != null && state.SelectedRows.Count > 0)
				{
					// This cell is looked up by column name through the indexer, while the other
					// popups use GetByInternalColumnID.
					routeKey = Converter.CastToInt(state.SelectedRows[0].Cells["Route.RouteKey"].Value);
					IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
                    if (billRun != null)
                    {
                        billRun.Route.RouteKey = routeKey;
                    }
                    else
                    {
                        result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in OnRoutePopupClose");
                    }

                }
			}
			return result;
		}
        #endregion

        #region Event Handlers

        #endregion
        
        #region Private Methods
		
		/// <summary>
		/// Lays out the creation page for an interim run. It loads the utility criteria, disables
		/// and hides Cancel, and hides the account-selection fields and the run type dropdown.
		/// GenerateInterimRunForAccount uses the account key from InitView(int) and never reads
		/// those fields. The bill type is made required.
		/// </summary>
		private Result LoadInterimBillRun()
		{
			Result result = Result.Success;

			// Setting up the Criteria User Control
			UserControlContainer uccCriteria = this.FindControl(this.GetDecoratedName(_CRITERIA_UC)) as UserControlContainer;
			// The criteria view is swapped only when the container is found; a missing container
			// adds no error.
			if (uccCriteria != null)
			{
				result += this.SwapView(_CRITERIA_UC, this.PagePath + _BILLRUNCriteria);
			}

			// Loading Buttons
			if (result.IsSuccess)
			{
				// The disable and hide commands are both sent only when the criteria swap
				// succeeded.
				result += this.DisableNavigationButton(_NAVBAR_ControlId, _NAVBARCancel_ControlId, true);
				result += this.Page.AddCommand(new CmdSetInternalButtonVisible(_NAVBARCancel_ControlId, false));
			}

			// Hiding Fields
			EditBox BillingStatusEB = this.FindControl(this.GetDecoratedName(_BILLINGSTATUS_ControlId)) as EditBox;
			// Each field below follows the same rule: when the server control exists its Visible
			// property is set directly, otherwise a client command hides it by ID.
			if (BillingStatusEB != null)
			{
				BillingStatusEB.Visible = false;
			}
			else
			{
				result += this.Page.AddCommand(new CmdSetControlAttribute(_BILLINGSTATUS_ControlId, "Visible", false));
			}

			EditBox CycleEB = this.FindControl(this.GetDecoratedName(_CYCLE_ControlId)) as EditBox;
			if (CycleEB != null)
			{
				CycleEB.Visible = false;
			}
			else
			{
				result += this.Page.AddCommand(new CmdSetControlAttribute(_CYCLE_ControlId, "Visible", false));
			}

			EditBox AddressRouteEB = this.FindControl(this.GetDecoratedName(_ADDRESSROUTE_ControlId)) as EditBox;
			if (AddressRouteEB != null)
			{
				AddressRouteEB.Visible = false;
			}
			else
			{
				result += this.Page.AddCommand(new CmdSetControlAttribute(_ADDRESSROUTE_ControlId, "Visible", false));
			}

			EditBox AccountAreaEB = this.FindControl(this.GetDecoratedName(_ACCOUNTAREA_ControlId)) as EditBox;
			if (AccountAreaEB != null)
			{
				AccountAreaEB.Visible = false;
			}
			else
			{
				result += this.Page.AddCommand(new CmdSetControlAttribute(_ACCOUNTAREA_ControlId, "Visible", false));
			}

			EditBox AccountClassEB = this.FindControl(this.GetDecoratedName(_ACCOUNTCLASS_ControlId)) as EditBox;
			if (AccountClassEB != null)
			{
				AccountClassEB.Visible = false;
			}
			else
			{
				result += this.Page.AddCommand(new CmdSetControlAttribute(_ACCOUNTCLASS_ControlId, "Visible", false));
			}

			CheckBox PreselectedCB = this.FindControl(this.GetDecoratedName(_PRESELECTEDACCOUNTS_ControlId)) as CheckBox;
			if (PreselectedCB != null)
			{
				PreselectedCB.Visible = false;
			}
			else
			{
				result += this.Page.AddCommand(new CmdSetControlAttribute(_PRESELECTEDACCOUNTS_ControlId, "Visible", false));
			}

			Label PreselectedLbl = this.FindControl(this.GetDecoratedName("lblUsePreselected")) as Label;
			if (PreselectedLbl != null)
			{
				PreselectedLbl.Visible = false;
			}
			else
			{
				result += this.Page.AddCommand(new CmdSetControlAttribute("lblUsePreselected", "Visible", false));
			}
			// The run type dropdown is found by its plain ID, unlike the edit boxes above, which
			// use decorated names.
			DropDownBox RunTypeDB = this.FindControl(_RUNTYPE_ControlId) as DropDownBox;
			if (RunTypeDB != null)
			{
				RunTypeDB.IsVisible = false;
			}
			else
			{
				result += this.Page.AddCommand(new CmdSetControlAttribute(_RUNTYPE_ControlId, "Visible", false));
			}
            
			// Sent regardless of the earlier results, so the bill type box is always marked
			// required in interim mode.
			result += this.Page.AddCommand(new CmdSetControlAttribute(_BILLTYPE_ControlId, "Required", true));

			return result;
		}
		
		/// <summary>
		/// Lays out the creation page for a regular run. The steps run in order, each only if the
		/// previous one succeeded: swap in the schedule control, load utility bill types, disable
		/// Cancel, then fill the run type dropdown. A missing schedule container yields
		/// NOTFOUNDControl.
		/// </summary>
		private Result LoadRegularBillRun()
		{
			Result result = Result.Success;
			UserControlContainer uccBillRunSchedule = this.FindControl(_UCCSCHEDULE_ControlId) as UserControlContainer;
			if (uccBillRunSchedule != null)
			{
				result += this.SwapView(_UCCSCHEDULE_ControlId, this.PagePath + _BILLRUNSCHEDULE_UC);
				if (result.IsSuccess)
				{
					// If exactly one utility bill type exists, LoadBillTypeFamily copies it into
					// the component, so the field starts filled in.
					result += this.LoadBillTypeFamily(BillingFamily.Utility);
				}
				if (result.IsSuccess)
				{
					result += this.DisableNavigationButton(_NAVBAR_ControlId, _NAVBARCancel_ControlId, true);
				}
				if (result.IsSuccess)
				{
					result += this.SwapRegularBillRunControls();
				}
			}
			else
			{
				result += new Result(this, AppletResultCodes.NOTFOUNDControl, Welririx.Core.ResultSeverity.Error, "uccBillRunSchedule not found in LoadRegularBillRun");
			}
			return result;
		}

		/// <summary>
		/// Fills the run type dropdown, which also swaps in the matching criteria control, then
		/// disables the start date box. OnProcessingMethodChange enables that box only when the
		/// processing method is not 0.
		/// </summary>
		private Result SwapRegularBillRunControls()
		{
			Result result = Result.Success;

			if (result.IsSuccess)
			{
				result += this.LoadRunTypeDropDown();
			}
            
			// The attribute is set only when a control with this plain ID is found.
			if (this.FindControl(_STARTDATETIME_ControlId) != null)
			{
				this.SetControlAttribute(_STARTDATETIME_ControlId, "Enabled", "enabled", "False");
			}

			return result;
		}
		
		/// <summary>
		/// Fills the run type dropdown from the BillRunType names, according to the user's
		/// licences. For example, with only the Utility licence it adds UtilityRun and
		/// InterimBillRun and selects UtilityRun. The Required command is then sent once for each
		/// of the two. With both licences CDRBillRun is added as well. With neither licence only NA
		/// is added and the no-licence message is shown. The selected value then decides which
		/// criteria control is loaded.
		/// </summary>
		private Result LoadRunTypeDropDown()
		{
			Result result = Result.Success;

			DropDownBox RunTypeDB = this.FindControl(_RUNTYPE_ControlId) as DropDownBox;
			if (RunTypeDB != null)
			{
				string [] sRunTypeArray = Enum.GetNames(typeof(BillRunType));
				BillRunType rt;
				foreach (string sValue in sRunTypeArray)
				{
					rt = (BillRunType)Enum.Parse(typeof(BillRunType), sValue);
					// The outer check separates users holding at least one billing licence from
					// users holding none; each branch below adds a different set of items.
					if (this.CurrentUser.HasPurchasedServerLicense("Utility Billing") || this.CurrentUser.HasPurchasedServerLicense("CDR Billing"))
					{
						if (this.CurrentUser.HasPurchasedServerLicense("Utility Billing"))
						{
							if (rt == BillRunType.UtilityRun || rt == BillRunType.InterimBillRun)
							{
								RunTypeDB.Items.Add(new DropDownItem(sValue, sValue, NullDefault.StringDefault));
								// Set each time a utility item is added, so UtilityRun ends up
								// selected whenever the Utility licence is present.
								RunTypeDB.SelectedValue = BillRunType.UtilityRun.ToString();

								// Utility runs need a bill type.
								result += this.Page.AddCommand(new CmdSetControlAttribute(_BILLTYPE_ControlId, "Required", true));
							}
						}
						if (rt == BillRunType.CDRBillRun)
						{
							if (this.CurrentUser.HasPurchasedServerLicense("CDR Billing"))
							{
								RunTypeDB.Items.Add(new DropDownItem(sValue, sValue, NullDefault.StringDefault));
							}
						}
					}   
					else
					{
						// Users without either licence see only NA.
						if (rt == BillRunType.NA)
						{
							RunTypeDB.Items.Add(new DropDownItem(sValue, sValue, NullDefault.StringDefault));
							result += this.DisplayMessage("CreateBillRunApplet_NOLicense", NullDefault.StringDefault, CmdShowMessageBox.MessageBoxType.Information);
						}
					}
				}
				// SwapCriteriaControl receives the dropdown's selected value and reports an error
				// if it is null.
				result += this.SwapCriteriaControl(RunTypeDB.SelectedValue);
			}
			else
			{
				result += new Result(this, AppletResultCodes.NOTFOUNDControl, Welririx.Core.ResultSeverity.Error, "NULL ddRunType object in LoadRunTypeDropDown().");
			}
			return result;
		}
        
		/// <summary>
		/// Loads the criteria control for a run type name: UtilityRun gets the standard criteria,
		/// CDRBillRun the CDR criteria, and every other name, including InterimBillRun and NA, the
		/// blank control. Nothing is swapped when the container is not found.
		/// </summary>
		private Result SwapCriteriaControl(string p_sRunType)
		{
			Result result = Result.Success;
			if (p_sRunType != null)
			{
				UserControlContainer uccCriteria = this.FindControl(this.GetDecoratedName(_CRITERIA_UC)) as UserControlContainer;
				if (uccCriteria != null)
				{
					// Enum.Parse throws on a string that is not a BillRunType name; it is not
					// caught here.
					BillRunType eRunType = (BillRunType)Enum.Parse(typeof(BillRunType), p_sRunType);
					if (eRunType == BillRunType.UtilityRun)
					{
						result += this.SwapView(_CRITERIA_UC, this.PagePath + _BILLRUNCriteria);
					}
					else if (eRunType == BillRunType.CDRBillRun)
					{
						result += this.SwapView(_CRITERIA_UC, this.PagePath + _BILLRUNCDRCriteria);
					}
					else
					{	
						// UtilityRunType, by contrast, loads the standard criteria for
						// InterimBillRun.
						result += this.SwapView(_CRITERIA_UC, this.PagePath + _BILLRUNBlankCriteria);
					}
				}
			}
			else
			{
				result += new Result(this, AppletResultCodes.NOTFOUNDControl, Welririx.Core.ResultSeverity.Error, "NULL p_sRunType object in SwapCriteriaControl().");
			}
			return result;
		}

		/// <summary>
		/// Applies the bill type row picked in the popup. Callers guarantee at least one selected
		/// row. Code and key always come from the first row. For non-interim runs the row's billing
		/// family also swaps the criteria control, and PopulateRunType may switch the run type to
		/// match that family.
		/// </summary>
		private Result LoadSelectedBillType(ref GridState p_gState)
		{
			Result result = Result.Success;

			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
            if (billRun != null)
            {
                // The run type is taken from state, not from the dropdown: either the interim flag
                // or the name saved when the popup opened.
                if ((bool)this.GetStateValue(_INTERIMFROMMAP_BILLRUN))
                {
                    billRun.RunType = BillRunType.InterimBillRun;
                }
                else
                {
                    billRun.RunType = (BillRunType)Enum.Parse(typeof(BillRunType), Converter.CastToString(this.GetStateValue(_SELECTEDRUNTYPE)));
                }
                
                // Interim runs keep their run type and criteria; only the bill type code and key
                // are copied.
                if (billRun.RunType == BillRunType.InterimBillRun)
                {
                    billRun.BillType.BillType = Converter.CastToString(p_gState.SelectedRows[0].Cells.GetByInternalColumnID("BillType").Value);
                    billRun.BillType.BillTypeKey = Converter.CastToInt(p_gState.SelectedRows[0].Cells.GetByInternalColumnID("BillTypeKey").Value);
                }
                else
                {
                    billRun.BillType.BillType = Converter.CastToString(p_gState.SelectedRows[0].Cells.GetByInternalColumnID("BillType").Value);
                    billRun.BillType.BillTypeKey = Converter.CastToInt(p_gState.SelectedRows[0].Cells.GetByInternalColumnID("BillTypeKey").Value);

                    if (result.IsSuccess)
                    {
                        // The BillingFamily cell must hold a BillingFamily name, since
                        // SwapBillingFamilyCriteria parses it with Enum.Parse.
                        result += this.SwapBillingFamilyCriteria(p_gState.SelectedRows[0].Cells.GetByInternalColumnID("BillingFamily").Value.ToString());
                        if (result.IsSuccess)
                        {
                            result += this.PopulateRunType();
                        }
                    }
                }
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in LoadSelectedBillType");
            }
            
			return result;
		}
		/// <summary>
		/// A CDR family makes the bill type optional and loads the CDR criteria; any other family
		/// makes it required and loads the standard criteria.
		/// </summary>
		private Result SwapBillingFamilyCriteria(string p_sSelectedRowValue)
				{
					Result result = Result.Success;
            
					BillingFamily family = (BillingFamily)Enum.Parse(typeof(BillingFamily),p_sSelectedRowValue);
					if (family.Equals(BillingFamily.CDR))
					{
						result += this.Page.AddCommand(new CmdSetControlAttribute(_BILLTYPE_ControlId, "Required", false));
						result += this.SwapView(_CRITERIA_UC, this.PagePath + _BILLRUNCDRCriteria);
					}
					else
					{
						result += this.Page.AddCommand(new CmdSetControlAttribute(_BILLTYPE_ControlId, "Required", true));
						result += this.SwapView(_CRITERIA_UC, this.PagePath + _BILLRUNCriteria);
					}
					return result;
				}

		/// <summary>
		/// Reloads the chosen bill type by key and, when its family differs from the saved run type
		/// and the matching licence is held, moves the dropdown, the saved state and the component
		/// to the family's run type. For example, with CDRBillRun saved and a utility bill type
		/// picked, all three become UtilityRun and the bill type becomes required. A saved
		/// InterimBillRun is switched the same way, because it is not UtilityRun.
		/// </summary>
		private Result PopulateRunType()
		{
			Result result = Result.Success;
            
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
            if (billRun != null)
            {
                result += billRun.BillType.LoadByKey();
                // A bill type key with no row skips all adjustment; other failures skip it through
                // the IsSuccess check below.
                if (!result.IsNoDataFound)
                {
                    string sUtilityEnum = Enum.GetName(typeof(BillRunType), BillRunType.UtilityRun);
                    string sCDREnum = Enum.GetName(typeof(BillRunType), BillRunType.CDRBillRun);
                    string sSelectedRunType = Converter.CastToString(this.GetStateValue(_SELECTEDRUNTYPE));
                    BillRunType eSelectedRunType = (BillRunType)Enum.Parse(typeof(BillRunType), sSelectedRunType);
                    if (result.IsSuccess)
                    {
                        if (((IBillTypeBase)((IBillRunBase)billRun).BillType).BillingFamily == BillingFamily.Utility && this.CurrentUser.HasPurchasedServerLicense("Utility Billing"))
                        {
                            // Nothing changes when the saved run type already matches, so the
                            // Required attribute is left as it was.
                            if (eSelectedRunType != BillRunType.UtilityRun)
                            {
                                result += this.Page.AddCommand(new CmdSetControlAttribute(_BILLTYPE_ControlId, "Required", true));
                                result += this.SetControlValueContaining(_RUNTYPE_ControlId, sUtilityEnum);
                                this.SaveStateValue(_SELECTEDRUNTYPE, sUtilityEnum);
                                billRun.RunType = BillRunType.UtilityRun;
                            }
                        }
                        else if (((IBillTypeBase)((IBillRunBase)billRun).BillType).BillingFamily == BillingFamily.CDR && this.CurrentUser.HasPurchasedServerLicense("CDR Billing") && eSelectedRunType != BillRunType.CDRBillRun)
                        {
                            result += this.Page.AddCommand(new CmdSetControlAttribute(_BILLTYPE_ControlId, "Required", false));
                            result += this.SetControlValueContaining(_RUNTYPE_ControlId, sCDREnum);
                            this.SaveStateValue(_SELECTEDRUNTYPE, sCDREnum);
                            billRun.RunType = BillRunType.CDRBillRun;
                        }
                    }
                }
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in PopulateRunType");
            }
            
            return result;
		}

		/// <summary>
		/// Validates the regular-run inputs and schedules the run only if they passed.
		/// CreateTimeSchedule always sets its flag to true, so after validation passes, success
		/// depends on the Result, which OnClickGenerate checks as well.
		/// </summary>
		private Result CreateBillRun( out bool p_AreInputsValid)
		{
			Result result = Result.Success;
			string runType = NullDefault.StringDefault;
			bool isValid = false;
            
			result += this.ValidateBillRun(ref runType, out isValid);
            
			if (result.IsSuccess && isValid)
			{
				result += this.CreateTimeSchedule(runType, out isValid);
			}
			// Holds the validation outcome, or CreateTimeSchedule's flag when scheduling ran.
			p_AreInputsValid = isValid;

			return result;
		}

		/// <summary>
		/// Enables the start date box for any processing method other than 0 and disables it for 0.
		/// int.Parse throws if the radio value is not numeric.
		/// </summary>
		public Result OnProcessingMethodChange()
		{
			if (int.Parse(this.GetControlValue("rbProcessingMethod").ToString()) == 0) //Run Now
			{
				SetControlAttribute(GetDecoratedName(_STARTDATETIME_ControlId), "Enabled", "enabled", "False");
			}
			else //Schedule Run
			{
				SetControlAttribute(GetDecoratedName(_STARTDATETIME_ControlId), "Enabled", "enabled", "True");
			}
			return Result.Success;
		}

		/// <summary>
		/// Checks a regular run before scheduling: the due date must be strictly later than the
		/// bill date. Then the run type is read from the dropdown and returned through runType.
		/// Non-CDR runs need at least one account criterion, while CDR runs are valid at once.
		/// </summary>
		private Result ValidateBillRun(ref string runType, out bool valid)
		{
			Result result = Result.Success;
			valid = false;
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
			if (billRun != null)
			{
				bool bValidDates;
				// Equal bill and due dates also fail; ValidateDates then shows InvalidDueDate
				// beside the due date box.
				result += this.ValidateDates(billRun.BillDate, billRun.DueDate, _DUEDATE_ControlId, "InvalidDueDate", out bValidDates);
				if (result.IsSuccess)
				{
					if (bValidDates)
					{
						result += this.GetFormControlValue(_RUNTYPE_ControlId, ref runType);
						if (result.IsSuccess)
						{
							BillRunType runTypeEnum = (BillRunType)Enum.Parse(typeof(BillRunType), runType);
							// Non-CDR runs select accounts from the criteria fields, so at least
							// one must be filled; otherwise the MISSINGAccountCriterea message is
							// shown and valid stays false.
							if (runTypeEnum != BillRunType.CDRBillRun)
							{
								result += this.IsAccountSelectionCriteriaProvided(out valid);
								if (result.IsSuccess && !valid)
								{
									result += this.DisplayMessage("MISSINGAccountCriterea", NullDefault.StringDefault, CmdShowMessageBox.MessageBoxType.OkCancel);
								}
							}
							else
							{
								// CDR runs do not use the billing period fields, so both ends are
								// set to the server's current date.
								billRun.BillingPeriodFromDate = Welririx.Core.ServerApplication.GetDateNow();
								billRun.BillingPeriodToDate = Welririx.Core.ServerApplication.GetDateNow();
								valid = true;
							}
						}
					}
				}
			}
			else
			{
				result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in CreateBillRun");
			}
			return result;
		}

		/// <summary>
		/// Turns the validated component into a batch schedule. It reads the task configuration and
		/// sets the start time, either now or the chosen date. It fills the run's bookkeeping
		/// fields and schedules it. For Run Now it also enqueues the task, and it finally shows the
		/// start date in the form and in a confirmation box.
		/// </summary>
		private Result CreateTimeSchedule(string runType, out bool isValid)
		{
			Result result = Result.Success;
			isValid = true;
            
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
            if (billRun != null)
            {
                Hashtable BillingBatchManagerConfigInfo = new Hashtable();
                // The task name, server key and commit number below all come from this
                // configuration table, read under the CreateBillRunInputs node.
                result += billRun.GetBillingBatchManagerConfigInfo(_TASKNAME_XMLNode, ref BillingBatchManagerConfigInfo);
                if (result.IsSuccess)
                {
                    if (isValid)
                    {
                        if (int.Parse(this.GetControlValue("rbProcessingMethod").ToString()) == 0) //Run Now
                        {
                            result += this.SetToRunNow();
                        }
                        else
                        {
                            result += this.SetBillRunTimeSchedule();
                        }

                        if (result.IsSuccess)
                        {
                            // These fields are set only after the start time was applied, so a
                            // rejected schedule date leaves the component unscheduled.
                            billRun.CommitNumber = Converter.CastToInt(BillingBatchManagerConfigInfo["CommitNumber"]);
                            billRun.InitiatedBy.EmployeeID = ((IAccessUserBase)this.CurrentUser).Employee.EmployeeID;
                            billRun.InitiatedDateTime = DateTime.Now;
                            billRun.RunAverageBPM = 0;
                            billRun.IsCalculating = true;
                            billRun.RunType = (BillRunType)Enum.Parse(typeof(BillRunType), runType, true);
                            billRun.Schedule.Server.ServerKey = Converter.CastToInt(BillingBatchManagerConfigInfo["ServerKey"]);
                            billRun.Schedule.Task.TaskName = Converter.CastToString(BillingBatchManagerConfigInfo["TaskName"]);
                            billRun.Schedule.Task.TaskType = "1";
                            billRun.Schedule.Task.Moniker = _RUNMoniker;
                            result += billRun.ScheduleBillRun(Converter.CastToInt(BillingBatchManagerConfigInfo["CommitNumber"]));
                        }
                        // Only Run Now enqueues the schedule straight away; the Schedule Run path
                        // stops after ScheduleBillRun. The radio value is read a second time here.
                        if (result.IsSuccess && int.Parse(this.GetControlValue("rbProcessingMethod").ToString()) == 0) //Run Now
                        {
                            BatchManagerProxy.EnqueueWelririxBatchTask(billRun.Schedule);
                        }
                        if (result.IsSuccess)
                        {
                            // The start date is echoed back into the disabled start date box and
                            // appended to the localized SUCCESSFULLScheduled text.
                            result += this.SetControlValueContaining(_STARTDATETIME_ControlId, billRun.Schedule.TimeSchedule.StartingDate);
                            string localresource = "SUCCESSFULLScheduled";
                            result += this.LoadLocalString(ref localresource, localresource);
                            result += this.OpenMessageBox(localresource + billRun.Schedule.TimeSchedule.StartingDate, CmdShowMessageBox.MessageBoxType.OkCancel);
                        }
                    }
                }
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in CreateBillRun");
            }
            
            return result;
		}

		/// <summary>
		/// Starts the schedule at the current server clock time as a single, active run.
		/// </summary>
		private Result SetToRunNow()
		{
			Result result = Result.Success;

			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
            if (billRun != null)
            {
                billRun.Schedule.TimeSchedule.StartingDate = DateTime.Now;
                billRun.Schedule.TimeSchedule.ScheduleType = TimeScheduleType.OnceOnly;
                billRun.Schedule.ScheduleStatus = BatchScheduleStatus.Active;
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in SetToRunNow");
            }
            return result;
		}

		/// <summary>
		/// Applies the date chosen in the start date box to the schedule as a single run. An unset
		/// date becomes the server's current date. A read failure leaves the schedule unchanged and
		/// returns the error from GetFormControlValue.
		/// </summary>
		private Result SetBillRunTimeSchedule()
		{
			Result result = Result.Success;
			DateTime schedule = NullDefault.DateTimeDefault;
			result += this.GetFormControlValue(_STARTDATETIME_ControlId, ref schedule);
			if (result.IsSuccess)
			{
				// Comparing with NullDefault.DateTimeDefault tells an unset box apart from a real
				// date.
				if (schedule.Equals(NullDefault.DateTimeDefault))
				{
					schedule = Welririx.Core.ServerApplication.GetDateNow();
				}
				IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
				if (billRun != null)
				{
					// VerifyScheduleDate receives the date by ref and may change it; only a
					// successful check is written to the schedule.
					result += schedule.VerifyScheduleDate(ref schedule);
					if (result.IsSuccess)
					{
						billRun.Schedule.TimeSchedule.StartingDate = schedule;
						billRun.Schedule.TimeSchedule.ScheduleType = TimeScheduleType.OnceOnly;
						billRun.Schedule.TimeSchedule.WeekOfMonth = WeekOfMonth.NA;
					}
				}
				else
				{
					result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in SetBillRunTimeSchedule");
				}
			}
			return result;
		}

		/// <summary>
		/// Processes an interim run at once for the account set in InitView(int), without creating
		/// a schedule. The due date must be later than the bill date. The out flag becomes true
		/// only when ProcessInterimBillRunForAccount succeeds.
		/// </summary>
		private Result GenerateInterimRunForAccount( ref bool p_bInputsValid)
		{
			Result result = Result.Success;
			bool IsValid = false;
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
			// A missing component fails the result, and the IsSuccess check below then keeps the
			// component from being used.
			if(billRun == null)
			{	
				result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in GenerateInterimRunForAccount");	
			}
			if(result.IsSuccess)
			{
				bool bValidDates;
				result += this.ValidateDates(billRun.BillDate,billRun.DueDate,_DUEDATE_ControlId,"InvalidDueDate",out bValidDates);
				if( result.IsSuccess )
				{
					if( bValidDates )	
					{
						Hashtable BillingBatchManagerConfigInfo = new Hashtable();
						result += billRun.GetBillingBatchManagerConfigInfo(_TASKNAME_XMLNode, ref BillingBatchManagerConfigInfo);
						if ( result.IsSuccess )
						{
							if (bValidDates)
							{
								billRun.CommitNumber = Converter.CastToInt(BillingBatchManagerConfigInfo["CommitNumber"]);
								billRun.InitiatedDateTime = System.DateTime.Now;
								billRun.InitiatedBy.EmployeeID = ((IAccessUserBase)this.CurrentUser).Employee.EmployeeID;
								billRun.RunType = BillRunType.InterimBillRun;
								
								// The commit number, initiator and run type are set just before
								// processing.
								result += billRun.ProcessInterimBillRunForAccount();
								if (result.IsSuccess)
								{
									IsValid = true;
								}
							}
						}
					}
				} 
				
			}
			// Stays false on every failure path, including rejected dates, where the result can
			// still be a success.
			p_bInputsValid = IsValid;
			return result;
		}
		
		/// <summary>
		/// Builds the summary for an interim run from its activity records. Elapsed time is fetched
		/// only when the first activity has a stop time. Otherwise runTime keeps its default and
		/// stopTime stays at now. The view then moves to the summary page, and both times are saved
		/// in state for SetBillRunCompletionTime.
		/// </summary>
		private Result RefreshInterimBillRun()
		{
			Result result = Result.Success;
            
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
			IBillRunActivityCollection activityCollection = Welririx.Core.ServerApplication.NewComponent("Welririx.Billing.BillRunActivityCollection", ((IComponent)this.CurrentUser).UserInfo) as IBillRunActivityCollection;
            
			if (billRun != null && activityCollection != null)
			{
				result += activityCollection.LoadBillRunActivityCollection(billRun.BillRunKey);
				double runTime = NullDefault.DoubleDefault;
				DateTime stopTime = DateTime.Now;
                
				// IsNoDataFound and the count are checked before indexing [0], so an empty
				// collection never reaches the indexer.
				if( !result.IsNoDataFound && ((ICollection)activityCollection).Count > 0 && ((IBillRunActivity)((IComponentCollection)activityCollection)[0]).StopDateTime != NullDefault.DateTimeDefault)
				{
					result += billRun.GetTotalTimeElapsed(ref stopTime, ref runTime);
				}
                
				result += this.SetViewPage(this.PagePath + _SUMMARY_Page);
                
				if (result.IsSuccess)
				{
					this.SaveStateValue(_CURRENTPAGE_State, _SUMMARY_Page); 
				}
                
				if (result.IsSuccess)
				{
					// runTime is split into whole hours and rounded-up minutes: 135 gives 2 Hours
					// and 15 Minutes, while 135.4 gives 2 Hours and 16 Minutes, because
					// Ceiling(15.4) is 16.
					double dHours = System.Math.Floor(runTime/60);
					double dMinutes = System.Math.Ceiling(runTime%60);
					string sCompletionTime = dHours + " Hours and " + dMinutes + " Minutes";
                    
					this.SaveStateValue(_ELAPSEDTIME_State, sCompletionTime);
					// "hh:mm tt" is 12-hour time with an AM/PM designator, for example 02:05 PM.
					this.SaveStateValue(_COMPLETIONTIME_State, stopTime.ToString("hh:mm tt"));
				}
			}
			else
			{
				result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in RefreshInterimBillRun");
			}
            
			return result;
		}

		/// <summary>
		/// Reloads the regular run and reacts to its last invocation status. Finished, timed-out,
		/// canceled, rescheduled and exhausted-retry runs go to the summary page. FailedWillRetry
		/// and InProcess go through ProcessError, which also disables Cancel. Any other status
		/// shows progress based on the task status.
		/// </summary>
		private Result RefreshRegularBillRun()
		{
			Result result = Result.Success;
            
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
			if (billRun != null)
			{
				result += billRun.LoadByKey();
				// The status is read after LoadByKey even when the load failed.
				if (billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Succeeded || billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.TimedOut || billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.FailedMaxTimes || billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Canceled || billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Rescheduled)
				{
					result += this.CalculateCompletedValues();
				}
				else if (billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.FailedWillRetry || billRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.InProcess)
				{
					// Disables Cancel before showing the same summary as a finished run.
					result += this.ProcessError();
				}
				else
				{
					// Runs not yet covered above are handled by their task status.
					result += this.ProcessScheduleStatus();
				}
			}
			else
			{
				result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in RefreshRegularBillRun");
			}
			return result;
		}

		/// <summary>
		/// Switches to the summary page and saves the elapsed and completion times in state. The
		/// page switch happens even when the time calculation fails. The times are stored only when
		/// GetTotalTimeElapsed succeeded. For example, a runTime of 61.2 is saved as 1 Hours and 2
		/// Minutes.
		/// </summary>
		private Result CalculateCompletedValues()
		{
			Result result = Result.Success;
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;

            if (billRun != null)
            {
                // The current-page state is saved only when the view switch succeeded, so
                // InitialLoad does not look for summary labels on a page that did not load.
                result += this.SetViewPage(this.PagePath + _SUMMARY_Page);

                if (result.IsSuccess)
                {
                    this.SaveStateValue(_CURRENTPAGE_State, _SUMMARY_Page);
                }

                double runTime = NullDefault.DoubleDefault;
                DateTime stopTime = NullDefault.DateTimeDefault;

                // GetTotalTimeElapsed fills both the stop time and the elapsed time through ref
                // parameters.
                result += billRun.GetTotalTimeElapsed(ref stopTime, ref runTime);

                if (result.IsSuccess)
                {
                    // Same split as RefreshInterimBillRun: hours are rounded down, and the minutes
                    // remainder is rounded up.
                    double dHours = System.Math.Floor(runTime/60);
                    double dMinutes = System.Math.Ceiling(runTime%60);
                    string sCompletionTime = dHours + " Hours and " + dMinutes + " Minutes";

                    this.SaveStateValue(_ELAPSEDTIME_State, sCompletionTime);
                    this.SaveStateValue(_COMPLETIONTIME_State, stopTime.ToString("hh:mm tt"));
                }
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in CalculateCompletedValues");
            }
            return result;
		}

		/// <summary>
		/// Disables Cancel, then shows the same summary as a completed run.
		/// </summary>
		private Result ProcessError()
		{	
			Result result = Result.Success;
            
			result += this.DisableNavigationButton(_NAVBAR_ControlId,_NAVBARCancel_ControlId,true);
			result += this.CalculateCompletedValues();
            
			return result;
		}

		/// <summary>
		/// For a run still handled by its task status: an Active task enables Cancel and shows live
		/// counts. Any other status disables Cancel, shows a status text in the percentage label
		/// and resets both bill counts to NullDefault.IntDefault.
		/// </summary>
		private Result ProcessScheduleStatus()
		{
			Result result = Result.Success;
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;

            if (billRun != null)
            {
                // Only an Active task can be halted from this screen.
                if (billRun.Schedule.TaskStatus == BatchTaskStatus.Active)
                {
                    result += this.DisableNavigationButton(_NAVBAR_ControlId,_NAVBARCancel_ControlId,false);
                    result += this.CalculateRunningValues();
                }
                else
                {
                    string sStatus = NullDefault.StringDefault;
                    result += this.DisableNavigationButton(_NAVBAR_ControlId,_NAVBARCancel_ControlId,true);
                    // Complete, Initializing and NA all show " ...Scheduled."; Halted and Halting
                    // show "Halting..."; any other status keeps the initial
                    // NullDefault.StringDefault text.
                    if( billRun.Schedule.TaskStatus == BatchTaskStatus.Complete || billRun.Schedule.TaskStatus == BatchTaskStatus.Initializing || billRun.Schedule.TaskStatus == BatchTaskStatus.NA)
                    {
                        sStatus = " ...Scheduled.";
                    }
                    else if(billRun.Schedule.TaskStatus == BatchTaskStatus.Initializing)
                    {
                        sStatus = "Intializing...";
                    }
                    else if(billRun.Schedule.TaskStatus == BatchTaskStatus.Halted || billRun.Schedule.TaskStatus == BatchTaskStatus.Halting)
                    {
                        sStatus = "Halting...";
                    }
                    // Written for every non-Active status, so the labels never keep counts from an
                    // earlier refresh.
                    result += this.SetControlValueContaining(_PERCENTPROGRESS_ControlId, sStatus);
                    result += this.SetControlValueContaining(_BILLSPROCESSED_ControlId, NullDefault.IntDefault);
                    result += this.SetControlValueContaining(_TOTALBILLS_ControlId, NullDefault.IntDefault);
                }
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in ProcessScheduleStatus");
            }
			return result;
		}

		/// <summary>
		/// Shows live progress for an active run. When the total is known (above zero) it shows
		/// bills per minute, processed and total counts, and the percentage rounded up. For
		/// example, 37 of 120 gives 30.83, shown as 31 %. Otherwise it shows Running....
		/// </summary>
		private Result CalculateRunningValues()
		{	
			Result result = Result.Success;
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;

            if (billRun != null)
            {
                string sRunningMessage = "Running...";

                // A total of zero or less means counting has not started, so the Running... text
                // is shown instead of a division.
                if (result.IsSuccess && billRun.TotalNumberOfBills > 0)
                {
                    result += this.SetControlValueContaining(_BILLSPERMINUTE_ControlId, billRun.RunAverageBPM);
                    result += this.SetControlValueContaining(_BILLSPROCESSED_ControlId, billRun.NumberOfBillsInRun);
                    result += this.SetControlValueContaining(_TOTALBILLS_ControlId, billRun.TotalNumberOfBills);

                    double percentProgress = NullDefault.DoubleDefault;
                    if (billRun.TotalNumberOfBills > 0)
                    {
                        // Both counts are converted to double first, so the division keeps its
                        // fraction before Ceiling rounds it up.
                        percentProgress = Converter.CastToDouble(billRun.NumberOfBillsInRun) / Converter.CastToDouble(billRun.TotalNumberOfBills) * 100 ;
                    }
                    if (billRun.TotalNumberOfBills.Equals(NullDefault.IntDefault))
                    {
                        percentProgress = 100;
                    }

                    // Ceiling means any partial progress rounds up, so 0.5 % shows as 1 %.
                    result += this.SetControlValueContaining(_PERCENTPROGRESS_ControlId, System.Math.Ceiling(percentProgress) + " %");
                }
                else
                {
                    result += this.SetControlValueContaining(_PERCENTPROGRESS_ControlId, sRunningMessage);
                }
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in ProcessScheduleStatus");
            }
            return result;
		}

		/// <summary>
		/// Asks the run to halt, loading it first if this request has not loaded it. When the halt
		/// is refused with a non-blank message, that text is passed to DisplayMessage as a message
		/// ID and shown in an OK/Cancel box.
		/// </summary>
		private Result HaltBillRun()
		{
			Result result = Result.Success;
			bool halted = true;
			string errormsg = NullDefault.StringDefault;

			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;

            if (billRun != null)
            {
                // HaltThisRun needs a loaded run; LoadByKey uses the key the component already
                // holds.
                if (!billRun.IsLoaded)
                {
                    result += billRun.LoadByKey();
                }
                result += billRun.HaltThisRun(ref errormsg, ref halted);

                // The message is shown only when both are true: the run was not halted, and the
                // message is non-blank after trimming.
                if (!halted && errormsg.Trim() != NullDefault.StringDefault)
                {
                    result += this.DisplayMessage(errormsg, NullDefault.StringDefault, CmdShowMessageBox.MessageBoxType.OkCancel);
                }
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in HaltBillRun");
            }
            return result;
		}
		/// <summary>
		/// Reports whether any account filter is filled, checking cycle, route, area, class and
		/// billing status in that order. Checking stops at the first non-blank value. A failed
		/// control read stops the chain, and the method returns false with the failed result.
		/// </summary>
		private Result CheckAccountInputControlValues( out bool p_AreAccountInputsEntered)
		{			
			Result result = Result.Success;

			bool bIsUsed = false;
			string sControlValue = NullDefault.StringDefault;

			//Account
			result += this.GetFormControlValue(_CYCLE_ControlId, ref sControlValue);
			if (result.IsSuccess && sControlValue.Trim() != NullDefault.StringDefault)
			{
				bIsUsed = true;
			}
			//Address/Route 
			if (result.IsSuccess && !bIsUsed)
			{
				result += this.GetFormControlValue(_ADDRESSROUTE_ControlId, ref sControlValue);
				if (result.IsSuccess && sControlValue.Trim() != NullDefault.StringDefault)
				{
					bIsUsed = true;
				}
			}
			//Account Area
			if (result.IsSuccess && !bIsUsed)
			{
				result += this.GetFormControlValue(_ACCOUNTAREA_ControlId, ref sControlValue);
				if (result.IsSuccess && sControlValue.Trim() != NullDefault.StringDefault)
				{
					bIsUsed = true;
				}
			}
			//Account Class 
			if (result.IsSuccess && !bIsUsed)
			{
				result += this.GetFormControlValue(_ACCOUNTCLASS_ControlId, ref sControlValue);
				if (result.IsSuccess && sControlValue.Trim() != NullDefault.StringDefault)
				{
					bIsUsed = true;
				}
			}
			//Billing Status 
			if (result.IsSuccess && !bIsUsed)
			{
				result += this.GetFormControlValue(_BILLINGSTATUS_ControlId, ref sControlValue);
				if (result.IsSuccess && sControlValue.Trim() != NullDefault.StringDefault)
				{
					bIsUsed = true;
				}
			}
			p_AreAccountInputsEntered = bIsUsed;
			return result;
		} 

		/// <summary>
		/// Sends a client command that disables or enables the named navigation button; the button
		/// is addressed by its own name only.
		/// </summary>
		private Result DisableNavigationButton(string p_Navbar, string p_BtnName, bool p_Disable)
		{
			Result result = Result.Success;

			result += this.Page.AddCommand(new CmdSetInternalButtonDisabled(p_BtnName, p_Disable));
            
			return result;
		}      
		
		/// <summary>
		/// Loads a localized message by ID and shows it. When p_sControlID equals
		/// NullDefault.StringDefault it opens a message box. Otherwise it sets the text as that
		/// control's validation message. A failed lookup or display adds a FAILGeneric error.
		/// </summary>
		private Result DisplayMessage(string p_sMessageID, string p_sControlID, CmdShowMessageBox.MessageBoxType p_eBoxType)
		{
			Result result = Result.Success;
			string sMessage = NullDefault.StringDefault;

            result += Welririx.Core.ServerApplication.Strings.LoadLocalString(ref sMessage, this, p_sMessageID);

			if (result.IsSuccess)
			{
				// Equals is called on p_sControlID, so callers pass NullDefault.StringDefault
				// rather than null to ask for a message box.
				if (p_sControlID.Equals(NullDefault.StringDefault))
				{
					result += this.OpenMessageBox(sMessage, p_eBoxType);
				}
				else
				{
					result += this.Page.AddCommand(new CmdSetValidationMsg(p_sControlID,sMessage));
				}
				if(!result.IsSuccess)
				{
					result += new Result(this, AppletResultCodes.FAILGeneric, Welririx.Core.ResultSeverity.Error, "Display Message failed in DisplayMessage.");
				}
			}
			else
			{
				result += new Result(this, AppletResultCodes.FAILGeneric, Welririx.Core.ResultSeverity.Error, "Unable to read resource file in DisplayMessage.");
			}
            
			return result;
		}

		/// <summary>
		/// Reads a checkbox value through its decorated name. A null value yields NOTFOUNDControl.
		/// </summary>
		private Result GetFormControlValue(string p_ControlID, ref bool p_ControlValue)
		{
			Result result = Result.Success;

			object value = this.GetControlValue(this.GetDecoratedName(p_ControlID));
			if (value != null)
			{
				// The value must be a boxed bool; the direct cast throws for anything else, and
				// nothing catches it here.
				p_ControlValue = (bool) value;
			}
			else
			{
				result += new Result(this, AppletResultCodes.NOTFOUNDControl, Welririx.Core.ResultSeverity.Error, "Control " + p_ControlID + " value is null in GetFormControlValue");
			}
			return result;
		}
        
		/// <summary>
		/// Reads a date through its decorated name with Convert.ToDateTime. A null value yields
		/// NOTFOUNDControl, and an InvalidCastException becomes an EXCEPTIONSystem result that
		/// carries the exception.
		/// </summary>
		private Result GetFormControlValue(string p_ControlID, ref DateTime p_ControlValue)
		{
			Result result = Result.Success;

			object value = this.GetControlValue(this.GetDecoratedName(p_ControlID));
			try
			{
				if (value != null)
				{
					p_ControlValue = System.Convert.ToDateTime(value);
				}
				else
				{
					result += new Result(this, AppletResultCodes.NOTFOUNDControl, Welririx.Core.ResultSeverity.Error, "Control " + p_ControlID + " value is null in GetFormControlValue");
				}
			} 
            catch (InvalidCastException e)
            {
                result += new Result(this, AppletResultCodes.EXCEPTIONSystem, Welririx.Core.ResultSeverity.Error, "Invalid Cast Exception", e);
            }
			return result;
		}
        
		/// <summary>
		/// Reads a text value by the plain control ID.
		/// </summary>
		private Result GetFormControlValue(string p_ControlID, ref string p_ControlValue)
		{
			Result result = Result.Success;

			// GetControlValueContaining looks the control up by an ID that contains p_ControlID,
			// so undecorated IDs are passed here, unlike the bool and DateTime overloads.
			object value = this.GetControlValueContaining(p_ControlID);
			if (value != null)
			{
				p_ControlValue = Converter.CastToString(value);
			}
			else
			{
				result += new Result(this, AppletResultCodes.NOTFOUNDControl, Welririx.Core.ResultSeverity.Error, "Control " + p_ControlID + " value is null in GetFormControlValue");
			}
			return result;
		}

		/// <summary>
		/// Reports whether the user gave any way of choosing accounts. Fields are checked in order
		/// (cycle, route, area, class, the preselected checkbox, then billing status), and checking
		/// stops at the first one that is set. For example, a blank cycle and a filled route give
		/// true after two reads. A failed read ends the chain with false.
		/// </summary>
		private Result IsAccountSelectionCriteriaProvided( out bool p_AreAccountInputsValid)
		{	
			Result result = Result.Success;
			bool IsUsed = false;

			string sControlValue = NullDefault.StringDefault;

			//Account
			result += this.GetFormControlValue(_CYCLE_ControlId, ref sControlValue);
			if (result.IsSuccess && sControlValue.Trim() != NullDefault.StringDefault)
			{
				IsUsed = true;
			}
			//Address/Route 
			if (result.IsSuccess && !IsUsed)
			{
				result += this.GetFormControlValue(_ADDRESSROUTE_ControlId, ref sControlValue);
				if (result.IsSuccess && sControlValue.Trim() != NullDefault.StringDefault)
				{
					IsUsed = true;
				}
			}
			//Account Area
			if (result.IsSuccess && !IsUsed)
			{
				result += this.GetFormControlValue(_ACCOUNTAREA_ControlId, ref sControlValue);
				if (result.IsSuccess && sControlValue.Trim() != NullDefault.StringDefault)
				{
					IsUsed = true;
				}
			}
			//Account Class 
			if (result.IsSuccess && !IsUsed)
			{
				result += this.GetFormControlValue(_ACCOUNTCLASS_ControlId, ref sControlValue);
				if(result.IsSuccess && sControlValue.Trim() != NullDefault.StringDefault)
				{
					IsUsed = true;
				}
			}
			//Preselected Accounts 
			if (result.IsSuccess && !IsUsed)
			{
				bool bControlValue = false;
				result += this.GetFormControlValue(_PRESELECTEDACCOUNTS_ControlId, ref bControlValue);
				if(result.IsSuccess)
				{
					if ( bControlValue )
					{
						IsUsed = true;
					}
				}
			}
			//Billing Status 
			if (result.IsSuccess && !IsUsed)
			{
				result += this.GetFormControlValue(_BILLINGSTATUS_ControlId, ref sControlValue);
				if (result.IsSuccess && sControlValue.Trim() != NullDefault.StringDefault)
				{
					IsUsed = true;
				}
			}
			p_AreAccountInputsValid = IsUsed;
			return result;
		}

		/// <summary>
		/// Sets the flag to true when the route's reading cycle code equals the run's billing cycle
		/// code. It stays false when the component is missing. The Result is always success.
		/// </summary>
		private Result IsValidAddressRoute( out bool p_IsValidRoute)
		{
			Result result = Result.Success;
			bool bIsValid = false;
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
			if (billRun != null)
			{
				if (billRun.Route.ReadingCycle.Code.Equals(billRun.BillingCycle.Code))
				{
					bIsValid = true;
				}
				else
				{
					bIsValid = false;
				}
			}
			p_IsValidRoute = bIsValid;
			return result;
		}

		/// <summary>
		/// Clears the component and reopens the creation page, saving it as the current page. A
		/// failed clear stops before the page is shown.
		/// </summary>
		private Result RenderCreateBillRun()
		{
			Result result = Result.Success;
			IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
            if (billRun != null)
            {
                result += billRun.Clear();
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillRun component is null in RenderCreateBillRun");
            }

			if (result.IsSuccess)
			{
				result += this.SetViewPage(this.PageUrl);
			}
			if (result.IsSuccess)
			{
				this.SaveStateValue(_CURRENTPAGE_State, _BILLRUN_Page); 
			}
			return result;
		}
		
		/// <summary>
		/// Copies the elapsed and completion strings saved by a refresh into the summary labels.
		/// The completion label is filled only after the elapsed label was found; a missing label
		/// yields NOTFOUNDControl.
		/// </summary>
		private Result SetBillRunCompletionTime()
		{
			Result result = Result.Success;
			Label lblElapsedTime = this.FindControl("lblElapsedTime") as Label;
			if (lblElapsedTime != null)
			{
				lblElapsedTime.Text = Converter.CastToString(this.GetStateValue(_ELAPSEDTIME_State));
			}
			else
			{
				result += new Result(this, AppletResultCodes.NOTFOUNDControl, Welririx.Core.ResultSeverity.Error, "lblElapsedTime was not found in SetBillRunCompletionTime");
			}

			if (result.IsSuccess)
			{
				Label lblCompletedTime = this.FindControl("lblCompletedTime") as Label;
				if (lblCompletedTime != null)
				{
					lblCompletedTime.Text = Converter.CastToString(this.GetStateValue(_COMPLETIONTIME_State));
				}
				else
				{
					result += new Result(this, AppletResultCodes.NOTFOUNDControl, Welririx.Core.ResultSeverity.Error, "lblCompletedTime was not found in SetBillRunCompletionTime");
				}
			}
			return result;
		}
        
		/// <summary>
		/// Requires p_dtUpperDate to be strictly later than p_dtLowerDate. When it is not, it sets
		/// the flag to false and shows p_sMessageId beside p_sControlID. A bill date and a due date
		/// on the same instant are therefore rejected.
		/// </summary>
		private Result ValidateDates(DateTime p_dtLowerDate, DateTime p_dtUpperDate, string p_sControlID, string p_sMessageId, out bool p_bValidDates)
		{
			Result result = Result.Success;
            
			bool bDatesStatus = true;
			// The comparison uses full DateTime values, so time of day counts as well as the date.
			if (p_dtUpperDate <= p_dtLowerDate)
			{
				bDatesStatus = false;
				if (result.IsSuccess)
				{
					result += this.DisplayMessage(p_sMessageId, p_sControlID, CmdShowMessageBox.MessageBoxType.OkCancel);
				}
			}
			p_bValidDates = bDatesStatus;
			return result;
		}

		/// <summary>
		/// Loads the interim bill types and, when any exist, makes the first one the component's
		/// bill type. With no rows, the component is left unchanged.
		/// </summary>
		private Result AssignFirstInterimBillType()
		{
			Result result = Result.Success;
			IBillTypeCollection collection = this.NewComponent(_BILLTYPES_Moniker, this.CurrentUser) as IBillTypeCollection;
            if (collection != null)
            {
                result += collection.LoadInterimBillTypes();
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun ;
                    if (billRun != null)
                    {
                        billRun.BillType = (IBillType)((IComponentCollection)collection)[0];
                    }
                    else
                    {
                        result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "Bill Run component is null in AssignFirstInterimBillType");
                    }
                }
            }
            else
            {
                result += new Result(this, AppletResultCodes.NULLComponent, Welririx.Core.ResultSeverity.Error, "BillTypeCollection component is null in AssignFirstInterimBillType");
            }
			return result;
		}

		/// <summary>
		/// Sets up a CDR run: loads CDR bill types, which fills the field when exactly one exists,
		/// makes the bill type optional and loads the CDR criteria.
		/// </summary>
		private Result CDRRunType()
		{
			Result result = Result.Success;
            
			result += this.LoadBillTypeFamily(BillingFamily.CDR);
			if (result.IsSuccess)
			{
				result += this.Page.AddCommand(new CmdSetControlAttribute(_BILLTYPE_ControlId, "Required", false));
				result += this.SwapView(_CRITERIA_UC, this.PagePath + _BILLRUNCDRCriteria);
			}
            
            return result;
		}
        
		/// <summary>
		/// Sets up a Utility or Interim run: loads utility bill types, makes the bill type required
		/// and loads the standard criteria. The run type then decides whether accounts must come
		/// from the preselected list.
		/// </summary>
		private Result UtilityRunType(IBillRun billRun)
		{
				Result result = Result.Success;
            
				result += this.LoadBillTypeFamily(BillingFamily.Utility);
				if (result.IsSuccess)
				{
					result += this.Page.AddCommand(new CmdSetControlAttribute(_BILLTYPE_ControlId, "Required", true));
					result += this.SwapView(_CRITERIA_UC, this.PagePath + _BILLRUNCriteria);
                
					CheckBox cbPreselected = this.FindControl<CheckBox>(_PRESELECTEDACCOUNTS_ControlId);

					if (billRun.RunType == BillRunType.InterimBillRun)
					{
						// A key of 1 or less is treated as no bill type chosen, so the first
						// interim type is assigned.
						if (billRun.BillType.BillTypeKey <= 1)
						{
							result += this.AssignFirstInterimBillType();
						}
					
						// Interim runs always use preselected accounts: the box is checked and
						// locked, and the component is updated to match. This happens only when
						// the checkbox is found.
						if (result.IsSuccess && cbPreselected != null)
						{
							cbPreselected.Checked = true;
							cbPreselected.Enabled = false;
							billRun.IsPreselected = true;
						}
					}
					else
					{
						// For a utility run the box is unchecked and unlocked. It is enabled both
						// on the server control and through a client attribute.
						if (cbPreselected != null)
						{
							cbPreselected.Checked = false;
							billRun.IsPreselected = false;
							cbPreselected.Enabled = true;
							result += this.SetControlAttribute(_PRESELECTEDACCOUNTS_ControlId, "Enabled", true);
						}
					}
				}
            
				return result;
			}

		/// <summary>
		/// Loads every bill type of one billing family. When exactly one exists, it is copied into
		/// the component's bill type so the field starts filled in. With zero or several matches,
		/// the component is left unchanged.
		/// </summary>
		private Result LoadBillTypeFamily(BillingFamily billingFamily)
			{
					Result result = Result.Success;
            
					IBillTypeCollection billTypeCollection = this.NewComponent(_BILLTYPES_Moniker, this.CurrentUser) as IBillTypeCollection;
                    
					if (billTypeCollection != null)
					{
						// The empty name filter means no filtering by bill type name, only by
						// family.
						result += billTypeCollection.LoadBillTypes(NullDefault.StringDefault, billingFamily, 3);
                        
						if (result.IsSuccess)
						{
							// With several types the user must choose one, so nothing is copied.
							if (((ICollection)billTypeCollection).Count == 1)
							{
								IBillRun billRun = this.CompList.GetByID(_BILLRUN) as IBillRun;
                                if (billRun != null)
                                {
                                    result += billRun.BillType.CopyFrom(((IComponentCollection)billTypeCollection)[0]);
                                }
                                else
                                {
                                    result += new Result(AppletResultCodes.NULLComponent, ResultSeverity.Error, "Null Component Bill Run" + Converter.ResultToString(result));
                                }
							}
						}
						else
						{
							// The literal 5 equals AppletResultCodes.EXCEPTIONBillRun; the
							// original result's text is appended to the description.
							result += new Result(5, ResultSeverity.Error, "Operation failed loading Bill Type Family. " + Converter.ResultToString(result));
						}
					}
					else
					{
						result += new Result(AppletResultCodes.NULLComponent, ResultSeverity.Error, "Null Component Bill Type Collection" + Converter.ResultToString(result));
					}
                    
					return result;
				}
        #endregion

        #endregion
	}
}
