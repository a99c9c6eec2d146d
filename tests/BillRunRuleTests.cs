/*
 * Calls IBillRun rules directly, each test on a fresh database. Processed makes a cycle C1 run and
 * calculates it at once, optionally posting it. Scheduled stores a schedule for now, hands it to
 * the batch manager, then reloads the run so its counts reflect what the batch work stored. Tests
 * then change Schedule, BillRunException or Charge rows directly to put the run in a state, and
 * read the result from ref arguments, properties or queries.
 */
using System;
using System.IO;
using Welririx.Core;
using Welririx.Core.BatchProcessing;
using Welririx.Core.Data;
using Xunit;

namespace Welririx.Billing.Tests
{
	/// <summary>
	/// The Billing rules behind the infoviewer, called directly on a fresh database. Its reference rows:
	/// cycle C1 holds accounts 2 (charges 45.50 + 12.25), 3 (38.00) and 4 (no charge).
	/// </summary>
	public class BillRunRuleTests : FreshDatabaseTests
	{
		/// <summary>A run of cycle C1 calculated at once, without schedule.</summary>
		private static IBillRun Processed(bool post = false)
		{
			// Created by moniker with no parent. The test reaches the run only through its
			// IBillRun interface.
			IBillRun run = (IBillRun)ServerApplication.NewComponent("Welririx.Billing.BillRun", null);
			run.BillingCycle.Code = "C1";
			// Marks the run for calculation, so ProcessBillRun bills the cycle's charges;
			// IsPosting adds posting.
			run.IsCalculating = true;
			run.IsPosting = post;
			Assert.True(run.ProcessBillRun().IsSuccess);
			return run;
		}

		/// <summary>A run of cycle C1 scheduled to run now and processed by the batch manager.</summary>
		private static IBillRun Scheduled()
		{
			IBillRun run = (IBillRun)ServerApplication.NewComponent("Welririx.Billing.BillRun", null);
			run.BillingCycle.Code = "C1";
			run.IsCalculating = true;
			run.Schedule.Task.TaskName = "Bill Run";
			run.Schedule.Task.Moniker = "Welririx.Billing.BillRunSchedule";
			run.Schedule.TimeSchedule.StartingDate = DateTime.Now;
			run.Schedule.Server.ServerKey = 2;
			Assert.True(run.ScheduleBillRun(1).IsSuccess);
			// Enqueuing runs the task for the schedule. LoadByKey afterwards pulls in the counts
			// and keys the batch work stored.
			BatchManagerProxy.EnqueueWelririxBatchTask(run.Schedule);
			run.LoadByKey();
			return run;
		}

		private static int Int(string sql, params object[] args) { return Converter.CastToInt(Db.Scalar(sql, args)); }

		private static bool Resumable(IBillRun run)
		{
			bool applicable = false;
			// The answer comes back through the ref argument; the call itself must also succeed.
			Assert.True(run.CheckIfResumeApplicable(ref applicable).IsSuccess);
			return applicable;
		}

		[Fact]
		public void ResumeIsApplicableOnlyToAHaltedRunNotInProcessWithAccountsLeft()
		{
			IBillRun run = Scheduled();
			// Accounts 2 and 3 have charges and are billed. Account 4 has none and is left as an
			// exception.
			Assert.Equal(2, run.NumberOfBillsInRun);
			Assert.False(Resumable(run));

			// A gracefully cancelled status alone is not enough while account 4 still has its
			// exception row. Once that row is gone, the account has no bill and the run becomes
			// resumable.
			Db.Execute("UPDATE Schedule SET LastInvocationStatus = @p0 WHERE ScheduleKey = @p1", BatchTaskLastInvocationStatus.GracefullyCancelled, run.Schedule.ScheduleKey);
			Assert.False(Resumable(run));

			Db.Execute("DELETE FROM BillRunException WHERE BillRunKey = @p0 AND AccountKey = 4", run.BillRunKey);
			Assert.True(Resumable(run));

			// With the task back in Processing, the run counts as in process and is not resumable.
			Db.Execute("UPDATE Schedule SET TaskStatus = @p0 WHERE ScheduleKey = @p1", BatchTaskStatus.Processing, run.Schedule.ScheduleKey);
			Assert.False(Resumable(run));
		}

		[Fact]
		public void ALargeRunHasMoreBillsThanTheSetting()
		{
			IBillRun run = Processed();
			bool large = false;
			try
			{
				// The run has 2 bills. A limit of 1 makes it large, since 2 > 1; a limit of 2 does
				// not, since 2 is not greater than 2.
				Environment.SetEnvironmentVariable("BILLING_LARGEBILLRUNLIMIT", "1");
				run.EvaluateReverseUndoProcessType(ref large);
				Assert.True(large);
				Environment.SetEnvironmentVariable("BILLING_LARGEBILLRUNLIMIT", "2");
				run.EvaluateReverseUndoProcessType(ref large);
				Assert.False(large);
			}
			finally
			{
				// Cleared in finally, so a failed assertion cannot leave the limit set for other
				// tests.
				Environment.SetEnvironmentVariable("BILLING_LARGEBILLRUNLIMIT", null);
			}
		}

		[Fact]
		public void ReverseMarksTheBillsAndTheRunReversedAndKeepsTheChargesBilled()
		{
			IBillRun run = Processed(post: true);
			Assert.True(run.ReverseAllBills().IsSuccess);
			// Every bill of the run is reversed. All 3 charges (45.50, 12.25 and 38.00) stay
			// attached to those bills, while the run's count and total drop to zero.
			Assert.Equal(0, Int("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND IsReversed = 0", run.BillRunKey));
			Assert.Equal(3, Int("SELECT COUNT(*) FROM Charge WHERE BillKey IN (SELECT BillKey FROM Bill WHERE BillRunKey = @p0)", run.BillRunKey));
			Assert.Equal(0, run.NumberOfBillsInRun);
			Assert.Equal(0m, run.PrincipalTotal);
			bool reversed = false;
			run.CheckBillReversed(ref reversed);
			Assert.True(reversed);

			// Setting only the key on a new component is enough for IsReversed to reflect the
			// stored run.
			IBillRun stored = (IBillRun)ServerApplication.NewComponent("Welririx.Billing.BillRun", null);
			stored.BillRunKey = run.BillRunKey;
			Assert.True(stored.IsReversed);
		}

		[Fact]
		public void UndoRemovesTheBillsAndExceptionsAndUnbillsTheCharges()
		{
			IBillRun run = Processed(post: true);
			Assert.True(run.UndoBillRun().IsSuccess);
			// Undo deletes the run's bills and exceptions, detaches every charge and clears the
			// posted flag in the table and on the object.
			Assert.Equal(0, Int("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0", run.BillRunKey));
			Assert.Equal(0, Int("SELECT COUNT(*) FROM BillRunException WHERE BillRunKey = @p0", run.BillRunKey));
			Assert.Equal(0, Int("SELECT COUNT(*) FROM Charge WHERE BillKey IS NOT NULL"));
			Assert.Equal(0, Int("SELECT IsPosted FROM BillRun WHERE BillRunKey = @p0", run.BillRunKey));
			Assert.False(run.IsPosted);
			Assert.Equal(0, run.NumberOfBillsInRun);
		}

		[Fact]
		public void HaltStopsOnlyARunInProcess()
		{
			IBillRun run = Scheduled();
			string messageId = "";
			bool halted = true;
			// The scheduled run has already completed, so halting is refused with a message id and
			// the status stays Complete.
			run.HaltThisRun(ref messageId, ref halted);
			Assert.False(halted);
			Assert.Equal("HaltNotRunning", messageId);
			Assert.Equal((int)BatchTaskStatus.Complete, Int("SELECT TaskStatus FROM Schedule WHERE ScheduleKey = @p0", run.Schedule.ScheduleKey));

			// After forcing Processing, the same call halts the run and stores HaltCancel.
			Db.Execute("UPDATE Schedule SET TaskStatus = @p0 WHERE ScheduleKey = @p1", BatchTaskStatus.Processing, run.Schedule.ScheduleKey);
			run.HaltThisRun(ref messageId, ref halted);
			Assert.True(halted);
			Assert.Equal((int)BatchTaskStatus.HaltCancel, Int("SELECT TaskStatus FROM Schedule WHERE ScheduleKey = @p0", run.Schedule.ScheduleKey));
		}

		[Fact]
		public void OnlyTheLatestRunOfItsAccountsIsLatest()
		{
			IBillRun first = Processed();
			// Only account 2 gets a new charge. The second run bills just that account, since
			// account 3's charge is already billed and account 4 has none.
			Db.Execute("INSERT INTO Charge (AccountKey, Description, Amount, ChargeDate) VALUES (2, 'Late fee', 5, '2026-11-01')");
			IBillRun second = Processed();
			Assert.Equal(1, second.NumberOfBillsInRun);
			// Starts true, so the false must come from the first call. It then holds false going
			// in, so the true must come from the second call.
			bool latest = true;
			first.CheckBillLatest(ref latest);
			Assert.False(latest);
			second.CheckBillLatest(ref latest);
			Assert.True(latest);
		}

		[Fact]
		public void RecalculationReturnsTheChargesBeforeBillingAgain()
		{
			IBillRun run = Processed();
			// Kept so the test can show that recalculation deleted this bill rather than keeping
			// it.
			int firstBill = Int("SELECT MIN(BillKey) FROM Bill WHERE BillRunKey = @p0", run.BillRunKey);
			Db.Execute("INSERT INTO Charge (AccountKey, Description, Amount, ChargeDate) VALUES (2, 'Late fee', 5, '2026-11-01')");
			run.IsCalculating = true;
			// Recalculating returns the charges and bills again. Account 2 gets 45.50 + 12.25 + 5
			// = 62.75, and the total is 62.75 + 38.00 = 100.75.
			Assert.True(run.ProcessBillRun().IsSuccess);
			Assert.Equal(2, run.NumberOfBillsInRun);
			Assert.Equal(0, Int("SELECT COUNT(*) FROM Bill WHERE BillKey = @p0", firstBill));
			Assert.Equal(62.75, Convert.ToDouble(Db.Scalar("SELECT Principal FROM Bill WHERE BillRunKey = @p0 AND AccountKey = 2", run.BillRunKey)));
			Assert.Equal(100.75m, run.PrincipalTotal);
			// The highest activity type stored for the run must be the Recalculated one.
			Assert.Equal((int)BillRunActivityType.Recalculated, Int("SELECT MAX(ActivityType) FROM BillRunActivity WHERE BillRunKey = @p0", run.BillRunKey));
		}
	}
}
