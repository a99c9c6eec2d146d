namespace Welririx.Billing
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Welririx.UI.Web.Events;
	using Welririx.UI.Web.Controls;

	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Data;
	using Welririx.Core.Filter;
    using Welririx.Core.Collections.Lists;
    using Welririx.Core.Collections;
    using Welririx.Core.Collections.Interfaces;
    using Welririx.Core.Collections.Common;

    /// <summary>
    ///	Bill Run Lookup Server control
    /// </summary>
    public class BillRunLookup : System.Web.UI.UserControl
    {
        #region Declarations

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.EditBox ebRun;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.EditBox ebInitiatedBy;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.EditBox ebBillType;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.EditBox ebCycle;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.EditBox ebRouteID;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.EditBox ebDescription;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.SearchRange srInitiatedDate;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.SearchRange srBills;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GroupArea gaLookup;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GroupArea gaBillRunResult;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Grid grdBillRun;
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
            // InitializeComponent goes before base.OnInit so the lookup control's Load handler is
            // attached in time.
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
