/*
 * Answers access questions for the signed-in user from session values and the sy_obj_rights table:
 * object rights, menu access, record access and page-set rights. The last three use the object or
 * table of the page set's first page, found through PageInfoLoad. The user id afadmin passes every
 * right check without a query. The class also builds the session-expiry redirect URL and logs menu
 * clicks with a parameterized insert, writing failures to the log instead of throwing.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;

public class security
{
    // The sign-in page, with the page to come back to.
    public string SessionExpiryURL
    {
        // RawUrl is URL-encoded so its own query string stays inside ReturnUrl.
        get { return ConfigurationManager.AppSettings["SessionExpiryURL"] + "?ReturnUrl=" + HttpUtility.UrlEncode(HttpContext.Current.Request.RawUrl); }
    }

    /// <summary>
    /// A missing session value becomes "", and quotes are doubled so the result can sit inside a
    /// SQL string literal.
    /// </summary>
    private string getSession(string key)
    {
        object value = HttpContext.Current.Session[key];
        return value == null ? "" : value.ToString().Replace("'", "''");
    }

    private bool isAdmin()
    {
        return getSession("userid") == "afadmin";
    }

    // The right (read, create, edit, delete, change_owner) of the signed-in user on an object.
    public bool getObjectRightsForUser(string strObjectId, string strRight)
    {
        if (isAdmin())
            return true;
        HDDatabase hdd = new HDDatabase();
        // Quotes are removed from strRight because it becomes part of a column name, so "read"
        // selects right_read.
        string strValue = hdd.GetColumnValue("select right_" + strRight.Replace("'", "") + " from sy_obj_rights where user_id = '" + getSession("user_afrowid")
            + "' and object_id = '" + (strObjectId ?? "").Replace("'", "''") + "'");
        // A right is granted only for a stored 1 or true, in any letter case; any other value
        // denies it.
        return strValue == "1" || strValue.ToLower() == "true";
    }

    // A column of the page set's first page.
    private string getPagesetPage(string strPagesetId, string strColumn)
    {
        // The first page in member order, since the Page table is ordered by M.seq; "" when the
        // page set has no pages.
        DataTable dtPage = new PageInfoLoad().GetPageSetPageCtrlInfo(strPagesetId).Tables["Page"];
        return dtPage.Rows.Count == 0 ? "" : dtPage.Rows[0][strColumn].ToString();
    }

    public bool checkObjectMenuAccess(string strMenuId)
    {
        HDDatabase hdd = new HDDatabase();
        string strPagesetId = hdd.GetColumnValue("select pageset_id from sy_mnu where menu_id = '" + strMenuId.Replace("'", "''") + "'");
        // A menu with no page set is denied.
        if (strPagesetId == "")
            return false;
        // Menu access is the read right on the object of the page set's first page.
        return getObjectRightsForUser(getPagesetPage(strPagesetId, "object_id"), "read");
    }

    // The record is in the page set's table and the user's custodian filter lets it through.
    public bool checkRecordAccess(string strPK, string strPagesetId)
    {
        // An unknown page set, or one without pages, is denied.
        string strTable = getPagesetPage(strPagesetId, "page_table_name");
        if (strTable == "")
            return false;
        SecurityFilter SF = new SecurityFilter();
        // Access holds only when the filtered query returns at least one row.
        DataSet dse = SF.GetFilterDataset("select * from " + strTable + " where af_row_id = '" + strPK.Replace("'", "''") + "'");
        return dse.Tables.Count > 0 && dse.Tables[0].Rows.Count > 0;
    }

    public void logMenuClick(string strMenuId)
    {
        try
        {
            HDDatabase hdd = new HDDatabase();
            // Values go in as parameters; the key is a new 16-digit random id and the time is UTC
            // text.
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("insert into sy_mnu_log (af_row_id, menu_id, user_id, clicked_at) values (@af_row_id, @menu_id, @user_id, @clicked_at)");
            cmd.Parameters.AddWithValue("@af_row_id", new ScreenReader().getHashKey());
            cmd.Parameters.AddWithValue("@menu_id", strMenuId);
            cmd.Parameters.AddWithValue("@user_id", getSession("user_afrowid"));
            cmd.Parameters.AddWithValue("@clicked_at", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
            hdd.ExecuteCmdObj(cmd);
        }
        catch (Exception err)
        {
            LogWriter.WriteLog("logMenuClick: Error: " + err.Message);
        }
    }

    /// <summary>
    /// Each right is a separate query, and for afadmin all three are true.
    /// </summary>
    public void getPagesetRights(string strPagesetId, out bool bEdit, out bool bCreate, out bool bDelete)
    {
        string strObjectId = getPagesetPage(strPagesetId, "object_id");
        bEdit = getObjectRightsForUser(strObjectId, "edit");
        bCreate = getObjectRightsForUser(strObjectId, "create");
        bDelete = getObjectRightsForUser(strObjectId, "delete");
    }

    public bool getRightsForMRUObjects(string strPagesetId, string strRight)
    {
        return getObjectRightsForUser(getPagesetPage(strPagesetId, "object_id"), strRight);
    }
}
