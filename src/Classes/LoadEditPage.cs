/*
 * Looks up the user_id of the sy_usr row with the given af_row_id, doubling any quotes in the key.
 */
using System;

public class LoadEditPage
{
    public string GetUserIDFromAfrowid(string strAfrowid)
    {
        HDDatabase hdd = new HDDatabase();
        return hdd.GetColumnValue("select user_id from sy_usr where af_row_id = '" + strAfrowid.Replace("'", "''") + "'");
    }
}
