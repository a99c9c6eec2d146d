<%@ Page Language="C#" Inherits="Welririx.Billing.BillRunInfoviewerBillRunHistoryDetail" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Bill Run Activity History</title><link rel="stylesheet" href="../stubs/site.css" /></head>
<body>
<form id="form1" runat="server">
<wx:NavigationBar ID="nbBillRunHistoryDetail" runat="server">
  <wx:Button ID="button1" runat="server" Text="Close" Rule="CloseView" />
</wx:NavigationBar>
<wx:Grid ID="grdBillRunHistoricalActivities" runat="server" Collection="BillRunActivities" SelectionMode="None">
  <wx:GridColumn ID="gcBillRunActivityKey" runat="server" Bind="BillRunActivityKey" DisplayName="Activity" />
  <wx:GridColumn ID="gcActivityType" runat="server" Bind="ActivityType" DisplayName="Type" />
  <wx:GridColumn ID="gcStartDateTime" runat="server" Bind="StartDateTime" DisplayName="Started" />
  <wx:GridColumn ID="gcStopDateTime" runat="server" Bind="StopDateTime" DisplayName="Stopped" />
  <wx:GridColumn ID="gcActivityRunBy" runat="server" Bind="RunBy" DisplayName="Run By" />
</wx:Grid>
</form>
</body>
</html>
