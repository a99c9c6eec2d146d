<%@ Control Language="C#" Inherits="Welririx.Billing.BillRunLookupRouteSearch" %>
<wx:SearchGridLayout ID="SearchGridLayout1" runat="server">
  <wx:EditBox ID="ebAddressRoute" runat="server" Caption="Route" Bind="Route.RouteId" />
  <wx:EditBox ID="ebRouteDescription" runat="server" Caption="Description" Bind="Route.Description" />
  <wx:Grid ID="Grid1" runat="server" DataSource="vwRouteSearch">
    <wx:GridColumn ID="gridColumn1" runat="server" Bind="Route.RouteId" DisplayName="Route" />
    <wx:GridColumn ID="RouteDescription" runat="server" Bind="Route.Description" DisplayName="Description" />
    <wx:GridColumn ID="gridColumn2" runat="server" Bind="Route.ReadingCycle" DisplayName="Cycle" />
  </wx:Grid>
</wx:SearchGridLayout>
