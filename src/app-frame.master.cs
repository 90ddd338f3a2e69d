/*
 * Records the page URL in the session history on first load only, not on postbacks.
 */
using System;
using System.Web.UI;

public class app_frame : MasterPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
            Navigator.addURL(Request.Url.ToString());
    }
}
