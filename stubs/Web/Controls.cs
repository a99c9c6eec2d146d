// Stand-in for the maker's framework (Welririx.UI.Web.Controls): the server controls of the
// screens' markup. A control that triggers applet code names the method in its Rule.
using System;
using System.Collections;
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
	/// <summary>A control with a value that applets read and set.</summary>
	public interface IValueControl
	{
		object Value { get; set; }
	}

	/// <summary>A control bound to a component property: "ComponentId.Property.Path".</summary>
	public interface IBindable
	{
		string Bind { get; set; }
	}

	internal static class Js
	{
		public static string Call(Control source, string rule, string arg = "")
		{
			return "wx('" + source.ClientID + "','" + rule + "','" + HttpUtility.JavaScriptStringEncode(arg ?? "") + "')";
		}

		public static void Caption(HtmlTextWriter writer, string caption, string forId)
		{
			if (!string.IsNullOrEmpty(caption)) writer.Write("<label class=\"caption\" for=\"" + forId + "\">" + HttpUtility.HtmlEncode(caption) + "</label>");
		}
	}

	public class EditBox : TextBox, IValueControl, IBindable
	{
		public string Bind { get { return (string)ViewState["Bind"] ?? ""; } set { ViewState["Bind"] = value; } }
		public string Caption { get; set; }
		public bool Required { get { return (bool?)ViewState["Required"] ?? false; } set { ViewState["Required"] = value; } }
		public bool ShowPopupWhenDisabled { get { return (bool?)ViewState["ShowPopupWhenDisabled"] ?? false; } set { ViewState["ShowPopupWhenDisabled"] = value; } }
		/// <summary>Rule of the "…" button drawn beside the box.</summary>
		public string PopupRule { get; set; }
		/// <summary>Rule called when the text changes.</summary>
		public string Rule { get; set; }
		public string ValidationMessage { get; set; }
		public object Value { get { return Text; } set { Text = Converter.CastToString(value); } }
		internal bool IsShown() { return Visible; }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<span class=\"field" + (Required ? " required" : "") + "\">");
			Js.Caption(writer, Caption, ClientID);
			if (!string.IsNullOrEmpty(Rule)) Attributes["onchange"] = Js.Call(this, Rule);
			base.Render(writer);
			if (!string.IsNullOrEmpty(PopupRule))
				writer.Write("<input type=\"button\" class=\"popup\" value=\"…\" onclick=\"" + Js.Call(this, PopupRule) + "\"" + (Enabled || ShowPopupWhenDisabled ? "" : " disabled=\"disabled\"") + " />");
			if (!string.IsNullOrEmpty(ValidationMessage)) writer.Write("<span class=\"validation\">" + HttpUtility.HtmlEncode(ValidationMessage) + "</span>");
			writer.Write("</span>");
		}
	}

	public class CheckBox : System.Web.UI.WebControls.CheckBox, IValueControl, IBindable
	{
		public string Bind { get { return (string)ViewState["Bind"] ?? ""; } set { ViewState["Bind"] = value; } }
		public string Rule { get; set; }
		public object Value { get { return Checked; } set { Checked = value is bool ? (bool)value : Converter.StringToBoolean(Converter.CastToString(value)); } }

		protected override void Render(HtmlTextWriter writer)
		{
			if (!string.IsNullOrEmpty(Rule)) InputAttributes["onclick"] = Js.Call(this, Rule);
			base.Render(writer);
		}
	}

	public class Label : System.Web.UI.WebControls.Label, IValueControl
	{
		/// <summary>A label with a rule is drawn as a link.</summary>
		public string Rule { get; set; }
		public object Value { get { return Text; } set { Text = Converter.CastToString(value); } }

		protected override void Render(HtmlTextWriter writer)
		{
			if (string.IsNullOrEmpty(Rule)) { base.Render(writer); return; }
			writer.Write("<a class=\"link\" id=\"" + ClientID + "\" href=\"javascript:" + HttpUtility.HtmlAttributeEncode(Js.Call(this, Rule)) + "\">" + HttpUtility.HtmlEncode(Text) + "</a>");
		}
	}

	public class Button : WebControl
	{
		public string Text { get; set; }
		public string Rule { get; set; }
		public bool ValidatesPageControls { get { return (bool?)ViewState["Validates"] ?? false; } set { ViewState["Validates"] = value; } }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<input type=\"button\" class=\"button\" id=\"" + ClientID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(Text) + "\" onclick=\"" + Js.Call(this, Rule) + "\"" + (IsEnabled ? "" : " disabled=\"disabled\"") + " />");
		}
	}

	/// <summary>A container whose parsed children are controls; whitespace between them is dropped.</summary>
	[ParseChildren(false), PersistChildren(true)]
	public class Container : WebControl
	{
		public string Caption { get; set; }
		protected override void AddParsedSubObject(object obj) { if (!(obj is LiteralControl) || ((LiteralControl)obj).Text.Trim().Length > 0) base.AddParsedSubObject(obj); }
		protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			writer.Write("<div id=\"" + ClientID + "\" class=\"" + GetType().Name.ToLowerInvariant() + "\">");
			if (!string.IsNullOrEmpty(Caption)) writer.Write("<h3>" + HttpUtility.HtmlEncode(Caption) + "</h3>");
		}
		public override void RenderEndTag(HtmlTextWriter writer) { writer.Write("<div style=\"clear:both\"></div></div>"); }
	}

	public class NavigationBar : Container
	{
		protected override void AddParsedSubObject(object obj) { if (obj is Button) base.AddParsedSubObject(obj); }
	}

	public class SearchGridLayout : Container { }

	/// <summary>A section; it keeps the labels and templates that DynamicGUI adds across postbacks.</summary>
	public class GroupArea : Container
	{
		private List<string[]> dynamicItems = new List<string[]>();

		internal void AddDynamic(string[] item)
		{
			dynamicItems.Add(item);
			Create(item);
		}

		private void Create(string[] item)
		{
			Control parent = item[2] == ID ? this : Welririx.UI.Web.Controls.Page.Descendants(this).FirstOrDefault(c => c.ID == item[2]) ?? this;
			Control created = item[0] == "template"
				? new TextTemplate { ID = item[1], Width = Unit.Pixel(int.Parse(item[3])), Bullets = item[4] == "1", Column = int.Parse(item[5]) }
				: (Control)new Label { ID = item[1], Text = item[3], ToolTip = item[4] };
			parent.Controls.Add(created);
		}

		protected override object SaveViewState() { return new Pair(base.SaveViewState(), dynamicItems.Count == 0 ? null : dynamicItems.Select(i => string.Join("\u0001", i)).ToArray()); }

		protected override void LoadViewState(object savedState)
		{
			Pair pair = savedState as Pair;
			if (pair == null) { base.LoadViewState(savedState); return; }
			base.LoadViewState(pair.First);
			if (pair.Second != null)
				foreach (string item in (string[])pair.Second) AddDynamic(item.Split('\u0001'));
		}
	}

	public class TextTemplate : Container
	{
		public string Format { get; set; }
		public bool Bullets { get; set; }
		public int Column { get; set; }
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			writer.Write("<div id=\"" + ClientID + "\" class=\"texttemplate\" style=\"float:left;" + (Column <= 1 ? "clear:left;" : "") + (Width.IsEmpty ? "" : "width:" + Width) + "\">" + (Bullets ? "&bull; " : ""));
		}
		public override void RenderEndTag(HtmlTextWriter writer) { writer.Write("</div>"); }
	}

	/// <summary>Holds the user control that SwapView or FillTab loaded into it.</summary>
	public class UserControlContainer : Control
	{
		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div id=\"" + ClientID + "\" class=\"ucc\">");
			base.Render(writer);
			writer.Write("</div>");
		}
	}

	public class DropDownItem
	{
		public string Text { get; set; }
		public string Value { get; set; }
		public string Description { get; set; }
		public DropDownItem(string text, string value, string description) { Text = text; Value = value; Description = description; }
	}

	public class DropDownBox : WebControl, IPostBackDataHandler, IValueControl, IBindable
	{
		public List<DropDownItem> Items { get; private set; }
		private string selected;
		/// <summary>The chosen item's value; the first item's until one is chosen.</summary>
		public string SelectedValue { get { return selected ?? Items.Select(i => i.Value).FirstOrDefault(); } set { selected = value; } }
		public string Bind { get; set; }
		public string Caption { get; set; }
		public string Rule { get; set; }
		public bool IsVisible { get { return Visible; } set { Visible = value; } }
		public object Value { get { return SelectedValue ?? ""; } set { SelectedValue = Converter.CastToString(value); } }

		public DropDownBox() { Items = new List<DropDownItem>(); }

		protected override object SaveViewState()
		{
			return new Triplet(base.SaveViewState(), selected, string.Join("\u0002", Items.Select(i => i.Text + "\u0001" + i.Value)));
		}

		protected override void LoadViewState(object savedState)
		{
			Triplet t = (Triplet)savedState;
			base.LoadViewState(t.First);
			selected = (string)t.Second;
			Items = ((string)t.Third ?? "").Split(new[] { '\u0002' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split('\u0001')).Select(p => new DropDownItem(p[0], p[1], "")).ToList();
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted != null) SelectedValue = posted;
			return false;
		}

		public void RaisePostDataChangedEvent() { }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<span class=\"field\">");
			Js.Caption(writer, Caption, ClientID);
			writer.Write("<select id=\"" + ClientID + "\" name=\"" + UniqueID + "\"" + (IsEnabled ? "" : " disabled=\"disabled\"") + (string.IsNullOrEmpty(Rule) ? "" : " onchange=\"" + Js.Call(this, Rule) + "\"") + ">");
			foreach (DropDownItem item in Items)
				writer.Write("<option value=\"" + HttpUtility.HtmlAttributeEncode(item.Value) + "\"" + (item.Value == SelectedValue ? " selected=\"selected\"" : "") + ">" + HttpUtility.HtmlEncode(item.Text) + "</option>");
			writer.Write("</select></span>");
		}
	}

	/// <summary>Radio buttons from "Text=Value;Text=Value"; the first is selected until another is chosen.</summary>
	public class RadioList : WebControl, IPostBackDataHandler, IValueControl
	{
		public string Items { get; set; }
		public string Rule { get; set; }
		public string SelectedValue
		{
			get { return (string)ViewState["Selected"] ?? Pairs().Select(p => p[1]).FirstOrDefault() ?? ""; }
			set { ViewState["Selected"] = value; }
		}
		public object Value { get { return SelectedValue; } set { SelectedValue = Converter.CastToString(value); } }
		private IEnumerable<string[]> Pairs() { return (Items ?? "").Split(';').Select(s => s.Split('=')).Where(p => p.Length == 2); }

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted != null) SelectedValue = posted;
			return false;
		}

		public void RaisePostDataChangedEvent() { }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<span id=\"" + ClientID + "\" class=\"radiolist\">");
			int i = 0;
			foreach (string[] pair in Pairs())
			{
				string id = ClientID + "_" + i++;
				writer.Write("<input type=\"radio\" id=\"" + id + "\" name=\"" + UniqueID + "\" value=\"" + pair[1] + "\"" + (pair[1] == SelectedValue ? " checked=\"checked\"" : "")
					+ (IsEnabled ? "" : " disabled=\"disabled\"") + (string.IsNullOrEmpty(Rule) ? "" : " onclick=\"" + Js.Call(this, Rule) + "\"") + " /><label for=\"" + id + "\">" + HttpUtility.HtmlEncode(pair[0]) + "</label> ");
			}
			writer.Write("</span>");
		}
	}

	public class Tab : Control
	{
		public string Text { get; set; }
		public string Rule { get; set; }
	}

	/// <summary>Tabs over one content area; filling a tab selects it and loads its user control there.</summary>
	[ParseChildren(false)]
	public class TabPane : WebControl
	{
		private UserControlContainer content;
		public List<Tab> Tabs { get; private set; }
		public string SelectedTab { get { return (string)ViewState["Selected"]; } set { ViewState["Selected"] = value; } }
		internal string ContentClientID { get { return content.ClientID; } }

		public TabPane() { Tabs = new List<Tab>(); }
		protected override void AddParsedSubObject(object obj) { if (obj is Tab) Tabs.Add((Tab)obj); }

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			content = new UserControlContainer { ID = ID + "Content" };
			Controls.Add(content);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div id=\"" + ClientID + "\" class=\"tabpane\"><div class=\"tabs\">");
			foreach (Tab tab in Tabs)
				writer.Write("<a id=\"" + ClientID + "_" + tab.ID + "\" class=\"tab" + (tab.ID == SelectedTab ? " selected" : "") + "\" href=\"javascript:" + HttpUtility.HtmlAttributeEncode(Js.Call(this, tab.Rule, tab.ID)) + "\">" + HttpUtility.HtmlEncode(tab.Text) + "</a>");
			writer.Write("</div>");
			content.RenderControl(writer);
			writer.Write("</div>");
		}
	}

	/// <summary>A from–to pair of search boxes over one column.</summary>
	public class SearchRange : WebControl, IPostBackDataHandler
	{
		public string Bind { get; set; }
		public string Caption { get; set; }
		public string From { get { return (string)ViewState["From"] ?? ""; } set { ViewState["From"] = value; } }
		public string To { get { return (string)ViewState["To"] ?? ""; } set { ViewState["To"] = value; } }

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			From = postCollection[UniqueID + "$from"] ?? From;
			To = postCollection[UniqueID + "$to"] ?? To;
			return false;
		}

		public void RaisePostDataChangedEvent() { }

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Page.RegisterRequiresPostBack(this);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<span class=\"field\">");
			Js.Caption(writer, Caption, ClientID + "_from");
			writer.Write("<input id=\"" + ClientID + "_from\" name=\"" + UniqueID + "$from\" value=\"" + HttpUtility.HtmlAttributeEncode(From) + "\" /> to <input id=\"" + ClientID + "_to\" name=\"" + UniqueID + "$to\" value=\"" + HttpUtility.HtmlAttributeEncode(To) + "\" /></span>");
		}
	}

	public class MenuCommandCollection : List<object> { }
}
