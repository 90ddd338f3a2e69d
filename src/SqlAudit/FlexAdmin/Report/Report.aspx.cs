/*
 * Page_Load takes the report input from the session or from the saved report and builds its SQL
 * with getSql. It gets the rows through getDataFromSQLandFormat.getData, which applies the
 * custodian filter and the user's time zone, and has MyRDLC write the report definition into a
 * stream. The ReportViewer then receives the rows as DataSet1 along with that definition. Any
 * error is logged and sends the visitor to Error.aspx, while input without a report row shows an
 * empty viewer.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Microsoft.Reporting.WebForms;

// The report window (Report.aspx, ReportFrame.aspx): the report of the wizard's input kept in Session["ReportInput"],
// or with PK the saved report of that key, shown as step 4 of the wizard shows it.
public partial class Report : System.Web.UI.Page
{
    protected Label lblheader;
    protected ReportViewer rptViewer;

    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (Session["theme"] != null) Theme = Session["theme"].ToString();
        this.Title = "MaxBlox";
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        security sec = new security();
        // This redirect sits outside the try, so its thread abort is not caught and logged as an
        // error here.
        if (Session["userid"] == null || Session["userid"].ToString() == "")
            Response.Redirect(sec.SessionExpiryURL);
        try
        {
            DataSet dsInputInfo = (DataSet)Session["ReportInput"];
            // A PK in the URL takes priority over the wizard's input in the session.
            if (Request.QueryString["PK"] != null)
                dsInputInfo = getSavedReport(Request.QueryString["PK"]);
            // When there is no session input, or the custodian filter kept back a saved report,
            // the page stops here with an empty viewer.
            if (dsInputInfo == null || dsInputInfo.Tables["p_sy_report"].Rows.Count == 0)
                return;
            DataRow drReport = dsInputInfo.Tables["p_sy_report"].Rows[0];
            // An empty rpt_name falls back to rpt_id.
            string sReportName = drReport["rpt_name"].ToString() == "" ? drReport["rpt_id"].ToString() : drReport["rpt_name"].ToString();
            getDataFromSQLandFormat objData = new getDataFromSQLandFormat(getSql(dsInputInfo));
            DataTable dtData = objData.getData(ref dsInputInfo);
            MyRDLC myRDLC = new MyRDLC();
            MemoryStream memStr = null;
            float pageheight = 8.0f;
            myRDLC.GenerateReportFromDataset(dsInputInfo, ref memStr, ref pageheight);
            // ReportViewer matches a data source to the definition's dataset by name, so this name
            // must agree with the one used in the generated definition.
            rptViewer.LocalReport.DataSources.Add(new ReportDataSource("DataSet1", dtData));
            rptViewer.LocalReport.DisplayName = sReportName;
            rptViewer.LocalReport.LoadReportDefinition(memStr);
            lblheader.Text = sReportName;
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Report: Error : " + ex.Message);
            Response.Redirect("Error.aspx");
        }
    }

    // The saved rows of the report, in the tables of the wizard's input; none when the custodian filter keeps it from the user.
    private DataSet getSavedReport(string strPK)
    {
        HDDatabase hdd = new HDDatabase();
        SecurityFilter SF = new SecurityFilter();
        string strKey = strPK.Replace("'", "''");
        DataSet dsInput = new DataSet();
        // A failed filtered query leaves no table, so Tables[0] throws and Page_Load shows
        // Error.aspx. Each table is copied because a DataTable can belong to only one DataSet.
        dsInput.Tables.Add(SF.GetFilterDataset("select * from sy_report where af_row_id = '" + strKey + "'").Tables[0].Copy());
        dsInput.Tables[0].TableName = "p_sy_report";
        // The objects and attributes are read by rpt_id without the filter; if the report row was
        // filtered out, Page_Load stops before using them.
        dsInput.Tables.Add(hdd.GetDataTable("select * from sy_report_obj where rpt_id = '" + strKey + "'", "p_sy_report_obj").Copy());
        dsInput.Tables.Add(hdd.GetDataTable("select * from sy_report_att where rpt_id = '" + strKey + "'", "p_sy_report_att").Copy());
        return dsInput;
    }

    // The selected fields of the object's table, or the predefined query with its $name$ and #date# parameters left empty.
    private string getSql(DataSet dsInput)
    {
        HDDatabase hdd = new HDDatabase();
        // Only the first object row is used.
        string strObjectId = dsInput.Tables["p_sy_report_obj"].Rows[0]["object_id"].ToString().Replace("'", "''");
        if (dsInput.Tables["p_sy_report"].Rows[0]["rpt_base_object"].ToString().ToLower() == "true")
            return Regex.Replace(hdd.GetColumnValue("select report_base_sql from sy_report_sql where report_base_id = '" + strObjectId + "'"), @"\$[^$]*\$|#[^#]*#", "");
        string strTable = hdd.GetColumnValue("select object_table from sy_obj where object_id = '" + strObjectId + "'");
        string strFields = "";
        foreach (DataRow dr in dsInput.Tables["p_sy_report_att"].Rows)
            strFields += (strFields == "" ? "" : ", ") + "[" + strTable + "].[" + dr["attrib_id"].ToString() + "]";
        // For table T and attributes a and b, this gives "Select [T].[a], [T].[b] from T where
        // 1=1"; the "where 1=1" lets getData append " and (...)".
        return "Select " + strFields + " from " + strTable + " where 1=1";
    }
}
