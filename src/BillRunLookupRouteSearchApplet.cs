/*
 * Opens the route search page used when picking a route for a bill run lookup, prefiltered by a
 * route ID prefix the caller passes in. InitView builds a filter collection and hands it, with the
 * page URL, to the inherited InitView. The caller's text is trimmed, and only a non-empty result
 * adds a starts-with condition on the route ID. A lower bound on the route key is always added.
 * PageUrl joins PagePath with the control file name.
 */
namespace Welririx.Billing
{
	using System;
	using System.Xml.XPath;

	using Welririx.UI.Web.Events;
	using Welririx.UI.Web.Controls;

	using Welririx.Core;
	using Welririx.Core.DataUtil;
	using Welririx.Core.Data;
	using Welririx.Core.Filter;
	using Welririx.Core.Business;
    using Welririx.Core.Collections.Lists;
    using Welririx.Core.Collections;

	using Welririx.Applets.BillProduction;
	using Welririx.Exceptions;

	using Welririx.Search;
	using Welririx.Security;
	using Welririx.UI.Word;

    /// <summary>
    /// Summary description for BillRunLookupRouteSearchApplet.
    /// </summary>
    public class BillRunLookupRouteSearchApplet : SearchApplet
    {
        #region Constants
            /// <summary>
            /// Product family under which both route filters resolve their field names.
            /// </summary>
            private const string m_METERMANAGEMENT_WATERProductFamily = "MeterManagement.Water";
            private const string m_ROUTE_SEARCHPage = "BillRunLookupRouteSearch.ascx";

        #endregion

        #region Properties
        /// <summary>
        /// PageUrl get override
        /// </summary>
        /// <returns>The page url.</returns>
        protected override string PageUrl
        {
            get 
            {
                return this.PagePath + "/" + m_ROUTE_SEARCHPage;
            }
        }
        #endregion

        #region Methods

		/// <summary>
		/// InitView.
		/// </summary>
		/// <remarks>InitView override of ChildVisualApplet.</remarks>
		/// <returns>A populated Result object.</returns>
        public Welririx.Core.Result InitView(string p_strRouteId)
        {
			Welririx.Core.Result r = Welririx.Core.Result.Success;
            DBOperativeCollection filters = new DBOperativeCollection();

            // A null or all-whitespace argument adds no ID filter, so the search is limited only
            // by the key bound; for example " R12 " becomes "R12" and matches route IDs starting
            // with R12.
            if (p_strRouteId != null)
            {
                string strRouteID = p_strRouteId.Trim();
                if (strRouteID.Length > 0)
                {
                    IDOperativeByCommonID conAddressRouteId = new IDOperativeByCommonID(m_METERMANAGEMENT_WATERProductFamily,
                        "Route.RouteId",
                        ComparisonOperator.StartsWith,
                        strRouteID);
                    filters.Add(conAddressRouteId);
                }
            }

            // Added on every call, so routes with a key of 1 or below never appear in this search.
            IDOperativeByCommonID conRoute = new IDOperativeByCommonID(m_METERMANAGEMENT_WATERProductFamily, 
                "Route.RouteKey",
                ComparisonOperator.GreaterThan,
                1);
            filters.Add(conRoute);

            // The filters go in their build order: the ID prefix first when present, then the key
            // bound.
            r += base.InitView(true, true, PageUrl, filters);

            return r;
        }

        #endregion
    }
}
