using System;
using System.Configuration;
using System.Threading;
using System.Web;

public class Global : HttpApplication
{
    protected void Session_Start(object sender, EventArgs e)
    {
        Session["theme"] = ConfigurationManager.AppSettings["Theme"];
        Session["dbcon"] = ConfigurationManager.ConnectionStrings["dbcon"].ConnectionString;
    }

    // Mono raises a ThreadAbortException (Response.Redirect, Response.End) again after a catch (Exception) only when that
    // catch is not deeper in the stack than the last exception caught on the thread (a 404 of an earlier request, say);
    // else the page goes on after its redirect. Thread.ResetAbort forgets that mark before the page runs.
    protected void Application_PreRequestHandlerExecute(object sender, EventArgs e)
    {
        try
        {
            Thread.CurrentThread.Abort();
        }
        catch (ThreadAbortException)
        {
            Thread.ResetAbort();
        }
    }
}

namespace ASP
{
    public class global_asax : Global
    {
    }
}
