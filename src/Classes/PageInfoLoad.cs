/*
 * Loads three tables for a page set into one DataSet: Page (its pages in member order), PageCtrl
 * (the controls of those pages) and PageKeys (each page's table with af_row_id as its key).
 */
using System;
using System.Data;

public class PageInfoLoad
{
    // The pages of a page set, their controls and their keys.
    public DataSet GetPageSetPageCtrlInfo(string pagesetId)
    {
        HDDatabase hdd = new HDDatabase();
        DataSet dsePageInfo = new DataSet();
        // A null id is treated as empty; all three queries reuse this join by rewriting its select
        // list.
        string strPages = "select B.* from sy_pgs S, sy_pgs_mem M, sy_pg B where S.pageset_id = '" + (pagesetId ?? "").Replace("'", "''")
            + "' and M.pageset_id = S.af_row_id and B.page_id = M.page_id";
        // Copy gives a table that belongs to no other DataSet, as Tables.Add requires.
        dsePageInfo.Tables.Add(hdd.GetDataTable(strPages + " order by M.seq", "Page").Copy());
        // The subquery selects the pages' af_row_id, so PageCtrl.page_id is matched against page
        // af_row_id values, not page_id.
        dsePageInfo.Tables.Add(hdd.GetDataTable("select C.* from sy_pg_ctr C where C.page_id in (" + strPages.Replace("B.*", "B.af_row_id") + ")", "PageCtrl").Copy());
        dsePageInfo.Tables.Add(hdd.GetDataTable(strPages.Replace("B.*", "B.page_id, B.page_table_name, 'af_row_id' as key_attrib"), "PageKeys").Copy());
        return dsePageInfo;
    }
}
