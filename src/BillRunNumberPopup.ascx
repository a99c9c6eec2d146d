<%@ Control Language="C#" Inherits="Welririx.Billing.BillRunNumberPopup" %>
<wx:GroupArea ID="gaBillRunNumber" runat="server">
  <wx:EditBox ID="ebBillRunKey" runat="server" Caption="Run #" Bind="BillRun.BillRunKey" />
  <wx:Grid ID="grdBillRunNumber" runat="server" DataSource="vwBillRunSearch">
    <wx:GridColumn ID="gcBillRunKey" runat="server" Bind="BillRun.BillRunKey" DisplayName="Run #" />
    <wx:GridColumn ID="gcDescription" runat="server" Bind="BillRun.Description" DisplayName="Description" />
    <wx:GridColumn ID="gcInitiatedDate" runat="server" Bind="BillRun.InitiatedDateTime" DisplayName="Initiated" />
  </wx:Grid>
</wx:GroupArea>
