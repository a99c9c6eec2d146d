namespace Welririx.Billing
{
	using System;
	using System.Xml.XPath;

	using Welririx.UI.Web;
	using Welririx.UI.Web.Events;
	using Welririx.UI.Web.Controls;
	using Welririx.Core;
	using Welririx.Core.Data;
	using Welririx.Core.Filter;
	using Welririx.Core.Business;
	using Welririx.Core.Utility;
	using Welririx.Core.Collections;
    using Welririx.Core.Collections.Common;
    using Welririx.Core.Collections.Interfaces;
	using Welririx.Core.Collections.Lists;

    /// <summary>
    /// Code behind for BillRunInfoviewerBillRunHistoryDetail.aspx
    /// </summary>
    public class BillRunInfoviewerBillRunHistoryDetail : Welririx.UI.Web.Controls.Page
    {
        #region Declarations

        /// <summary> 
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.NavigationBar nbBillRunHistoryDetail;

        /// <summary> 
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Button button1;

        /// <summary> 
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gcActivityRunBy;

        /// <summary> 
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gcStartDateTime;

        /// <summary> 
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Grid grdBillRunHistoricalActivities;

        /// <summary> 
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gcActivityType;

        /// <summary> 
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gcBillRunActivityKey;

        /// <summary> 
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Button button2;

        /// <summary> 
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gcStopDateTime;
        #endregion

        /// <summary>
        /// Page Load event handler.
        /// </summary>
        /// <param name="sender">Object that fires the event</param>
        /// <param name="e">Parameter for Page load</param>
        private void Page_Load(object sender, System.EventArgs e)
        {

        }

        #region Web Form Designer generated code
        /// <summary>
        /// Handles Init - set up event handling and call the designer initialize
        /// </summary>
        /// <param name="e">Parameters for Init</param>
        protected override void OnInit(System.EventArgs e)
        {
            // InitializeComponent runs before base.OnInit so the Load handler is attached before
            // the base class raises any further page events; swapping the two lines would leave
            // Page_Load unwired for this request.
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}

namespace Welririx.Billing
{
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.Security;
    using Welririx.UI.Web.Events;

	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Collections.Lists;
	using Welririx.Core.Data;

    /// <summary>
    /// View Bill Run History Detail Applet.
    /// </summary>
    public class BillRunInfoviewerBillRunHistoryDetailApplet : Welririx.UI.Web.ChildVisualApplet
    {
        #region Constants
		/// <summary>
		/// Constant naming for Historical Bill Run Activities.
		/// </summary>
		private const string m_BILLRUNACTIVITIES = "BillRunActivities";

		/// <summary>
		/// Moniker for Bill run Activity collection.
		/// </summary>
		private const string m_BILLRUNACTIVITIES_Moniker = "Welririx.Billing.BillRunActivityCollection";

		/// <summary>
		/// State value naming constant for BillRunActivityKeys.
		/// </summary>
		private const string m_SVBILLRUNACTIVITYKEYS = "BillRunActivityKeys";

		/// <summary>
		/// State value naming constant for BillRunKey.
		/// </summary>
		private const string m_SVBILLRUNKey = "BillRunKey";

		/// <summary>
		/// GRID Width.
		/// </summary>
		private const int m_GRIDWidth = 560;

		/// <summary>
		/// GRID Height.
		/// </summary>
		private const int m_GRIDHeight = 415;
		#endregion

        #region Constructors, Destructors

        /// <summary>
        /// Parameterless constructor so the framework can create the applet by name; all setup
        /// happens in SetDefaultValues and InitialLoad.
        /// </summary>
        public BillRunInfoviewerBillRunHistoryDetailApplet()
            : base()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// SetDefaultValues.
        /// </summary>
        /// <remarks>SetDefaultValues override of ChildVisualApplet.</remarks>
        /// <returns>A populated Result object.</returns>
        protected override Welririx.Core.Result SetDefaultValues()
        {
			// Results are accumulated with +=, so each later step can test IsSuccess to see
			// whether anything before it failed.
			Welririx.Core.Result r = Welririx.Core.Result.Success;

			// Call base.
			r += base.SetDefaultValues();

			// The activity collection is only created once the base defaults succeeded; if the
			// base fails, no component is registered and InitialLoad will report the null
			// component.
			if (r.IsSuccess)
			{
				// Create the runable collection
				IBillRunActivityCollection arCollection = this.NewComponent(m_BILLRUNACTIVITIES_Moniker, this.CurrentUser) as IBillRunActivityCollection;

				// NewComponent is cast with "as", so a moniker that yields another type gives null
				// and is silently not added here; InitialLoad reports it later.
				if (arCollection != null)
					this.CompList.Add(arCollection, m_BILLRUNACTIVITIES);
			}

			return r;
        }

		/// <summary>
		/// Cleans up the state settings.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			// Base state is cleared first, then the two keys this applet saved in InitView, so
			// neither the key list nor the bill run key outlives the popup.
			base.CleanUpStateSettings();

			// Clear our sessions.
			this.ClearStateValue(m_SVBILLRUNACTIVITYKEYS);
			this.ClearStateValue(m_SVBILLRUNKey);
		}
        /// <summary>
        /// Applet initialization
        /// </summary>
        /// <param name="p_arrBillRunActivityKeys">The Bill Run Activity Keys</param>
        /// <param name="p_iBillRunKey">The key for Bill Run</param>
        /// <returns>A populated Result object.</returns>
        public Welririx.Core.Result InitView(System.Collections.ArrayList p_arrBillRunActivityKeys, int p_iBillRunKey)
        {
			Welririx.Core.Result r = Welririx.Core.Result.Success;

			// The modal window is opened before the state values are saved; both must be stored
			// before InitialLoad reads them, and a failed open is still returned to the caller
			// while the values are saved anyway.
			r += base.OpenModalWindow(this.PagePath + "/BillRunInfoviewerBillRunHistoryDetail.aspx", m_GRIDWidth, m_GRIDHeight, "Bill Run Activity History");
			
			// The key list is stored as given, so a null list reaches
			// LoadHistoricalBillRunActivities as null.
			this.SaveStateValue(m_SVBILLRUNACTIVITYKEYS, p_arrBillRunActivityKeys);
			this.SaveStateValue(m_SVBILLRUNKey, p_iBillRunKey);

			return r;
        }

		/// <summary>
		/// InitialLoad.
		/// </summary>
		/// <returns>A populated Result object.</returns>
		protected override Welririx.Core.Result InitialLoad()
		{
			Welririx.Core.Result r = Welririx.Core.Result.Success;

			// The base load must succeed first so the component list built in SetDefaultValues is
			// available.
			r += base.InitialLoad();

			if(r.IsSuccess)
			{
				IBillRunActivityCollection arCollection = base.CompList.GetByID(m_BILLRUNACTIVITIES) as IBillRunActivityCollection;

				if(arCollection != null)
				{
					// The bill run key is set on the collection before the historical load, so the
					// load works against this run; a missing state value goes through CastToInt
					// rather than throwing here.
					arCollection.BillRun = Welririx.Core.Converter.CastToInt(this.GetStateValue(m_SVBILLRUNKey));
					// An entry that is not an ArrayList becomes null through the "as" cast instead
					// of raising an exception.
					System.Collections.ArrayList arrBillRunActivityKeys = this.GetStateValue(m_SVBILLRUNACTIVITYKEYS) as System.Collections.ArrayList;
					r += arCollection.LoadHistoricalBillRunActivities(arrBillRunActivityKeys);
				}
				else
				{
					// Reported with Attention severity rather than thrown, so the page still
					// renders with an empty activity grid.
					r += new Welririx.Core.Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Attention, 
						"BillRunActivityCollection component is null in OnClickHistoricalActivity");
				}
			}	

			return r;
		}
        #endregion

        #region Data Elements

        /// <summary>
        /// Helper structure to hold result codes.
        /// </summary>
        private struct AppletResultCodes
        {
			/// <summary>
			/// If component null.
			/// </summary>
			public const long NULLComponent = 1;
        }
        #endregion
    }
}
