<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Bill Run Infoviewer</title><link rel="stylesheet" href="../stubs/site.css" /></head>
<body>
<form id="form1" runat="server">
<wx:NavigationBar ID="nbBillRunInfoviewer" runat="server">
  <wx:Button ID="btnPrevious" runat="server" Text="Previous" Rule="OnClickInfoPrevious" />
  <wx:Button ID="btnNext" runat="server" Text="Next" Rule="OnClickInfoNext" />
  <wx:Button ID="btnGenerate" runat="server" Text="Generate" Rule="OnClickGenerate" />
  <wx:Button ID="btnCancel" runat="server" Text="Cancel" Rule="OnClickCancel" />
  <wx:Button ID="btnContinue" runat="server" Text="Continue" Rule="OnClickContinue" />
  <wx:Button ID="btnHistoricalActivity" runat="server" Text="Historical Activities" Rule="OnClickHistoricalActivities" />
  <wx:Button ID="btnEdit" runat="server" Text="Edit" />
  <wx:Button ID="btnPrint" runat="server" Text="Print" />
  <wx:Button ID="btnClose" runat="server" Text="Close" Rule="CloseView" />
</wx:NavigationBar>
<wx:GroupArea ID="gaBillRunHeader" runat="server">
  <wx:Label ID="lblBillRunKey" runat="server" CssClass="runkey" /><br />
  <wx:EditBox ID="ebDescription" runat="server" Caption="Description" Enabled="false" />
  <wx:UserControlContainer ID="UCCResumeReverseUndo" runat="server" />
</wx:GroupArea>
<wx:TabPane ID="tpBillRun" runat="server">
  <wx:Tab ID="tabStatus" runat="server" Text="Status" Rule="OnClickStatusTab" />
  <wx:Tab ID="tabBills" runat="server" Text="Bills" Rule="OnClickBillsTab" />
  <wx:Tab ID="tabExceptions" runat="server" Text="Exceptions" Rule="OnClickExceptionTab" />
  <wx:Tab ID="tabLogs" runat="server" Text="Log" Rule="OnClickBatchLogTab" />
</wx:TabPane>
</form>
</body>
</html>
