using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing {
	/// <summary>
	///		Page showing the summary of a created bill run.
	/// </summary>
	public class BillRunSummary : Welririx.UI.Web.Controls.Page {
		/// <summary>
		/// Labels and templates resolved by id from the page markup; field names must match the
		/// markup ids exactly.
		/// </summary>
		protected Welririx.UI.Web.Controls.Label lblbillrun;
		/// <summary>
		/// Text templates for total and completion time sit alongside plain labels of the same
		/// meaning; both are bound from markup.
		/// </summary>
		protected Welririx.UI.Web.Controls.TextTemplate ttTotalTime;
		protected Welririx.UI.Web.Controls.TextTemplate ttCompletionTime;
		protected Welririx.UI.Web.Controls.Label lbladded;
		protected Welririx.UI.Web.Controls.Label lblBillRunNo;
		protected Welririx.UI.Web.Controls.Label lblTotalTime;
		protected Welririx.UI.Web.Controls.Label lblCompletiontime;
		protected Welririx.UI.Web.Controls.NavigationBar nbCreateBillRunSummary;
		protected Welririx.UI.Web.Controls.Label lblBillRunKey;
		protected Welririx.UI.Web.Controls.Label lblAddAnother;
		protected Welririx.UI.Web.Controls.Label lblElapsedTime;
		protected Welririx.UI.Web.Controls.Label lblCompletedTime;
        protected Welririx.UI.Web.Controls.Label label1;

		/// <summary>
		/// Nothing is filled in code here; displayed values come from the markup and base page.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {

		}

		#region Web Form Designer generated code

		/// <summary>
		/// Load must be subscribed before base.OnInit so Page_Load runs in this request's
		/// lifecycle.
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
