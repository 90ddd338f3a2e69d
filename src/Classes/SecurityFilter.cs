using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

public class SecurityFilter
{
    private const string strAdminOwner = "e51e0327224a2eb9";

    /// <summary>
    /// Returns the session value with single quotes doubled, for use inside a SQL string literal;
    /// "" when the key is unset.
    /// </summary>
    private string getUser(string key)
    {
        object value = HttpContext.Current.Session[key];
        return value == null ? "" : value.ToString().Replace("'", "''");
    }

    // True for afadmin only.
    public string QueryForAFAdmin()
    {
        // Both sides are literals, so the server sees a constant true or false that can be joined
        // with OR.
        return "'" + getUser("userid") + "' = 'afadmin'";
    }

    // afadmin: none; custodian filter "mr": rows owned by the user; "ar", the anonymous user or none: rows not owned by afadmin.
    public string QueryForCustodianFilter()
    {
        string strCondition = getCondition("owner_id");
        // Begins with "or" so it can follow QueryForAFAdmin inside one pair of parentheses. For
        // afadmin it is "", leaving only that constant test.
        return strCondition == "" ? "" : "or " + strCondition;
    }

    private string getCondition(string strColumn)
    {
        if (getUser("userid") == "afadmin")
            return "";
        HDDatabase hdd = new HDDatabase();
        // A missing user row gives "", which falls through to the rule that excludes
        // strAdminOwner.
        string strFilter = hdd.GetColumnValue("select custodian_filter from sy_usr where af_row_id = '" + getUser("user_afrowid") + "'").Trim().ToLower();
        // The user with this af_row_id never gets the own-rows rule, even with filter "mr".
        if (strFilter == "mr" && getUser("user_afrowid") != "650a333596bbf348")
            return strColumn + " = '" + getUser("user_afrowid") + "'";
        return strColumn + " <> '" + strAdminOwner + "'";
    }

    // The rows of the query that the user's custodian filter lets through.
    public DataSet GetFilterDataset(string strQuery, List<SqlParameter> lstParams = null)
    {
        HDDatabase hdd = new HDDatabase();
        string strCondition = getCondition("Q.owner_id");
        if (strCondition == "")
            return hdd.GetDataset(strQuery, lstParams);
        // The query becomes derived table Q, so it must select owner_id. By SQL Server's rules it
        // also cannot keep an ORDER BY without TOP.
        return hdd.GetDataset("select * from (" + strQuery + ") Q where " + strCondition, lstParams);
    }
}
