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

    /// <summary>
    ///	Summary description for BillRunLookupRouteSearch.
    /// </summary>
    public class BillRunLookupRouteSearch : System.Web.UI.UserControl
    {
        #region Declarations

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.SearchGridLayout SearchGridLayout1;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gridColumn1;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.EditBox ebAddressRoute;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.Grid Grid1;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn RouteDescription;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.EditBox ebRouteDescription;

        /// <summary>
        /// Designer variable
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gridColumn2;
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
            // Handlers are wired before base.OnInit so Page_Load is attached in time.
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
