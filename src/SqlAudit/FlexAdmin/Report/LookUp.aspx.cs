/*
 * Page_Load reads the bind's SQL through BindControl.GetBindSql, runs it, and writes one table row
 * with one link per result row into ltlValues. Errors are logged and leave the list empty.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;

// The look-up window of a bind (LookUp.aspx?bind_id=..): its values, each choosing its text (fld) and value (val)
// for the page that opened it (setlookupvalue in js/JScript.js).
public partial class LookUp : System.Web.UI.Page
{
    protected Literal ltlValues;

    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (Session["theme"] != null) Theme = Session["theme"].ToString();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        security sec = new security();
        if (Session["userid"] == null || Session["userid"].ToString() == "")
            Response.Redirect(sec.SessionExpiryURL);
        try
        {
            HDDatabase hdd = new HDDatabase();
            BindControl bc = new BindControl();
            // val is attribute-encoded and read back with getAttribute, and fld is HTML-encoded
            // and read back as textContent. Both therefore reach setlookupvalue as stored, quotes
            // and markup included, without being written into the script.
            string strRows = "";
            // A missing or unknown bind_id gives an empty query, which fails and is logged inside
            // HDDatabase, so the list stays empty.
            foreach (DataRow dr in hdd.GetDataTable(bc.GetBindSql(Request.QueryString["bind_id"] ?? "")).Rows)
                strRows += "<tr><td><a href=\"#\" data-val=\"" + HttpUtility.HtmlAttributeEncode(dr["val"].ToString())
                    + "\" onclick=\"return setlookupvalue(this.textContent, this.getAttribute('data-val'));\">" + HttpUtility.HtmlEncode(dr["fld"].ToString()) + "</a></td></tr>";
            ltlValues.Text = strRows;
        }
        catch (Exception err)
        {
            LogWriter.WriteLog("LookUp: Error: " + err.Message);
        }
    }
}
