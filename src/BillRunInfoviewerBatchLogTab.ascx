<%@ Control Language="C#" %>
<wx:Grid ID="grdBatchLog" runat="server" SelectionMode="None" Title="Batch Log">
  <wx:GridColumn ID="gcLogDateTime" runat="server" Bind="LogDateTime" DisplayName="Time" />
  <wx:GridColumn ID="gcMessage" runat="server" Bind="Message" DisplayName="Message" />
</wx:Grid>
