/*
 * Reads bill-run activity rows, one by key or a run's whole list, from the BillRunActivity table
 * with the runner's employee name joined in. Both paths share the activity's Select text: the
 * single activity appends a key filter, while the collection appends its own WHERE clause, orders
 * by start time and key, and builds each item through the activity's internal Fill. The
 * collection's BillRun property is also its key, so its LoadByKey reloads every activity of the
 * run last set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Billing
{
	/// <summary>One activity of a bill run (calculated, posted, …) with its times, bills per minute and who ran it.</summary>
	public class BillRunActivity : Component, IBillRunActivity
	{
		private int billRunActivityKey;

		/// <summary>
		/// Only the public setter calls KeyChanged; the Key override below and Fill write the field
		/// without it.
		/// </summary>
		public int BillRunActivityKey { get { return billRunActivityKey; } set { billRunActivityKey = value; KeyChanged(); } }
		public int BillRunKey { get; set; }
		public BillRunActivityType ActivityType { get; set; }
		public DateTime StartDateTime { get; set; }
		public DateTime StopDateTime { get; set; }
		public double AverageBPM { get; set; }
		/// <summary>The name of the employee who ran it.</summary>
		public string RunBy { get; set; }
		protected override int Key { get { return billRunActivityKey; } set { billRunActivityKey = value; } }

		public BillRunActivity()
		{
			RunBy = NullDefault.StringDefault;
		}

		/// <summary>
		/// The LEFT JOIN keeps an activity whose RunBy matches no employee, and its RunBy column
		/// then comes back as a database null for CastToString. Callers append a WHERE clause that
		/// uses the alias a.
		/// </summary>
		internal const string Select = "SELECT a.BillRunActivityKey, a.BillRunKey, a.ActivityType, a.StartDateTime, a.StopDateTime, a.AverageBPM, e.Name AS RunBy"
			+ " FROM BillRunActivity a LEFT JOIN Employee e ON e.EmployeeID = a.RunBy";

		internal void Fill(DataRow row)
		{
			billRunActivityKey = Converter.CastToInt(row["BillRunActivityKey"]);
			BillRunKey = Converter.CastToInt(row["BillRunKey"]);
			ActivityType = (BillRunActivityType)Converter.CastToInt(row["ActivityType"]);
			StartDateTime = Db.Date(row["StartDateTime"]);
			StopDateTime = Db.Date(row["StopDateTime"]);
			AverageBPM = Converter.CastToDouble(row["AverageBPM"]);
			RunBy = Converter.CastToString(row["RunBy"]);
			IsLoaded = true;
		}

		public override Result LoadByKey()
		{
			Result result = Result.Success;
			DataTable table = Db.Query(Select + " WHERE a.BillRunActivityKey = @p0", billRunActivityKey);
			// No row leaves IsLoaded false and adds NoDataFound to the result; otherwise only the
			// first row is read.
			if (table.Rows.Count == 0)
			{
				IsLoaded = false;
				result += Result.NoDataFound;
			}
			else
			{
				Fill(table.Rows[0]);
			}
			return result;
		}
	}

	/// <summary>The activities of a bill run, ordered by start time then key.</summary>
	public class BillRunActivityCollection : ComponentCollection<IBillRunActivity>, IBillRunActivityCollection
	{

		/// <summary>The bill run key.</summary>
		public int BillRun { get; set; }
		protected override int Key { get { return BillRun; } set { BillRun = value; } }

		public Result LoadBillRunActivityCollection(int p_iBillRunKey)
		{
			// Set before loading so that a later LoadByKey reloads the same run.
			BillRun = p_iBillRunKey;
			return Load(" WHERE a.BillRunKey = @p0", new object[] { p_iBillRunKey });
		}

		public Result LoadHistoricalBillRunActivities(ArrayList p_arrBillRunActivityKeys)
		{
			if (p_arrBillRunActivityKeys == null || p_arrBillRunActivityKeys.Count == 0)
			{
				return LoadBillRunActivityCollection(BillRun);
			}
			// Each key goes through CastToInt and gets a placeholder by its index: keys 7 and "9"
			// give IN (@p0, @p1) with the arguments 7 and 9.
			object[] keys = p_arrBillRunActivityKeys.Cast<object>().Select(k => (object)Converter.CastToInt(k)).ToArray();
			return Load(" WHERE a.BillRunActivityKey IN (" + string.Join(", ", keys.Select((k, i) => "@p" + i)) + ")", keys);
		}

		public override Result LoadByKey()
		{
			return LoadBillRunActivityCollection(BillRun);
		}

		private Result Load(string where, object[] args)
		{
			Result result = Result.Success;
			// Items is cleared first, so every load replaces the list instead of adding to it.
			Items.Clear();
			foreach (DataRow row in Db.Query(BillRunActivity.Select + where + " ORDER BY a.StartDateTime, a.BillRunActivityKey", args).Rows)
			{
				// AutoLoad is turned off before Fill loads the row, and the item shares the
				// collection's UserInfo.
				BillRunActivity activity = new BillRunActivity { AutoLoad = false, UserInfo = UserInfo };
				activity.Fill(row);
				Items.Add(activity);
			}
			// An empty list is a success: callers test Count, and a NoDataFound here would read as
			// "run not found" to the infoviewer.
			IsLoaded = true;
			return result;
		}
	}
}
