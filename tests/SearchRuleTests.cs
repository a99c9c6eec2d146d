/*
 * Checks the lookup's search by posting PerformSearch with field values keyed by input id and
 * comparing the rows returned; each test gets its own browser opened on the lookup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Welririx.Core.Data;
using Xunit;
using static Welririx.Billing.Tests.BillRunLookupTests;

namespace Welririx.Billing.Tests
{
	/// <summary>The search mechanism through the site: search boxes, ranges, and initial conditions with the form's.</summary>
	public class LookupSearchRuleTests : IClassFixture<LookupSite>
	{
		private readonly Browser b;

		public LookupSearchRuleTests(LookupSite site)
		{
			b = site.Browser();
			b.Start(Lookup);
		}

		private string[] Search(params string[] pairs)
		{
			b.Click("SearchSearchButton", "PerformSearch", "", V(pairs));
			return Rows(b);
		}

		[Fact]
		public void SearchBox_NumberMatchesExactly_TextMatchesTheStart()
		{
			Assert.Equal(new[] { "2" }, Search("SearchEdit_ebRun", "2"));
			Assert.Equal(new[] { "2", "4" }, Search("SearchEdit_ebRun", "", "SearchEdit_ebDescription", "North"));
		}

		[Fact]
		public void DateRange_ToTakesTheWholeDay()
		{
			// A to date equal to the from date still matches runs during that day.
			Assert.Equal(new[] { "3" }, Search("srInitiatedDate_from", "2026-03-02", "srInitiatedDate_to", "2026-03-02"));
		}

		[Fact]
		public void NumericRange_ComparesAsNumbers()
		{
			// As text, "10" sorts before "2" and the range would be empty; only row 3 falls
			// between 2 and 10 numerically.
			Assert.Equal(new[] { "3" }, Search("srBills_from", "2", "srBills_to", "10"));
		}

		[Fact]
		public void InitialConditions_AreCombinedWithTheForm()
		{
			// The popup click with R1 comes before the search, whose result is then expected to
			// meet both R1 and the description South.
			b.Click("SearchEdit_ebRouteID", "OnClickRoutePopup", "", V("SearchEdit_ebRouteID", "R1"));
			Assert.Equal(new[] { "R120" }, Search("SearchEdit_ebRouteDescription", "South"));
		}
	}
}
