using System;

public class GenerateGrid
{
    // The edit page of a menu.
    public string getEditPage(HDDatabase hdd, string strMenuId)
    {
        return hdd.GetColumnValue("select edit_page from sy_mnu where menu_id = '" + strMenuId.Replace("'", "''") + "'");
    }
}
