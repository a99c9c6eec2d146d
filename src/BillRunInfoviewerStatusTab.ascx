<%@ Control Language="C#" Inherits="Welririx.Billing.BillRunInfoviewerStatusTab" %>
<wx:GroupArea ID="gaStatusSection" runat="server" Caption="Status" />
<wx:Label ID="lblHistoricalActivities" runat="server" Text="Historical Activities" Rule="OnClickHistoricalActivities" />
<wx:GroupArea ID="gaDetailSection" runat="server" Caption="Details">
  <wx:Label ID="lblTotalBill" runat="server" /><br />
  <wx:Label ID="lblTotalPrincipalCharges" runat="server" />
</wx:GroupArea>
<wx:GroupArea ID="gaExceptionSection" runat="server" Caption="Exceptions">
  <wx:Label ID="lblTotalException" runat="server" />
</wx:GroupArea>
<wx:GroupArea ID="gaParameterSection" runat="server" Caption="Parameters">
  <wx:EditBox ID="ebBillType" runat="server" Caption="Bill Type" Bind="BillRun.BillType.BillType" Enabled="false" />
  <wx:EditBox ID="ebBillDate" runat="server" Caption="Bill Date" Bind="BillRun.BillDate" Enabled="false" />
  <wx:EditBox ID="ebDueDate" runat="server" Caption="Due Date" Bind="BillRun.DueDate" Enabled="false" /><br />
  <wx:EditBox ID="ebBillingPeriodFrom" runat="server" Caption="Billing From" Bind="BillRun.BillingPeriodFromDate" Enabled="false" />
  <wx:EditBox ID="ebBillingPeriodTo" runat="server" Caption="Billing To" Bind="BillRun.BillingPeriodToDate" Enabled="false" /><br />
  <wx:EditBox ID="ebCycle" runat="server" Caption="Cycle" Bind="BillRun.BillingCycle.Code" Enabled="false" />
  <wx:EditBox ID="ebAddressRoute" runat="server" Caption="Route" Bind="BillRun.Route.RouteId" Enabled="false" />
  <wx:EditBox ID="ebAccountArea" runat="server" Caption="Area" Bind="BillRun.AccountArea.Code" Enabled="false" /><br />
  <wx:EditBox ID="ebAccountClass" runat="server" Caption="Account Class" Bind="BillRun.AccountClass.Code" Enabled="false" />
  <wx:EditBox ID="ebBillingStatus" runat="server" Caption="Billing Status" Bind="BillRun.BillingStatus.Code" Enabled="false" />
  <wx:EditBox ID="ebPreSelectedAccount" runat="server" Caption="Preselected" Bind="BillRun.IsPreselected" Enabled="false" />
</wx:GroupArea>
<wx:GroupArea ID="GroupArea2" runat="server" Caption="Activities">
  <wx:CheckBox ID="chkCalculateBill" runat="server" Text="Recalculate" Rule="OnClickRecalculate" />
  <wx:CheckBox ID="chkRefreshBillMail" runat="server" Text="Refresh mail-to" Rule="OnClickRefresh" />
  <wx:CheckBox ID="chkPostBills" runat="server" Text="Post bills" Rule="OnClickPost" />
  <wx:CheckBox ID="chkOutputBill" runat="server" Text="Output bills" Rule="OnClickOutput" /><br />
  <wx:RadioList ID="rbProcessingMethod" runat="server" Items="Run Now=0;Schedule=1" Rule="OnProcessingMethodChange" />
  <wx:EditBox ID="ebBillRunStartDateTime" runat="server" Caption="Start Date/Time" Enabled="false" />
</wx:GroupArea>
<wx:UserControlContainer ID="uccBillRunProgress" runat="server" />
