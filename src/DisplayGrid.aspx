<%@ Page Language="C#" MasterPageFile="~/app-frame.master" AutoEventWireup="true" CodeBehind="DisplayGrid.aspx.cs" Inherits="DisplayGrid" Title="MaxBlox" %>

<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder3" runat="server">
    <asp:Label ID="lblmessage" runat="server" CssClass="controlfont"></asp:Label>
    <table id="tblgrid" runat="server" width="100%" border="0">
        <tr>
            <td class="pgForm_title"><asp:Label ID="lblheader" runat="server"></asp:Label></td>
            <td class="pgForm_title" align="right"><asp:HyperLink ID="lnkNew" runat="server" Text="New"></asp:HyperLink></td>
        </tr>
        <tr>
            <td colspan="2">
                <asp:GridView ID="grdList" runat="server" EnableViewState="false" Width="100%" CssClass="controlfont" HeaderStyle-CssClass="Grid_Header" RowStyle-CssClass="Grid_Row0" AlternatingRowStyle-CssClass="Grid_Row1">
                    <Columns>
                        <asp:HyperLinkField Text="View" DataNavigateUrlFields="af_row_id" />
                        <asp:HyperLinkField Text="Edit" DataNavigateUrlFields="af_row_id" />
                        <asp:HyperLinkField Text="Copy" DataNavigateUrlFields="af_row_id" />
                    </Columns>
                </asp:GridView></td>
        </tr>
    </table>
</asp:Content>
