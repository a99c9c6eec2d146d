<%@ Control Language="C#" %>
<wx:SearchGridLayout ID="SearchGridLayout1" runat="server">
  <wx:EditBox ID="ebCode" runat="server" Caption="Class" Bind="AccountClass.Code" />
  <wx:EditBox ID="ebDescription" runat="server" Caption="Description" Bind="AccountClass.Description" />
  <wx:Grid ID="grdAccountClass" runat="server" DataSource="vwAccountClassSearch">
    <wx:GridColumn ID="Code" runat="server" Bind="AccountClass.Code" DisplayName="Class" />
    <wx:GridColumn ID="Description" runat="server" Bind="AccountClass.Description" DisplayName="Description" />
  </wx:Grid>
</wx:SearchGridLayout>
