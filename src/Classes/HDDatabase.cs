using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

public class HDDatabase
{
    private string strConnection;

    public HDDatabase()
    {
        strConnection = HttpContext.Current.Session["dbcon"].ToString();
    }

    public HDDatabase(string connectionString)
    {
        strConnection = connectionString;
    }

    public DataSet GetDataset(string sql)
    {
        DataSet dse = new DataSet();
        try
        {
            SqlDataAdapter sda = new SqlDataAdapter(sql, strConnection);
            sda.Fill(dse);
        }
        catch (Exception err)
        {
            LogWriter.WriteLog("HDDatabase.GetDataset: Error: " + err.Message + " : " + sql);
        }
        return dse;
    }

    public DataTable GetDataTable(string sql)
    {
        DataSet dse = GetDataset(sql);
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

    public int ExecuteCmdObj(SqlCommand cmd)
    {
        using (SqlConnection con = new SqlConnection(strConnection))
        {
            con.Open();
            cmd.Connection = con;
            return cmd.ExecuteNonQuery();
        }
    }
}
