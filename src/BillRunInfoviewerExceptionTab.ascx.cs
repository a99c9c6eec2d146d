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
    ///		Summary description for BillrunInfoviewerExceptionTab.
    ///		code behind for ASP.NET user control BillrunInfoviewerExceptionTab.ascx.
    /// </summary>
    public class BillrunInfoviewerExceptionTab : System.Web.UI.UserControl
    {
        #region Declarations

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GroupArea gaExceptionDetail;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Grid grdException;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gcUserExceptionKey;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GroupArea gaException;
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
            // Event handlers are attached before base initialisation so the Load event is bound
            // for this request.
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
