<%@ Control Language="C#" Inherits="UserControls_DealCheck" %>
<table>
    <tr><td>Reference:</td><td><asp:Label ID="lblReference" runat="server" /></td></tr>
    <tr><td>File:</td><td><asp:Label ID="lblFile" runat="server" /></td></tr>
    <tr><td>Status:</td><td><asp:Label ID="lblStatus" runat="server" /></td></tr>
</table>
