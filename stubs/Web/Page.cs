// Stand-in for the maker's framework: the base page of every screen. It finds its applet in the
// session, rebuilds swapped user controls, runs InitialLoad or the rule the user triggered, writes
// bound inputs into components, applies queued commands and draws message boxes.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Controls
{
	public class Page : System.Web.UI.Page
	{
		private readonly List<Command> commands = new List<Command>();
		private VisualApplet applet;
		private bool returning;

		public VisualApplet Applet { get { return applet; } }

		/// <summary>The title over the page; kept across postbacks once an applet changes it.</summary>
		public string HeaderTitle
		{
			get { return (string)ViewState["HeaderTitle"] ?? ""; }
			set { ViewState["HeaderTitle"] = value; }
		}

		internal NameValueCollection PostedForm { get; private set; }

		public Result AddCommand(Command command)
		{
			commands.Add(command);
			return Result.Success;
		}

		private PageStatePersister persister;
		private bool keepForReturn;

		protected override PageStatePersister PageStatePersister
		{
			get { return persister ?? (persister = new ReturnStatePersister(this)); }
		}

		/// <summary>Keeps the state of a page that started a child applet with its applet, for the return.</summary>
		private class ReturnStatePersister : HiddenFieldPageStatePersister
		{
			private readonly Page page;
			public ReturnStatePersister(Page page) : base(page) { this.page = page; }

			public override void Load()
			{
				Pair saved = page.returning ? page.applet.SavedState : null;
				if (saved == null) { base.Load(); return; }
				ControlState = saved.First;
				ViewState = saved.Second;
			}

			public override void Save()
			{
				if (page.keepForReturn) page.applet.SavedState = new Pair(ControlState, ViewState);
				base.Save();
			}
		}

		/// <summary>What the browser would post for the page's inputs as they stand.</summary>
		private NameValueCollection FormOfControls()
		{
			var form = new NameValueCollection();
			foreach (Control c in All())
			{
				WebControl input = c as WebControl;
				if (input == null || !input.Visible || !input.Enabled) continue;
				if (c is EditBox) form[c.UniqueID] = ((EditBox)c).Text;
				else if (c is System.Web.UI.WebControls.CheckBox) { if (((System.Web.UI.WebControls.CheckBox)c).Checked) form[c.UniqueID] = "on"; }
				else if (c is DropDownBox || c is RadioList) form[c.UniqueID] = Converter.CastToString(((IValueControl)c).Value);
				else if (c is SearchRange) { form[c.UniqueID + "$from"] = ((SearchRange)c).From; form[c.UniqueID + "$to"] = ((SearchRange)c).To; }
			}
			return form;
		}

		/// <summary>A return from a child applet posts the page as it stood when the child started, so it comes back as it was.</summary>
		protected override NameValueCollection DeterminePostBackMode()
		{
			NameValueCollection posted = base.DeterminePostBackMode();
			applet = AppletHost.Current;
			returning = applet != null && applet.Returned != null && Request.QueryString["return"] != null;
			return returning ? applet.SavedForm : posted;
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Response.Charset = "utf-8";
			if (applet == null)
			{
				Response.Redirect(AppletHost.StartPage, true);
				return;
			}
			applet.Page = this;
			if (!IsPostBack && !returning) applet.Swaps.Clear();
			AddViewControls();
			foreach (KeyValuePair<string, string> swap in applet.Swaps.ToList()) Load(swap.Key, swap.Value);
		}

		/// <summary>Hook for pages that load their view's controls themselves (the search page).</summary>
		protected virtual void AddViewControls() { }

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			PostedForm = IsPostBack ? (returning ? applet.SavedForm : Request.Form) : new NameValueCollection();
			if (returning || Request.Form["__WXRULE"] != "MessageBoxClicked") applet.Messages.RemoveAll(m => m.Shown);
			Result result = Result.Success;
			try
			{
				if (returning)
				{
					object[] returned = applet.Returned;
					EventDelegate callback = applet.ReturnCallback;
					applet.Returned = null; applet.ReturnCallback = null; applet.SavedForm = null; applet.SavedState = null;
					WriteBoundInputs();
					if (callback != null) result += callback(returned);
				}
				else if (!IsPostBack)
				{
					applet.ViewChanged = false;
					result += applet.InitialLoadInternal();
					TabPane pane = All().OfType<TabPane>().FirstOrDefault();
					if (pane != null && pane.Tabs.Count > 0 && result.IsSuccess && !result.IsNoDataFound && !applet.ViewChanged)
						result += Invoke(pane.ClientID, pane.Tabs[0].Rule, pane.Tabs[0].ID);
				}
				else
				{
					WriteBoundInputs();
					string rule = Request.Form["__WXRULE"];
					if (!string.IsNullOrEmpty(rule))
					{
						string source = Request.Form["__WXSOURCE"] ?? "";
						Button button = FindAny(source) as Button;
						if (button == null || !button.ValidatesPageControls || applet.ValidatePageControls())
							result += Invoke(source, rule, Request.Form["__WXARG"]);
					}
				}
			}
			catch (Exception ex)
			{
				if (ex is System.Threading.ThreadAbortException) throw;
				while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
				result = new Result(this, 1, ResultSeverity.Error, ex.Message, ex);
			}
			applet.ShowResult(result);
		}

		/// <summary>Calls a rule on the applet by reflection: a tab's rule gets the tab id, a message box button its name.</summary>
		private Result Invoke(string source, string rule, string arg)
		{
			applet.VContext.SourceID = source;
			MethodInfo method = applet.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == rule && typeof(ICompoundResult).IsAssignableFrom(m.ReturnType))
				.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			if (method == null) return new Result(this, 1, ResultSeverity.Error, "Rule " + rule + " not found.");
			ParameterInfo[] ps = method.GetParameters();
			object[] args;
			if (ps.Length == 0) args = new object[0];
			else if (ps[0].ParameterType == typeof(object[])) args = new object[] { string.IsNullOrEmpty(arg) ? new object[0] : new object[] { arg } };
			else args = new object[] { arg };
			try { return (Result)method.Invoke(applet, args); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}

		protected override void OnPreRenderComplete(EventArgs e)
		{
			base.OnPreRenderComplete(e);
			VisualApplet top = AppletHost.Current;
			if (top != null && top.Parent == applet && !applet.Closed && !applet.ViewChanged)
			{
				foreach (Control c in All().ToList()) ShowBoundValue(c);
				foreach (Command command in commands) command.Apply(this);
				applet.SavedForm = FormOfControls();
				keepForReturn = true;
			}
			if (top != applet || applet.Closed || applet.ViewChanged)
			{
				Response.Redirect(top == null ? AppletHost.StartPage : top.ViewUrl + (top.Returned != null ? "?return=1" : ""), false);
				Context.ApplicationInstance.CompleteRequest();
				return;
			}
			foreach (Control c in All().ToList()) ShowBoundValue(c);
			foreach (Command command in commands) command.Apply(this);
			ClientScript.RegisterHiddenField("__WXRULE", "");
			ClientScript.RegisterHiddenField("__WXSOURCE", "");
			ClientScript.RegisterHiddenField("__WXARG", "");
			ClientScript.RegisterClientScriptBlock(typeof(Page), "wx",
				"function wx(s,r,a){var f=document.forms[0];f.__WXSOURCE.value=s;f.__WXRULE.value=r;f.__WXARG.value=a||'';f.submit();}", true);
		}

		/// <summary>Draws the page with its title at the top of the form and the pending message boxes at its end.</summary>
		protected override void Render(HtmlTextWriter writer)
		{
			if (Response.IsRequestBeingRedirected) return;
			var page = new System.IO.StringWriter();
			base.Render(new HtmlTextWriter(page));
			string html = page.ToString();
			string title = HeaderTitle.Length > 0 ? HeaderTitle : applet.WindowTitle;
			int start = html.IndexOf('>', Math.Max(0, html.IndexOf("<form", StringComparison.Ordinal))) + 1;
			if (!string.IsNullOrEmpty(title)) html = html.Insert(start, "<h1 class=\"title\">" + HttpUtility.HtmlEncode(title) + "</h1>");
			int end = html.LastIndexOf("</form>", StringComparison.Ordinal);
			if (end >= 0) html = html.Insert(end, RenderMessages());
			writer.Write(html);
		}

		private string RenderMessages()
		{
			var html = new StringBuilder();
			for (int i = 0; i < applet.Messages.Count; i++)
			{
				MessageBox box = applet.Messages[i];
				box.Shown = true;
				html.Append("<div class=\"messagebox ").Append(box.Type.ToString().ToLowerInvariant()).Append("\" role=\"dialog\">");
				if (!string.IsNullOrEmpty(box.Title)) html.Append("<h2>").Append(HttpUtility.HtmlEncode(box.Title)).Append("</h2>");
				html.Append("<p class=\"message\">").Append(HttpUtility.HtmlEncode(box.Text)).Append("</p>");
				foreach (string name in box.Buttons)
					html.AppendFormat("<input type=\"button\" value=\"{0}\" onclick=\"wx('{1}','MessageBoxClicked','{0}')\" />", name, i);
				html.Append("</div>");
			}
			return html.ToString();
		}

		#region Swaps
		/// <summary>Replaces what a container holds with the user control at url, and records it so later requests rebuild it.</summary>
		internal Result Swap(string containerId, string url)
		{
			UserControlContainer container = FindAny(containerId) as UserControlContainer;
			if (container == null) return new Result(this, 1, ResultSeverity.Error, "Container " + containerId + " not found.");
			var inside = new HashSet<Control>(Descendants(container));
			applet.Swaps.RemoveAll(s => s.Key == container.ClientID || inside.Contains(FindAny(s.Key)));
			applet.Swaps.Add(new KeyValuePair<string, string>(container.ClientID, url));
			Load(container.ClientID, url);
			return Result.Success;
		}

		private void Load(string containerId, string url)
		{
			UserControlContainer container = FindAny(containerId) as UserControlContainer;
			if (container == null) return;
			container.Controls.Clear();
			Control loaded = LoadControl(url);
			loaded.ID = container.ID + "_uc";
			container.Controls.Add(loaded);
		}
		#endregion

		#region Finding controls and values
		internal static IEnumerable<Control> Descendants(Control root)
		{
			foreach (Control child in root.Controls)
			{
				yield return child;
				foreach (Control c in Descendants(child)) yield return c;
			}
		}

		internal IEnumerable<Control> All() { return Descendants(this); }

		/// <summary>By ID, else by ClientID, else by a ClientID that ends in "_" + id.</summary>
		internal Control FindAny(string id)
		{
			if (string.IsNullOrEmpty(id)) return null;
			List<Control> all = All().ToList();
			return all.FirstOrDefault(c => c.ID == id) ?? all.FirstOrDefault(c => c.ID != null && c.ClientID == id)
				?? all.FirstOrDefault(c => c.ID != null && c.ClientID.EndsWith("_" + id));
		}

		internal Control FindContaining(string part)
		{
			return All().FirstOrDefault(c => c.ID != null && c is IValueControl && c.ClientID.Contains(part));
		}

		internal object ValueOf(Control control)
		{
			Grid grid = control as Grid;
			if (grid != null) return grid.GetState(applet, PostedForm);
			IValueControl value = control as IValueControl;
			return value == null ? null : value.Value;
		}

		internal void SetValue(Control control, object value)
		{
			IValueControl target = control as IValueControl;
			if (target == null) return;
			target.Value = value is DateTime ? FormatDate((DateTime)value) : value is bool ? value : Converter.CastToString(value);
			IBindable bound = control as IBindable;
			if (bound != null) WriteBound(bound);
		}
		#endregion

		#region Binding
		internal static string FormatDate(DateTime d)
		{
			return d == DateTime.MinValue ? "" : d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd") : d.ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>Resolves "Component.Path.To.Property" to the object holding the last property.</summary>
		private bool Resolve(string bind, out object owner, out PropertyInfo property)
		{
			owner = null; property = null;
			string[] parts = (bind ?? "").Split('.');
			if (parts.Length < 2) return false;
			owner = applet.CompList.GetByID(parts[0]);
			for (int i = 1; owner != null && i < parts.Length; i++)
			{
				property = owner.GetType().GetProperty(parts[i]);
				if (property == null) return false;
				if (i < parts.Length - 1) owner = property.GetValue(owner, null);
			}
			return owner != null && property != null;
		}

		private void WriteBoundInputs()
		{
			foreach (IBindable bound in All().OfType<IBindable>().ToList()) WriteBound(bound);
		}

		private void WriteBound(IBindable bound)
		{
			object owner; PropertyInfo property;
			if (!Resolve(bound.Bind, out owner, out property) || !property.CanWrite) return;
			object value = ((IValueControl)bound).Value;
			Type type = property.PropertyType;
			string text = Converter.CastToString(value).Trim();
			object converted;
			if (type == typeof(string)) converted = text;
			else if (type == typeof(bool)) converted = value is bool ? value : Converter.StringToBoolean(text);
			else if (type == typeof(DateTime)) { DateTime d; converted = DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : NullDefault.DateTimeDefault; }
			else if (type == typeof(int)) converted = Converter.CastToInt(text);
			else if (type == typeof(double)) converted = Converter.CastToDouble(text);
			else if (type == typeof(decimal)) converted = (decimal)Converter.CastToDouble(text);
			else if (type.IsEnum) { try { converted = Enum.Parse(type, text, true); } catch { return; } }
			else return;
			property.SetValue(owner, converted, null);
		}

		private void ShowBoundValue(Control control)
		{
			IBindable bound = control as IBindable;
			object owner; PropertyInfo property;
			if (bound == null || !Resolve(bound.Bind, out owner, out property)) return;
			object value = property.GetValue(owner, null);
			((IValueControl)control).Value = value is DateTime ? FormatDate((DateTime)value) : value is bool ? value : Converter.CastToString(value);
		}
		#endregion
	}
}
