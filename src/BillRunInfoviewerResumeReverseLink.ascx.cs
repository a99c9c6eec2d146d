/*
 * Code-behind for a user control that only exposes three labels to its markup; nothing is set or
 * changed on load.
 */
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
    ///		Summary description for BillRunInfoviewerResumeReverseLink.
    ///		code behind for ASP.NET user control BillRunInfoviewerResumeReverseLink.ascx.
    /// </summary>
    public class BillRunInfoviewerResumeReverseLink : System.Web.UI.UserControl
    {

        /// <summary>
        /// Empty, so loading the control leaves the labels as the markup defines them.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// These protected fields are filled by ASP.NET from markup controls whose IDs match the
        /// field names.
        /// </summary>
        protected Welririx.UI.Web.Controls.Label lblResume;
        protected Welririx.UI.Web.Controls.Label lblReverse;
        protected Welririx.UI.Web.Controls.Label lblUndo;
    }
}
