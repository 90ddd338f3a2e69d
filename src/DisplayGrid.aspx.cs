/*
 * Page_Load sends a visitor without a session to the expiry page, stops with a message when the
 * menu is not granted, and loads the page set's pages. A request with DPK deletes through
 * deleteRecord and then redirects to the same list without DPK, so reloading the list does not
 * delete again. The header, the New link and the URL formats of the first three grid columns all
 * use the same edit URL, and the grid shows the filtered rows of the first page's table.
 */
using System;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

// The list of a page set's records (DisplayGrid.aspx?pgs_id=..&mn=..) that the user's custodian filter lets through,
// with View, Edit and Copy links to the menu's edit page; DPK=<key> deletes that record first.
public partial class DisplayGrid : System.Web.UI.Page
{
    protected Label lblmessage;
    protected Label lblheader;
    protected HyperLink lnkNew;
    protected GridView grdList;
    protected HtmlTable tblgrid;

    protected void Page_PreInit(object sender, EventArgs e)
    {
        // Page.Theme can only be set in PreInit or earlier; setting it later throws.
        if (Session["theme"] != null) Theme = Session["theme"].ToString();
        this.Title = "MaxBlox";
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        security sec = new security();
        // Response.Redirect ends the request by aborting the thread, so nothing below runs for a
        // visitor without a session.
        if (Session["userid"] == null || Session["userid"].ToString() == "")
            Response.Redirect(sec.SessionExpiryURL);
        string strPagesetId = Request.QueryString["pgs_id"] ?? "";
        string strMenuId = Request.QueryString["mn"] ?? "";
        if (!sec.checkObjectMenuAccess(strMenuId))
        {
            lblmessage.Text = "You do not have sufficient access permission.";
            tblgrid.Visible = false;
            return;
        }
        PageInfoLoad pageobj = new PageInfoLoad();
        DataSet dsePageInfo = pageobj.GetPageSetPageCtrlInfo(strPagesetId);
        if (Request.QueryString["DPK"] != null)
        {
            // Whether the delete happened, was refused or failed is not shown to the user; the
            // redirect follows in every case.
            deleteRecord(sec, dsePageInfo, strPagesetId, Request.QueryString["DPK"]);
            Response.Redirect("DisplayGrid.aspx?pgs_id=" + strPagesetId + "&mn=" + strMenuId);
        }
        try
        {
            HDDatabase hdd = new HDDatabase();
            lblheader.Text = new PageIcons().geticontextfrompageset(strPagesetId, 2) + "&nbsp;"
                + hdd.GetColumnValue("select pageset_name from sy_pgs where pageset_id = '" + strPagesetId.Replace("'", "''") + "'");
            // For edit page Edit.aspx, pgs_id P1 and mn M1, the New link is
            // "Edit.aspx?pgs_id=P1&mn=M1" and a row's View link is
            // "Edit.aspx?pgs_id=P1&mn=M1&PK=<key>&VMODE=1", with {0} filled from the column's data
            // field. Edit adds only PK, and Copy adds PK and CPY=0. The first three grid columns
            // must be HyperLinkFields: any other column throws, is logged below and leaves the
            // grid unbound.
            string strEditURL = new GenerateGrid().getEditPage(hdd, strMenuId) + "?pgs_id=" + strPagesetId + "&mn=" + strMenuId;
            lnkNew.NavigateUrl = strEditURL;
            ((HyperLinkField)grdList.Columns[0]).DataNavigateUrlFormatString = strEditURL + "&PK={0}&VMODE=1";
            ((HyperLinkField)grdList.Columns[1]).DataNavigateUrlFormatString = strEditURL + "&PK={0}";
            ((HyperLinkField)grdList.Columns[2]).DataNavigateUrlFormatString = strEditURL + "&PK={0}&CPY=0";
            SecurityFilter SF = new SecurityFilter();
            // Only the first page of the set supplies the table; SecurityFilter wraps the select
            // in the user's custodian filter.
            grdList.DataSource = SF.GetFilterDataset("select * from " + dsePageInfo.Tables["Page"].Rows[0]["page_table_name"].ToString());
            grdList.DataBind();
        }
        catch (Exception err)
        {
            // Any error leaves the page without grid rows and is only logged.
            LogWriter.WriteLog("DisplayGrid: Error: " + err.Message);
        }
    }

    // Deletes the record when the page set's rights allow it and the user may reach it.
    private void deleteRecord(security sec, DataSet dsePageInfo, string strPagesetId, string strPKValue)
    {
        try
        {
            bool bEditable, bCreate, bDelete;
            sec.getPagesetRights(strPagesetId, out bEditable, out bCreate, out bDelete);
            // Both the page set's delete right and the user's access to that record are needed;
            // otherwise nothing is deleted and no message is given.
            if (bDelete && sec.checkRecordAccess(strPKValue, strPagesetId))
            {
                Master DL = new Master();
                DL.ProcessOperation(dsePageInfo, strPKValue, "DELETE");
            }
        }
        catch (Exception err)
        {
            LogWriter.WriteLog("DisplayGrid deleteRecord: Error: " + err.Message);
        }
    }
}
