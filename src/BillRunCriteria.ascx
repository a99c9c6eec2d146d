<%@ Control Language="C#" %>
<p class="note">The run bills every account that matches all the criteria given below.</p>
