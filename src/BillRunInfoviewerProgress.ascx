<%@ Control Language="C#" Inherits="Welririx.Billing.BillRunInfoviewerProgress" %>
<wx:GroupArea ID="gaBillRunProgress" runat="server" Caption="Progress Statistics">
  <wx:Label ID="lblProgress" runat="server" Text="Progress:" /> <wx:Label ID="lblPercentageProgress" runat="server" /> <wx:Label ID="lblPercent" runat="server" /><br />
  <wx:Label ID="lblBillsProcessed" runat="server" Text="Bills processed:" /> <wx:Label ID="lblProcessedBillsNo" runat="server" />
  <wx:Label ID="lblOutOf" runat="server" Text="out of" /> <wx:Label ID="lblTotalBill" runat="server" /> <wx:Label ID="lblTotalBills" runat="server" Text="bills" /><br />
  <wx:Label ID="lblAverageBPM" runat="server" Text="Average bills per minute:" /> <wx:Label ID="lblBPM" runat="server" /><br />
  <wx:Button ID="btnRefresh" runat="server" Text="Refresh" Rule="OnClickRefreshBillRun" />
</wx:GroupArea>
