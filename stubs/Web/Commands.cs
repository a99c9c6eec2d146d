// Stand-in for the maker's framework: commands that an applet queues on its page; they are applied
// to the controls before rendering. A command for a control that isn't on the page does nothing.
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
	public abstract class Command
	{
		internal abstract void Apply(Page page);
	}

	public class CmdSetControlAttribute : Command
	{
		private readonly string id, attribute;
		private readonly object value;
		public CmdSetControlAttribute(string controlId, string attribute, object value) { id = controlId; this.attribute = attribute; this.value = value; }

		internal override void Apply(Page page)
		{
			Control control = page.FindAny(id);
			if (control == null) return;
			bool on = value is bool ? (bool)value : Converter.StringToBoolean(Converter.CastToString(value));
			switch (attribute.ToLowerInvariant())
			{
				case "enabled": if (control is WebControl) ((WebControl)control).Enabled = on; break;
				case "visible": control.Visible = on; break;
				case "checked": if (control is System.Web.UI.WebControls.CheckBox) ((System.Web.UI.WebControls.CheckBox)control).Checked = on; break;
				case "required": if (control is EditBox) ((EditBox)control).Required = on; break;
				case "showpopupwhendisabled": if (control is EditBox) ((EditBox)control).ShowPopupWhenDisabled = on; break;
			}
		}
	}

	/// <summary>Enables or disables a navigation-bar button by its ID.</summary>
	public class CmdSetInternalButtonDisabled : Command
	{
		private readonly string id;
		private readonly bool disabled;
		public CmdSetInternalButtonDisabled(string buttonId, bool disabled) { id = buttonId; this.disabled = disabled; }
		internal override void Apply(Page page) { foreach (Button b in NavButtons(page, id)) b.Enabled = !disabled; }

		internal static System.Collections.Generic.IEnumerable<Button> NavButtons(Page page, string id)
		{
			return page.All().OfType<NavigationBar>().SelectMany(n => n.Controls.OfType<Button>()).Where(b => b.ID == id).ToList();
		}
	}

	public class CmdSetInternalButtonVisible : Command
	{
		private readonly string id;
		private readonly bool visible;
		public CmdSetInternalButtonVisible(string buttonId, bool visible) { id = buttonId; this.visible = visible; }
		internal override void Apply(Page page) { foreach (Button b in CmdSetInternalButtonDisabled.NavButtons(page, id)) b.Visible = visible; }
	}

	/// <summary>Shows a text beside the control.</summary>
	public class CmdSetValidationMsg : Command
	{
		private readonly string id, message;
		public CmdSetValidationMsg(string controlId, string message) { id = controlId; this.message = message; }
		internal override void Apply(Page page)
		{
			EditBox box = page.FindAny(id) as EditBox;
			if (box != null) box.ValidationMessage = message;
		}
	}

	public class CmdSetFocus : Command
	{
		private readonly string id;
		public CmdSetFocus(string controlId) { id = controlId; }
		internal override void Apply(Page page)
		{
			Control control = page.FindAny(id);
			if (control != null) page.SetFocus(control);
		}
	}

	public class CmdShowMessageBox
	{
		public enum MessageBoxType { Ok, OK = Ok, OkCancel, Information, Warning, Exclamation, Error }
		public enum MessageBoxButton { OK, OkCancel, YesNo }
	}
}
