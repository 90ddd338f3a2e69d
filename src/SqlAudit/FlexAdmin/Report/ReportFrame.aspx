<%@ Page Language="C#" MasterPageFile="~/app-frame.master" AutoEventWireup="true" CodeBehind="Report.aspx.cs" Inherits="Report" Title="Report" %>

<%@ Register Assembly="Microsoft.ReportViewer.WebForms" Namespace="Microsoft.Reporting.WebForms" TagPrefix="rsweb" %>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder3" runat="server">
    <div class="pgForm_title"><asp:Label ID="lblheader" runat="server"></asp:Label></div>
    <rsweb:ReportViewer ID="rptViewer" runat="server" Width="100%"></rsweb:ReportViewer>
</asp:Content>
