<%@ Control Language="C#" Inherits="Welririx.Billing.BillRunRoutePopup" %>
<wx:SearchGridLayout ID="SearchGridLayout1" runat="server">
  <wx:EditBox ID="ebRouteId" runat="server" Caption="Route" Bind="Route.RouteId" />
  <wx:EditBox ID="ebDescription" runat="server" Caption="Description" Bind="Route.Description" />
  <wx:EditBox ID="ebCycle" runat="server" Caption="Cycle" Bind="Route.ReadingCycle" />
  <wx:Grid ID="gridRoute" runat="server" DataSource="vwRouteSearch">
    <wx:GridColumn ID="gcRouteId" runat="server" Bind="Route.RouteId" DisplayName="Route" />
    <wx:GridColumn ID="gcDescription" runat="server" Bind="Route.Description" DisplayName="Description" />
    <wx:GridColumn ID="gcCycle" runat="server" Bind="Route.ReadingCycle" DisplayName="Cycle" />
  </wx:Grid>
</wx:SearchGridLayout>
