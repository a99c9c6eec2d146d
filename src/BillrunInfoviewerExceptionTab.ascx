<%@ Control Language="C#" Inherits="Welririx.Billing.BillrunInfoviewerExceptionTab" %>
<wx:GroupArea ID="gaException" runat="server" Caption="User Exceptions">
  <wx:Grid ID="grdException" runat="server" SelectionMode="Multiple">
    <wx:GridColumn ID="gcUserExceptionKey" runat="server" Bind="ExceptionKey" DisplayName="Exception" />
    <wx:GridColumn ID="gcUserAccountNumber" runat="server" Bind="AccountNumber" DisplayName="Account" />
    <wx:GridColumn ID="gcUserBillKey" runat="server" Bind="BillKey" DisplayName="Bill Key" />
    <wx:GridColumn ID="gcUserMessage" runat="server" Bind="Message" DisplayName="Message" />
    <wx:GridColumn ID="gcUserAdddttm" runat="server" Bind="Adddttm" DisplayName="Added" />
  </wx:Grid>
</wx:GroupArea>
<wx:GroupArea ID="gaExceptionDetail" runat="server" Caption="System Exceptions">
  <wx:Grid ID="grdSystemExceptions" runat="server" SelectionMode="Multiple">
    <wx:GridColumn ID="gcBillKey" runat="server" Bind="gcBillKey" DisplayName="Bill Key" />
    <wx:GridColumn ID="gcBillNumber" runat="server" Bind="gcBillNumber" DisplayName="Bill Number" />
    <wx:GridColumn ID="gcAccountKey" runat="server" Bind="gcAccountKey" DisplayName="Account Key" />
    <wx:GridColumn ID="gcAccountNumber" runat="server" Bind="gcAccountNumber" DisplayName="Account" />
    <wx:GridColumn ID="gcAdddttm" runat="server" Bind="gcAdddttm" DisplayName="Added" />
    <wx:GridColumn ID="gcErrorMessage" runat="server" Bind="ErrorMessage" DisplayName="Error" />
  </wx:Grid>
</wx:GroupArea>
