<%@ Control Language="C#" Inherits="Welririx.Billing.BillRunInfoviewerBillTab" %>
<wx:GroupArea ID="GroupArea1" runat="server">
  <wx:Grid ID="grdBills" runat="server" SelectionMode="None">
    <wx:GridColumn ID="gcBillKey" runat="server" Bind="BillKey" DisplayName="Bill Key" />
    <wx:GridColumn ID="gridColumn1" runat="server" Bind="BillNumber" DisplayName="Bill Number" />
    <wx:GridColumn ID="gcAccountKey" runat="server" Bind="AccountKey" DisplayName="Account Key" />
    <wx:GridColumn ID="gridColumn2" runat="server" Bind="AccountNumber" DisplayName="Account" />
    <wx:GridColumn ID="gridColumn3" runat="server" Bind="AccountName" DisplayName="Name" />
    <wx:GridColumn ID="gridColumn4" runat="server" Bind="Principal" DisplayName="Principal" />
    <wx:GridColumn ID="gridColumn5" runat="server" Bind="IsPosted" DisplayName="Posted" />
    <wx:GridColumn ID="gridColumn6" runat="server" Bind="IsOutputted" DisplayName="Outputted" />
    <wx:GridColumn ID="gridColumn7" runat="server" Bind="IsReversed" DisplayName="Reversed" />
  </wx:Grid>
</wx:GroupArea>
