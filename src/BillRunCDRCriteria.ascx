<%@ Control Language="C#" %>
<p class="note">A CDR run bills the call detail records of its billing period; no account criterion is needed.</p>
