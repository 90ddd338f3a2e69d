using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

public class getDataFromSQLandFormat
{
    private string strSql;
    private List<SqlParameter> lstParams;

    // The query, and the values of its @ parameters (a predefined query's $name$ and #date#) when it has any.
    public getDataFromSQLandFormat(string strQuery, List<SqlParameter> lstQueryParams = null)
    {
        strSql = strQuery;
        lstParams = lstQueryParams;
    }

    // The report's rows for the signed-in user: through the custodian filter when they have an owner, dates in the user's time zone.
    public DataTable getData(ref DataSet dsInput)
    {
        HDDatabase hdd = new HDDatabase();
        SecurityFilter SF = new SecurityFilter();
        // An object's query ("... from <table> where 1=1") passes the filter on its table's owner_id, selected or not.
        if (dsInput.Tables["p_sy_report"].Rows[0]["rpt_base_object"].ToString().ToLower() != "true")
            strSql += " and (" + SF.QueryForAFAdmin() + " " + SF.QueryForCustodianFilter() + ")";
        // Rows are read once as they are. Only when they include owner_id are they read again
        // through the custodian filter, and those rows replace them.
        DataTable dtData = hdd.GetDataTable(strSql, lstParams);
        if (dtData.Columns.Contains("owner_id"))
        {
            DataSet dsSecuredData = SF.GetFilterDataset(strSql, lstParams);
            if (dsSecuredData.Tables.Count > 0)
                dtData = dsSecuredData.Tables[0].Copy();
        }
        DynamicDisplayI dsp = new DynamicDisplayI();
        try
        {
            // The time zone is read once and used for every cell.
            string sTimeZone = dsp.getUserSetting("sy_usr", "time_zone", "sy_timezone", "utc_offset", "timezone_id");
            foreach (DataColumn col in dtData.Columns)
            {
                // Only DateTime columns are converted; DBNull cells are left as they are.
                if (col.DataType != typeof(DateTime))
                    continue;
                foreach (DataRow dr in dtData.Rows)
                {
                    if (dr[col] != DBNull.Value)
                        dr[col] = dsp.getUsersDT(dr[col].ToString(), sTimeZone);
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("getDataFromSQLandFormat.getData : Error : " + ex.Message);
        }
        dtData.TableName = "ReportData";
        return dtData;
    }
}
