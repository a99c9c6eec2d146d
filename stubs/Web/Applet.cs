// Stand-in for the maker's framework (Welririx.UI.Web): applets, the applet host that keeps them in
// the ASP.NET session (a stack, the newest on top), child applets and their return values.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Web;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
	public delegate Result EventDelegate(params object[] args);
}

namespace Welririx.UI.Web
{
	public class VContext
	{
		/// <summary>ClientID of the control that raised the rule being run.</summary>
		public string SourceID { get; set; }
	}

	/// <summary>Components of an applet by id.</summary>
	public class ComponentList
	{
		private readonly Dictionary<string, object> items = new Dictionary<string, object>();
		public void Add(object component, string id) { items[id] = component; }
		public object GetByID(string id) { object c; return id != null && items.TryGetValue(id, out c) ? c : null; }
	}

	internal class MessageBox
	{
		public string Text, Title;
		public CmdShowMessageBox.MessageBoxType Type;
		public string[] Buttons;
		public EventDelegate Callback;
		public bool Shown;
	}

	/// <summary>The applets of a browser session: a stack in the ASP.NET session, the newest on top.</summary>
	public static class AppletHost
	{
		public const string StartPage = "~/stubs/StartPage.aspx";

		internal static List<VisualApplet> Stack
		{
			get
			{
				var session = HttpContext.Current.Session;
				var stack = session["Welririx.Applets"] as List<VisualApplet>;
				if (stack == null) session["Welririx.Applets"] = stack = new List<VisualApplet>();
				return stack;
			}
		}

		public static VisualApplet Current { get { return Stack.LastOrDefault(); } }

		/// <summary>Ends the session's applets and starts one from the start page; answers the URL of its view, or null.</summary>
		public static string Start(string moniker, object[] args)
		{
			foreach (VisualApplet open in Stack.AsEnumerable().Reverse().ToList()) open.CleanUp();
			Stack.Clear();
			VisualApplet applet = Create(moniker, null, null, args, null);
			return applet == null ? null : applet.ViewUrl;
		}

		internal static VisualApplet Create(string moniker, VisualApplet parent, EventDelegate callback, object[] args, Action<VisualApplet> beforeInit)
		{
			VisualApplet applet = ServerApplication.NewComponent(moniker, null) as VisualApplet;
			if (applet == null) return null;
			applet.Parent = parent;
			applet.Callback = callback;
			Result result = applet.SetDefaultValuesInternal();
			if (beforeInit != null) beforeInit(applet);
			if (result.IsSuccess) result += InvokeInitView(applet, args ?? new object[0]);
			if (applet.ViewUrl == null)
			{
				applet.CleanUp();
				if (parent != null && result.HasFailed) parent.ShowResult(result);
				return null;
			}
			Stack.Add(applet);
			return applet;
		}

		/// <summary>Calls the public InitView overload whose parameters fit the arguments.</summary>
		private static Result InvokeInitView(VisualApplet applet, object[] args)
		{
			MethodInfo best = null;
			foreach (MethodInfo m in applet.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == "InitView"))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length != args.Length) continue;
				bool fits = true;
				for (int i = 0; i < ps.Length; i++)
					fits &= args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
				if (fits && (best == null || best.GetParameters().Select(p => p.ParameterType).Contains(typeof(object)))) best = m;
			}
			if (best == null) return new Result(applet, 1, ResultSeverity.Error, "No InitView of " + applet.GetType().Name + " takes these arguments.");
			try { return (Result)best.Invoke(applet, args); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}

		internal static void Close(VisualApplet applet, object[] returned)
		{
			applet.CleanUp();
			Stack.Remove(applet);
			if (applet.Parent != null && Stack.Contains(applet.Parent))
			{
				applet.Parent.Returned = returned ?? new object[0];
				applet.Parent.ReturnCallback = applet.Callback;
			}
		}
	}

	public abstract class VisualApplet
	{
		private readonly Dictionary<string, object> state = new Dictionary<string, object>();
		internal VisualApplet Parent;
		internal EventDelegate Callback;
		internal object[] Returned;
		internal EventDelegate ReturnCallback;
		internal NameValueCollection SavedForm;
		internal System.Web.UI.Pair SavedState;
		internal string ViewUrl;
		internal bool ViewChanged;
		internal bool Closed;
		internal readonly List<KeyValuePair<string, string>> Swaps = new List<KeyValuePair<string, string>>();
		internal readonly List<MessageBox> Messages = new List<MessageBox>();
		internal readonly Dictionary<string, GridState> Grids = new Dictionary<string, GridState>();
		protected object[] ReturnValues = new object[0];

		public ComponentList CompList { get; private set; }
		public Welririx.UI.Web.Controls.Page Page { get; set; }
		public VContext VContext { get; private set; }
		public IAccessUser CurrentUser { get; private set; }
		public string PagePath { get { return "~/src"; } }
		public string WindowTitle { get; protected set; }
		protected bool PerformToWindow { get; set; }
		protected virtual string PageUrl { get { return ""; } }

		protected VisualApplet()
		{
			CompList = new ComponentList();
			VContext = new VContext();
			CurrentUser = new AccessUser();
		}

		#region Life cycle
		protected virtual Result SetDefaultValues() { return Result.Success; }
		protected virtual void CleanUpStateSettings() { }
		protected virtual Result InitialLoad() { return Result.Success; }
		protected virtual Result InitialLoad(string p_Id) { return Result.Success; }
		public virtual Result InitView() { return SetViewPage(PageUrl); }
		public virtual Result InitView(object key) { return SetViewPage(PageUrl); }

		internal Result SetDefaultValuesInternal() { return SetDefaultValues(); }
		internal Result InitialLoadInternal() { return InitialLoad(); }
		internal Result InitialLoadInternal(string id) { return InitialLoad(id); }
		internal void CleanUp() { CleanUpStateSettings(); state.Clear(); }

		/// <summary>Ends this applet and returns to its parent (or the start page), handing it ReturnValues.</summary>
		public Result CloseView()
		{
			Closed = true;
			AppletHost.Close(this, ReturnValues);
			return Result.Success;
		}
		#endregion

		#region Views
		public Result SetViewPage(string url)
		{
			ViewUrl = url;
			ViewChanged = true;
			Swaps.Clear();
			return Result.Success;
		}

		public Result OpenWindow(string url, int width, int height) { return SetViewPage(url); }

		public Result OpenModalWindow(string url, int width, int height, string title)
		{
			WindowTitle = title;
			return SetViewPage(url);
		}

		/// <summary>Loads the user control into a container (by id or ClientID), then calls InitialLoad(id).</summary>
		public Result SwapView(string containerId, string url)
		{
			Result result = Page == null ? Result.Failure("No page for SwapView") : Page.Swap(containerId, url);
			if (result.IsSuccess) result += InitialLoad(containerId);
			return result;
		}

		/// <summary>Loads the user control into a tab, selects it and calls InitialLoad(tab pane id).</summary>
		public Result FillTab(string tabPaneId, string tabId, string url)
		{
			TabPane pane = FindControl(tabPaneId) as TabPane;
			if (pane == null) return new Result(this, 1, ResultSeverity.Error, "Tab pane " + tabPaneId + " not found.");
			pane.SelectedTab = tabId;
			Result result = Page.Swap(pane.ContentClientID, url);
			if (result.IsSuccess) result += InitialLoad(pane.ID);
			return result;
		}

		public Result CallChildApplet(string moniker, EventDelegate callback, params object[] args)
		{
			return CallChildApplet(moniker, callback, args, null);
		}

		internal Result CallChildApplet(string moniker, EventDelegate callback, object[] args, Action<VisualApplet> beforeInit)
		{
			AppletHost.Create(moniker, this, callback, args, beforeInit);
			return Result.Success;
		}
		#endregion

		#region State
		public void SaveStateValue(string name, object value) { state[name] = value; }
		public object GetStateValue(string name) { object v; return state.TryGetValue(name, out v) ? v : null; }
		public void ClearStateValue(string name) { state.Remove(name); }
		#endregion

		#region Components
		public object NewComponent(string moniker, object user) { return ServerApplication.NewComponent(moniker, user); }
		public T NewComponent<T>(object user) where T : class { return ServerApplication.NewComponent<T>(user); }
		#endregion

		#region Controls
		public System.Web.UI.Control FindControl(string id) { return Page == null ? null : Page.FindAny(id); }
		public T FindControl<T>(string id) where T : System.Web.UI.Control { return FindControl(id) as T; }

		public string GetDecoratedName(string id)
		{
			System.Web.UI.Control c = FindControl(id);
			return c == null ? id : c.ClientID;
		}

		public object GetControlValue(string name) { return Page == null ? null : Page.ValueOf(FindControl(name)); }
		public object GetControlValueContaining(string part) { return Page == null ? null : Page.ValueOf(Page.FindContaining(part)); }
		public T GetControlValContaining<T>(string part) where T : class { return GetControlValueContaining(part) as T; }
		public object GetControlValContaining(string part) { return GetControlValueContaining(part); }

		public Result SetControlValue(string name, object value) { return SetValue(FindControl(name), value, name); }
		public Result SetControlValueContaining(string part, object value) { return SetValue(Page == null ? null : Page.FindContaining(part), value, part); }

		private Result SetValue(System.Web.UI.Control control, object value, string name)
		{
			if (control == null) return new Result(this, 1, ResultSeverity.Attention, "Control " + name + " not found.");
			Page.SetValue(control, value);
			return Result.Success;
		}

		public Result SetControlAttribute(string id, string attribute, object value)
		{
			return Page.AddCommand(new CmdSetControlAttribute(id, attribute, value));
		}

		public Result SetControlAttribute(string id, string property, string attribute, string value)
		{
			return Page.AddCommand(new CmdSetControlAttribute(id, attribute, value));
		}

		/// <summary>Every visible, enabled, required edit box must have text; the others get a validation message.</summary>
		public bool ValidatePageControls()
		{
			bool valid = true;
			foreach (EditBox box in Page.All().OfType<EditBox>())
				if (box.Required && box.IsShown() && box.Enabled && box.Text.Trim().Length == 0)
				{
					valid = false;
					Page.AddCommand(new CmdSetValidationMsg(box.ClientID, (box.Caption ?? box.ID) + " is required."));
				}
			return valid;
		}
		#endregion

		#region Messages
		public Result LoadLocalString(ref string text, string id) { return ServerApplication.Strings.LoadLocalString(ref text, this, id); }

		internal Result AddMessage(string text, CmdShowMessageBox.MessageBoxType type, string title, EventDelegate callback, CmdShowMessageBox.MessageBoxButton buttons)
		{
			string[] names = buttons == CmdShowMessageBox.MessageBoxButton.YesNo ? new[] { "Yes", "No" }
				: buttons == CmdShowMessageBox.MessageBoxButton.OkCancel || type == CmdShowMessageBox.MessageBoxType.OkCancel ? new[] { "OK", "Cancel" } : new[] { "OK" };
			Messages.Add(new MessageBox { Text = text, Type = type, Title = title, Callback = callback, Buttons = names });
			return Result.Success;
		}

		public Result OpenMessageBox(string text) { return OpenMessageBox(text, CmdShowMessageBox.MessageBoxType.Information); }
		public Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type) { return AddMessage(text, type, null, null, CmdShowMessageBox.MessageBoxButton.OK); }
		public Result OpenMessageBox(string text, EventDelegate callback, CmdShowMessageBox.MessageBoxButton buttons) { return AddMessage(text, CmdShowMessageBox.MessageBoxType.Information, null, callback, buttons); }
		public Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type, EventDelegate callback, CmdShowMessageBox.MessageBoxButton buttons) { return AddMessage(text, type, null, callback, buttons); }
		public Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type, string title, string icon, int width, int height, bool resizable, EventDelegate callback, CmdShowMessageBox.MessageBoxButton buttons)
		{
			return AddMessage(text, type, title, callback, buttons);
		}

		/// <summary>Rule of every message box button: closes the boxes and calls the delegate with the button's name.</summary>
		public Result MessageBoxClicked(string button)
		{
			int index = Converter.CastToInt(VContext.SourceID);
			MessageBox box = index < Messages.Count ? Messages[index] : null;
			Messages.Clear();
			return box != null && box.Callback != null ? box.Callback(button) : Result.Success;
		}

		internal void ShowResult(Result result)
		{
			if (result.Severity >= ResultSeverity.Error)
				AddMessage(result.Description, CmdShowMessageBox.MessageBoxType.Error, "Error", null, CmdShowMessageBox.MessageBoxButton.OK);
		}
		#endregion
	}

	public abstract class ChildVisualApplet : VisualApplet { }

	/// <summary>An applet that shows one record of a list, with Next and Previous over the list's keys.</summary>
	public abstract class InfoViewerApplet : ChildVisualApplet
	{
		internal List<object> Keys = new List<object>();
		private int position;

		protected Result InitInfoViewer(object key, string componentId)
		{
			if (!Keys.Any(k => Equals(Converter.CastToString(k), Converter.CastToString(key)))) Keys = new List<object> { key };
			position = Keys.FindIndex(k => Converter.CastToString(k) == Converter.CastToString(key));
			ReturnValues = new object[] { key };
			return Result.Success;
		}

		public virtual Result InfoNextButtonClicked(object key, bool windowClosed) { return Moved(key); }
		public virtual Result InfoPreviousButtonClicked(object key, bool windowClosed) { return Moved(key); }
		public virtual Result OnValidate() { return Result.Success; }

		private Result Moved(object key)
		{
			position = Keys.FindIndex(k => Converter.CastToString(k) == Converter.CastToString(key));
			ReturnValues = new object[] { key };
			return Result.Success;
		}

		/// <summary>Rule of the nav bar's Next button.</summary>
		public Result OnClickInfoNext()
		{
			return position + 1 < Keys.Count ? InfoNextButtonClicked(Keys[position + 1], false) : Result.Success;
		}

		/// <summary>Rule of the nav bar's Previous button.</summary>
		public Result OnClickInfoPrevious()
		{
			return position > 0 ? InfoPreviousButtonClicked(Keys[position - 1], false) : Result.Success;
		}
	}
}
