<%@ Page Language="C#" Inherits="Welririx.Search.SearchPage" %>
<%-- Stand-in for the maker's search page: the search nav bar and the search applet's control. --%>
<!DOCTYPE html>
<html>
<head runat="server"><title>Search</title><link rel="stylesheet" href="site.css" /></head>
<body>
<form id="form1" runat="server">
<wx:NavigationBar ID="SearchDefaultNavBar" runat="server">
  <wx:Button ID="SearchSearchButton" runat="server" Text="Search" Rule="PerformSearch" />
  <wx:Button ID="SearchSelectButton" runat="server" Text="Select" Rule="SelectResults" />
  <wx:Button ID="SearchClearButton" runat="server" Text="Clear" Rule="ClearSearch" />
  <wx:Button ID="SearchCloseButton" runat="server" Text="Close" Rule="CloseView" />
</wx:NavigationBar>
<wx:UserControlContainer ID="uccSearch" runat="server" />
</form>
</body>
</html>
