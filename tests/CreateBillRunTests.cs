/*
 * Drives the create bill run page on one shared Site, and checks both the page and the rows it
 * stores. Generate posts default bill and due dates merged with per-test values. Box, Beside,
 * Label and Unlocked read message boxes, validation text, label text and enabled inputs out of the
 * HTML. Scalar, Schedule, Accounts, RunCount and LastRunKey read BillRun, Schedule, Bill and
 * exception rows back. Tests that generate a run read LastRunKey right after, since the newest key
 * is the run they just made. Each test uses its own accounts or class so the shared data does not
 * collide.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
	/// <summary>
	/// Create Bill Run through the site, as a user in a browser. The tests share one site, so
	/// each bills accounts of its own: the generate test cycle C1 (accounts 2–4), the interim test
	/// accounts 5 and 7; the refresh and summary tests use class COM, whose accounts have no charges.
	/// </summary>
	public class CreateBillRunTests : IClassFixture<Site>
	{
		private const string Moniker = "Welririx.Billing.CreateBillRunApplet";
		/// <summary>
		/// en-US formatting, so expected dates and times match the texts the site writes.
		/// </summary>
		private static readonly CultureInfo SiteCulture = CultureInfo.GetCultureInfo("en-US");
		private readonly Site site;

		public CreateBillRunTests(Site site) { this.site = site; }

		[Fact]
		public void OpensWithUnlicensedRunTypeScheduleAndSingleUtilityBillType()
		{
			Browser b = site.Browser();
			b.Start(Moniker);
			Assert.Contains("CreateBillRunPage.aspx", b.Url.AbsolutePath);
			Assert.Contains("Create Bill Run", b.Text);
			// The run-type list offers only NA, and it is selected.
			Assert.Matches("<select id=\"dbRunType\"[^>]*><option value=\"NA\" selected=\"selected\">NA</option></select>", b.Html);
			Assert.Contains("No billing licence has been purchased", b.Text);
			// The first processing method starts checked, and the start time and Cancel are
			// disabled.
			Assert.Contains("checked", b.Tag("rbProcessingMethod_0"));
			Assert.Contains("disabled", b.Tag("ebBillRunStartDateTime"));
			Assert.Contains("disabled", b.Tag("btnCancel"));
			Assert.Contains("value=\"Residential Utility\"", b.Tag("ebBillType"));
		}

		[Fact]
		public void RunTypeChangeKeepsTheFormAndOnlyScheduleEnablesStartTime()
		{
			Browser b = site.Browser();
			b.Start(Moniker);
			// Posting the same run type back raises no error box and keeps the bill type.
			b.Click("dbRunType", "OnClickRunType", "", V("dbRunType", "NA"));
			Assert.DoesNotContain("messagebox error", b.Html);
			Assert.Matches("<option value=\"NA\" selected=\"selected\">", b.Html);
			Assert.Contains("value=\"Residential Utility\"", b.Tag("ebBillType"));

			// The posted value picks the scheduled method, which enables the start time; posting 0
			// disables it again.
			b.Click("rbProcessingMethod", "OnProcessingMethodChange", "", V("rbProcessingMethod_0", "1"));
			Assert.DoesNotContain("disabled", b.Tag("ebBillRunStartDateTime"));
			b.Click("rbProcessingMethod", "OnProcessingMethodChange", "", V("rbProcessingMethod_0", "0"));
			Assert.Contains("disabled", b.Tag("ebBillRunStartDateTime"));
		}

		[Fact]
		public void RoutePopupListsRoutesStartingWithTypedIdAndSelectPutsTheRouteOnTheRun()
		{
			Browser b = site.Browser();
			b.Start(Moniker);
			// The typed R1 works as a prefix: R100 is listed, R200 is not.
			b.Click("ebAddressRoute", "OnClickRoutePopup", "", V("ebAddressRoute", "R1"));
			Assert.Contains("Address Route Lookup", b.Text);
			Assert.Contains("R100", b.Text);
			Assert.DoesNotContain("R200", b.Text);

			// Selecting grid row 1 puts R110 into the route field.
			b.Click("SearchSelectButton", "SelectResults", "", V("search$gridRoute$sel", "1"));
			Assert.Contains("value=\"R110\"", b.Tag("ebAddressRoute"));
		}

		[Fact]
		public void AccountClassPopupSelectPutsTheCodeOnTheRun()
		{
			Browser b = site.Browser();
			b.Start(Moniker);
			// The bill date posted with the popup click is still in place after the selection, as
			// checked below.
			b.Click("ebAccountClass", "OnClickAccountClassPopup", "", V("ebAccountClass", "C", "ebBillDate", "2026-08-01"));
			Assert.Contains("Account Class Lookup", b.Text);
			Assert.Contains("COM", b.Text);
			Assert.Contains("1 row(s)", b.Text);

			b.Click("SearchSelectButton", "SelectResults", "", V("search$grdAccountClass$sel", "0"));
			Assert.Contains("value=\"COM\"", b.Tag("ebAccountClass"));
			Assert.Contains("value=\"2026-08-01\"", b.Tag("ebBillDate"));
		}

		[Fact]
		public void TypedBillTypeIsMadeCanonicalOrGetsTheNotFoundMessage()
		{
			Browser b = site.Browser();
			b.Start(Moniker);
			// A leading space and mixed case are replaced by the stored name, with no validation
			// message.
			b.Click("ebBillType", "OnBillTypeChange", "", V("ebBillType", " residential UTILITY"));
			Assert.Contains("value=\"Residential Utility\"", b.Tag("ebBillType"));
			Assert.Null(Beside(b, "ebBillType"));

			// An interim type is not a utility type here, so the field gets the not-found message.
			b.Click("ebBillType", "OnBillTypeChange", "", V("ebBillType", "Interim Final"));
			Assert.Equal("The utility bill type was not found.", Beside(b, "ebBillType"));
		}

		[Fact]
		public void GenerateChecksDatesAndCriteriaThenRunsNowOrSchedules()
		{
			int runs = RunCount();
			Browser b = site.Browser();
			b.Start(Moniker);
			// The due date is set equal to the default bill date, 2026-08-01. Equal dates are
			// refused as well.
			Generate(b, "ebDueDate", "2026-08-01", "ebCycle", "C1");
			Assert.Equal("The due date must be after the bill date.", Beside(b, "ebDueDate"));
			// With the cycle emptied, no criterion is left, so a message box appears and no run is
			// stored.
			Generate(b, "ebCycle", "");
			Assert.Equal("Enter at least one account selection criterion: cycle, route, area, account class, billing status or preselected accounts.", Box(b));
			Assert.Equal(runs, RunCount());
			// Dismisses the box so the same browser can generate again below.
			b.Answer("OK");

			// Schedule for later: stored with its start time, the task stays enqueued (0), nothing billed.
			Browser later = site.Browser();
			later.Start(Moniker);
			later.Click("rbProcessingMethod", "OnProcessingMethodChange", "", V("rbProcessingMethod_0", "1"));
			// The scheduled method with a start time years ahead, so the run is stored without
			// being processed.
			Generate(later, "ebAccountClass", "IND", "ebBillRunStartDateTime", "2030-01-15 10:30");
			int run = LastRunKey();
			Assert.Equal("The bill run was scheduled to start at 1/15/2030 10:30:00 AM", Box(later));
			Assert.Equal("2030-01-15 10:30:00|0", Schedule(run, "t.StartingDate || '|' || s.TaskStatus"));
			Assert.Equal("", Accounts("Bill", run));

			// Run now: the batch stand-in bills cycle C1 at once; account 4 has nothing to bill.
			Generate(b, "ebCycle", "C1");
			// Two runs were added in this test: the scheduled one and this one.
			run = LastRunKey();
			Assert.Equal(runs + 2, RunCount());
			Assert.Equal("2,3", Accounts("Bill", run));
			Assert.Equal("4", Accounts("BillRunException", run));
			// TotalNumberOfBills is 2, one for each of accounts 2 and 3.
			Assert.Equal("C1|2", Scalar("SELECT CycleCode || '|' || TotalNumberOfBills FROM BillRun WHERE BillRunKey = @p0", run));
			Assert.Equal("Welririx.Billing.BillRunSchedule|1", Schedule(run, "k.Moniker || '|' || s.LastInvocationStatus"));
			// The stored start time reformatted in en-US, which the message box must repeat.
			string start = Date(Schedule(run, "t.StartingDate")).ToString(SiteCulture);
			Assert.Equal("The bill run was scheduled to start at " + start, Box(b));
			// After generating, Generate is disabled, Refresh is wired, and no field is left
			// editable.
			Assert.Contains("disabled", b.Tag("btnGenerate"));
			Assert.Contains("OnClickRefresh", b.Tag("btnRefresh"));
			Assert.Empty(Unlocked(b));
		}

		[Fact]
		public void RefreshShowsAScheduledRunOrTheFinishedRunsSummary()
		{
			Browser b = site.Browser();
			b.Start(Moniker);
			b.Click("rbProcessingMethod", "OnProcessingMethodChange", "", V("rbProcessingMethod_0", "1"));
			Generate(b, "ebAccountClass", "COM", "ebBillRunStartDateTime", "2030-01-15 10:30");
			b.Click("btnRefresh", "OnClickRefresh");
			// A run scheduled for later shows this progress text, leading space included.
			Assert.Equal(" ...Scheduled.", Label(b, "lblPercentageProgress"));
			b.Click("btnCancel", "OnClickCancel");
			// A run not yet in process cannot be cancelled, so Cancel answers with a message box.
			Assert.Equal("The bill run is not in process, so it cannot be cancelled.", Box(b));

			b = site.Browser();
			b.Start(Moniker);
			Generate(b, "ebAccountClass", "COM");
			int run = LastRunKey();
			b.Click("btnRefresh", "OnClickRefresh");
			Assert.EndsWith("BillRunSummary.aspx", b.Url.AbsolutePath);
			DataTable activities = site.Sql("SELECT StartDateTime, StopDateTime FROM BillRunActivity WHERE BillRunKey = @p0", run);
			// Minutes are summed over every activity. The label shows floor(minutes / 60) hours
			// and the remainder rounded up; for example, 61.2 minutes gives "1 Hours and 2
			// Minutes".
			double minutes = activities.Rows.Cast<DataRow>().Sum(r => (Date(r[1]) - Date(r[0])).TotalMinutes);
			Assert.Equal(Math.Floor(minutes / 60) + " Hours and " + Math.Ceiling(minutes % 60) + " Minutes", Label(b, "lblElapsedTime"));
			DateTime stop = activities.Rows.Cast<DataRow>().Max(r => Date(r[1]));
			// The completed time is the latest stop among the activities, shown in 12-hour form.
			Assert.Equal(stop.ToString("hh:mm tt", SiteCulture), Label(b, "lblCompletedTime"));
		}

		[Fact]
		public void SummaryAddsAnotherRunOrOpensTheRunInTheInfoviewer()
		{
			Browser b = site.Browser();
			b.Start(Moniker);
			Generate(b, "ebAccountClass", "COM");
			int first = LastRunKey();
			b.Click("btnRefresh", "OnClickRefresh");
			b.Click("lblAddAnother", "OnClickAddAnotherBillRun");
			Assert.EndsWith("CreateBillRunPage.aspx", b.Url.AbsolutePath);
			// Add Another clears the bill date, due date and class, and brings back Generate
			// without Refresh.
			foreach (string id in new[] { "ebBillDate", "ebDueDate", "ebAccountClass" }) Assert.DoesNotContain("value=", b.Tag(id));
			Assert.DoesNotContain("disabled", b.Tag("btnGenerate"));
			Assert.DoesNotContain("btnRefresh", b.Html);

			Generate(b, "ebAccountClass", "COM");
			int run = LastRunKey();
			// The second generate makes a new run rather than reusing the first.
			Assert.NotEqual(first, run);
			b.Click("btnRefresh", "OnClickRefresh");
			// The infoviewer opens on the run just made; closing it goes to the start page.
			b.Click("btnInfoviewer", "OnClickBillRunInfoviewer");
			Assert.EndsWith("BillRunInfoviewer.aspx", b.Url.AbsolutePath);
			Assert.Contains("RUN # " + run, b.Text);
			b.Click("btnClose", "CloseView");
			Assert.EndsWith("StartPage.aspx", b.Url.AbsolutePath);
		}

		[Fact]
		public void InterimRunBillsItsOneAccountAtOnce()
		{
			Browser b = site.Browser();
			// Starting with an account key opens the interim form for that one account.
			b.Start(Moniker, 5);
			Assert.Contains("Create Interim Bill Run", b.Text);
			// The interim form has no selection criteria, no run type and no Cancel.
			foreach (string id in new[] { "ebCycle", "ebAddressRoute", "ebAccountArea", "ebAccountClass", "ebBillingStatus", "cbPreSelected", "dbRunType", "btnCancel" })
				Assert.DoesNotContain("id=\"" + id + "\"", b.Html);
			// The bill type is marked required, and generating without one puts the message beside
			// it.
			Assert.Contains("class=\"field required\"><label class=\"caption\" for=\"ebBillType\"", b.Html);
			Generate(b);
			Assert.Equal("Bill Type is required.", Beside(b, "ebBillType"));

			// The popup lists only the interim types.
			b.Click("ebBillType", "OnClickBillTypePopup");
			Assert.Contains("Interim Final", b.Text);
			Assert.Contains("Interim Move Out", b.Text);
			Assert.DoesNotContain("Residential Utility", b.Text);
			b.Click("SearchSelectButton", "SelectResults", "", V("search$grdBillType$sel", "0"));
			Generate(b);
			int run = LastRunKey();
			Assert.Equal("I|4|62.75", Scalar("SELECT r.RunType || '|' || r.BillTypeKey || '|' || b.Principal FROM BillRun r JOIN Bill b ON b.BillRunKey = r.BillRunKey WHERE r.BillRunKey = @p0", run));
			Assert.Equal("5", Accounts("Bill", run));
			Assert.Contains("disabled", b.Tag("btnGenerate"));
			b.Click("btnRefresh", "OnClickRefresh");
			Assert.EndsWith("BillRunSummary.aspx", b.Url.AbsolutePath);
			Assert.Matches("^\\d+ Hours and \\d+ Minutes$", Label(b, "lblElapsedTime"));

			b = site.Browser();
			b.Start(Moniker, 7);
			// A typed lower-case name is accepted. Account 7 has nothing to bill, so only an
			// exception with BillKey 1 is stored.
			Generate(b, "ebBillType", "interim final");
			run = LastRunKey();
			Assert.Equal("", Accounts("Bill", run));
			Assert.Equal("7|1", Scalar("SELECT AccountKey || '|' || BillKey FROM BillRunException WHERE BillRunKey = @p0", run));
		}

		private static Dictionary<string, string> V(params string[] pairs)
		{
			var values = new Dictionary<string, string>();
			// An odd count throws, and a repeated key keeps its last value.
			for (int i = 0; i < pairs.Length; i += 2) values[pairs[i]] = pairs[i + 1];
			return values;
		}

		/// <summary>Clicks Generate with a bill date before the due date and the given values.</summary>
		private static void Generate(Browser b, params string[] values)
		{
			Dictionary<string, string> posted = V("ebBillDate", "2026-08-01", "ebDueDate", "2026-08-20");
			// A value passed in replaces the matching default, so "ebDueDate" overrides the
			// default due date.
			foreach (var value in V(values)) posted[value.Key] = value.Value;
			b.Click("btnGenerate", "OnClickGenerate", "", posted);
		}

		/// <summary>The text of the last message box shown.</summary>
		private static string Box(Browser b)
		{
			// LastOrDefault picks the newest box when several are in the page, and gives null when
			// none was shown.
			return HttpUtility.HtmlDecode(Regex.Matches(b.Html, "<p class=\"message\">([^<]*)</p>").Cast<Match>().Select(m => m.Groups[1].Value).LastOrDefault());
		}

		/// <summary>The validation message beside an edit box, or null.</summary>
		private static string Beside(Browser b, string id)
		{
			// Finds an input whose id ends with the given id. It may be followed by a popup
			// button, and then by a validation span. Null means no message is shown.
			Match m = Regex.Match(b.Html, "<input[^>]*\\sid=\"[^\"]*" + id + "\"[^>]*>(<input type=\"button\"[^>]*>)?<span class=\"validation\">([^<]*)</span>");
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[2].Value) : null;
		}

		private static string Label(Browser b, string id)
		{
			// Text after the element whose id ends with the given id, up to the next '<'. Gives ""
			// when nothing matches.
			return HttpUtility.HtmlDecode(Regex.Match(b.Html, "\\sid=\"[^\"]*" + id + "\"[^>]*>([^<]*)<").Groups[1].Value);
		}

		/// <summary>The ids of the inputs on the page, buttons aside, that are not disabled.</summary>
		private static IEnumerable<string> Unlocked(Browser b)
		{
			// Keeps inputs and selects, skips hidden and button types and any tag carrying
			// disabled=, and returns each remaining tag's id.
			return Regex.Matches(b.Html, "<(input|select)[^>]*>").Cast<Match>().Select(m => m.Value)
				.Where(tag => !Regex.IsMatch(tag, "type=\"(hidden|button)\"") && !tag.Contains("disabled="))
				.Select(tag => Regex.Match(tag, "\\sid=\"([^\"]*)\"").Groups[1].Value).ToList();
		}

		private string Scalar(string sql, params object[] args)
		{
			DataTable table = site.Sql(sql, args);
			// Null when the query finds no row. Values are converted with the invariant culture,
			// so decimals keep a point.
			return table.Rows.Count == 0 ? null : Convert.ToString(table.Rows[0][0], CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Counts runs with keys above 1, so key 1 is left out of the count.
		/// </summary>
		private int RunCount() { return int.Parse(Scalar("SELECT COUNT(*) FROM BillRun WHERE BillRunKey > 1")); }
		private int LastRunKey() { return int.Parse(Scalar("SELECT MAX(BillRunKey) FROM BillRun")); }

		/// <summary>A value of the run's schedule (s), time schedule (t) and task (k).</summary>
		private string Schedule(int run, string what)
		{
			// The what text is spliced into the query, so it can use the s, t and k aliases and ||
			// to join several values.
			return Scalar("SELECT " + what + " FROM BillRun r JOIN Schedule s ON s.ScheduleKey = r.ScheduleKey JOIN TimeSchedule t ON t.TimeScheduleKey = s.TimeScheduleKey "
				+ "JOIN Task k ON k.TaskKey = s.TaskKey WHERE r.BillRunKey = @p0", run);
		}

		/// <summary>The accounts of the run's rows in a table (Bill or BillRunException), comma-separated.</summary>
		private string Accounts(string table, int run)
		{
			// The table name is spliced into the SQL. Account keys come back sorted and
			// comma-joined, or "" when there are none.
			return string.Join(",", site.Sql("SELECT AccountKey FROM " + table + " WHERE BillRunKey = @p0 ORDER BY AccountKey", run).Rows.Cast<DataRow>().Select(r => r[0]));
		}

		private static DateTime Date(object text)
		{
			// Only the exact "yyyy-MM-dd HH:mm:ss" form parses; any other text makes ParseExact
			// throw.
			return DateTime.ParseExact(Convert.ToString(text), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}
	}
}
