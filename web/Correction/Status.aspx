<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="Correction_Status" Title="Correction Status" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<script type="text/javascript">
    function postBackWith(argument) {
        __doPostBack('', argument);
    }
    function ShowConfirmForFile() {
        if (confirm('The selected file is ' + document.getElementById('<%= hdnNoOfDays.ClientID %>').value + ' day(s) old. Do you want to continue?')) {
            postBackWith('doPostBack');
        }
    }
    function doPostBack() {
        if (confirm('TAN in the file (' + document.getElementById('<%= hdntdsTAN.ClientID %>').value + ') differs from the deductor TAN (' + document.getElementById('<%= hdnDeductorTAN.ClientID %>').value + '). Do you want to continue?')) {
            postBackWith('postback');
        }
    }
    function ShowConfirmForRRNo() {
        if (confirm('The RR number of the file has already been used for a correction. Do you want to continue?')) {
            postBackWith('ReviseRRNo');
        }
    }
    function ShowConfirmForTAN() {
        if (confirm('TAN in the file (' + document.getElementById('<%= hdntdsTAN.ClientID %>').value + ') differs from the deductor TAN (' + document.getElementById('<%= hdnDeductorTAN.ClientID %>').value + '). Do you want to continue?')) {
            postBackWith('TAN');
        }
    }
    function Show27A() {
        document.getElementById('<%= pnlPopUp27A.ClientID %>').style.display = 'block';
        CallServer('Form27A', '');
        return false;
    }
    function GetResult(result, context) {
        if (!result) {
            return;
        }
        var values = result.split('|');
        document.getElementById('<%= txtMediaUsed.ClientID %>').value = values[0] || '';
        document.getElementById('<%= txtNoOfMedia.ClientID %>').value = values[1] || '';
        document.getElementById('<%= txtPlace.ClientID %>').value = values[2] || '';
        document.getElementById('<%= txtDate.ClientID %>').value = values[3] || '';
    }
</script>
<% Page.ClientScript.GetPostBackEventReference(this, string.Empty); %>
<asp:HiddenField ID="hdnFinYear" runat="server" />
<asp:HiddenField ID="hdnReviseNumber" runat="server" />
<asp:HiddenField ID="hdnIsValidEReturn" runat="server" />
<asp:HiddenField ID="hdnAckNo" runat="server" />
<asp:HiddenField ID="hdnProcess" runat="server" Value="0" />
<asp:HiddenField ID="hdntdsTAN" runat="server" />
<asp:HiddenField ID="hdnDeductorTAN" runat="server" />
<asp:HiddenField ID="hdnNoOfDays" runat="server" Value="0" />
<asp:HiddenField ID="hdnOrgPRN" runat="server" />
<asp:HiddenField ID="hdnPrePRN" runat="server" />
<asp:HiddenField ID="hdnFiledDate" runat="server" />
<asp:HiddenField ID="hdnDeletedRecordsCount" runat="server" />
<asp:HiddenField ID="hdnIsCorrectionStarted" runat="server" />
<asp:HiddenField ID="hdnC9Found" runat="server" />
<asp:HiddenField ID="hdnisUpdated" runat="server" />
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
<Triggers>
    <asp:PostBackTrigger ControlID="btnUpload" />
    <asp:PostBackTrigger ControlID="btnCorrectioneReturn" />
</Triggers>
<ContentTemplate>
<asp:Timer ID="timer1" runat="server" Interval="60000" Enabled="false" OnTick="timer1_OnTick" />
<table>
    <tr>
        <td>Status:</td><td><asp:Label ID="lblStatus" runat="server" /></td>
        <td>Corrections:</td><td><asp:Label ID="lblCorrCount" runat="server" /></td>
        <td><asp:Button ID="btnStart" runat="server" Text="Start" OnClick="btnStart_Click" Visible="false" /></td>
    </tr>
    <tr id="rowUpload" runat="server">
        <td>Consolidated file (.tds or .zip):</td>
        <td colspan="3"><asp:FileUpload ID="fupCorrection" runat="server" /></td>
    </tr>
    <tr>
        <td colspan="5">
            <asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" />
            <asp:LinkButton ID="lnkErrors" runat="server" Visible="false" OnClick="lnkErrors_Click">View Error(s)</asp:LinkButton>
        </td>
    </tr>
    <tr id="rowInfo" runat="server">
        <td colspan="5">
            <fieldset id="Fieldset1" runat="server">
                <legend id="fileInfo" runat="server">File Information</legend>
                <asp:Label ID="lblMsg" runat="server" />
                <table>
                    <tr><td>TAN:</td><td><asp:Label ID="lblTAN" runat="server" /></td><td>File date:</td><td><asp:Label ID="lblDate" runat="server" /></td></tr>
                    <tr><td>Form:</td><td><asp:Label ID="lblForm" runat="server" /></td><td>Financial year:</td><td><asp:Label ID="lblFinYear" runat="server" /></td></tr>
                    <tr><td>Quarter:</td><td><asp:Label ID="lblQuarter" runat="server" /></td><td>Original RR number:</td><td><asp:Label ID="lblOrgPRN" runat="server" /></td></tr>
                    <tr><td>Challans:</td><td><asp:Label ID="lblChallanCount" runat="server" /></td><td>Previous RR number:</td><td><asp:Label ID="lblPrePRN" runat="server" /></td></tr>
                    <tr><td>Deductions:</td><td><asp:Label ID="lblDeductionCount" runat="server" /></td><td></td><td></td></tr>
                </table>
            </fieldset>
        </td>
    </tr>
</table>
<asp:Panel ID="pnlCorrection" runat="server">
    <asp:Panel ID="navPanel" runat="server">
        <asp:Button ID="btnDeductor" runat="server" Text="Deductor" OnClick="btnDeductor_Click" />
        <asp:Button ID="btnChallan" runat="server" Text="Challan" OnClick="btnChallan_Click" />
        <asp:Button ID="btnMaster" runat="server" Text="Deductee" OnClick="btnMaster_Click" />
        <asp:Button ID="btnPANUpdate" runat="server" Text="PAN Update" OnClick="btnPANUpdate_Click" />
        <asp:Button ID="btnDeduction" runat="server" Text="Deduction" OnClick="btnDeduction_Click" />
        <asp:Button ID="btnDisplayLinkedChallans" runat="server" Text="Linked Challans" OnClick="btnDisplayLinkedChallans_Click" />
        <asp:Button ID="btnSalary" runat="server" Text="Salary" OnClick="btnSalary_Click" />
    </asp:Panel>
    <table>
        <tr><th>Category</th><th>Description</th></tr>
        <asp:Repeater ID="rptCorrectionSummary" runat="server">
            <ItemTemplate>
                <tr>
                    <td><asp:Label ID="lblCategory" runat="server" Text='<%# Eval("Category") %>' /></td>
                    <td><%# Eval("Description") %></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
    <table>
        <tr>
            <td>Challan input file (.csi):</td>
            <td><asp:FileUpload ID="fileUpload" runat="server" /></td>
            <td><asp:CheckBox ID="chkCIN" runat="server" Text="Download the challan input file" /></td>
        </tr>
        <tr>
            <td colspan="3">
                <asp:Button ID="btnCorrectioneReturn" runat="server" Text="Generate Correction e-Return" OnClick="btnCorrectioneReturn_Click" />
                <asp:Button ID="btnGetFiles" runat="server" Text="Get Files" OnClick="btnGetFiles_Click" />
                <asp:Button ID="btnUpdate" runat="server" Text="Update" OnClick="btnUpdate_Click" />
                <input type="button" value="Form 27A" onclick="return Show27A();" />
                <asp:Label ID="lblProcess" runat="server" />
            </td>
        </tr>
        <tr>
            <td colspan="3">
                <asp:HyperLink ID="hlnkOpenOutput" runat="server" Target="_blank" Visible="false">Correction statement</asp:HyperLink>
                <asp:HyperLink ID="hlnkDownloadFvu" runat="server" Visible="false">Download FVU</asp:HyperLink>
                <asp:HyperLink ID="hlnkDownloadFVUZip" runat="server" Visible="false">Download FVU zip</asp:HyperLink>
                <asp:HyperLink ID="hlnkStatisticsRpt" runat="server" Target="_blank" Visible="false">Statistics report</asp:HyperLink>
                <asp:HyperLink ID="hlnkHtmlError" runat="server" Target="_blank" Visible="false">Error report</asp:HyperLink>
                <asp:HyperLink ID="lnkForm27A" runat="server" Target="_blank" Visible="false">Form 27A</asp:HyperLink>
            </td>
        </tr>
    </table>
</asp:Panel>
<asp:Panel ID="pnlPopUp27A" runat="server" style="display:none">
    <table>
        <tr><td>Media used:</td><td><asp:TextBox ID="txtMediaUsed" runat="server" /></td></tr>
        <tr><td>Number of media:</td><td><asp:TextBox ID="txtNoOfMedia" runat="server" /></td></tr>
        <tr><td>Place:</td><td><asp:TextBox ID="txtPlace" runat="server" /></td></tr>
        <tr><td>Date (dd/mm/yyyy):</td><td><asp:TextBox ID="txtDate" runat="server" /></td></tr>
        <tr><td colspan="2">
            <asp:Button ID="btnPreview" runat="server" Text="Preview" OnClick="btnPreview_Click" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClientClick="this.parentNode.parentNode.parentNode.parentNode.parentNode.style.display='none'; return false;" />
        </td></tr>
    </table>
</asp:Panel>
<%-- Data entry (begin) --%>
<%@ Register Src="~/UserControls/DealCheck.ascx" TagPrefix="uc" TagName="DealCheck" %>
<%@ Register Src="~/UserControls/DeductorDeducteeDetails.ascx" TagPrefix="uc" TagName="DeductorDeducteeDetails" %>
<asp:Panel ID="pnlDataEntry" runat="server">
    <fieldset>
        <legend>Correction statement acknowledgement</legend>
        <table>
            <tr><td>Token number:</td><td><asp:TextBox ID="txtCorrectionTokenNo" runat="server" /></td></tr>
            <tr><td>Acknowledgement file path (.zip):</td><td><asp:TextBox ID="txtFilePath" runat="server" /></td></tr>
            <tr><td>Acknowledgement file:</td><td><asp:FileUpload ID="rFile" runat="server" /></td></tr>
            <tr><td>Number of records:</td><td><asp:TextBox ID="txtCorrectionMonths" runat="server" /></td></tr>
            <tr><td colspan="2"><asp:Button ID="btnSave" runat="server" Text="Upload Acknowledgement" OnClick="btnSave_Click" OnInit="DataEntryPostBackControl_Init" /></td></tr>
        </table>
        <uc:DealCheck ID="ucDealCheck" runat="server" />
    </fieldset>
    <fieldset>
        <legend>Correction data</legend>
        <table>
            <tr><td>Data file (.txt):</td><td><asp:FileUpload ID="fuTextData" runat="server" /></td></tr>
            <tr><td colspan="2">
                <asp:Button ID="btnAddData" runat="server" Text="Import Data" OnClick="btnAddData_Click" OnInit="DataEntryPostBackControl_Init" />
                <asp:Button ID="btnView" runat="server" Text="Download Correction File" OnClick="btnView_Click" OnInit="DataEntryPostBackControl_Init" />
                <asp:Button ID="btnDelete" runat="server" Text="Delete Data" OnClick="btnDelete_Click" OnClientClick="return confirm('Delete the imported correction data?');" />
            </td></tr>
        </table>
    </fieldset>
    <fieldset>
        <legend>Challans and deductees from TRACES</legend>
        <uc:DeductorDeducteeDetails ID="deductorDeducteeDetails" runat="server" />
        <asp:Button ID="btnNext" runat="server" Text="Download Challans and Deductees" OnClick="btnNext_Click" />
    </fieldset>
</asp:Panel>
<%-- Data entry (end) --%>
</ContentTemplate>
</asp:UpdatePanel>
</asp:Content>
