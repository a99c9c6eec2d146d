using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing {
	/// <summary>
	///		User control showing the progress of a bill run.
	/// </summary>
	public class BillRunProgress : System.Web.UI.UserControl {

		/// <summary>
		/// Labels bound to the markup by control id; renaming a field without the matching markup
		/// id leaves it null at runtime.
		/// </summary>
		protected Welririx.UI.Web.Controls.Label lblBPM;
		protected Welririx.UI.Web.Controls.Label lblTotalBill;
		protected Welririx.UI.Web.Controls.Button btnRefresh;
		protected Welririx.UI.Web.Controls.Label lblProcessedBillsNo;
		protected Welririx.UI.Web.Controls.Label lblAverageBPM;
		protected Welririx.UI.Web.Controls.Label lblTotalBills;
		protected Welririx.UI.Web.Controls.Label lblBillsProcessed;
		protected Welririx.UI.Web.Controls.Label lblPercentageProgress;
		protected Welririx.UI.Web.Controls.GroupArea gaBillRunProgress;
		protected Welririx.UI.Web.Controls.Label lblPercent;
		protected Welririx.UI.Web.Controls.Label lblOutOf;
		protected Welririx.UI.Web.Controls.Label lblProgress;

		/// <summary>
		/// No code-behind logic runs on load; values are set only through markup or other code.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Handlers must be wired before base.OnInit so the Load event subscription is in place
		/// when the page lifecycle reaches it.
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
