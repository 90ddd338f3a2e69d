using System;
using System.Data;
using System.Web.UI.WebControls;

public class BindControl
{
    // Fills the list from the SQL of a bind group: fld is the text, val the value.
    public void Bind(string strGroupName, DropDownList ddl, out DataTable dt, object objParam)
    {
        HDDatabase hdd = new HDDatabase();
        dt = hdd.GetDataTable(hdd.GetColumnValue("select bind_sql from sy_bind where bind_group = '" + strGroupName.Replace("'", "''") + "'"));
        ddl.Items.Clear();
        foreach (DataRow dr in dt.Rows)
            ddl.Items.Add(new ListItem(dr["fld"].ToString(), dr["val"].ToString()));
    }

    public string GetBindSql(string strBindId)
    {
        HDDatabase hdd = new HDDatabase();
        return hdd.GetColumnValue("select bind_sql from sy_bind where bind_id = '" + strBindId.Replace("'", "''") + "'");
    }
}
