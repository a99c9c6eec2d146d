<%@ Control Language="C#" Inherits="Welririx.Billing.BillRunInfoviewerResumeReverseLink" %>
<wx:Label ID="lblResume" runat="server" Text="Resume" Rule="OnClickResumeLink" />
<wx:Label ID="lblReverse" runat="server" Text="Reverse" Rule="OnClickReverseBillsLink" />
<wx:Label ID="lblUndo" runat="server" Text="Undo" Rule="OnClickUndoBillsLink" />
