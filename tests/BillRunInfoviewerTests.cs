/*
 * Extension helpers on Site and Browser create bill runs through the create page, open them in the
 * infoviewer and read database values back. The tests then drive the infoviewer and compare its
 * HTML and text with rows queried directly. NewRun first inserts unbilled charges, then posts the
 * generate form, then answers the highest BillRun key. That key is only the new run's if the click
 * created a row. Every test shares one Site fixture, so the charges and runs each test adds stay
 * visible to later tests. For that reason keys, totals and bill numbers are read from the database
 * rather than fixed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welririx.Billing.Tests
{
	/// <summary>Runs made through the create page, and what the infoviewer tests read back.</summary>
	public static class Runs
	{
		/// <summary>
		/// Moniker handed to Browser.Start; Open passes a run key with it so the page opens on that
		/// run.
		/// </summary>
		public const string Infoviewer = "Welririx.Billing.BillRunInfoviewerApplet";

		/// <summary>Gives accounts 2 and 3 (and 4 with billAll) an unbilled charge, bills cycle C1 at once and answers the new run's key.</summary>
		public static int NewRun(this Site site, string description, bool post = false, bool billAll = false)
		{
			// The charges go in before the page opens, so Generate finds them unbilled. Account 4
			// gets a charge only with billAll. Without it, account 4 becomes the run's single
			// exception, which is why the status test expects 2 bills and 1 exception, or 3 bills
			// and no exception section when billAll is set.
			site.Sql("INSERT INTO Charge (AccountKey, Description, Amount, ChargeDate) VALUES (2, 'Water usage', 20.5, '2026-11-01'), (3, 'Sewer', 9.25, '2026-11-01')");
			if (billAll) site.Sql("INSERT INTO Charge (AccountKey, Description, Amount, ChargeDate) VALUES (4, 'Service fee', 11, '2026-11-01')");
			Browser b = site.Browser();
			b.Start("Welririx.Billing.CreateBillRunApplet");
			// The bill date comes before the due date. The status test later reads these same
			// values back from ebCycle and ebBillDate.
			var values = Values("ebBillDate", "2026-12-01", "ebDueDate", "2026-12-20", "ebCycle", "C1", "ebDescription", description);
			// The checkbox key is only added when post is set; leaving it out is how an unchecked
			// box is posted.
			if (post) values["cbPostBills"] = "on";
			b.Click("btnGenerate", "OnClickGenerate", "", values);
			// Reads the newest key from the table instead of parsing the page, so it depends on
			// the click having inserted a run.
			return site.Int("SELECT MAX(BillRunKey) FROM BillRun");
		}

		public static Browser Open(this Site site, int runKey)
		{
			// A fresh browser for each call, so no page state from an earlier view carries over
			// into the infoviewer.
			Browser b = site.Browser();
			b.Start(Infoviewer, runKey);
			return b;
		}

		/// <summary>
		/// First column of the first row. With no rows, Rows[0] throws, so a query that finds
		/// nothing fails the test here.
		/// </summary>
		public static int Int(this Site site, string sql, params object[] args) { return Convert.ToInt32(site.Sql(sql, args).Rows[0][0]); }

		public static List<string> Column(this Site site, string sql, params object[] args)
		{
			// Converts each first-column value with the invariant culture so keys and numbers
			// compare as plain text with the page.
			return site.Sql(sql, args).Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0], CultureInfo.InvariantCulture)).ToList();
		}

		/// <summary>The schedule key of a run.</summary>
		public static int Schedule(this Site site, int runKey) { return site.Int("SELECT ScheduleKey FROM BillRun WHERE BillRunKey = @p0", runKey); }

		/// <summary>The Resume/Reverse/Undo links on the page, comma-separated.</summary>
		public static string Links(this Browser b)
		{
			// Looks for ids ending in "_lblResume\"" and the like, and keeps the fixed Resume,
			// Reverse, Undo order. A posted run showing two links gives "lblReverse,lblUndo"; a
			// page with none gives "".
			return string.Join(",", new[] { "lblResume", "lblReverse", "lblUndo" }.Where(id => b.Html.Contains("_" + id + "\"")));
		}

		public static Dictionary<string, string> Values(params string[] pairs)
		{
			var values = new Dictionary<string, string>();
			// Takes pairs two at a time. An odd count makes pairs[i + 1] throw, and a repeated key
			// keeps its last value.
			for (int i = 0; i < pairs.Length; i += 2) values[pairs[i]] = pairs[i + 1];
			return values;
		}
	}

	/// <summary>Bill Run Infoviewer through the site: opening, tabs, history and Next/Previous.</summary>
	public class BillRunInfoviewerTests : IClassFixture<Site>
	{
		/// <summary>
		/// One Site shared by all tests in the class through the xUnit class fixture.
		/// </summary>
		private readonly Site site;

		public BillRunInfoviewerTests(Site site) { this.site = site; }

		[Fact]
		public void OpensByKeyWithTheLinksItsStateAllows()
		{
			int posted = site.NewRun("Posted run", post: true);
			Browser b = site.Open(posted);
			Assert.Contains("RUN # " + posted, b.Text);
			Assert.Contains("value=\"Posted run\"", b.Tag("ebDescription"));
			Assert.Equal("lblReverse,lblUndo", b.Links());

			// The later run bills accounts 2 and 3 again, because NewRun gives them new charges.
			// After that it shows only Undo, and the earlier posted run shows no link at all.
			int later = site.NewRun("Later run");
			Assert.Equal("lblUndo", site.Open(later).Links());
			Assert.Equal("", site.Open(posted).Links());

			// A key with no run still renders a page, carrying the not-found message.
			b = site.Open(999999);
			Assert.Contains("The bill run was not found.", b.Text);
		}

		[Fact]
		public void StatusTabShowsActivitiesTotalsExceptionsAndParameters()
		{
			int run = site.NewRun("Status run");
			Browser b = site.Open(run);
			// Patterns accept any date and duration, because the timings differ on every run.
			Assert.Matches(@"Calculated\s+on \d+/\d+/\d{4} at", b.Text);
			Assert.Matches(@"Time taken: \d+ hr \d+ min \d+ sec \([\d.]+ bills per minute\)", b.Text);
			Assert.Matches(@"Total run time: \d+ hr \d+ min \d+ sec", b.Text);
			Assert.Contains("2 bills in this run", b.Text);
			// TOTAL gives a number even when the run has no bills, so Convert.ToDecimal gets a
			// value rather than DBNull.
			decimal principal = Convert.ToDecimal(site.Sql("SELECT TOTAL(Principal) FROM Bill WHERE BillRunKey = @p0", run).Rows[0][0]);
			// Formatted as en-US currency to match the page, for example 29.75 becomes "$29.75".
			Assert.Contains("Total principal charges: " + principal.ToString("C", new CultureInfo("en-US")), b.Text);
			Assert.Contains("1 exception", b.Text);
			Assert.Contains("value=\"C1\"", b.Tag("ebCycle"));
			Assert.Contains("value=\"2026-12-01\"", b.Tag("ebBillDate"));
			Assert.Contains("value=\"Residential Utility\"", b.Tag("ebBillType"));

			// With billAll, account 4 has a charge too, so the run has no exception and the
			// section id is absent from the HTML.
			b = site.Open(site.NewRun("No exceptions", billAll: true));
			Assert.Contains("3 bills in this run", b.Text);
			Assert.DoesNotContain("gaExceptionSection", b.Html);
		}

		[Fact]
		public void BillsTabListsTheRunsBills()
		{
			int run = site.NewRun("Bills run");
			Browser b = site.Open(run);
			// The third argument names the tab to switch to on the tab strip control.
			b.Click("tpBillRun", "OnClickBillsTab", "tabBills");
			Assert.Contains("<div class=\"gridtitle\"> BILLS</div>", b.Html);
			// Every bill number stored for the run must appear in the grid.
			foreach (string number in site.Column("SELECT BillNumber FROM Bill WHERE BillRunKey = @p0", run)) Assert.Contains(number, b.Text);
			Assert.Contains("Alice Brown", b.Text);
			Assert.Contains("2 row(s)", b.Text);
		}

		[Fact]
		public void ExceptionsTabContinueBillsTheSelectedAccount()
		{
			int run = site.NewRun("Exception run");
			Browser b = site.Open(run);
			// The exception of account 4, which had nothing to bill, is listed with its message.
			b.Click("tpBillRun", "OnClickExceptionTab", "tabExceptions");
			Assert.Contains("1100-01", b.Text);
			Assert.Contains("No unbilled charges to bill.", b.Text);

			// Continue without a selected row is refused and creates no bill for account 4.
			b.Click("btnContinue", "OnClickContinue");
			Assert.Contains("Select an exception of an account that has no bill to continue.", b.Text);
			Assert.Equal(0, site.Int("SELECT COUNT(*) FROM Bill WHERE BillRunKey = @p0 AND AccountKey = 4", run));

			// Once account 4 has a charge, continuing with grid row 0 selected bills it. The 11
			// principal equals the inserted amount, and the exception drops out of the grid.
			site.Sql("INSERT INTO Charge (AccountKey, Description, Amount, ChargeDate) VALUES (4, 'Service fee', 11, '2026-11-01')");
			b.Click("btnContinue", "OnClickContinue", "", Runs.Values("tpBillRunContent_uc$grdException$sel", "0"));
			Assert.Equal(11.0, Convert.ToDouble(site.Sql("SELECT Principal FROM Bill WHERE BillRunKey = @p0 AND AccountKey = 4", run).Rows[0][0]));
			Assert.DoesNotContain("1100-01", b.Text);
		}

		[Fact]
		public void LogTabShowsTheBatchLogOfTheRun()
		{
			int run = site.NewRun("Logged run");
			Browser b = site.Open(run);
			b.Click("tpBillRun", "OnClickBatchLogTab", "tabLogs");
			// Log lines are linked to the run through its schedule key, not the run key, so the
			// lookup goes through Schedule first.
			List<string> lines = site.Column("SELECT Message FROM BatchLog WHERE ScheduleKey = @p0", site.Schedule(run));
			Assert.Contains("Bill run " + run + " started.", lines);
			foreach (string line in lines) Assert.Contains(line, b.Text);
			// The grid's row count must equal the number of log lines stored for the schedule.
			Assert.Contains(lines.Count + " row(s)", b.Text);
		}

		[Fact]
		public void HistoricalActivitiesListsTheRunsActivitiesAndCloseReturns()
		{
			// Posted, so the history has both a Calculated and a Posted activity to show.
			int run = site.NewRun("History run", post: true);
			Browser b = site.Open(run);
			b.Click("lblHistoricalActivities", "OnClickHistoricalActivities");
			Assert.Contains("BillRunInfoviewerBillRunHistoryDetail.aspx", b.Url.AbsolutePath);
			Assert.Contains("Calculated", b.Text);
			Assert.Contains("Posted", b.Text);
			// The history grid shows one row for each BillRunActivity row of the run.
			Assert.Contains(site.Int("SELECT COUNT(*) FROM BillRunActivity WHERE BillRunKey = @p0", run) + " row(s)", b.Text);

			// CloseView returns to the infoviewer on the same run.
			b.Click("button1", "CloseView");
			Assert.Contains("BillRunInfoviewer.aspx", b.Url.AbsolutePath);
			Assert.Contains("RUN # " + run, b.Text);
		}

		[Fact]
		public void NextAndPreviousWalkTheLookupResults()
		{
			site.NewRun("Walk one");
			site.NewRun("Walk two");
			// Runs in key order with key 1 left out. The test expects an unfiltered search to list
			// them in this order, so grid row 0 is keys[0].
			List<string> keys = site.Column("SELECT BillRunKey FROM BillRun WHERE BillRunKey > 1 ORDER BY BillRunKey");
			Browser b = site.Browser();
			b.Start("Welririx.Billing.BillRunLookupApplet");
			b.Click("SearchSearchButton", "PerformSearch");
			b.Click("grdBillRun", "OpenRow", "0");
			// The trailing space keeps "RUN # 2" from matching "RUN # 22".
			Assert.Contains("RUN # " + keys[0] + " ", b.Text);

			// Next and Previous move through the lookup results, checked through both the title
			// and the description field.
			b.Click("btnNext", "OnClickInfoNext");
			Assert.Contains("RUN # " + keys[1] + " ", b.Text);
			string description = site.Column("SELECT Description FROM BillRun WHERE BillRunKey = @p0", keys[1])[0];
			Assert.Contains("value=\"" + description + "\"", b.Tag("ebDescription"));

			b.Click("btnPrevious", "OnClickInfoPrevious");
			Assert.Contains("RUN # " + keys[0] + " ", b.Text);
		}
	}
}
