/*
 * Reads bill types from the BillType table, one by key or as a filtered list. Both paths select
 * the shared Columns list and fill an instance through the same Fill. The collection builds a
 * WHERE fragment of AND clauses with numbered @p placeholders, and its Load always skips keys 0
 * and 1, orders by key and reports NoDataFound on an empty result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Billing
{
	/// <summary>
	/// A bill type (name, family, interim flag, status). C# forbids a member named like its class,
	/// and the markup binds BillRun.BillType.BillType, hence the class name.
	/// </summary>
	public class BillTypeComponent : Component, IBillType
	{
		private int billTypeKey;

		/// <summary>
		/// Only the public setter calls KeyChanged; Fill and the Key override write the field
		/// directly.
		/// </summary>
		public int BillTypeKey { get { return billTypeKey; } set { billTypeKey = value; KeyChanged(); } }
		public string BillType { get; set; }
		public BillingFamily BillingFamily { get; set; }
		public bool IsInterimType { get; set; }
		public string Status { get; set; }
		protected override int Key { get { return billTypeKey; } set { billTypeKey = value; } }

		public BillTypeComponent()
		{
			BillType = NullDefault.StringDefault;
			Status = NullDefault.StringDefault;
		}

		internal const string Columns = "BillTypeKey, BillType, BillingFamily, IsInterimType, Status";

		internal static BillTypeComponent FromRow(DataRow row)
		{
			BillTypeComponent billType = new BillTypeComponent { AutoLoad = false };
			billType.Fill(row);
			return billType;
		}

		private void Fill(DataRow row)
		{
			billTypeKey = Converter.CastToInt(row["BillTypeKey"]);
			BillType = Converter.CastToString(row["BillType"]);
			BillingFamily = (BillingFamily)Converter.CastToInt(row["BillingFamily"]);
			// True only when the column holds exactly 1; any other number gives false.
			IsInterimType = Converter.CastToInt(row["IsInterimType"]) == 1;
			Status = Converter.CastToString(row["Status"]);
			IsLoaded = true;
		}

		public override Result LoadByKey()
		{
			Result result = Result.Success;
			DataTable table = Db.Query("SELECT " + Columns + " FROM BillType WHERE BillTypeKey = @p0", billTypeKey);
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

	/// <summary>Bill types found by name, family, interim flag and status (never the key-1 null row).</summary>
	public class BillTypeCollection : ComponentCollection<IBillType>, IBillTypeCollection
	{

		/// <summary>
		/// The collection has no key: reads give 0 and writes are ignored.
		/// </summary>
		protected override int Key { get { return 0; } set { } }

		/// <summary>Family None means any family.</summary>
		public Result LoadBillTypes(string p_sBillType, BillingFamily p_eFamily, int p_iFilter)
		{
			List<object> args = new List<object>();
			string where = NameCondition(p_sBillType, args);
			if (p_eFamily != BillingFamily.None)
			{
				where += " AND BillingFamily = @p" + args.Count;
				args.Add((int)p_eFamily);
			}
			// p_iFilter is a bit mask: 1 keeps ACTIVE types, 2 drops interim ones, 3 does both and
			// 0 neither.
			if ((p_iFilter & 1) != 0)
			{
				where += " AND Status = 'ACTIVE'";
			}
			if ((p_iFilter & 2) != 0)
			{
				where += " AND IsInterimType = 0";
			}
			return Load(where, args);
		}

		public Result LoadBillTypes(string p_sBillType, string p_sStatus)
		{
			List<object> args = new List<object>();
			string where = NameCondition(p_sBillType, args) + " AND Status = @p" + args.Count + " COLLATE NOCASE";
			// A null status is replaced by NullDefault.StringDefault before binding.
			args.Add(p_sStatus ?? NullDefault.StringDefault);
			return Load(where, args);
		}

		public Result LoadInterimBillTypes()
		{
			return Load(" AND IsInterimType = 1 AND Status = 'ACTIVE'", new List<object>());
		}

		public override Result LoadByKey()
		{
			return Result.Success;
		}

		private static string NameCondition(string name, List<object> args)
		{
			// A null, empty or all-blank name adds no condition and no argument; otherwise the
			// trimmed name is bound.
			if (string.IsNullOrEmpty((name ?? NullDefault.StringDefault).Trim()))
			{
				return NullDefault.StringDefault;
			}
			args.Add(name.Trim());
			// The fixed @p0 holds only because every caller passes an empty argument list, so the
			// name is always the first argument.
			return " AND BillType = @p0 COLLATE NOCASE";
		}

		private Result Load(string where, List<object> args)
		{
			Result result = Result.Success;
			Items.Clear();
			// BillTypeKey > 1 leaves out keys 0 and 1 and gives the WHERE a first condition, which
			// is why every fragment starts with AND.
			foreach (DataRow row in Db.Query("SELECT " + BillTypeComponent.Columns + " FROM BillType WHERE BillTypeKey > 1" + where + " ORDER BY BillTypeKey", args.ToArray()).Rows)
			{
				BillTypeComponent billType = BillTypeComponent.FromRow(row);
				billType.UserInfo = UserInfo;
				billType.AutoLoad = true;
				Items.Add(billType);
			}
			IsLoaded = true;
			// An empty list still sets IsLoaded but adds NoDataFound, unlike the activity
			// collection.
			if (Items.Count == 0)
			{
				result += Result.NoDataFound;
			}
			return result;
		}
	}
}
