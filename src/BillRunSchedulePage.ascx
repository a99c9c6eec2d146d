<%@ Control Language="C#" %>
<wx:GroupArea ID="gaBillRunSchedule" runat="server" Caption="Processing Method">
  <wx:RadioList ID="rbProcessingMethod" runat="server" Items="Run Now=0;Schedule=1" Rule="OnProcessingMethodChange" />
  <wx:EditBox ID="ebBillRunStartDateTime" runat="server" Caption="Start Date/Time" />
</wx:GroupArea>
