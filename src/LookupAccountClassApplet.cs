using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Search;

namespace Welririx.Billing
{
	/// <summary>
	/// Search popup over the account classes; the results grid's Code column holds the chosen code.
	/// </summary>
	public class LookupAccountClassApplet : SearchApplet
	{
		private const string m_PAGE = "/LookupAccountClass.ascx";

		protected override string PageUrl
		{
			get { return PagePath + m_PAGE; }
		}

		public Result InitView(string p_sAccountClass)
		{
			DefaultTitle = "Account Class Lookup";
			DBOperativeCollection dboc = new DBOperativeCollection();
			if (!string.IsNullOrEmpty(p_sAccountClass))
			{
				dboc.Add(new IDOperativeByCommonID("Billing", "AccountClass.Code", ComparisonOperator.StartsWith, p_sAccountClass));
			}
			return InitView(true, true, PageUrl, dboc);
		}
	}
}
