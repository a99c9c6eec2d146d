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
    ///		Summary description for BillRunInfoviewerBillTab.
    ///		code behind for ASP.NET user control BillRunInfoviewerBillTab.ascx.
    /// </summary>
    public class BillRunInfoviewerBillTab : System.Web.UI.UserControl
    {
        #region Declarations

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gridColumn1;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gridColumn2;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gridColumn3;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gridColumn4;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gridColumn5;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gridColumn6;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gridColumn7;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Grid grdBills;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gcBillKey;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gcAccountKey;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GroupArea GroupArea1;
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
            // Same order as the other controls: handlers are wired before base.OnInit so Load
            // reaches Page_Load.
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
