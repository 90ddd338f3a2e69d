/*
 * Makes random 16-hex-digit keys and adds to a DataSet one empty, all-string table per page, with
 * a column for each attribute of that page's controls.
 */
using System;
using System.Data;

public class ScreenReader
{
    /// <summary>
    /// The first 16 of a GUID's 32 hex digits, used by security.logMenuClick as the af_row_id of a
    /// log row.
    /// </summary>
    public string getHashKey()
    {
        return Guid.NewGuid().ToString("N").Substring(0, 16);
    }

    // One empty table per page, named by its page_id, with a column for each attribute of its controls.
    public void CreatePageDataTable(DataSet dsInput, DataTable dtPage, DataTable dtPageCtrl)
    {
        foreach (DataRow drPage in dtPage.Rows)
        {
            string strPageId = drPage["page_id"].ToString();
            // A table that already exists is left as it is, so a second call adds nothing for that
            // page.
            if (dsInput.Tables.Contains(strPageId))
                continue;
            DataTable dt = new DataTable(strPageId);
            // Controls are matched on the page's af_row_id, which is what PageInfoLoad's PageCtrl
            // table holds.
            foreach (DataRow drCtrl in dtPageCtrl.Select("page_id = '" + drPage["af_row_id"].ToString() + "'"))
            {
                string strAttrib = drCtrl["control_attrib_id"].ToString();
                // Blank attributes and repeated attributes get no column.
                if (strAttrib != "" && !dt.Columns.Contains(strAttrib))
                    dt.Columns.Add(strAttrib, typeof(string));
            }
            dsInput.Tables.Add(dt);
        }
    }
}
