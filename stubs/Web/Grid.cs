// Stand-in for the maker's framework: grids, their columns, the GridState that a postback reads
// (rows kept in the applet's state, selection from the form) and DynamicGUI.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Data.Paging;

namespace Welririx.UI.Web.Controls
{
	public class GridColumn : Control
	{
		public string Bind { get; set; }
		public string DisplayName { get; set; }
		public Unit Width { get; set; }
		public string Moniker { get; set; }
	}

	public class GridColumnCollection : List<GridColumn>
	{
		/// <summary>Position 0 is the selection column, so data columns start at 1.</summary>
		public void InsertAt(int index, GridColumn column) { Insert(Math.Max(0, Math.Min(index - 1, Count)), column); }
	}

	/// <summary>The rows a grid shows and which of them the user selected.</summary>
	public class GridState
	{
		public class Cell
		{
			public object Value { get; set; }
		}

		public class CellCollection
		{
			private readonly Dictionary<string, object> values;
			private readonly Dictionary<string, string> columns;
			internal CellCollection(Dictionary<string, object> values, Dictionary<string, string> columns) { this.values = values; this.columns = columns; }

			/// <summary>By the data column's name (a column's Bind), else by column ID.</summary>
			public Cell this[string name]
			{
				get
				{
					object v;
					if (values.TryGetValue(name, out v)) return new Cell { Value = v };
					return GetByInternalColumnID(name);
				}
			}

			public Cell GetByInternalColumnID(string id)
			{
				string bind; object v;
				return new Cell { Value = columns.TryGetValue(id, out bind) && bind != null && values.TryGetValue(bind, out v) ? v : null };
			}
		}

		public class GridRow
		{
			public int Index { get; internal set; }
			public CellCollection Cells { get; internal set; }
		}

		public class GridRowCollection : List<GridRow> { }

		internal readonly List<Dictionary<string, object>> Data = new List<Dictionary<string, object>>();
		internal Dictionary<string, string> Columns = new Dictionary<string, string>();
		public GridRowCollection Rows { get; private set; }
		public GridRowCollection SelectedRows { get; private set; }

		public GridState() { Rows = new GridRowCollection(); SelectedRows = new GridRowCollection(); }

		internal static DataTable TableOf(object data)
		{
			if (data is DataSetPager) data = ((DataSetPager)data).Tables[0];
			DataTablePager pager = data as DataTablePager;
			if (pager != null) { pager.Fill(); return pager.DataTable; }
			return data as DataTable ?? new DataTable();
		}

		public Result AddData(object data, bool append, bool keepSelection) { return AddData(data, append, keepSelection, false); }

		public Result AddData(object data, bool append, bool keepSelection, bool refresh)
		{
			if (!append) { Data.Clear(); Rows.Clear(); SelectedRows.Clear(); }
			foreach (DataRow row in TableOf(data).Rows)
			{
				var values = row.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c] is DBNull ? null : row[c]);
				Data.Add(values);
				Rows.Add(new GridRow { Index = Rows.Count, Cells = new CellCollection(values, Columns) });
			}
			return Result.Success;
		}

		public void Refresh(bool all) { }

		internal GridState WithSelection(IEnumerable<int> selected)
		{
			var state = new GridState { Columns = Columns };
			state.Data.AddRange(Data);
			foreach (GridRow row in Rows) state.Rows.Add(row);
			foreach (int i in selected.Where(i => i >= 0 && i < Rows.Count)) state.SelectedRows.Add(Rows[i]);
			return state;
		}
	}

	/// <summary>A grid of rows from AddData (a DataTable or a pager) or from a search over the database view named by DataSource.</summary>
	[ParseChildren(false)]
	public class Grid : WebControl
	{
		public GridColumnCollection Columns { get; private set; }
		public string Title { get { return (string)ViewState["Title"] ?? ""; } set { ViewState["Title"] = value; } }
		/// <summary>The database view a search reads.</summary>
		public string DataSource { get; set; }
		/// <summary>None, Single or Multiple.</summary>
		public string SelectionMode { get; set; }
		/// <summary>Moniker of the infoviewer a row opens, with the value of KeyBind.</summary>
		public string InfoViewer { get; set; }
		public string KeyBind { get; set; }
		/// <summary>The applet's CompList collection whose items fill the grid, read by the columns' Binds.</summary>
		public string Collection { get; set; }

		public Grid() { Columns = new GridColumnCollection(); SelectionMode = "Single"; }

		protected override void AddParsedSubObject(object obj) { if (obj is GridColumn) Columns.Add((GridColumn)obj); }

		private VisualApplet Applet { get { Page page = Page as Page; return page == null ? null : page.Applet; } }

		private GridState Stored
		{
			get
			{
				GridState state;
				if (Applet == null) return new GridState();
				if (!Applet.Grids.TryGetValue(ClientID, out state)) Applet.Grids[ClientID] = state = new GridState();
				state.Columns = Columns.Where(c => c.ID != null).ToDictionary(c => c.ID, c => c.Bind);
				System.Collections.IEnumerable items = string.IsNullOrEmpty(Collection) ? null : Applet.CompList.GetByID(Collection) as System.Collections.IEnumerable;
				if (items != null) state.AddData(TableOf(items), false, false);
				return state;
			}
		}

		public Result AddData(object data) { return Stored.AddData(data, false, false); }

		private DataTable TableOf(System.Collections.IEnumerable items)
		{
			var table = new DataTable();
			foreach (GridColumn c in Columns.Where(c => !string.IsNullOrEmpty(c.Bind))) table.Columns.Add(c.Bind, typeof(object));
			foreach (object item in items)
				table.Rows.Add(table.Columns.Cast<DataColumn>().Select(c => { var p = item.GetType().GetProperty(c.ColumnName); return p == null ? null : p.GetValue(item, null); }).ToArray());
			return table;
		}

		internal void Clear() { Stored.AddData(new DataTable(), false, false); }

		internal GridState GetState(VisualApplet applet, NameValueCollection form)
		{
			string[] selected = form == null ? null : form.GetValues(UniqueID + "$sel");
			return Stored.WithSelection((selected ?? new string[0]).Select(s => Converter.CastToInt(s)));
		}

		private static string Show(object value)
		{
			if (value is DateTime) return Welririx.UI.Web.Controls.Page.FormatDate((DateTime)value);
			return Converter.CastToString(value);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			GridState state = Stored;
			writer.Write("<div class=\"grid\" id=\"" + ClientID + "\">");
			if (Title.Length > 0) writer.Write("<div class=\"gridtitle\">" + HttpUtility.HtmlEncode(Title) + "</div>");
			writer.Write("<table><thead><tr>" + (SelectionMode == "None" ? "" : "<th></th>"));
			foreach (GridColumn c in Columns) writer.Write("<th" + (c.Width.IsEmpty ? "" : " style=\"width:" + c.Width + "\"") + ">" + HttpUtility.HtmlEncode(c.DisplayName) + "</th>");
			writer.Write("</tr></thead><tbody>");
			foreach (GridState.GridRow row in state.Rows)
			{
				writer.Write("<tr>");
				if (SelectionMode != "None")
					writer.Write("<td><input type=\"" + (SelectionMode == "Multiple" ? "checkbox" : "radio") + "\" name=\"" + UniqueID + "$sel\" value=\"" + row.Index + "\" /></td>");
				bool first = true;
				foreach (GridColumn c in Columns)
				{
					string text = HttpUtility.HtmlEncode(Show(row.Cells[c.Bind ?? c.ID ?? ""].Value));
					if (first && !string.IsNullOrEmpty(InfoViewer))
						text = "<a class=\"open\" href=\"javascript:" + HttpUtility.HtmlAttributeEncode(Js.Call(this, "OpenRow", row.Index.ToString())) + "\">" + text + "</a>";
					writer.Write("<td>" + text + "</td>");
					first = false;
				}
				writer.Write("</tr>");
			}
			writer.Write("</tbody></table><div class=\"rowcount\">" + state.Rows.Count + " row(s)</div></div>");
		}
	}

	/// <summary>Adds text templates and labels to a group area at run time.</summary>
	public class DynamicGUI
	{
		public enum ControlAlignment { Left, Middle, Right }

		private readonly GroupArea area;
		private string parent;

		public DynamicGUI(GroupArea area) { this.area = area; parent = area.ID; }

		public void SetParent(string id) { parent = id; }
		public void SetToDefaultParent() { parent = area.ID; }

		public Result AddTextTemplate(string id, string format, int width, bool bullets, int column, int row)
		{
			area.AddDynamic(new[] { "template", id, parent, width.ToString(), bullets ? "1" : "0", column.ToString(), row.ToString() });
			return Result.Success;
		}

		public Result AddLabel(string id, string text, string cssClass, bool wrap, ControlAlignment alignment, bool bold, int width, string toolTip)
		{
			area.AddDynamic(new[] { "label", id, parent, text ?? "", toolTip ?? "" });
			return Result.Success;
		}
	}
}
