<%@ Page Language="C#" MasterPageFile="~/app-frame.master" AutoEventWireup="true" CodeBehind="ReportWizard.aspx.cs" Inherits="ReportWizard" Title="Report Wizard" %>

<%@ Register Assembly="Microsoft.ReportViewer.WebForms" Namespace="Microsoft.Reporting.WebForms" TagPrefix="rsweb" %>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder3" runat="server">
<script language="javascript" src="../../../js/JScript.js" type="text/javascript"></script>
    <asp:Wizard ID="wz_Report" runat="server" Width="100%" ActiveStepIndex="0" DisplaySideBar="false" DisplayCancelButton="true" HeaderText="Report Wizard"
        OnNextButtonClick="wz_Report_NextButtonClick" OnPreviousButtonClick="wz_Report_PreviousButtonClick" OnCancelButtonClick="wz_Report_CancelButtonClick"
        OnFinishButtonClick="wizReport_FinishButtonClick" OnActiveStepChanged="wz_Report_ActiveStepChanged">
        <HeaderTemplate>
            <table width="100%" cellpadding="0" cellspacing="0" border="0">
                <tr>
                    <td class="pgForm_title"><asp:Label ID="Label3" runat="server" Text="Report Wizard"></asp:Label></td>
                    <td class="pgForm_title" align="right"><asp:ImageButton ID="imgNewWindow1" runat="server" ImageUrl="Images/newwindow.gif" ToolTip="Open in a new window" CausesValidation="false" OnClick="imgNewWindow_Click" /></td>
                </tr>
            </table>
        </HeaderTemplate>
        <WizardSteps>
            <asp:WizardStep ID="Step1" runat="server" Title="Report" StepType="Start">
                <table width="100%" border="0">
                    <tr><td colspan="2" class="Dynamic_PageHeaderRow"><asp:Label ID="Label12" runat="server" Text="Step 1 of 4: Report" CssClass="Controllabelfont"></asp:Label></td></tr>
                    <tr><td colspan="2"><asp:Label ID="Label11" runat="server" Text="Name the report and choose its type and its source." CssClass="controlfont"></asp:Label></td></tr>
                    <tr>
                        <td style="width: 20%"><asp:Label ID="Label14" runat="server" Text="Report Id" CssClass="Controllabelfont"></asp:Label></td>
                        <td><asp:TextBox ID="txt_Report_Id" runat="server" CssClass="controlfont" ReadOnly="true"></asp:TextBox></td>
                    </tr>
                    <tr>
                        <td><asp:Label ID="Label1" runat="server" Text="Report Name" CssClass="Controllabelfont"></asp:Label></td>
                        <td><asp:TextBox ID="txtReportName" runat="server" CssClass="controlfont" Width="250px"></asp:TextBox>
                            <img alt="Required Field" src="../../../Images/star.gif" />
                            <asp:RequiredFieldValidator ID="rqdReportName" runat="server" ControlToValidate="txtReportName" ErrorMessage="Please enter the report name" CssClass="mbErrorMessage"></asp:RequiredFieldValidator></td>
                    </tr>
                    <tr>
                        <td><asp:Label ID="Label2" runat="server" Text="Description" CssClass="Controllabelfont"></asp:Label></td>
                        <td><asp:TextBox ID="txtReportDesc" runat="server" CssClass="controlfont" Width="250px" TextMode="MultiLine"></asp:TextBox></td>
                    </tr>
                    <tr>
                        <td><asp:Label ID="Label4" runat="server" Text="Report Type" CssClass="Controllabelfont"></asp:Label></td>
                        <td><asp:RadioButton ID="rbTabular" runat="server" GroupName="ReportType" Text="Tabular" Checked="true" CssClass="controlfont" OnCheckedChanged="rbTabular_CheckedChanged" />
                            <asp:RadioButton ID="rbMatrix" runat="server" GroupName="ReportType" Text="Matrix" CssClass="controlfont" OnCheckedChanged="rbMatrix_CheckedChanged" />
                            <asp:RadioButton ID="rbMasterDetail" runat="server" GroupName="ReportType" Text="Master-Detail" CssClass="controlfont" OnCheckedChanged="rbMasterDetail_CheckedChanged" /></td>
                    </tr>
                    <tr>
                        <td><asp:Label ID="Label5" runat="server" Text="Source" CssClass="Controllabelfont"></asp:Label></td>
                        <td><asp:RadioButton ID="rbAllObjects" runat="server" GroupName="Source" Text="All Objects" Checked="true" AutoPostBack="true" CssClass="controlfont" OnCheckedChanged="rbAllObjects_CheckedChanged" />
                            <asp:RadioButton ID="rbPredefinedObjects" runat="server" GroupName="Source" Text="Predefined Queries" AutoPostBack="true" CssClass="controlfont" OnCheckedChanged="rbPredefinedObjects_CheckedChanged" /></td>
                    </tr>
                    <tr>
                        <td><asp:Label ID="Label16" runat="server" Text="Owner" CssClass="Controllabelfont"></asp:Label></td>
                        <td id="tdownerid" runat="server"><asp:TextBox ID="txt_owner_id" runat="server" CssClass="controlfont"></asp:TextBox>
                            <asp:Image ID="imgsearch" runat="server" ImageUrl="Images/search.gif" AlternateText="Look up" />
                            <asp:HiddenField ID="owner_id" runat="server" /></td>
                    </tr>
                    <tr><td colspan="2"><asp:Button ID="btnFinishStep1" runat="server" Text="Finish" OnClick="btnFinish_Click" /></td></tr>
                </table>
            </asp:WizardStep>
            <asp:WizardStep ID="Step2" runat="server" Title="Fields">
                <table width="100%" border="0">
                    <tr><td colspan="3" class="Dynamic_PageHeaderRow"><asp:Label ID="Label13" runat="server" Text="Step 2 of 4: Fields" CssClass="Controllabelfont"></asp:Label></td></tr>
                    <tr><td colspan="3"><asp:Label ID="lblMsgStep2" runat="server" CssClass="controlfont"></asp:Label></td></tr>
                    <tr>
                        <td colspan="3"><asp:Label ID="lbl_Object" runat="server" Text="Choose base object" CssClass="Controllabelfont"></asp:Label>
                            <asp:DropDownList ID="cmbObject" runat="server" CssClass="controlfont" AutoPostBack="true" OnSelectedIndexChanged="cmbObject_SelectedIndexChanged"></asp:DropDownList>
                            <asp:Label ID="lblDesc" runat="server" CssClass="controlfont"></asp:Label></td>
                    </tr>
                    <tr><td colspan="3"><asp:Label ID="Label6" runat="server" Text="Fields" CssClass="Controllabelfont"></asp:Label></td></tr>
                    <tr>
                        <td style="width: 40%"><asp:ListBox ID="lstFields" runat="server" CssClass="controlfont" Rows="10" Width="100%"></asp:ListBox></td>
                        <td align="center" style="width: 10%">
                            <asp:ImageButton ID="imgSelectAll" runat="server" ImageUrl="Images/selectall.gif" ToolTip="Select all" OnClick="imgSelectAll_Click" /><br />
                            <asp:ImageButton ID="imgSelect" runat="server" ImageUrl="Images/select.gif" ToolTip="Select" OnClick="imgSelect_Click" /><br />
                            <asp:ImageButton ID="imgUnselect" runat="server" ImageUrl="Images/unselect.gif" ToolTip="Unselect" OnClick="imgUnselect_Click" /><br />
                            <asp:ImageButton ID="imgUnselectAll" runat="server" ImageUrl="Images/unselectall.gif" ToolTip="Unselect all" OnClick="imgUnselectAll_Click" /></td>
                        <td style="width: 40%"><asp:ListBox ID="lstSelectedFields" runat="server" CssClass="controlfont" Rows="10" Width="100%"></asp:ListBox></td>
                        <td align="center">
                            <asp:ImageButton ID="imgUp" runat="server" ImageUrl="Images/up.gif" ToolTip="Move up" OnClick="imgUp_Click" /><br />
                            <asp:ImageButton ID="imgDown" runat="server" ImageUrl="Images/down.gif" ToolTip="Move down" OnClick="imgDown_Click" /></td>
                    </tr>
                    <tr><td colspan="3"><asp:Label ID="lblFieldsMsg" runat="server" CssClass="mbErrorMessage"></asp:Label></td></tr>
                    <tr><td colspan="3"><asp:Button ID="btnFinishStep2" runat="server" Text="Finish" OnClick="btnFinish_Click" /></td></tr>
                </table>
            </asp:WizardStep>
            <asp:WizardStep ID="Step3" runat="server" Title="Captions">
                <table width="100%" border="0">
                    <tr><td colspan="3" class="Dynamic_PageHeaderRow"><asp:Label ID="Label15" runat="server" Text="Step 3 of 4: Captions" CssClass="Controllabelfont"></asp:Label></td></tr>
                    <tr><td colspan="3"><asp:Label ID="lblMsgStep3" runat="server" CssClass="controlfont"></asp:Label>
                        <asp:Label ID="lblMessage" runat="server" CssClass="mbMessage"></asp:Label></td></tr>
                    <tr class="Grid_Header">
                        <td><asp:Label ID="Label7" runat="server" Text="Field Id"></asp:Label></td>
                        <td><asp:Label ID="Label8" runat="server" Text="Field"></asp:Label></td>
                        <td><asp:Label ID="Label9" runat="server" Text="Caption"></asp:Label><asp:Label ID="Label10" runat="server" Text=""></asp:Label></td>
                    </tr>
                    <tr><td colspan="3"><table id="tblProperties" runat="server" width="100%" cellspacing="0"></table></td></tr>
                </table>
                <table id="Table1" runat="server" width="100%">
                    <tr><td id="td_Field" runat="server" align="center">
                        <asp:Button ID="btnView" runat="server" Text="View" OnClick="btnView_Click" />
                        <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
                        <asp:Button ID="btnUpdate" runat="server" Text="Update" OnClick="btnUpdate_Click" />
                        <asp:Button ID="btnFinishStep3" runat="server" Text="Finish" OnClick="btnFinish_Click" /></td></tr>
                </table>
            </asp:WizardStep>
            <asp:WizardStep ID="Step4" runat="server" Title="Report" StepType="Finish">
                <table width="100%" border="0">
                    <tr><td id="td_param" runat="server"></td></tr>
                    <tr><td><asp:Button ID="btn_Generate" runat="server" Text="Generate" Visible="false" OnClick="btn_Generate_Click" />
                        <asp:Label ID="lblmessage2" runat="server" CssClass="mbErrorMessage"></asp:Label></td></tr>
                    <tr><td><asp:Label ID="lbFF" runat="server" Text="File Format" CssClass="Controllabelfont" Visible="false"></asp:Label>
                        <asp:DropDownList ID="ddlFileFormat" runat="server" CssClass="controlfont" Visible="false" AutoPostBack="true" OnSelectedIndexChanged="ddlFileFormat_SelectedIndexChanged">
                            <asp:ListItem Text="" Value=""></asp:ListItem>
                            <asp:ListItem Text="Excel" Value="Excel"></asp:ListItem>
                            <asp:ListItem Text="PDF" Value="PDF"></asp:ListItem>
                        </asp:DropDownList>
                        <asp:LinkButton ID="lnkExport" runat="server" Text="Export" Visible="false" OnClick="btnExport_Click"></asp:LinkButton>
                        <asp:LinkButton ID="lnkPrint" runat="server" Text="Print" OnClick="lnkPrint_Click"></asp:LinkButton>
                        <asp:ImageButton ID="imgNewWindow" runat="server" ImageUrl="Images/newwindow.gif" ToolTip="Open in a new window" OnClick="imgNewWindow_Click" /></td></tr>
                    <tr><td><rsweb:ReportViewer ID="rptViewer" runat="server" Width="100%"></rsweb:ReportViewer>
                        <asp:SqlDataSource ID="SqlDataSource1" runat="server"></asp:SqlDataSource>
                        <asp:HiddenField ID="hfRName" runat="server" /></td></tr>
                </table>
            </asp:WizardStep>
        </WizardSteps>
    </asp:Wizard>
    <asp:HiddenField ID="hf_af_row_id" runat="server" />
</asp:Content>
