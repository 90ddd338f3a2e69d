using System;
using System.Configuration;
using System.Web;

public class Global : HttpApplication
{
    protected void Session_Start(object sender, EventArgs e)
    {
        Session["theme"] = ConfigurationManager.AppSettings["Theme"];
        Session["dbcon"] = ConfigurationManager.ConnectionStrings["dbcon"].ConnectionString;
    }
}

namespace ASP
{
    public class global_asax : Global
    {
    }
}
