namespace Welririx.Billing
{
	using System;

	using Welririx.UI.Web;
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
    /// Summary description for BillRunNumberPopup.
    /// </summary>
    public class BillRunNumberPopup : System.Web.UI.UserControl
    {
        /// <summary>
        /// Page Load event handler.
        /// </summary>
        /// <param name="sender">Object that fires the event</param>
        /// <param name="e">Parameter for Page load</param>
        protected void Page_Load(object sender, System.EventArgs e)
        {

        }
    }
}
