/*
 * LookupSite seeds four bill runs, each with a chosen cycle, initiator, start time, bill type and
 * bill count. It also adds a route and renames route key 1. The tests open the lookup search page
 * in a fresh browser on that shared site and post values to search, popups and run-type changes.
 * Rows, Value and V read the grid and field values from the returned HTML and build the posted
 * form values. Popup tests post a typed text and check the listed rows. They then post a selected
 * row index and check which value was written back into the search field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
	/// <summary>
	/// The site with bill runs to find: 2 "North spring" (C1, Pat, 2026-03-01 09:00, Residential Utility, 1 bill),
	/// 3 "South spring" (C2, Quinn, 2026-03-02 23:30, CDR Usage, 3 bills), 4 "North summer" (C1, Pat,
	/// 2026-03-03 00:00, Residential Utility, 12 bills), 22 "Spring north" (C2, Quinn, 2026-03-04 10:00,
	/// Interim Final, no bill); a route R120 "South bank"; the key-1 "none" route given the id R1-NONE.
	/// </summary>
	public class LookupSite : Site
	{
		public LookupSite()
		{
			// Adds employee 3, so the runs passed initiatedBy 3 show a name the initiator search
			// can match.
			Sql("INSERT INTO Employee (EmployeeID, Name) VALUES (3, 'Quinn Clerk')");
			// A third route starting with R1, so the route popup lists three rows.
			Sql("INSERT INTO Route (RouteKey, RouteId, Description, ReadingCycle) VALUES (5, 'R120', 'South bank', 'C2')");
			// The key-1 route now starts with R1 as well, so leaving it out of the route popup
			// cannot come from the prefix match alone.
			Sql("UPDATE Route SET RouteId = 'R1-NONE' WHERE RouteKey = 1");
			// Arguments are key, description, cycle, initiator employee id, start time, bill type
			// key and number of bills.
			Run(2, "North spring", "C1", 2, "2026-03-01 09:00:00", 2, 1);
			Run(3, "South spring", "C2", 3, "2026-03-02 23:30:00", 6, 3);
			Run(4, "North summer", "C1", 2, "2026-03-03 00:00:00", 2, 12);
			Run(22, "Spring north", "C2", 3, "2026-03-04 10:00:00", 4, 0);
		}

		private void Run(int key, string description, string cycle, int initiatedBy, string initiated, int billType, int bills)
		{
			// Every value goes through @p parameters, so descriptions and dates are bound rather
			// than spliced into the SQL.
			Sql("INSERT INTO BillRun (BillRunKey, Description, CycleCode, InitiatedBy, InitiatedDateTime, BillTypeKey) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
				key, description, cycle, initiatedBy, initiated, billType);
			// Adds the given number of bill rows, all on account 2. Zero adds none, which leaves
			// run 22 without a bill.
			for (int i = 0; i < bills; i++) Sql("INSERT INTO Bill (BillRunKey, AccountKey) VALUES (@p0, 2)", key);
		}
	}

	/// <summary>A site whose user holds only the given access rights.</summary>
	public class SiteWithRights : Site
	{
		/// <summary>
		/// Starts the site with one setting, so its user holds only the listed rights.
		/// </summary>
		public SiteWithRights(string rights) : base(new Dictionary<string, string> { { "BILLING_USERRIGHTS", rights } }) { }
	}

	/// <summary>Bill Run Lookup through the site, as a user in a browser.</summary>
	public class BillRunLookupTests : IClassFixture<LookupSite>
	{
		internal const string Lookup = "Welririx.Billing.BillRunLookupApplet";
		private readonly LookupSite site;

		public BillRunLookupTests(LookupSite site) { this.site = site; }

		/// <summary>The first cell of every row of the grid shown: a run's key, a route's id, a bill type.</summary>
		internal static string[] Rows(Browser b)
		{
			// Matches each body row, optionally starting with a selection cell holding an input.
			// It captures the text of the next cell, unwrapping a link if there is one, up to the
			// first '<'. Header rows use th, so they are skipped, and an empty tbody gives an
			// empty array.
			return Regex.Matches(b.Html, "<tr>(?:<td><input[^>]*></td>)?<td>(?:<a [^>]*>)?([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
		}

		internal static string Value(Browser b, string id)
		{
			// Reads and HTML-decodes the value attribute of the tag. A tag with no value attribute
			// gives "", because a failed match has an empty group.
			return HttpUtility.HtmlDecode(Regex.Match(b.Tag(id), "value=\"([^\"]*)\"").Groups[1].Value);
		}

		/// <summary>Input id suffix, value, id suffix, value, …</summary>
		internal static Dictionary<string, string> V(params string[] pairs)
		{
			var values = new Dictionary<string, string>();
			// Same pairing as Runs.Values: an odd count throws, and a repeated key keeps its last
			// value.
			for (int i = 0; i < pairs.Length; i += 2) values[pairs[i]] = pairs[i + 1];
			return values;
		}

		private Browser Open()
		{
			// A new browser for each test, so criteria from one test never reach another.
			Browser b = site.Browser();
			b.Start(Lookup);
			return b;
		}

		[Fact]
		public void OpensWithTheCriteriaOnlyAllAsRunTypeNoSelectAndAnEmptyGrid()
		{
			Browser b = Open();
			Assert.Contains("SearchPage.aspx", b.Url.AbsolutePath);
			foreach (string id in new[] { "SearchEdit_ebRun", "SearchEdit_ebInitiatedBy", "SearchEdit_ebBillType", "SearchEdit_ebCycle", "SearchEdit_ebRouteID",
				"SearchEdit_ebDescription", "srInitiatedDate_from", "srInitiatedDate_to", "srBills_from", "srBills_to" })
				Assert.DoesNotContain("disabled", b.Tag(id));
			// The run-type list holds a single option, All, and it is selected.
			Assert.Matches("<select id=\"search_SearchCombo_ddRunType\"[^>]*><option value=\"A\" selected=\"selected\">All</option></select>", b.Html);
			Assert.Contains("value=\"Search\"", b.Tag("SearchSearchButton"));
			Assert.DoesNotContain("SearchSelectButton", b.Html);
			// The lazy .*? stops at the first </thead>. The body must be empty and the count must
			// read 0 rows.
			Assert.Matches("id=\"search_grdBillRun\"><table><thead><tr><th>Run #</th>.*?</thead><tbody></tbody></table><div class=\"rowcount\">0 row", b.Html);
		}

		[Fact]
		public void WithoutRight8630_OpensNothing()
		{
			// The second site is disposed when the test ends, and only this test uses it.
			using (var other = new SiteWithRights("8468"))
			{
				Browser b = other.Browser();
				b.Start(Lookup);
				// The user lacks the right, so the browser stays on the start page with a message
				// that nothing opened.
				Assert.Contains("StartPage.aspx", b.Url.AbsolutePath);
				Assert.Contains(Lookup + " did not open a view.", b.Text);
			}
		}

		[Fact]
		public void SearchListsOnlyTheRunsMatchingEveryCriterion()
		{
			Browser b = Open();
			// "Quinn" matches run 3 and run 22 by part of the initiator name. "CDR" then leaves
			// only run 3, since run 22 is Interim Final.
			b.Click("SearchSearchButton", "PerformSearch", "", V("SearchEdit_ebInitiatedBy", "Quinn", "SearchEdit_ebBillType", "CDR"));
			Assert.Equal(new[] { "3" }, Rows(b));
			Assert.Matches("<td>South spring</td><td>Quinn Clerk</td><td>2026-03-02 23:30:00</td><td>CDR Usage</td><td>3</td>", b.Html);
		}

		[Fact]
		public void RunNumberPopup_OpensWithTheTypedNumber_SelectWritesTheChosenKey()
		{
			Browser b = Open();
			// The number typed in the search field is carried into the popup's key field, and the
			// popup is already searched by it.
			b.Click("SearchEdit_ebRun", "OnClickBillRunNumberPopup", "", V("SearchEdit_ebRun", "3"));
			Assert.Contains("Bill Run Number Popup", b.Text);
			Assert.Equal("3", Value(b, "SearchEdit_ebBillRunKey"));
			Assert.Equal(new[] { "3" }, Rows(b));
			// Searching inside the popup replaces its grid with run 4 alone.
			b.Click("SearchSearchButton", "PerformSearch", "", V("SearchEdit_ebBillRunKey", "4"));
			Assert.Equal(new[] { "4" }, Rows(b));
			// Selecting grid row 0 writes that row's key, 4, back into the main search field.
			b.Click("SearchSelectButton", "SelectResults", "", V("search$grdBillRunNumber$sel", "0"));
			Assert.Equal("4", Value(b, "SearchEdit_ebRun"));
		}

		[Fact]
		public void BillTypePopup_SelectWritesTheBillType()
		{
			Browser b = Open();
			// "Interim" lists both interim types in this order, so selected row 1 writes Interim
			// Move Out.
			b.Click("SearchEdit_ebBillType", "OnClickBillTypePopup", "", V("SearchEdit_ebBillType", "Interim"));
			Assert.Equal(new[] { "Interim Final", "Interim Move Out" }, Rows(b));
			b.Click("SearchSelectButton", "SelectResults", "", V("search$grdBillType$sel", "1"));
			Assert.Equal("Interim Move Out", Value(b, "SearchEdit_ebBillType"));
		}

		[Fact]
		public void RoutePopup_ListsRoutesStartingWithTheTextButNeverTheNoneRow_SelectWritesTheRouteId()
		{
			Browser b = Open();
			b.Click("SearchEdit_ebRouteID", "OnClickRoutePopup", "", V("SearchEdit_ebRouteID", "R1"));
			// The R1 prefix lists R100, R110 and R120 but not R1-NONE. Row 1 is R110.
			Assert.Equal(new[] { "R100", "R110", "R120" }, Rows(b));
			b.Click("SearchSelectButton", "SelectResults", "", V("search$Grid1$sel", "1"));
			Assert.Equal("R110", Value(b, "SearchEdit_ebRouteID"));
		}

		[Fact]
		public void RunTypeChangeToAll_KeepsCycleAndRouteEnabledAndFilled()
		{
			Browser b = Open();
			// Changing to All while cycle and route are filled raises no message box, and keeps
			// both fields filled and enabled.
			b.Click("SearchCombo_ddRunType", "OnClickRunType", "", V("SearchCombo_ddRunType", "A", "SearchEdit_ebCycle", "C1", "SearchEdit_ebRouteID", "R100"));
			Assert.DoesNotContain("messagebox", b.Html);
			Assert.Equal("C1", Value(b, "SearchEdit_ebCycle"));
			Assert.Equal("R100", Value(b, "SearchEdit_ebRouteID"));
			Assert.DoesNotContain("disabled", b.Tag("SearchEdit_ebCycle"));
			Assert.DoesNotContain("disabled", b.Tag("SearchEdit_ebRouteID"));
		}

		[Fact]
		public void OutputRunsIntoSingleFile_SaysComingSoon()
		{
			Browser b = Open();
			b.Click("btnOutputRunsIntoSingleFile", "OnClickOutputRunsIntoSingleFile");
			// A message paragraph followed by an OK button. Answer dismisses it and the browser
			// stays on the search page.
			Assert.Matches("<p class=\"message\">Coming Soon.</p><input type=\"button\" value=\"OK\"", b.Html);
			b.Answer("OK");
			Assert.DoesNotContain("Coming Soon.", b.Text);
			Assert.Contains("SearchPage.aspx", b.Url.AbsolutePath);
		}

		[Fact]
		public void ResultRowOpensItsRunInTheInfoviewer_NextAndPreviousWalkTheResults()
		{
			Browser b = Open();
			// A local function, so each call reads the run number from the page the browser
			// currently holds.
			string run() => Regex.Match(b.Text, @"RUN # (\d+)").Groups[1].Value;
			b.Click("SearchSearchButton", "PerformSearch", "", V("SearchEdit_ebCycle", "C1"));
			// Cycle C1 matches runs 2 and 4 only, so row 1 opens run 4.
			Assert.Equal(new[] { "2", "4" }, Rows(b));
			b.Click("grdBillRun", "OpenRow", "1");
			Assert.Contains("BillRunInfoviewer.aspx", b.Url.AbsolutePath);
			Assert.Equal("4", run());
			// Previous goes from 4 to 2 and skips run 3, which is not among the results.
			b.Click("btnPrevious", "OnClickInfoPrevious");
			Assert.Equal("2", run());
			b.Click("btnNext", "OnClickInfoNext");
			Assert.Equal("4", run());
		}
	}
}
