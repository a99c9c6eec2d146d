// Stand-in for the maker's framework (Welririx.Search): search applets. A search applet's .ascx is
// shown in the search page (stubs/SearchPage.aspx); a search combines the applet's initial
// conditions, the ones handed to PerformSearch and each filled search box into one parameterized
// SELECT over the database view that the results grid names.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Extensions;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Extensions
{
	public static class DateTimeExtensions
	{
		/// <summary>A start time before now is moved to now.</summary>
		public static Result VerifyScheduleDate(this DateTime date, ref DateTime verified)
		{
			verified = date < DateTime.Now ? DateTime.Now : date;
			return Result.Success;
		}
	}
}

namespace Welririx.Search
{
	public abstract class SearchApplet : ChildVisualApplet
	{
		internal const string SearchPageUrl = "~/stubs/SearchPage.aspx";
		private DBOperativeCollection initial = new DBOperativeCollection();
		private bool searchOnLoad;
		internal string ControlUrl { get; private set; }

		public string DefaultTitle { get { return WindowTitle; } set { WindowTitle = value; } }

		protected Result InitView(bool p_bIsPopup, string p_sUrl) { return InitView(p_bIsPopup, false, p_sUrl, null); }
		protected Result InitView(bool p_bIsPopup, bool p_bSearchOnLoad, string p_sUrl) { return InitView(p_bIsPopup, p_bSearchOnLoad, p_sUrl, null); }

		/// <summary>Shows the search control at url with the initial conditions, searching at once when asked to.</summary>
		protected Result InitView(bool p_bIsPopup, bool p_bSearchOnLoad, string p_sUrl, DBOperativeCollection p_Initial)
		{
			searchOnLoad = p_bSearchOnLoad;
			ControlUrl = p_sUrl;
			initial = p_Initial ?? new DBOperativeCollection();
			return SetViewPage(SearchPageUrl);
		}

		protected override Result InitialLoad()
		{
			return searchOnLoad ? PerformSearch() : Result.Success;
		}

		public virtual Result PerformSearch() { return PerformSearch(new DBOperativeCollection(), true); }

		protected Result PerformSearchAddingWhereOps(DBOperativeCollection p_Operatives) { return PerformSearch(p_Operatives, true); }

		/// <summary>Searches with the initial conditions and these; the filled search boxes are added when p_bWithForm is true.</summary>
		protected Result PerformSearch(DBOperativeCollection p_Operatives, bool p_bWithForm)
		{
			Grid grid = ResultsGrid;
			if (grid == null) return new Result(this, 1, ResultSeverity.Error, "No results grid.");
			var parameters = new List<object>();
			var conditions = initial.Concat(p_Operatives).Concat(p_bWithForm ? FormOperatives() : Enumerable.Empty<DBOperative>()).Select(o => o.ToSql(parameters)).ToList();
			string sql = "SELECT * FROM \"" + grid.DataSource.Replace("\"", "") + "\"" + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "") + " ORDER BY 1";
			return grid.AddData(Db.Query(sql, parameters.ToArray()));
		}

		private Grid ResultsGrid { get { return Page.All().OfType<Grid>().FirstOrDefault(g => !string.IsNullOrEmpty(g.DataSource)); } }

		/// <summary>A number matches exactly, other text by its start; a range gives its bounds (a date "to" takes the whole day).</summary>
		private IEnumerable<DBOperative> FormOperatives()
		{
			foreach (System.Web.UI.Control c in Page.All())
			{
				EditBox box = c as EditBox;
				DropDownBox combo = c as DropDownBox;
				SearchRange range = c as SearchRange;
				if (box != null && !string.IsNullOrEmpty(box.Bind) && box.Text.Trim().Length > 0)
				{
					double number;
					string text = box.Text.Trim();
					yield return new IDOperativeByCommonID("", box.Bind, double.TryParse(text, out number) ? ComparisonOperator.Equals : ComparisonOperator.StartsWith, text);
				}
				else if (combo != null && !string.IsNullOrEmpty(combo.Bind) && combo.SelectedValue.Length > 0)
					yield return new IDOperativeByCommonID("", combo.Bind, ComparisonOperator.Equals, combo.SelectedValue);
				else if (range != null && !string.IsNullOrEmpty(range.Bind))
				{
					if (range.From.Trim().Length > 0) yield return new IDOperativeByCommonID("", range.Bind, ComparisonOperator.GreaterThanOrEqual, Bound(range.From, false));
					if (range.To.Trim().Length > 0) yield return new IDOperativeByCommonID("", range.Bind, ComparisonOperator.LessThanOrEqual, Bound(range.To, true));
				}
			}
		}

		private static object Bound(string text, bool upper)
		{
			double number; DateTime date;
			text = text.Trim();
			if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out number)) return number;
			if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return (upper && date.TimeOfDay == TimeSpan.Zero ? date.AddDays(1).AddSeconds(-1) : date).ToString("yyyy-MM-dd HH:mm:ss");
			return text;
		}

		/// <summary>Rule of the Select button: returns the results grid's state to the caller.</summary>
		public Result SelectResults()
		{
			Grid grid = ResultsGrid;
			ReturnValues = grid == null ? new object[0] : new object[] { GetControlValue(grid.ClientID) };
			return CloseView();
		}

		public Result ClearSearch()
		{
			foreach (System.Web.UI.Control c in Page.All())
			{
				if (c is EditBox) ((EditBox)c).Text = "";
				if (c is SearchRange) { ((SearchRange)c).From = ""; ((SearchRange)c).To = ""; }
				if (c is Grid) ((Grid)c).Clear();
			}
			return Result.Success;
		}

		/// <summary>Rule of a result row: opens the grid's infoviewer with the row's key; Next/Previous walk the result keys.</summary>
		public Result OpenRow(string p_sRow)
		{
			Grid grid = FindControl(VContext.SourceID) as Grid;
			if (grid == null || string.IsNullOrEmpty(grid.InfoViewer)) return Result.Success;
			GridState state = (GridState)GetControlValue(grid.ClientID);
			List<object> keys = state.Rows.Select(r => r.Cells[grid.KeyBind].Value).ToList();
			int row = Converter.CastToInt(p_sRow);
			if (row < 0 || row >= keys.Count) return Result.Success;
			return CallChildApplet(grid.InfoViewer, null, new object[] { keys[row] }, child =>
			{
				InfoViewerApplet viewer = child as InfoViewerApplet;
				if (viewer != null) viewer.Keys = keys;
			});
		}
	}

	/// <summary>The page a search applet is shown in: its nav bar and its .ascx, whose edit boxes get the ID prefix SearchEdit_ and drop-downs SearchCombo_.</summary>
	public class SearchPage : Welririx.UI.Web.Controls.Page
	{
		protected UserControlContainer uccSearch;

		protected override void AddViewControls()
		{
			SearchApplet applet = Applet as SearchApplet;
			if (applet == null || applet.ControlUrl == null) return;
			System.Web.UI.Control loaded = LoadControl(applet.ControlUrl);
			loaded.ID = "search";
			foreach (System.Web.UI.Control c in Descendants(loaded).ToList())
			{
				if (c is EditBox) c.ID = "SearchEdit_" + c.ID;
				else if (c is DropDownBox) c.ID = "SearchCombo_" + c.ID;
			}
			uccSearch.Controls.Add(loaded);
		}
	}
}
