using System;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Search;

namespace Welririx.Billing
{
	/// <summary>
	/// Search popup over the active bill types. Select returns the results grid, whose columns
	/// BillType, BillTypeKey and BillingFamily the callers read.
	/// </summary>
	public class TransactionLookupBillTypePopupApplet : SearchApplet
	{
		private const string m_PAGE = "/TransactionLookupBillTypePopup.ascx";
		private const string m_PRODUCTFAMILY = "Billing";

		protected override string PageUrl
		{
			get { return PagePath + m_PAGE; }
		}

		public Result InitView(string p_sBillType)
		{
			return InitView(p_sBillType, null);
		}

		/// <summary>
		/// p_Narrow is a run-type name (an interim run lists interim types only) or a billing family
		/// as a number (that family's regular types).
		/// </summary>
		public Result InitView(string p_sBillType, object p_Narrow)
		{
			DefaultTitle = "Bill Type Popup";
			DBOperativeCollection dboc = new DBOperativeCollection();
			dboc.Add(new IDOperativeByCommonID(m_PRODUCTFAMILY, "BillType.Status", ComparisonOperator.Equals, "ACTIVE"));
			if (!string.IsNullOrEmpty(p_sBillType))
			{
				dboc.Add(new IDOperativeByCommonID(m_PRODUCTFAMILY, "BillType.BillType", ComparisonOperator.StartsWith, p_sBillType));
			}
			string sRunType = p_Narrow as string;
			if (sRunType != null && (BillRunType)Enum.Parse(typeof(BillRunType), sRunType) == BillRunType.InterimBillRun)
			{
				dboc.Add(new IDOperativeByCommonID(m_PRODUCTFAMILY, "BillType.IsInterimType", ComparisonOperator.Equals, 1));
			}
			else if (p_Narrow != null)
			{
				BillingFamily family = sRunType != null ? ((BillRunType)Enum.Parse(typeof(BillRunType), sRunType) == BillRunType.CDRBillRun ? BillingFamily.CDR : BillingFamily.Utility) : (BillingFamily)Converter.CastToInt(p_Narrow);
				dboc.Add(new IDOperativeByCommonID(m_PRODUCTFAMILY, "BillType.BillingFamily", ComparisonOperator.Equals, family.ToString()));
				dboc.Add(new IDOperativeByCommonID(m_PRODUCTFAMILY, "BillType.IsInterimType", ComparisonOperator.Equals, 0));
			}
			return InitView(true, true, PageUrl, dboc);
		}
	}
}
