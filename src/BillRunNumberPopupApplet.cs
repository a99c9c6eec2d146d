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
	/// Applet implementation for the Bill Run Number popup search page.
	/// </summary>
	public class BillRunNumberPopupApplet : SearchApplet
	{
		/// <summary>
		/// Relative to the base page path; the control file must exist under that folder for the
		/// popup to load.
		/// </summary>
		private const string m_PAGE = "/BillRunNumberPopup.ascx" ;
		/// <summary>
		/// State key shared by InitView, InitialLoad and CleanUpStateSettings, so all three must
		/// use the same name.
		/// </summary>
		private const string m_SVBillRunNumber = "BillRunNumber" ;
		private const string m_PRODUCTFAMILY = "Billing" ;

		/// <summary>
		/// Control id of the search box; PerformSearch matches it by containment, InitialLoad by
		/// exact FindControl, so renaming must keep both working.
		/// </summary>
		private const string m_BILLRUNKEYEditBox = "SearchEdit_ebBillRunKey" ;

		/// <summary>
		/// Property to get the search popup page URL.
		/// </summary>
		protected override string PageUrl
		{
			get
			{
				return base.PagePath + m_PAGE ;
			}
		}
		
		//----------------------------------------------------------------
		/// <summary> 
		/// Constructor
		/// </summary>
		//----------------------------------------------------------------
		public BillRunNumberPopupApplet()
		{
		}
		//----------------------------------------------------------------
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings() ;
			// Drops the remembered bill run number so a later popup does not prefill a stale
			// value.
			this.ClearStateValue( m_SVBillRunNumber ) ;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Initialises the search popup page
		/// </summary>
		/// <param name="p_iBillRunNumber">Int : Provides the Bill Run Number to be displayed in the search </param> 
		//----------------------------------------------------------------
		public Result InitView( int p_iBillRunNumber )
		{                      
			Result result = Result.Success ;

			DefaultTitle = "Bill Run Number Popup" ;

			// Zero or negative numbers are not stored, so the edit box stays empty and any earlier
			// saved value is left untouched.
			if ( p_iBillRunNumber > 0 )
			{	
				this.SaveStateValue(m_SVBillRunNumber,p_iBillRunNumber);
			}				
			// The state value must be saved before the view is initialised, because InitialLoad
			// reads it during that load.
			result += InitView( true, true, PageUrl ) ;

			return result  ;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Load the popup page and fill in the Bill Run Number saved in the state.
		/// </summary>
		//----------------------------------------------------------------
		protected override Result InitialLoad( )
		{
			Result result = Result.Success ;
			object oBillRunNumber = GetStateValue( m_SVBillRunNumber ) ;

			if ( oBillRunNumber != null )
			{
				// The stored int is shown as text; a missing edit box is skipped without error.
				string sBillRunNumber = Converter.CastToString( oBillRunNumber ) ;
				EditBox oeb =  FindControl( m_BILLRUNKEYEditBox ) as EditBox ;	
				if( oeb != null)
				{
					oeb.Text = sBillRunNumber;					
				}
			}

			// Prefill happens before the base load so the base search sees the box already filled.
			result += base.InitialLoad() ;

			return result;
		}

		//----------------------------------------------------------------
		/// <summary> 
		/// Performs the selected search database operation.
		/// </summary> 
		/// <returns></returns> 
		public override Result PerformSearch( )
		{
			Result result = Result.Success;

			DBOperativeCollection dboc = new DBOperativeCollection();

			object oBillRunKey = GetControlValueContaining(m_BILLRUNKEYEditBox);

			// Empty, non-numeric or non-positive input adds no filter, so the search runs with an
			// empty collection.
			if ((oBillRunKey != null) && Converter.CastToInt(oBillRunKey) > 0)
			{			// If a Bill Run Key has been entered.
				dboc.Add(new IDOperativeByCommonID(m_PRODUCTFAMILY, "BillRun.BillRunKey"   , ComparisonOperator.Equals     , Converter.CastToInt(oBillRunKey)));
			}
		

			// The false argument is passed through unchanged to the base search.
			result += PerformSearch( dboc, false ) ;

			return result ;
		}

	}	// End Of Class
}	// End Of Namespace
