<%@ Control Language="C#" %>
<p class="note">Account selection</p>
