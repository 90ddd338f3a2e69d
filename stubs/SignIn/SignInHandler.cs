// Stand-in for the sign-in service of the larger program (not in this source). It serves the session-expiry
// URL: a form for a user id which, for a user of sy_usr, sets Session["userid"] and Session["user_afrowid"]
// and returns to the page the visitor came from (ReturnUrl); an unknown user id is refused.
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;

public class SignInHandler : IHttpHandler, IRequiresSessionState
{
    public bool IsReusable
    {
        get { return false; }
    }

    public void ProcessRequest(HttpContext context)
    {
        string returnUrl = context.Request["ReturnUrl"] ?? "";
        if (!returnUrl.StartsWith("/") || returnUrl.StartsWith("//"))
            returnUrl = context.Request.ApplicationPath;
        string message = "";
        string userId = (context.Request.Form["userid"] ?? "").Trim();
        if (context.Request.HttpMethod == "POST")
        {
            using (SqlConnection con = new SqlConnection(context.Session["dbcon"].ToString()))
            {
                con.Open();
                SqlCommand cmd = new SqlCommand("select af_row_id from sy_usr where user_id = @user_id", con);
                cmd.Parameters.AddWithValue("@user_id", userId);
                object afRowId = cmd.ExecuteScalar();
                if (afRowId != null)
                {
                    context.Session["userid"] = userId;
                    context.Session["user_afrowid"] = afRowId.ToString();
                    context.Response.Redirect(returnUrl, false);
                    return;
                }
            }
            message = "<p class=\"mbErrorMessage\">Unknown user id: " + HttpUtility.HtmlEncode(userId) + "</p>";
        }
        context.Response.ContentType = "text/html";
        context.Response.Write("<html><head><title>MaxBlox - Sign in</title></head><body><h3>MaxBlox - Sign in</h3>" + message
            + "<form method=\"post\" action=\"" + HttpUtility.HtmlAttributeEncode(context.Request.RawUrl) + "\">User id: <input type=\"text\" name=\"userid\" value=\""
            + HttpUtility.HtmlAttributeEncode(userId) + "\" /> <input type=\"submit\" value=\"Sign in\" /></form></body></html>");
    }
}
