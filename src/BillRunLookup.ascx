<%@ Control Language="C#" Inherits="Welririx.Billing.BillRunLookup" %>
<wx:GroupArea ID="gaLookup" runat="server" Caption="Bill Run Lookup">
  <wx:EditBox ID="ebRun" runat="server" Caption="Run #" Bind="BillRun.BillRunKey" PopupRule="OnClickBillRunNumberPopup" />
  <wx:EditBox ID="ebInitiatedBy" runat="server" Caption="Initiated By" Bind="BillRun.InitiatedBy" /><br />
  <wx:EditBox ID="ebBillType" runat="server" Caption="Bill Type" Bind="BillRun.BillType" PopupRule="OnClickBillTypePopup" />
  <wx:DropDownBox ID="ddRunType" runat="server" Caption="Run Type" Rule="OnClickRunType" /><br />
  <wx:EditBox ID="ebCycle" runat="server" Caption="Cycle" Bind="BillRun.BillingCycle.Code" />
  <wx:EditBox ID="ebRouteID" runat="server" Caption="Route" Bind="BillRun.Route.RouteId" PopupRule="OnClickRoutePopup" /><br />
  <wx:EditBox ID="ebDescription" runat="server" Caption="Description" Bind="BillRun.Description" /><br />
  <wx:SearchRange ID="srInitiatedDate" runat="server" Caption="Initiated Date" Bind="BillRun.InitiatedDateTime" /><br />
  <wx:SearchRange ID="srBills" runat="server" Caption="Bills" Bind="BillRun.NumberOfBills" /><br />
  <wx:Button ID="btnOutputRunsIntoSingleFile" runat="server" Text="Output Runs Into Single File" Rule="OnClickOutputRunsIntoSingleFile" />
</wx:GroupArea>
<wx:GroupArea ID="gaBillRunResult" runat="server" Caption="Bill Runs">
  <wx:Grid ID="grdBillRun" runat="server" DataSource="vwBillRunSearch" SelectionMode="None" InfoViewer="Welririx.Billing.BillRunInfoviewerApplet" KeyBind="BillRun.BillRunKey">
    <wx:GridColumn ID="gcBillRunKey" runat="server" Bind="BillRun.BillRunKey" DisplayName="Run #" />
    <wx:GridColumn ID="gcDescription" runat="server" Bind="BillRun.Description" DisplayName="Description" />
    <wx:GridColumn ID="gcInitiatedBy" runat="server" Bind="BillRun.InitiatedBy" DisplayName="Initiated By" />
    <wx:GridColumn ID="gcInitiatedDate" runat="server" Bind="BillRun.InitiatedDateTime" DisplayName="Initiated" />
    <wx:GridColumn ID="gcBillType" runat="server" Bind="BillRun.BillType" DisplayName="Bill Type" />
    <wx:GridColumn ID="gcBills" runat="server" Bind="BillRun.NumberOfBills" DisplayName="Bills" />
  </wx:Grid>
</wx:GroupArea>
