<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%-- Stand-in for the batch manager's status screen. --%>
<!DOCTYPE html>
<html>
<head runat="server"><title>Batch Manager Status</title><link rel="stylesheet" href="site.css" /></head>
<body>
<form id="form1" runat="server">
<wx:NavigationBar ID="nbBatchStatus" runat="server">
  <wx:Button ID="btnClose" runat="server" Text="Close" Rule="CloseView" />
</wx:NavigationBar>
<wx:Label ID="lblTaskStatus" runat="server" />
<wx:Grid ID="grdLog" runat="server" SelectionMode="None">
  <wx:GridColumn ID="gcLogDateTime" runat="server" Bind="LogDateTime" DisplayName="Time" />
  <wx:GridColumn ID="gcMessage" runat="server" Bind="Message" DisplayName="Message" />
</wx:Grid>
</form>
</body>
</html>
