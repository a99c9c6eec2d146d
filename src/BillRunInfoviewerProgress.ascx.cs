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
    ///		Summary description for BillRunInfoviewerProgress.
    ///		code behind for ASP.NET user control BillRunInfoviewerProgress.ascx.
    /// </summary>
    public class BillRunInfoviewerProgress : System.Web.UI.UserControl
    {
        #region Declarations

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Label lblPercentageProgress;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Label lblBillsProcessed;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Label lblTotalBills;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Label lblAverageBPM;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Button btnRefresh;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Label lblTotalBill;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Label lblBPM;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Label lblProgress;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Label lblPercent;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Label lblProcessedBillsNo;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Label lblOutOf;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GroupArea gaBillRunProgress;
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
            // InitializeComponent must run first so Page_Load is attached before the base control
            // raises its events.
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
