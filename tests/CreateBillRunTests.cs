using System;
using System.Collections.Generic;
using Xunit;

namespace Welririx.Billing.Tests
{
	/// <summary>Create Bill Run through the site, as a user in a browser (C1–C8).</summary>
	public class CreateBillRunTests : IClassFixture<Site>
	{
		private const string Moniker = "Welririx.Billing.CreateBillRunApplet";
		private readonly Site site;

		public CreateBillRunTests(Site site) { this.site = site; }

		[Fact]
		public void C1_OpensWithUnlicensedRunTypeScheduleAndSingleUtilityBillType()
		{
			Browser b = site.Browser();
			b.Start(Moniker);
			Assert.Contains("CreateBillRunPage.aspx", b.Url.AbsolutePath);
			Assert.Contains("Create Bill Run", b.Text);
			Assert.Matches("<select id=\"dbRunType\"[^>]*><option value=\"NA\" selected=\"selected\">NA</option></select>", b.Html);
			Assert.Contains("No billing licence has been purchased", b.Text);
			Assert.Contains("checked", b.Tag("rbProcessingMethod_0"));
			Assert.Contains("disabled", b.Tag("ebBillRunStartDateTime"));
			Assert.Contains("disabled", b.Tag("btnCancel"));
			Assert.Contains("value=\"Residential Utility\"", b.Tag("ebBillType"));
		}
	}
}
