<%@ Page Language="C#" Inherits="Welririx.Billing.BillRunSummary" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Bill Run Summary</title><link rel="stylesheet" href="../stubs/site.css" /></head>
<body>
<form id="form1" runat="server">
<wx:NavigationBar ID="nbCreateBillRunSummary" runat="server">
  <wx:Button ID="btnInfoviewer" runat="server" Text="Infoviewer" Rule="OnClickBillRunInfoviewer" />
  <wx:Button ID="btnClose" runat="server" Text="Close" Rule="CloseView" />
</wx:NavigationBar>
<wx:GroupArea ID="gaSummary" runat="server" Caption="Bill Run Summary">
  <wx:Label ID="label1" runat="server" Text="The bill run is complete." /><br />
  <wx:Label ID="lblTotalTime" runat="server" Text="Elapsed time:" /> <wx:Label ID="lblElapsedTime" runat="server" /><br />
  <wx:Label ID="lblCompletiontime" runat="server" Text="Completed at:" /> <wx:Label ID="lblCompletedTime" runat="server" /><br />
  <wx:Label ID="lblAddAnother" runat="server" Text="Add another bill run" Rule="OnClickAddAnotherBillRun" />
</wx:GroupArea>
</form>
</body>
</html>
