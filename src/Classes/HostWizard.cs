using System;
using System.Web.UI.WebControls;

// Mono's Wizard rebuilds its child controls whenever DisplaySideBar is set, which loses the button
// clicked on that postback; like ASP.NET's, this one changes only when the value changes (web.config tagMapping).
public class HostWizard : Wizard
{
    public override bool DisplaySideBar
    {
        get { return base.DisplaySideBar; }
        set
        {
            if (value != base.DisplaySideBar)
                base.DisplaySideBar = value;
        }
    }
}
