/*
 * Calls the bill-type collection and bill-run rules directly, each test on a fresh database.
 * Bill-type tests load the collection by name, family, filter or status and read it back through
 * Names and First. Run tests build a calculating run, and Process applies a criteria lambda before
 * processing. Taken then reports the accounts the run billed or turned into exceptions. Row and
 * Taken flatten query results into strings, so expectations read as "2,3" or "4|1|U".
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Xunit;

namespace Welririx.Billing.Tests
{
	/// <summary>The Billing rules that Create Bill Run rests on, called directly, each test on a fresh database.</summary>
	public class CreateBillRunRuleTests : FreshDatabaseTests
	{
		[Fact]
		public void LoadBillTypes_FindsByNameWithoutCaseAndByFamily_NoneIsAnyFamily_Filter3LeavesOutInterimAndInactive()
		{
			IBillTypeCollection types = BillTypes();
			// Surrounding spaces and letter case are ignored. Only Residential Utility, key 2, is
			// found with filter 3 in the utility family.
			Assert.True(types.LoadBillTypes(" residential UTILITY ", BillingFamily.Utility, 3).IsSuccess);
			Assert.Equal("Residential Utility", Names(types));
			Assert.Equal(2, First(types).BillTypeKey);
			// The right name in the wrong family gives no data and leaves the collection empty.
			Assert.True(types.LoadBillTypes("Residential Utility", BillingFamily.CDR, 3).IsNoDataFound);
			Assert.Equal("", Names(types));
			// The None family matches a type of any family.
			types.LoadBillTypes("cdr usage", BillingFamily.None, 3);
			Assert.Equal("CDR Usage", Names(types));
			// An empty name lists every type the family and filter allow, which here is the one
			// utility type.
			types.LoadBillTypes("", BillingFamily.Utility, 3);
			Assert.Equal("Residential Utility", Names(types));
		}

		[Fact]
		public void LoadBillTypesByStatus_FindsTheActiveTypeByName_IsInterimTypeTellsInterimFromRegular()
		{
			IBillTypeCollection types = BillTypes();
			// The status overload matches names without regard to case as well.
			types.LoadBillTypes("interim MOVE out", "ACTIVE");
			Assert.Equal("Interim Move Out", Names(types));
			Assert.True(First(types).IsInterimType);
			types.LoadBillTypes("Residential Utility", "ACTIVE");
			Assert.False(First(types).IsInterimType);
			// A name that exists but is not active under this status gives no data.
			Assert.True(types.LoadBillTypes("Legacy Utility", "ACTIVE").IsNoDataFound);
		}

		[Fact]
		public void ProcessBillRun_TakesTheAccountsThatMatchEveryCriterion()
		{
			// Each criterion picks accounts on its own. The route id matches regardless of case
			// ("r200").
			Assert.Equal("2,3,4", Process(run => run.BillingCycle.Code = "C1"));
			Assert.Equal("5,6,7", Process(run => run.Route.RouteId = "r200"));
			Assert.Equal("4,7", Process(run => run.AccountClass.Code = "COM"));
			Assert.Equal("2,5", Process(run => run.IsPreselected = true));
			// Criteria combine as AND, so C1 with RES narrows 2,3,4 down to 2,3. C2 with R100
			// takes nothing and still succeeds.
			Assert.Equal("2,3", Process(run => { run.BillingCycle.Code = "C1"; run.AccountClass.Code = "RES"; }));
			Assert.Equal("", Process(run => { run.BillingCycle.Code = "C2"; run.Route.RouteId = "R100"; }));
		}

		[Fact]
		public void ProcessInterimBillRunForAccount_BillsOnlyItsAccount_NothingToBillIsAnExceptionWithBillKey1()
		{
			IBillRun run = NewRun();
			run.Account.AccountKey = 2;
			// Only account 2 is billed, at 45.50 + 12.25 = 57.75. The run is typed interim.
			Assert.True(run.ProcessInterimBillRunForAccount().IsSuccess);
			Assert.Equal("2", Taken(run));
			Assert.Equal(BillRunType.InterimBillRun, run.RunType);
			Assert.Equal(1, run.NumberOfBillsInRun);
			Assert.Equal(57.75m, run.PrincipalTotal);
			// Each SUM counts rows where the condition holds. "0|1" means account 2 has no
			// unbilled charge left and account 3 keeps its one.
			Assert.Equal("0|1", Row("SELECT SUM(AccountKey = 2 AND BillKey IS NULL), SUM(AccountKey = 3 AND BillKey IS NULL) FROM Charge"));

			run = NewRun();
			run.Account.AccountKey = 4;
			// Account 4 has nothing to bill, so the run makes no bill and one exception row with
			// BillKey 1 and type U.
			Assert.True(run.ProcessInterimBillRunForAccount().IsSuccess);
			Assert.Equal(0, run.NumberOfBillsInRun);
			Assert.Equal(1, run.NumberOfExceptions);
			Assert.Equal("4|1|U", Row("SELECT AccountKey, BillKey, ExceptionType FROM BillRunException WHERE BillRunKey = @p0", run.BillRunKey));
		}

		[Fact]
		public void GetTotalTimeElapsed_AddsUpTheActivitiesMinutes_StopIsTheLatestStop()
		{
			IBillRun run = NewRun();
			// A new BillRun row with no activities. The stop passed in stays as it was, and
			// minutes is reset from 5 to 0.
			run.BillRunKey = Db.Insert("INSERT INTO BillRun (Description) VALUES ('timed')");
			DateTime stop = new DateTime(2026, 1, 1);
			double minutes = 5;
			run.GetTotalTimeElapsed(ref stop, ref minutes);
			Assert.Equal(new DateTime(2026, 1, 1), stop);
			Assert.Equal(0, minutes);

			// Activities of 30 and 65.5 minutes add up to 95.5. The third has no stop time and
			// adds nothing. The stop is the latest stop given, 12:05:30.
			Db.Execute("INSERT INTO BillRunActivity (BillRunKey, ActivityType, StartDateTime, StopDateTime) VALUES "
				+ "(@p0, 1, '2026-08-01 10:00:00', '2026-08-01 10:30:00'), (@p0, 4, '2026-08-01 11:00:00', '2026-08-01 12:05:30'), (@p0, 5, '2026-08-01 12:10:00', NULL)", run.BillRunKey);
			run.GetTotalTimeElapsed(ref stop, ref minutes);
			Assert.Equal(new DateTime(2026, 8, 1, 12, 5, 30), stop);
			Assert.Equal(95.5, minutes, 6);
		}

		private static IBillTypeCollection BillTypes()
		{
			return (IBillTypeCollection)ServerApplication.NewComponent("Welririx.Billing.BillTypeCollection", null);
		}

		/// <summary>
		/// Reaches the indexer through the component collection interface, since the collection's
		/// own interface is cast for it here.
		/// </summary>
		private static IBillTypeBase First(IBillTypeCollection types) { return (IBillTypeBase)((Welririx.Core.Business.IComponentCollection)types)[0]; }

		private static string Names(IBillTypeCollection types)
		{
			// Names in collection order joined by commas; an empty collection gives "".
			return string.Join(",", ((IEnumerable)types).Cast<IBillTypeBase>().Select(t => t.BillType));
		}

		private static IBillRun NewRun()
		{
			IBillRun run = (IBillRun)ServerApplication.NewComponent("Welririx.Billing.BillRun", null);
			run.IsCalculating = true;
			return run;
		}

		/// <summary>Processes a new run with these criteria; answers the accounts it took.</summary>
		private static string Process(Action<IBillRun> criteria)
		{
			IBillRun run = NewRun();
			// The lambda sets the criteria on the run before processing, so each case starts from
			// a fresh component.
			criteria(run);
			Assert.True(run.ProcessBillRun().IsSuccess);
			return Taken(run);
		}

		/// <summary>The accounts that the run billed or made exceptions of.</summary>
		private static string Taken(IBillRun run)
		{
			// UNION drops an account that has both a bill and an exception, and ORDER BY 1 sorts
			// by account key.
			return string.Join(",", Db.Query("SELECT AccountKey FROM Bill WHERE BillRunKey = @p0 UNION SELECT AccountKey FROM BillRunException WHERE BillRunKey = @p0 ORDER BY 1",
				run.BillRunKey).Rows.Cast<DataRow>().Select(r => r[0]));
		}

		private static string Row(string sql, params object[] args)
		{
			// The first row's values joined with "|". With no rows, Rows[0] throws.
			return string.Join("|", Db.Query(sql, args).Rows[0].ItemArray);
		}
	}
}
