/*
 * Declares a bill-run creation page whose code-behind holds only control fields and startup
 * wiring. OnInit calls InitializeComponent, which sets HeaderTitle and attaches Page_Load to Load,
 * before handing off to the base OnInit.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
	public class CreateBillRunPage : Welririx.UI.Web.Controls.Page
	{
		/// <summary>
		/// None of these protected control fields is assigned or read anywhere in this class.
		/// </summary>
		protected Welririx.UI.Web.Controls.NavigationBar nbBillRun;
		protected Welririx.UI.Web.Controls.UserControlContainer uccBillRunSchedule;
		protected Welririx.UI.Web.Controls.EditBox ebBillingStatus;
		protected Welririx.UI.Web.Controls.EditBox ebDueDate;
		protected Welririx.UI.Web.Controls.EditBox ebBillDate;
		protected Welririx.UI.Web.Controls.CheckBox cbPreSelected;
		protected Welririx.UI.Web.Controls.Label lblParameters;
		protected Welririx.UI.Web.Controls.CheckBox cbPostBills;
		protected Welririx.UI.Web.Controls.CheckBox cbOutputBills;
		protected Welririx.UI.Web.Controls.Label lblProceedBills;
		protected Welririx.UI.Web.Controls.EditBox ebBillingFromDate;
		protected Welririx.UI.Web.Controls.EditBox ebBillingToDate;
		protected Welririx.UI.Web.Controls.Label lblUsePreselected;
		protected Welririx.UI.Web.Controls.EditBox ebBillType;
		protected Welririx.UI.Web.Controls.EditBox ebCycle;
		protected Welririx.UI.Web.Controls.EditBox ebDescription;
		protected Welririx.UI.Web.Controls.EditBox ebAddressRoute;
		protected Welririx.UI.Web.Controls.EditBox ebAccountArea;
		protected Welririx.UI.Web.Controls.EditBox ebAccountClass;
		protected Welririx.UI.Web.Controls.GroupArea gaBillRun;
		protected Welririx.UI.Web.Controls.GroupArea gaInterimBillRun;
		protected Welririx.UI.Web.Controls.UserControlContainer uccBillRunProgress;
	
		/// <summary>
		/// This handler is empty, but InitializeComponent attaches it to Load, so code added here
		/// runs on every request, postbacks included.
		/// </summary>
		void Page_Load(object sender, System.EventArgs e)
		{
		}
	
		/// <summary>
		/// The title and Load handler are set before the base class's own initialization runs.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
			
		/// <summary>
		/// Each call adds another subscription, so a second call would make Page_Load run twice per
		/// request.
		/// </summary>
		private void InitializeComponent()
		{
			this.HeaderTitle = "Create Bill Run";
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
