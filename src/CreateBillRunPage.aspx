<%@ Page Language="C#" Inherits="Welririx.Billing.CreateBillRunPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Create Bill Run</title><link rel="stylesheet" href="../stubs/site.css" /></head>
<body>
<form id="form1" runat="server">
<wx:NavigationBar ID="nbBillRun" runat="server">
  <wx:Button ID="btnGenerate" runat="server" Text="Generate" Rule="OnClickGenerate" />
  <wx:Button ID="btnCancel" runat="server" Text="Cancel" Rule="OnClickCancel" />
  <wx:Button ID="btnClose" runat="server" Text="Close" Rule="CloseView" />
</wx:NavigationBar>
<wx:GroupArea ID="gaBillRun" runat="server" Caption="Bill Run">
  <wx:DropDownBox ID="dbRunType" runat="server" Caption="Run Type" Rule="OnClickRunType" /><br />
  <wx:EditBox ID="ebBillType" runat="server" Caption="Bill Type" Bind="BillRun.BillType.BillType" PopupRule="OnClickBillTypePopup" Rule="OnBillTypeChange" />
  <wx:EditBox ID="ebDescription" runat="server" Caption="Description" Bind="BillRun.Description" /><br />
  <wx:EditBox ID="ebBillDate" runat="server" Caption="Bill Date" Bind="BillRun.BillDate" Required="true" />
  <wx:EditBox ID="ebDueDate" runat="server" Caption="Due Date" Bind="BillRun.DueDate" Required="true" /><br />
  <wx:EditBox ID="ebBillingFromDate" runat="server" Caption="Billing From" Bind="BillRun.BillingPeriodFromDate" />
  <wx:EditBox ID="ebBillingToDate" runat="server" Caption="Billing To" Bind="BillRun.BillingPeriodToDate" />
</wx:GroupArea>
<wx:GroupArea ID="gaInterimBillRun" runat="server" Caption="Account Criteria">
  <wx:UserControlContainer ID="uccCriteria" runat="server" />
  <wx:EditBox ID="ebCycle" runat="server" Caption="Cycle" Bind="BillRun.BillingCycle.Code" />
  <wx:EditBox ID="ebAddressRoute" runat="server" Caption="Route" Bind="BillRun.Route.RouteId" PopupRule="OnClickRoutePopup" /><br />
  <wx:EditBox ID="ebAccountArea" runat="server" Caption="Area" Bind="BillRun.AccountArea.Code" />
  <wx:EditBox ID="ebAccountClass" runat="server" Caption="Account Class" Bind="BillRun.AccountClass.Code" PopupRule="OnClickAccountClassPopup" /><br />
  <wx:EditBox ID="ebBillingStatus" runat="server" Caption="Billing Status" Bind="BillRun.BillingStatus.Code" />
  <wx:CheckBox ID="cbPreSelected" runat="server" Bind="BillRun.IsPreselected" /><wx:Label ID="lblUsePreselected" runat="server" Text="Use preselected accounts" />
</wx:GroupArea>
<wx:GroupArea ID="gaParameters" runat="server" Caption="Parameters">
  <wx:Label ID="lblParameters" runat="server" Text="After calculating:" />
  <wx:CheckBox ID="cbPostBills" runat="server" Text="Post bills" Bind="BillRun.IsPosting" />
  <wx:CheckBox ID="cbOutputBills" runat="server" Text="Output bills" Bind="BillRun.IsOutputting" />
  <wx:Label ID="lblProceedBills" runat="server" />
</wx:GroupArea>
<wx:UserControlContainer ID="uccBillRunSchedule" runat="server" />
<wx:UserControlContainer ID="uccBillRunProgress" runat="server" />
</form>
</body>
</html>
