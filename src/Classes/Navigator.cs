/*
 * Keeps a per-session list of visited URLs in Session["URLs"] so a page can find where the user
 * came from. addURL appends, skipping a repeat of the last entry, and getURL walks back to the
 * newest entry that differs from the current URL.
 */
using System;
using System.Collections;
using System.Web;

public class Navigator
{
    // Keeps the session's URL history in Session["URLs"].
    public static void addURL(string strURL)
    {
        ArrayList arrURLHist = (ArrayList)HttpContext.Current.Session["URLs"];
        if (arrURLHist == null)
        {
            arrURLHist = new ArrayList();
            HttpContext.Current.Session["URLs"] = arrURLHist;
        }
        // Only consecutive duplicates are dropped, so A, B, A stays three entries.
        if (arrURLHist.Count == 0 || arrURLHist[arrURLHist.Count - 1].ToString() != strURL)
            arrURLHist.Add(strURL);
    }

    // The URL visited before the current one.
    public static string getURL(string strCurrentURL)
    {
        ArrayList arrURLHist = (ArrayList)HttpContext.Current.Session["URLs"];
        if (arrURLHist == null)
            return "";
        for (int i = arrURLHist.Count - 1; i >= 0; i--)
        {
            // Compares ignoring case; with history A, B, B and current B, the result is A.
            if (string.Compare(arrURLHist[i].ToString(), strCurrentURL, true) != 0)
                return arrURLHist[i].ToString();
        }
        return "";
    }
}
