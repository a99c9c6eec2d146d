// Stand-in for the maker's framework: search conditions (Welririx.Core.Data) and the pagers that
// feed grids (Welririx.Core.Data.Paging). One page holds all rows.
using System;
using System.Collections.Generic;
using System.Data;

namespace Welririx.Core.Data
{
	public enum ComparisonOperator { Equals, NotEquals, StartsWith, Contains, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual }

	public abstract class DBOperative
	{
		/// <summary>The SQL condition, its values added to the parameter list.</summary>
		public abstract string ToSql(List<object> parameters);
	}

	/// <summary>A condition on one column of a search view, named by its common id ("Route.RouteId").</summary>
	public class IDOperativeByCommonID : DBOperative
	{
		public string ProductFamily { get; private set; }
		public string CommonID { get; private set; }
		public ComparisonOperator Operator { get; private set; }
		public object Value { get; private set; }

		public IDOperativeByCommonID(string productFamily, string commonId, ComparisonOperator op, object value)
		{
			ProductFamily = productFamily; CommonID = commonId; Operator = op; Value = value;
		}

		public override string ToSql(List<object> parameters)
		{
			string column = "\"" + CommonID.Replace("\"", "") + "\"";
			string p = "@p" + parameters.Count;
			parameters.Add(Operator == ComparisonOperator.StartsWith ? Convert.ToString(Value) + "%" : Operator == ComparisonOperator.Contains ? "%" + Convert.ToString(Value) + "%" : Value);
			switch (Operator)
			{
				case ComparisonOperator.StartsWith:
				case ComparisonOperator.Contains: return column + " LIKE " + p;
				case ComparisonOperator.NotEquals: return column + " <> " + p;
				case ComparisonOperator.GreaterThan: return column + " > " + p;
				case ComparisonOperator.GreaterThanOrEqual: return column + " >= " + p;
				case ComparisonOperator.LessThan: return column + " < " + p;
				case ComparisonOperator.LessThanOrEqual: return column + " <= " + p;
				default: return column + " = " + p;
			}
		}
	}

	public class DBOperativeCollection : List<DBOperative> { }
}

namespace Welririx.Core.Data.Paging
{
	public class PagerEventArgs : EventArgs
	{
		public object Pager { get; private set; }
		public PagerEventArgs(object pager) { Pager = pager; }
	}

	/// <summary>Rows of one table, filled once from its source; each fill raises AfterPage.</summary>
	public class DataTablePager
	{
		private readonly Func<DataTable> source;
		public DataTable DataTable { get; private set; }
		public bool IsFilled { get; private set; }
		public event EventHandler<PagerEventArgs> AfterPage;

		public DataTablePager(Func<DataTable> source) { this.source = source; DataTable = new DataTable(); }

		public void Fill()
		{
			if (IsFilled) return;
			DataTable = source();
			IsFilled = true;
			if (AfterPage != null) AfterPage(this, new PagerEventArgs(this));
		}

		public void EnableAutoPage() { }
		public void SetClean() { DataTable.AcceptChanges(); }
	}

	public class FreeFormPager : DataTablePager
	{
		public FreeFormPager(Func<DataTable> source) : base(source) { }
	}

	public class DataSetPager
	{
		public List<DataTablePager> Tables { get; private set; }
		public DataSetPager(params DataTablePager[] tables) { Tables = new List<DataTablePager>(tables); }
	}
}
