<%@ Control Language="C#" Inherits="UserControls_DeductorDeducteeDetails" %>
<asp:Label ID="lblDownload" runat="server" />
