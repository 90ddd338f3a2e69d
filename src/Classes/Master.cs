/*
 * Saves the records of a page set. The Page table of dsPageInfo maps each page_id to its database
 * table, and each input table, named by page_id, gives the rows to write. Both ProcessOperation
 * overloads only build parameterised commands and pass the list to execute, which runs them in
 * order in one transaction. Failures are not thrown: the call returns false and the message goes
 * to ErrorMessage and the log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

public class Master
{
    private string strErrorMessage = "";
    private string strDeleteMessage = "";

    public string ErrorMessage
    {
        get { return strErrorMessage; }
        set { strErrorMessage = value; }
    }

    public string DeleteMessage
    {
        get { return strDeleteMessage; }
        set { strDeleteMessage = value; }
    }

    // INSERT or UPDATE (by af_row_id) every row of the input tables into the tables of their pages, in one transaction:
    // the caller's, when it hands one in (it then commits or rolls back), else a transaction of its own.
    public bool ProcessOperation(DataSet dsPageInfo, DataSet dsInput, string strOperation, SqlTransaction trans = null)
    {
        List<SqlCommand> commands = new List<SqlCommand>();
        foreach (DataTable dt in dsInput.Tables)
        {
            string strTable = getTableName(dsPageInfo, dt.TableName);
            // An input table whose name matches no page_id is skipped without error.
            if (strTable == "")
                continue;
            foreach (DataRow dr in dt.Rows)
            {
                SqlCommand cmd = new SqlCommand();
                string strColumns = "";
                string strValues = "";
                // Any operation other than INSERT, in any case, is treated as an UPDATE. For
                // columns af_row_id and name in table T, a row gives either "insert into T
                // ([af_row_id],[name]) values (@p0,@p1)" or "update T set [name]=@p1 where
                // af_row_id=@af_row_id". On update, @p0 is still added but unused, and the key is
                // bound a second time as @af_row_id.
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    string strColumn = dt.Columns[i].ColumnName;
                    cmd.Parameters.AddWithValue("@p" + i, dr[i]);
                    if (strOperation.ToUpper() == "INSERT")
                    {
                        strColumns += (strColumns == "" ? "" : ",") + "[" + strColumn + "]";
                        strValues += (strValues == "" ? "" : ",") + "@p" + i;
                    }
                    else if (strColumn != "af_row_id")
                    {
                        strColumns += (strColumns == "" ? "" : ",") + "[" + strColumn + "]=@p" + i;
                    }
                }
                if (strOperation.ToUpper() == "INSERT")
                    cmd.CommandText = "insert into " + strTable + " (" + strColumns + ") values (" + strValues + ")";
                else
                {
                    cmd.Parameters.AddWithValue("@af_row_id", dr["af_row_id"].ToString());
                    cmd.CommandText = "update " + strTable + " set " + strColumns + " where af_row_id=@af_row_id";
                }
                commands.Add(cmd);
            }
        }
        return execute(commands, trans);
    }

    // DELETE the record of that key from the tables of the page set.
    public bool ProcessOperation(DataSet dsPageInfo, string strKey, string strOperation)
    {
        List<SqlCommand> commands = new List<SqlCommand>();
        // strOperation is not read here: the row with that af_row_id is deleted from the table of
        // every page in the set.
        foreach (DataRow dr in dsPageInfo.Tables["Page"].Rows)
        {
            SqlCommand cmd = new SqlCommand("delete from " + dr["page_table_name"].ToString() + " where af_row_id=@af_row_id");
            cmd.Parameters.AddWithValue("@af_row_id", strKey);
            commands.Add(cmd);
        }
        return execute(commands, null);
    }

    /// <summary>
    /// The first page with that page_id wins; the result is "" when none matches.
    /// </summary>
    private string getTableName(DataSet dsPageInfo, string strPageId)
    {
        foreach (DataRow dr in dsPageInfo.Tables["Page"].Rows)
        {
            if (dr["page_id"].ToString() == strPageId)
                return dr["page_table_name"].ToString();
        }
        return "";
    }

    private bool execute(List<SqlCommand> commands, SqlTransaction outer)
    {
        // With an outer transaction, the commands run on its connection, and execute never
        // commits, rolls back or closes it; otherwise execute opens its own connection and
        // transaction and disposes the connection in finally.
        SqlConnection con = outer != null ? outer.Connection : new SqlConnection(HttpContext.Current.Session["dbcon"].ToString());
        SqlTransaction trans = outer;
        try
        {
            if (outer == null)
            {
                con.Open();
                trans = con.BeginTransaction();
            }
            foreach (SqlCommand cmd in commands)
            {
                cmd.Connection = con;
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
            }
            // On its own transaction, the commit comes only after every command has run, so either
            // all of them are kept or, after the first failure, none are. An empty list still
            // commits and returns true.
            if (outer == null)
                trans.Commit();
            return true;
        }
        catch (Exception err)
        {
            strErrorMessage = err.Message;
            LogWriter.WriteLog("Master.ProcessOperation: Error: " + err.Message);
            // A failing rollback is swallowed so that the first error is the one reported. With an
            // outer transaction nothing is rolled back here, and the caller has to do it.
            try { if (trans != null && outer == null) trans.Rollback(); } catch { }
            return false;
        }
        finally
        {
            if (outer == null)
                con.Dispose();
        }
    }
}
