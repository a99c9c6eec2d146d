using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing {
	/// <summary>
	///		User control for the Bill Route search popup page.
	/// </summary>
	public class BillRunRoutePopup : System.Web.UI.UserControl {

		/// <summary>
		/// Fields match control ids in the popup markup; the grid columns and filter boxes are
		/// populated by the search framework, not here.
		/// </summary>
		protected Welririx.UI.Web.Controls.EditBox ebDescription;
		protected Welririx.UI.Web.Controls.EditBox ebCycle;
		protected Welririx.UI.Web.Controls.SearchGridLayout SearchGridLayout1;
		protected Welririx.UI.Web.Controls.GridColumn gcRouteId;
		protected Welririx.UI.Web.Controls.GridColumn gcDescription;
		protected Welririx.UI.Web.Controls.GridColumn gcCycle;
		protected Welririx.UI.Web.Controls.Grid gridRoute;
		protected Welririx.UI.Web.Controls.EditBox ebRouteId;

		/// <summary>
		/// Empty handler; the search applet drives this control.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent must run before base.OnInit so Load is subscribed in time.
		/// </summary>
		override protected void OnInit(EventArgs e) {
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
