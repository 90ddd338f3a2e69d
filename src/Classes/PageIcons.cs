/*
 * Builds an img tag for a page set's icon stored in sy_pgs, using the shared default image when
 * none is stored.
 */
using System;

public class PageIcons
{
    public static string strdefaulticon = "Images/pageicon.gif";

    // The header's icon html of a page set.
    public string geticontextfrompageset(string strPagesetId, int iSize)
    {
        HDDatabase hdd = new HDDatabase();
        string strIcon = hdd.GetColumnValue("select pageset_icon from sy_pgs where pageset_id = '" + strPagesetId.Replace("'", "''") + "'");
        if (strIcon == "")
            strIcon = strdefaulticon;
        // The height is eight pixels per size unit, so 3 gives 24; the path goes into the
        // attribute as stored.
        return "<img src=\"" + strIcon + "\" alt=\"\" height=\"" + (iSize * 8) + "\" />";
    }
}
