<%@ Control Language="C#" %>
<wx:SearchGridLayout ID="SearchGridLayout1" runat="server">
  <wx:EditBox ID="ebBillType" runat="server" Caption="Bill Type" Bind="BillType.BillType" />
  <wx:Grid ID="grdBillType" runat="server" DataSource="vwBillTypeSearch">
    <wx:GridColumn ID="BillType" runat="server" Bind="BillType.BillType" DisplayName="Bill Type" />
    <wx:GridColumn ID="BillTypeKey" runat="server" Bind="BillType.BillTypeKey" DisplayName="Key" />
    <wx:GridColumn ID="BillingFamily" runat="server" Bind="BillType.BillingFamily" DisplayName="Family" />
  </wx:Grid>
</wx:SearchGridLayout>
