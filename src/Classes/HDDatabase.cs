/*
 * Runs SQL Server queries and commands for the pages, using the connection string kept in
 * Session["dbcon"], one passed in, or a caller's transaction. The reads are layered: GetDataset
 * fills a DataSet, GetDataTable takes its first table, GetTableRow that table's first row and
 * GetColumnValue that row's first column, so each one handles failure the same way as the one
 * below it. A failed read is logged, not thrown, so callers get an empty result, just as for a
 * query that matched nothing. Only ExecuteCmdObj lets its errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

public class HDDatabase
{
    private string strConnection;
    private SqlTransaction sqlTransaction;

    public HDDatabase()
    {
        strConnection = HttpContext.Current.Session["dbcon"].ToString();
    }

    public HDDatabase(string connectionString)
    {
        strConnection = connectionString;
    }

    // Commands of ExecuteCmdObj then run in that transaction, on its connection.
    public HDDatabase(SqlTransaction trans)
    {
        sqlTransaction = trans;
    }

    // The rows of the query, with the values of its @ parameters when it has any.
    public DataSet GetDataset(string sql, List<SqlParameter> lstParams = null)
    {
        DataSet dse = new DataSet();
        try
        {
            SqlDataAdapter sda = new SqlDataAdapter(sql, strConnection);
            // The values are copied into new parameters rather than adding the given objects,
            // because a SqlParameter can belong to only one command's collection; this lets a
            // caller pass the same list to two queries, as getData does.
            if (lstParams != null)
                foreach (SqlParameter p in lstParams)
                    sda.SelectCommand.Parameters.AddWithValue(p.ParameterName, p.Value);
            sda.Fill(dse);
        }
        catch (Exception err)
        {
            LogWriter.WriteLog("HDDatabase.GetDataset: Error: " + err.Message + " : " + sql);
        }
        return dse;
    }

    public DataTable GetDataTable(string sql, List<SqlParameter> lstParams = null)
    {
        DataSet dse = GetDataset(sql, lstParams);
        // A failed query leaves no table, so callers get an empty DataTable instead of null.
        if (dse.Tables.Count > 0)
            return dse.Tables[0];
        return new DataTable();
    }

    public DataTable GetDataTable(string sql, string tableName)
    {
        DataTable dt = GetDataTable(sql);
        dt.TableName = tableName;
        return dt;
    }

    public string GetColumnValue(string sql)
    {
        DataRow dr = GetTableRow(sql);
        if (dr == null)
            return "";
        return dr[0].ToString();
    }

    public DataRow GetTableRow(string sql)
    {
        DataTable dt = GetDataTable(sql);
        if (dt.Rows.Count == 0)
            return null;
        return dt.Rows[0];
    }

    /// <summary>
    /// With a transaction, the command joins it on its connection, which the caller still owns and
    /// must commit and close; otherwise a connection is opened for this one command and disposed
    /// after it.
    /// </summary>
    public int ExecuteCmdObj(SqlCommand cmd)
    {
        if (sqlTransaction != null)
        {
            cmd.Connection = sqlTransaction.Connection;
            cmd.Transaction = sqlTransaction;
            return cmd.ExecuteNonQuery();
        }
        using (SqlConnection con = new SqlConnection(strConnection))
        {
            con.Open();
            cmd.Connection = con;
            return cmd.ExecuteNonQuery();
        }
    }
}
