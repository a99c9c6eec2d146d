/*
 * Drives the Bill Run Infoviewer through a Site fixture and its Browser. Each step clicks a
 * control with the rule its postback names, sometimes with extra form values from Runs.Values, and
 * then checks page text, rendered tags, the list of links or database rows read with site.Int and
 * site.Column. Every test begins from a run it makes with site.NewRun. Several tests write
 * Schedule, TimeSchedule, Charge or BillRunException rows with site.Sql to put that run into a
 * state, such as in process or halted, before they click. The nested LargeRuns class uses
 * LargeRunSite, so its reverse and undo take the batch path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace Welririx.Billing.Tests
{
	/// <summary>A site where every run with bills is large (BILLING_LARGEBILLRUNLIMIT 0), so reverse and undo go through batch tasks.</summary>
	public class LargeRunSite : Site
	{
		/// <summary>
		/// The limit of 0 is passed as a site setting, so a run of any size counts as large.
		/// Because this fixture is a type of its own, the LargeRuns tests get a site apart from the
		/// one shared by the outer class.
		/// </summary>
		public LargeRunSite() : base(new Dictionary<string, string> { { "BILLING_LARGEBILLRUNLIMIT", "0" } }) { }
	}

	/// <summary>Bill Run Infoviewer actions through the site: generate, cancel, refresh, resume, reverse, undo, schedule inputs.</summary>
	public class BillRunInfoviewerActionTests : IClassFixture<Site>
	{
		/// <summary>
		/// Shared by all tests of this class through IClassFixture, so rows that one test writes
		/// stay in place for the others; each test works on a run of its own.
		/// </summary>
		private readonly Site site;

		public BillRunInfoviewerActionTests(Site site) { this.site = site; }

		[Fact]
		public void GenerateRunsNowOrSchedulesTheChosenActivities()
		{
			int run = site.NewRun("Generate run");
			Browser b = site.Open(run);
			// The first click posts no activity checkbox, so only the validation message is
			// expected.
			b.Click("btnGenerate", "OnClickGenerate");
			Assert.Contains("Select at least one activity to generate.", b.Text);

			// With chkPostBills on, the run is only scheduled at first: no bill is posted until
			// the OK answer to the message. After that answer, both bills the test expects are
			// posted and the page shows Progress Statistics.
			b.Click("btnGenerate", "OnClickGenerate", "", Runs.Values("chkPostBills", "on"));
			Assert.Contains("The bill run was scheduled to start at", b.Text);
			Assert.Equal(0, site.Int("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND IsPosted = 1", run));
			b.Answer("OK");
			Assert.Equal(2, site.Int("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND IsPosted = 1", run));
			Assert.Contains("Progress Statistics", b.Text);

			// 30 days ahead at 10:00, so the scheduled method (rbProcessingMethod_1 = 1) gets a
			// future start. The schedule is expected to stay at TaskStatus 0, its StartingDate
			// must read back as the same yyyy-MM-dd HH:mm:ss text, and no bill may be outputted
			// yet.
			DateTime later = DateTime.Today.AddDays(30).AddHours(10);
			b = site.Open(run);
			b.Click("rbProcessingMethod", "OnProcessingMethodChange", "", Runs.Values("rbProcessingMethod_1", "1"));
			b.Click("btnGenerate", "OnClickGenerate", "", Runs.Values("chkOutputBill", "on", "ebBillRunStartDateTime", later.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
			b.Answer("OK");
			int schedule = site.Schedule(run);
			Assert.Equal(0, site.Int("SELECT TaskStatus FROM Schedule WHERE ScheduleKey = @p0", schedule));
			Assert.Equal(later.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), site.Column("SELECT t.StartingDate FROM Schedule s JOIN TimeSchedule t ON t.TimeScheduleKey = s.TimeScheduleKey WHERE s.ScheduleKey = @p0", schedule)[0]);
			Assert.Equal(0, site.Int("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND IsOutputted = 1", run));

			// With TaskStatus set to 1, the page treats the run as in process, so generating again
			// is refused with the wait message.
			site.Sql("UPDATE Schedule SET TaskStatus = 1 WHERE ScheduleKey = @p0", schedule);
			b = site.Open(run);
			b.Click("btnGenerate", "OnClickGenerate", "", Runs.Values("chkOutputBill", "on"));
			Assert.Contains("The bill run is in process; wait until it ends.", b.Text);
		}

		[Fact]
		public void CancelHaltsOnlyARunInProcess()
		{
			int run = site.NewRun("Cancel run");
			Browser b = site.Open(run);
			b.Click("btnCancel", "OnClickCancel");
			// Cancel asks for confirmation first. On a run whose schedule has not been marked in
			// process, the Yes answer only brings the not-in-process message.
			Assert.Contains("Cancel the bill run that is in process?", b.Text);
			b.Answer("Yes");
			Assert.Contains("The bill run is not in process, so it cannot be cancelled.", b.Text);

			// Once TaskStatus is 1, the same Yes answer cancels the run. The schedule is expected
			// to move to status 5 and the Cancel button to render disabled.
			site.Sql("UPDATE Schedule SET TaskStatus = 1 WHERE ScheduleKey = @p0", site.Schedule(run));
			b.Click("btnCancel", "OnClickCancel");
			b.Answer("Yes");
			Assert.Equal(5, site.Int("SELECT TaskStatus FROM Schedule WHERE ScheduleKey = @p0", site.Schedule(run)));
			Assert.DoesNotContain("cannot be cancelled", b.Text);
			Assert.Contains("disabled", b.Tag("btnCancel"));
		}

		[Fact]
		public void RefreshShowsScheduledThenTheFinishedStatus()
		{
			site.Sql("INSERT INTO Charge (AccountKey, Description, Amount, ChargeDate) VALUES (2, 'Water usage', 5, '2026-11-01')");
			Browser b = site.Browser();
			b.Start("Welririx.Billing.CreateBillRunApplet");
			b.Click("rbProcessingMethod", "OnProcessingMethodChange", "", Runs.Values("rbProcessingMethod_1", "1"));
			// The new run from CreateBillRunApplet is scheduled with a start 30 days ahead at
			// 09:00, so its refresh is expected to show the Scheduled text.
			b.Click("btnGenerate", "OnClickGenerate", "", Runs.Values("ebBillDate", "2026-12-01", "ebDueDate", "2026-12-20", "ebCycle", "C1",
				"ebBillRunStartDateTime", DateTime.Today.AddDays(30).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " 09:00:00"));
			// The run just created is taken to be the one with the highest BillRunKey.
			b = site.Open(site.Int("SELECT MAX(BillRunKey) FROM BillRun"));
			b.Click("btnRefresh", "OnClickRefreshBillRun");
			Assert.Contains("...Scheduled.", b.Text);

			int run = site.NewRun("Refresh run");
			b = site.Open(run);
			b.Click("btnGenerate", "OnClickGenerate", "", Runs.Values("chkPostBills", "on"));
			b.Answer("OK");
			b.Click("btnRefresh", "OnClickRefreshBillRun");
			Assert.Contains("Progress Statistics", b.Text);
			// Right after generating, the run still shows progress and no posted-on line.
			Assert.DoesNotMatch(@"Posted\s+on", b.Text);

			// Moving the schedule's start three minutes into the past is expected to make the
			// refresh show the finished state: Posted on in place of Progress Statistics. The
			// pattern allows any whitespace between the two words.
			site.Sql("UPDATE TimeSchedule SET StartingDate = @p0 WHERE TimeScheduleKey = (SELECT TimeScheduleKey FROM Schedule WHERE ScheduleKey = @p1)",
				DateTime.Now.AddMinutes(-3).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), site.Schedule(run));
			b.Click("btnRefresh", "OnClickRefreshBillRun");
			Assert.DoesNotContain("Progress Statistics", b.Text);
			Assert.Matches(@"Posted\s+on", b.Text);
		}

		[Fact]
		public void ResumeBillsTheAccountsLeftOfAHaltedRun()
		{
			int run = site.NewRun("Resume run");
			// A fresh run offers only the Undo link. Resume appears only after
			// LastInvocationStatus is set to 3, the exception row for account 4 is removed and a
			// charge is added for that account.
			Assert.Equal("lblUndo", site.Open(run).Links());

			site.Sql("UPDATE Schedule SET LastInvocationStatus = 3 WHERE ScheduleKey = @p0", site.Schedule(run));
			site.Sql("DELETE FROM BillRunException WHERE BillRunKey = @p0 AND AccountKey = 4", run);
			site.Sql("INSERT INTO Charge (AccountKey, Description, Amount, ChargeDate) VALUES (4, 'Service fee', 11, '2026-11-01')");
			Browser b = site.Open(run);
			Assert.Equal("lblResume,lblUndo", b.Links());
			// Resume is expected to bill the account that was left out: three bills in all, one of
			// them for account 4.
			b.Click("lblResume", "OnClickResumeLink");
			Assert.Contains("The bill run was resumed now", b.Text);
			Assert.Equal(3, site.Int("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0", run));
			Assert.Equal(1, site.Int("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND AccountKey = 4", run));
		}

		[Fact]
		public void ReverseReversesThePostedBillsAndHidesTheLinks()
		{
			// post: true makes a run with posted bills, which the Reverse link acts on.
			int run = site.NewRun("Reverse run", post: true);
			Browser b = site.Open(run);
			b.Click("lblReverse", "OnClickReverseBillsLink");
			Assert.Contains("Reverse all the bills of this bill run?", b.Text);
			b.Answer("Yes");
			// After the Yes answer, no bill may be left unreversed, the BillRun row must carry
			// IsReversed = 1, no links remain and the status text reports the reversal.
			Assert.Equal(0, site.Int("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND IsReversed = 0", run));
			Assert.Equal(1, site.Int("SELECT IsReversed FROM BillRun WHERE BillRunKey = @p0", run));
			Assert.Equal("", b.Links());
			Assert.Contains("Reversed: initiated on", b.Text);
			Assert.Contains("0 bills in this run", b.Text);
		}

		[Fact]
		public void UndoRemovesTheBillsAndDisablesTheButtons()
		{
			int run = site.NewRun("Undo run");
			// The run's charge keys are read before the undo, as a comma list for the IN clause
			// below, because afterwards no Bill row of the run links to them. The later check
			// expects none of these charges to keep a BillKey.
			string charges = string.Join(",", site.Column("SELECT ChargeKey FROM Charge WHERE BillKey IN (SELECT BillKey FROM Bill WHERE BillRunKey = @p0)", run));
			Browser b = site.Open(run);
			b.Click("lblUndo", "OnClickUndoBillsLink");
			Assert.Contains("Undo this bill run?", b.Text);
			b.Answer("Yes");
			Assert.Contains("The bill run was undone.", b.Text);
			Assert.Equal(0, site.Int("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0", run));
			Assert.Equal(0, site.Int("SELECT COUNT(*) FROM Charge WHERE ChargeKey IN (" + charges + ") AND BillKey IS NOT NULL"));
			// After an undo, every one of these buttons must render disabled.
			foreach (string button in new[] { "btnGenerate", "btnCancel", "btnEdit", "btnPrint" }) Assert.Contains("disabled", b.Tag(button));
		}

		[Fact]
		public void ActivityCheckBoxesAndProcessingMethodEnableTheScheduleInputs()
		{
			Browser b = site.Open(site.NewRun("Inputs run"));
			// Each entry joins a checkbox ID and the rule its click posts, split at the colon.
			// Posting null for the box is expected to disable the scheduled option
			// rbProcessingMethod_1, and posting on to enable it again.
			foreach (var box in new[] { "chkCalculateBill:OnClickRecalculate", "chkRefreshBillMail:OnClickRefresh", "chkPostBills:OnClickPost", "chkOutputBill:OnClickOutput" })
			{
				string[] idRule = box.Split(':');
				b.Click(idRule[0], idRule[1], "", Runs.Values(idRule[0], null));
				Assert.Contains("disabled", b.Tag("rbProcessingMethod_1"));
				b.Click(idRule[0], idRule[1], "", Runs.Values(idRule[0], "on"));
				Assert.DoesNotContain("disabled", b.Tag("rbProcessingMethod_1"));
			}

			// Choosing rbProcessingMethod_1 enables the start time input, and going back to
			// rbProcessingMethod_0 disables it.
			b.Click("rbProcessingMethod", "OnProcessingMethodChange", "", Runs.Values("rbProcessingMethod_1", "1"));
			Assert.DoesNotContain("disabled", b.Tag("ebBillRunStartDateTime"));
			b.Click("rbProcessingMethod", "OnProcessingMethodChange", "", Runs.Values("rbProcessingMethod_0", "0"));
			Assert.Contains("disabled", b.Tag("ebBillRunStartDateTime"));
		}

		/// <summary>Reverse and undo of large runs go through batch tasks and show the batch status screen.</summary>
		public class LargeRuns : IClassFixture<LargeRunSite>
		{
			private readonly Site site;

			/// <summary>
			/// Built from LargeRunSite, so every run here exceeds the large-run limit.
			/// </summary>
			public LargeRuns(LargeRunSite site) { this.site = site; }

			[Fact]
			public void ReverseOfALargeRunRunsTheReverseBillRunTask()
			{
				int run = site.NewRun("Large reverse", post: true);
				Browser b = site.Open(run);
				b.Click("lblReverse", "OnClickReverseBillsLink");
				b.Answer("Yes");
				// The batch task is found by its moniker, and its Condition holds the run key as
				// text. The browser is expected to land on BatchManagerStatus.aspx with the task
				// complete and no Error text.
				Assert.Equal(run.ToString(), site.Column("SELECT Condition FROM Task WHERE Moniker = 'Welririx.Billing.ReverseBillRun'")[0]);
				Assert.Equal(0, site.Int("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND IsReversed = 0", run));
				Assert.Contains("BatchManagerStatus.aspx", b.Url.AbsolutePath);
				Assert.Contains("ReverseBillRun: Complete, last invocation Success", b.Text);
				Assert.Contains("Bill run " + run + " reversed.", b.Text);
				Assert.DoesNotContain("Error", b.Text);
			}

			[Fact]
			public void UndoOfALargeRunRunsTheUndoBillRunTask()
			{
				int run = site.NewRun("Large undo");
				Browser b = site.Open(run);
				b.Click("lblUndo", "OnClickUndoBillsLink");
				b.Answer("Yes");
				Assert.Equal(run.ToString(), site.Column("SELECT Condition FROM Task WHERE Moniker = 'Welririx.Billing.UndoBillRun'")[0]);
				Assert.Equal(0, site.Int("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0", run));
				Assert.Contains("UndoBillRun: Complete, last invocation Success", b.Text);
				// Unlike a small run, a large undo is expected to show the task's status and not
				// the message The bill run was undone.
				Assert.DoesNotContain("The bill run was undone.", b.Text);
			}
		}
	}
}
