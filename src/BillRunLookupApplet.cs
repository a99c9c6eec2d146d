namespace Welririx.Billing
{
	using System;
	using System.IO;
	using System.Xml.XPath;

	using Welririx.UI.Web.Events;
	using Welririx.UI.Web.Controls;

	using Welririx.Core;
	using Welririx.Core.DataUtil;
	using Welririx.Core.Data;
	using Welririx.Core.Filter;
	using Welririx.Core.Business;
    using Welririx.Core.Collections.Lists;
    using Welririx.Core.Collections;
    using Welririx.Core.Collections.Interfaces;

	using Welririx.Applets.BillProduction;
	using Welririx.Exceptions;

	using Welririx.Search;
	using Welririx.Security;
	using Welririx.UI.Word;

    /// <summary>
    /// Summary description for BillRunLookupApplet.
    /// </summary>
    public class BillRunLookupApplet : SearchApplet
    {
        #region Constants
        /// <summary>
        /// Bill Run Route Search
        /// </summary>
        private const string m_ROUTE_SEARCHApplet = "Welririx.Billing.BillRunLookupRouteSearchApplet";

        /// <summary>
        /// Bill Type Search
        /// </summary>
        private const string m_BILLTYPE_SEARCHApplet = "Welririx.Billing.TransactionLookupBillTypePopupApplet";

        /// <summary>
        /// Bill Run Number
        /// </summary>
        private const string m_BILLRUNNUMBERPOPUPApplet = "Welririx.Billing.BillRunNumberPopupApplet";

        /// <summary>
        /// Bill Run Lookup
        /// </summary>
        private const string m_BILLRUN_LOOKUPPage = "BillRunLookup.ascx";

        /// <summary>
        /// Bill Run Lookup Menu Command Text
        /// </summary>
        private const string m_LOOKUPMenuCommandtext = "Output Runs Into Single File";

        /// <summary>
        /// Bill Run Lookup Menu Command Rule
        /// </summary>
        private const string m_LOOKUPMenuCommandRule = "OnClickOutputRunsIntoSingleFile";

        /// <summary>
        /// Default Nav Bar
        /// </summary>
        private const string m_DEFAULT_NAVIGATION_BAR = "SearchDefaultNavBar";

        /// <summary>
        /// Edit Box for Route ID
        /// </summary>
        private const string m_EDITBOX_RouteID = "ebRouteID";

        /// <summary>
        /// Edit Box for Bill Type
        /// </summary>
        private const string m_EDITBOX_BILLTYPE = "ebBillType";

        /// <summary>
        /// Edit Box for Cycle
        /// </summary>
        private const string m_EDITBOX_CYCLE = "ebCycle";

        /// <summary>
        /// ID for run type drop down box
        /// </summary>
        private const string m_DROPDOWN_RUNTYPE = "ddRunType";
        #endregion
        #region Constructors, Destructors

        public BillRunLookupApplet()
            : base()
        {
        }

        #endregion

        #region Properties
        /// <summary>
        /// PageUrl get override
        /// </summary>
        /// <returns>The page url.</returns>
        protected override string PageUrl
        {
            get 
            {
                // PagePath plus the control file name; InitView passes this to the base to render
                // the lookup.
                return this.PagePath + "/" + m_BILLRUN_LOOKUPPage;
            }
        }
        #endregion

        #region Methods

		/// <summary>
		/// Override clean up state settings.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
		}

        /// <summary>
        /// InitView.
        /// </summary>
        /// <remarks>InitView override of ChildVisualApplet.</remarks>
        /// <returns>A populated Result object.</returns>
        public override Welririx.Core.Result InitView()
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;
            // Without right 8630 the view is never opened, yet Success is still returned, so
            // callers see no error.
            if (this.CurrentUser.HasAccess(8630))
            {
                r += base.InitView(false, PageUrl);
            }
            return r;
        }

		/// <summary>
		/// PerformSearch.
		/// </summary>
		/// <remarks>PerformSearch override of SearchApplet.</remarks>
		/// <returns>A populated Result object.</returns>
		public override Welririx.Core.Result PerformSearch()
		{
			Welririx.Core.Result r = Welririx.Core.Result.Success;

			// An empty operative collection means the search adds no extra where clauses beyond
			// what the base builds from the form.
			DBOperativeCollection filters = new DBOperativeCollection();

			r += base.PerformSearchAddingWhereOps(filters);

			return r;
		}

		/// <summary>
		/// InitializeLoad.
		/// </summary>
		/// <remarks>InitialLoad override.</remarks>
		/// <returns>A populated Result object.</returns>
        protected override Welririx.Core.Result InitialLoad()
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;

            r += base.InitialLoad();

            if (r.IsSuccess)
            {
                r += LoadBillRunLookup();
            }
            return r;
        }

        #endregion

        #region Related Event Methods

        /// <summary>
        /// OnClickBillRunNumberPopup event handler.
        /// </summary>
        /// <returns>A populated Result object.</returns>
        public Welririx.Core.Result OnClickBillRunNumberPopup()
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;
            
            // A null value skips the popup entirely with no message; a non-numeric value is still
            // turned into an int by CastToInt before being passed.
            object objBillRunNumber = this.GetControlValueContaining("ebRun");
            if (objBillRunNumber != null)
            {
                int iBillRunNumber = Welririx.Core.Converter.CastToInt(objBillRunNumber);
                r += this.CallChildApplet(m_BILLRUNNUMBERPOPUPApplet, new EventDelegate(OnBillRunNumberPopupClosed), new object[] { iBillRunNumber });                    
            }

            return r;
        }

        /// <summary>
        /// OnBillRunNumberPopupClosed for event delegate.
        /// </summary>
        /// <param name="p_SelectedBillRunInfo">Selected Bill Run info.</param>
        /// <returns>A populated Result object.</returns>
        public Welririx.Core.Result OnBillRunNumberPopupClosed(params object[] p_SelectedBillRunInfo)
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;

            if (p_SelectedBillRunInfo != null && p_SelectedBillRunInfo.Length > 0)
            {
                Welririx.UI.Web.Controls.GridState gst = p_SelectedBillRunInfo[0] as Welririx.UI.Web.Controls.GridState;
                // Only the first selected row is used; closing the popup with nothing selected
                // leaves the field as it was.
                if (gst != null && gst.SelectedRows.Count > 0)
                {
                    GridState.GridRow gstGridRow = gst.SelectedRows[0];
                    int iBillRunKey = Welririx.Core.Converter.CastToInt(gstGridRow.Cells["BillRun.BillRunKey"].Value);
                    // The value goes to the control that raised the popup (SourceID), not to a
                    // fixed edit box, and it replaces rather than adds to the running result.
                    r = this.SetControlValue(this.VContext.SourceID, iBillRunKey);
                }
            }

            return r;
        }

        /// <summary>
        /// OnClickBillTypeSearch for event delegate.
        /// </summary>
        /// <returns>A populated Result object.</returns>
        public Welririx.Core.Result OnClickBillTypePopup()
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;

            string strBillType = NullDefault.StringDefault;
            // If the edit box value is null, GetFormControlValue returns a failure and the bill
            // type popup is not opened.
            r += this.GetFormControlValue(m_EDITBOX_BILLTYPE, ref strBillType);

            if (r.IsSuccess)
            {
                r += this.CallChildApplet(m_BILLTYPE_SEARCHApplet, new EventDelegate(this.OnBillTypePopupClose), new object[] { strBillType });
            }

            return r;
        }

        /// <summary>
        /// OnBillTypeSearchClose for event delegate.
        /// </summary>
        /// <param name="p_BillType">Selected bill type.</param>
        /// <returns>A populated Result object.</returns>
        public Welririx.Core.Result OnBillTypePopupClose(params object[] p_BillType)
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;

            if (p_BillType != null && p_BillType.Length > 0)
            {
                GridState gs = p_BillType[0] as GridState;
                if (gs != null && gs.SelectedRows.Count > 0)
                {
                    // first row only
                    GridState.GridRow gsrow = gs.SelectedRows[0];
                    object objBillType = gsrow.Cells["BillType.BillType"].Value;
                    if (objBillType != null)
                    {
                        string strBillType = Welririx.Core.Converter.CastToString(objBillType);
                        // The cell "BillType.BillType" must match the bind name in the bill type
                        // popup grid, or the value is always null.
                        r += this.SetControlValueContaining(m_EDITBOX_BILLTYPE, strBillType);
                    }
                    else
                    {
                        r += new Welririx.Core.Result(this, AppletResultCodes.NULLObject, ResultSeverity.Attention,
                                    "NULL objBillType object in OnBillTypePopupClose().");
                    }
                }
            }

            return r;
        }
        /// <summary>
        /// OnClickRouteSearch for event delegate.
        /// </summary>
        /// <returns>A populated Result object.</returns>
        public Welririx.Core.Result OnClickRoutePopup()
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;
            
            object objRouteID = this.GetControlValueContaining(m_EDITBOX_RouteID);

            // A null route value blocks the popup and returns an Attention result, unlike the bill
            // run number popup which returns nothing.
            if (objRouteID != null)
            {
                r += base.CallChildApplet(m_ROUTE_SEARCHApplet,
                    new EventDelegate(this.OnRoutePopupClose),
                    new object[] { Welririx.Core.Converter.CastToString(objRouteID) });
            }
            else
            {
                r += new Welririx.Core.Result(this, AppletResultCodes.NULLObject, ResultSeverity.Attention,
                    "NULL objRouteID object in OnClickRoutePopup().");
            }

            return r;
        }

        /// <summary>
        /// OnRouteSearchClose for event delegate.
        /// </summary>
        /// <param name="p_SelectedRoute">Selected Route.</param>
        /// <returns>A populated Result object.</returns>
        public Welririx.Core.Result OnRoutePopupClose(params object[] p_SelectedRoute)
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;

            if (p_SelectedRoute != null && p_SelectedRoute.Length > 0)
            {
                GridState gsDetail = p_SelectedRoute[0] as GridState;
                if (gsDetail != null && gsDetail.SelectedRows.Count > 0)
                {
                    GridState.GridRow gsrow = gsDetail.SelectedRows[0];
                    // The cell name "Route.RouteId" must match the bind in the route search grid.
                    object objRouteID = gsrow.Cells["Route.RouteId"].Value;
                    if (objRouteID != null)
                    {
                        string strRouteId = Welririx.Core.Converter.CastToString(objRouteID);
                        r += this.SetControlValueContaining(m_EDITBOX_RouteID, strRouteId);
                    }
                    else
                    {
                        r += new Welririx.Core.Result(this, AppletResultCodes.NULLObject, ResultSeverity.Attention,
                            "NULL objAddressRouteId object in OnRoutePopupClose().");
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Event delegate for Output Runs Into One File command.
        /// </summary>
        /// <returns>A populated Result object.</returns>
        public Welririx.Core.Result OnClickOutputRunsIntoSingleFile()
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;

			// r was just set to Success, so this test always passes.
			if (r.IsSuccess)
			{
				r += this.OpenMessageBox("Coming Soon.", CmdShowMessageBox.MessageBoxType.OK);
			}

			return r;
        }

        /// <summary>
        /// Event delegate for Run Type
        /// </summary>
        /// <returns></returns>
        public Welririx.Core.Result OnClickRunType()
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;

            string strRunType=NullDefault.StringDefault;
            // Plain assignment here discards nothing earlier, since r only held Success.
            r = this.GetFormControlValue(m_DROPDOWN_RUNTYPE, ref strRunType);

            if (r.IsSuccess)
            {
                // The drop down value is the enum member cast to char and then to string, the same
                // form LoadRunTypeDropDown uses, so the two must stay in step.
                if (strRunType.Equals(Welririx.Core.Converter.CastToString((char)BillRunType.CDR)))
                {
                    // For CDR runs cycle and route do not apply, so both are cleared before being
                    // disabled; each step runs only if the previous one succeeded.
                    r += base.SetControlValueContaining(m_EDITBOX_CYCLE, NullDefault.StringDefault);

                    if (r.IsSuccess)
                        r += base.SetControlValueContaining(m_EDITBOX_RouteID, NullDefault.StringDefault);

                    if (r.IsSuccess)
                        r += DisableControls(false, false);
                }
                else
                {
                    // Any other run type turns cycle and route back on.
                    r += DisableControls(true, false);
                }
            }
            return r;
        }

        #endregion

        #region Implementation

        private Welririx.Core.Result LoadBillRunLookup()
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;

            // Nav bar changes come first; their failure does not stop the licence checks below,
            // which only test r later.
            r += this.SetNavBarButtonsOnLoad();

            // if only the CDR license is purchased
            if (!CurrentUser.HasPurchasedServerLicense("Utility Billing") &&
                CurrentUser.HasPurchasedServerLicense("CDR Billing"))
            {
                // disable control options 
                r += DisableControls(false,true);
            }

            // loads the drop down box of runtype
            if (r.IsSuccess)
                r += LoadRunTypeDropDown();

            // If utility billing license is purchased, then only include the columns
            // associated with Utility billing
            if (r.IsSuccess)
            {
                // The cycle and route columns are added only with the Utility Billing licence; a
                // CDR-only site keeps the base grid.
                if(CurrentUser.HasPurchasedServerLicense("Utility Billing"))
                    r += this.AddColumns();
            }
            return r;
        }

        /// <summary>
        /// Loads Drop down box with utility and CDR billing.
        /// </summary>
        /// <returns></returns>
        private Welririx.Core.Result LoadRunTypeDropDown()
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;

            // The framework prefixes the search combo ID with "SearchCombo_", so the control is
            // found under that name.
            DropDownBox ddRunType = FindControl("SearchCombo_" + m_DROPDOWN_RUNTYPE) as DropDownBox;
            if (ddRunType != null)
            {
                string[] runtypeitems;
                BillRunType runtype;
                // Every enum name is visited, so a new BillRunType member appears only if one of
                // the branches below lists it.
                runtypeitems = System.Enum.GetNames(typeof(BillRunType));

                foreach (string item in runtypeitems)
                {
                    runtype = (BillRunType)System.Enum.Parse(typeof(BillRunType),item);
                    
                    // if either or both license is purchased, display related billrun type item.
                    if (this.CurrentUser.HasPurchasedServerLicense("Utility Billing") 
                        || this.CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                    {
                        // "All" is added for every licensed site, labelled with a fixed text
                        // rather than the enum name.
                        if (runtype == BillRunType.All)
                            ddRunType.Items.Add(new DropDownItem("All", 
                                Welririx.Core.Converter.CastToString((char)runtype),
                                NullDefault.StringDefault));

                        if (this.CurrentUser.HasPurchasedServerLicense("Utility Billing"))
                        {
                            if (runtype == BillRunType.Calc || runtype == BillRunType.Utility)
                            {
                                ddRunType.Items.Add(new DropDownItem(item,
                                    Welririx.Core.Converter.CastToString((char)runtype),
                                    NullDefault.StringDefault));
                                // set selected value Utility.
                                ddRunType.SelectedValue = Welririx.Core.Converter.CastToString((char)BillRunType.Utility);
                            }
                        }
                        // if billing cdr is purchased, dynamically load the 
                        // drop down to provide appropriate choices(CDR, ALL)
                        if (runtype == BillRunType.CDR && this.CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                            ddRunType.Items.Add(new DropDownItem(item,
                                Welririx.Core.Converter.CastToString((char)runtype),
                                NullDefault.StringDefault));

                        // Test is offered to any site with at least one licence.
                        if (runtype == BillRunType.Test)
                            ddRunType.Items.Add(new DropDownItem(item,
                                Welririx.Core.Converter.CastToString((char)runtype), NullDefault.StringDefault));

                    }
                    // no license is purchase then Default is set for All
                    else
                    {
                        // With no licence only "All" is listed.
                        if (runtype == BillRunType.All)
                            ddRunType.Items.Add(new DropDownItem("All", 
                                Welririx.Core.Converter.CastToString((char)runtype),
                                NullDefault.StringDefault));
                    }
                }
            }
            else
            {
                r += new Welririx.Core.Result(this, AppletResultCodes.NULLObject, ResultSeverity.Attention,
                    "NULL ddRunType object in InitialLoad().");
            }

            return r;
        }
        /// <summary>
        /// Adds Columns
        /// </summary>
        /// <returns></returns>
        private Welririx.Core.Result AddColumns()
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;

            Welririx.UI.Web.Controls.Grid grdBillRun = (Welririx.UI.Web.Controls.Grid) this.FindControl("grdBillRun");
            if (grdBillRun != null)
            {
                // Billing cycle column named 'gcCycle' is added
                GridColumn gcCycle = new GridColumn();
                // Bind names must match the BillRun moniker's paths so the grid can fetch the
                // values.
                gcCycle.Bind = "BillRun.BillingCycle.Code";
                gcCycle.Moniker = "Welririx.Billing.BillRun";
                gcCycle.DisplayName = "Billing Cycle";
                gcCycle.ID = "gcCycle";
                // Only the cycle column is given a fixed width of 85 pixels; the route column
                // takes its default.
                gcCycle.Width = System.Web.UI.WebControls.Unit.Pixel(85);

                // Billing Route Id column named 'gcRouteId' is added
                GridColumn gcRouteID = new GridColumn();
                gcRouteID.Bind = "BillRun.Route.RouteId";
                gcRouteID.Moniker = "Welririx.Billing.BillRun";
                gcRouteID.DisplayName = "Route ID";
                gcRouteID.ID = "gcRouteID";

                // Position at 3 and 4, First '0' is to avoid radiobutton column
                grdBillRun.Columns.InsertAt(3, gcCycle);
                // Index 0 holds the radio button column, so 3 and 4 put the new columns third and
                // fourth among the data columns; cycle is inserted first so route lands right
                // after it.
                grdBillRun.Columns.InsertAt(4, gcRouteID);
            }
            else
            {
                r += new Welririx.Core.Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Attention, "Not found search Grid " + 
                    " control in AddColumns()");
            }
            return r;
        }
        /// <summary>
        /// Purpose       : Get control value by container name
        /// </summary>
        /// <param name="p_ControlID"></param>
        /// <param name="p_ControlValue"></param>
        /// <returns></returns>
        private Welririx.Core.Result GetFormControlValue(string p_ControlID, ref string p_ControlValue)
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;
            // Control IDs are decorated by the applet, so the raw ID must go through
            // GetDecoratedName before lookup.
            object value=this.GetControlValue(this.GetDecoratedName(p_ControlID));
            if (value != null)
            {
                // A direct cast, so a value that is not a string throws rather than returning a
                // failure.
                p_ControlValue = (string)value;
            }
            else
            {
                r += new Welririx.Core.Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Attention,
                    "Control " + p_ControlID + " value is null in GetFormControlValue");
            }
            return r;
        }
        /// <summary>
        /// Purpose       : Perform action of Enable/Disable for controls
        /// </summary>
        /// <param name="p_bDisable"></param>
        /// <returns></returns>
        private Welririx.Core.Result DisableControls(bool p_bDisable, bool p_bIsInitialLoad)
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;

            // NOTE: Purposely need to go differnet path when performing this action
            // between during initial load and after initial load.
            if (p_bIsInitialLoad)
            {
                EditBox cycle = this.FindControl("SearchEdit_" + m_EDITBOX_CYCLE) as EditBox;
                if (cycle != null)
                {
                    // The cycle box is always disabled here, whatever p_bDisable is; only the
                    // route box follows the flag.
                    cycle.Enabled = false;
                }
                else
                {
                    r += new Welririx.Core.Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Attention,
                        "Cycle control not found in DisableControls().");
                }

                if (r.IsSuccess)
                {
                    // Checked only when the cycle box was found, so a missing cycle box also
                    // leaves the route box untouched.
                    EditBox routeid = this.FindControl("SearchEdit_" + m_EDITBOX_RouteID) as EditBox;
                    if (routeid != null)
                    {
                        // The flag is written straight to Enabled, so true enables and false
                        // disables despite the parameter name.
                        routeid.Enabled = p_bDisable;
                    }
                    else
                    {
                        r += new Welririx.Core.Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Attention,
                            "Route Id control not found in DisableControls().");
                    }
                }
            }
            else
            {
                // The "enabled" attribute takes the flag as given, so passing true enables both
                // boxes.
                r = this.Page.AddCommand(new CmdSetControlAttribute(this.GetDecoratedName(m_EDITBOX_CYCLE), "enabled", p_bDisable));

                if (r.IsSuccess)
                    r += this.Page.AddCommand(new CmdSetControlAttribute(this.GetDecoratedName(m_EDITBOX_RouteID), "enabled", p_bDisable));
            }
            return r;
        }

        /// <summary>
        /// Set navbar button on intial page load
        /// </summary>
        /// <returns></returns>
        private Welririx.Core.Result SetNavBarButtonsOnLoad()
        {
            Welririx.Core.Result r = Welririx.Core.Result.Success;
            // find the nav bar
            NavigationBar nbar = this.FindControl(m_DEFAULT_NAVIGATION_BAR) as NavigationBar;
            if (nbar != null)
            {
                // Set any buttons here
                // set visible = false for select
                // set validation = true for search
                foreach (Welririx.UI.Web.Controls.Button btn in nbar.Controls)
                {
                    // Button IDs are matched by suffix because the framework prefixes them; a null
                    // ID becomes a string through CastToString before the test.
                    if (Welririx.Core.Converter.CastToString(btn.ID).EndsWith("SearchSelectButton"))
                        btn.Visible = false;
                    if (Welririx.Core.Converter.CastToString(btn.ID).EndsWith("SearchSearchButton"))
                        btn.ValidatesPageControls = true;
                }
             }
            else
            {
                r += new Welririx.Core.Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Attention,
                    "Navigation Bar not found in SetNavBarButtonsOnLoad().");
            }
            return r;
        }
        #endregion

        #region Data Elements

        /// <summary>
        /// Helper structure to hold result codes.
        /// </summary>
        public struct AppletResultCodes
        {
            /// <summary>
            /// Contorl not found
            /// </summary>
            public static long NOTFOUNDControl = 0;

            /// <summary>
            /// Object not found
            /// </summary>
            public static long NULLObject = 1;
        }
        #endregion
    }
}
