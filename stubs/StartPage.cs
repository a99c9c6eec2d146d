// Stand-in for the host product's start page: lists the bill-run entry points and starts one by
// moniker with an optional argument (?start=<moniker>&arg=<value>).
using System;
using System.Web;
using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Host
{
	public class StartPage : System.Web.UI.Page
	{
		protected string Notice = "";

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			string moniker = Request.QueryString["start"];
			if (string.IsNullOrEmpty(moniker)) return;
			string arg = Request.QueryString["arg"];
			int number;
			object[] args = arg == null ? new object[0] : new object[] { int.TryParse(arg, out number) ? (object)number : arg };
			string url = AppletHost.Start(moniker, args);
			if (url != null) Response.Redirect(url, false);
			else Notice = moniker + " did not open a view.";
		}
	}
}
