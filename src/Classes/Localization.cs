/*
 * Turns the signed-in user's sy_usr.culture into a CultureInfo, falling back to en-US when the
 * column is empty or names no known culture, and logging that failure.
 */
using System;
using System.Globalization;
using System.Web;

public class Localization
{
    // The culture of the signed-in user (sy_usr.culture), en-US when none.
    public CultureInfo getUserCulture()
    {
        HDDatabase hdd = new HDDatabase();
        // Requires Session["user_afrowid"] to be set, since ToString is called on it.
        string strCulture = hdd.GetColumnValue("select culture from sy_usr where af_row_id = '" + HttpContext.Current.Session["user_afrowid"].ToString().Replace("'", "''") + "'");
        try
        {
            return new CultureInfo(strCulture == "" ? "en-US" : strCulture);
        }
        catch (Exception err)
        {
            LogWriter.WriteLog("getUserCulture: Error: " + err.Message);
            return new CultureInfo("en-US");
        }
    }
}
