<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="Jalsano.TDS.Portal.Correction_Status" Title="Batch Status" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<script type="text/javascript">
    // Polls the page by callback until the job is done ("1" in field 0), then takes the action:
    // "redirect" goes to the address in field 2. Fields 3 to 12 are the page's result slots.
    function BatchPoll() {
        if (typeof BatchCallServer == 'function' && document.getElementById('<%= whileLoop.ClientID %>').value == '0') {
            BatchCallServer('poll');
        }
    }
    function BatchCallResult(result) {
        var fields = result == null ? [] : result.split('|');
        if (fields.length > 10 && fields[10] != '') {
            document.getElementById('batchErrorLog').innerHTML = fields[10].split('#').join('<br/>');
        }
        if (fields[0] == '1') {
            document.getElementById('<%= ProgressEnd.ClientID %>').value = '1';
            document.getElementById('<%= whileLoop.ClientID %>').value = '1';
            if (fields[1] == 'redirect' && fields[2] != '') {
                window.location.href = fields[2];
            }
        } else {
            window.setTimeout(BatchPoll, 3000);
        }
    }
    window.onload = function () { window.setTimeout(BatchPoll, 1000); };
</script>
<div>
    <asp:Label ID="lbl_BatchName" runat="server" />
    <br />
    <asp:Label ID="lblNilChallan" runat="server" />
    <br />
    <asp:Label ID="lblProgress" runat="server" Text="Please wait..." Visible="false" />
    <div id="batchErrorLog"></div>
    <asp:HiddenField ID="ProgressEnd" runat="server" Value="0" />
    <asp:HiddenField ID="whileLoop" runat="server" Value="0" />
</div>
</asp:Content>
