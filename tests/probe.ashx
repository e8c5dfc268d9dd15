<%@ WebHandler Language="C#" Class="Probe" %>
using System;
using System.Web;
using System.Web.Security;

// Test probe: ?login=NAME&roles=A,B signs in, as the larger site's sign-in page would;
// otherwise prints the session's language and user and whether the user has ?role=.
public class Probe : IHttpHandler, System.Web.SessionState.IRequiresSessionState
{
    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext c)
    {
        if (c.Request["login"] != null)
            c.Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(
                new FormsAuthenticationTicket(1, c.Request["login"], DateTime.Now, DateTime.Now.AddHours(1), false, c.Request["roles"] ?? ""))));
        else
            c.Response.Write(c.Session["DuoSTATIONLangID"] + "|" + c.Session["UserLoginName"] + "|" + c.User.IsInRole(c.Request["role"] ?? "none"));
    }
}
