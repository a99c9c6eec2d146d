<%@ Page Language="C#" Inherits="Welririx.UI.Web.Host.StartPage" %>
<%-- Stand-in for the host product's start page: the bill-run entry points. --%>
<!DOCTYPE html>
<html>
<head><title>Start</title><link rel="stylesheet" href="site.css" /></head>
<body>
<h1 class="title">Billing</h1>
<% if (Notice.Length > 0) { %><p class="notice"><%= HttpUtility.HtmlEncode(Notice) %></p><% } %>
<ul>
  <li><a id="CreateBillRun" href="StartPage.aspx?start=Welririx.Billing.CreateBillRunApplet">Create Bill Run</a></li>
  <li><form method="get" action="StartPage.aspx"><input type="hidden" name="start" value="Welririx.Billing.CreateBillRunApplet" />
    Create Interim Bill Run for account key <input name="arg" size="6" /> <input type="submit" value="Open" /></form></li>
  <li><a id="BillRunLookup" href="StartPage.aspx?start=Welririx.Billing.BillRunLookupApplet">Bill Run Lookup</a></li>
  <li><form method="get" action="StartPage.aspx"><input type="hidden" name="start" value="Welririx.Billing.BillRunInfoviewerApplet" />
    Bill Run Infoviewer for run key <input name="arg" size="6" /> <input type="submit" value="Open" /></form></li>
</ul>
</body>
</html>
