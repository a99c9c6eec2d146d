using System ;
using System.Web ;
using System.Web.UI ;
using System.Web.UI.WebControls ;
using System.Web.UI.HtmlControls ;

using Welririx.Core ;
using Welririx.Core.Data ;
using Welririx.UI.Web.Controls ;
using Welririx.Search ;

namespace Welririx.Billing 
{
	/// <summary>
	/// Applet implementation for the Bill Route search popup page.
	/// </summary>
	public class BillRunRoutePopupApplet : SearchApplet
	{

		/// <summary>
		/// Property to get the search popup page URL.
		/// </summary>
		protected override string PageUrl
		{
			get
			{
				// Must name the route popup control file located under the base page path.
				return base.PagePath + "/BillRunRoutePopup.ascx" ;
			}
		}


		//----------------------------------------------------------------
		/// <summary> 
		/// Constructor
		/// </summary>
		//----------------------------------------------------------------
		public BillRunRoutePopupApplet()
		{
		}



		//----------------------------------------------------------------
		/// <summary>
		/// Initialises the search popup page
		/// </summary>
		/// <param name="p_RouteId">String : Provides the partial Route Id to be displayed in the search </param> 
		//----------------------------------------------------------------
		public Result InitView( string p_RouteId )
		{
			Result result = Result.Success ;

			// A null route id throws here; callers must pass an empty string for an unfiltered
			// search.
			if ( p_RouteId.Length > 0 )
			{
				DBOperativeCollection dboc = new DBOperativeCollection() ;
				if ( p_RouteId.Length > 0 ) 
				{
					// restrict by route id 
					dboc.Add( new IDOperativeByCommonID( @"MeterManagement.Water", @"Route.RouteId"     , ComparisonOperator.StartsWith     , p_RouteId ) ) ;
				}
				// The filtered path does not set DefaultTitle, unlike the unfiltered path below.
				result += InitView( true, true, PageUrl, dboc ) ;
			}
			else
			{
				DefaultTitle = "Meter Reading Route Popup" ;
				// No filter collection is passed, so the popup opens with no route restriction.
				result += InitView( true, true, PageUrl ) ;
			}

			return result  ;
		}

		/// <summary>
		/// Initialises the search popup page with its title and the partial Route Id
		/// </summary>
		public Result InitView( string p_PageTitle, string p_RouteId )
		{
			Result result = InitView( p_RouteId ) ;
			DefaultTitle = p_PageTitle ;
			return result ;
		}

	}	// End Of Class
}	// End Of Namespace
