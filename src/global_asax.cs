/*
 * Sets up each new session and each authenticated request for the ASP.NET application. When a
 * session starts, the language ID is taken from a cookie, else from the DefaultLanguageID app
 * setting, else "se", and is stored in session. For a signed-in user, the matching Users row is
 * then loaded and kept in session, and Android browsers are redirected according to their
 * OpenLinkInApp cookie. On every request, a forms-authenticated user's principal is rebuilt with
 * roles taken from the comma-separated user data of the ticket. The other lifecycle handlers are
 * empty.
 */
namespace ASP
{
    using System;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Data;
    using System.Web.Caching;

    [global::System.Runtime.CompilerServices.CompilerGlobalScopeAttribute()]
    public class global_asax : System.Web.HttpApplication
    {

        private void Application_Start(object sender, EventArgs e)
        {
        }

        private void Application_End(object sender, EventArgs e)
        {
        }

        private void Application_Error(object sender, EventArgs e)
        {
        }

        private void Session_Start(object sender, EventArgs e)
        {
            // Any exception here ends the language and user setup at that point, session values
            // already set stay, and the Android check below still runs.
            try
            {
                SqlDataSource qrySql = new SqlDataSource();
                string language = Util.LoadSettingFromCookie(Request, "DuoSTATIONLangID");

                if (language != null)
                {
                    Session["DuoSTATIONLangID"] = language;
                }
                else
                {
                    language = System.Configuration.ConfigurationManager.AppSettings["DefaultLanguageID"];
                    if ((language == null) || (language == ""))
                    {
                        language = "se";
                    }
                    Session["DuoSTATIONLangID"] = language;
                }

                if (HttpContext.Current.User.Identity.IsAuthenticated == true)
                {
                    qrySql.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DuoSTATIONConnectionString"].ConnectionString;

                    // A name like "GROUP\name" splits into the group at index 0 and the login at
                    // index 1. A name with no backslash yields one element, so the upper bound is
                    // 0 and only the login name is matched.
                    string[] logininfo = HttpContext.Current.User.Identity.Name.Split('\\');
                    if (logininfo.GetUpperBound(0) == 0)
                    {
                        qrySql.SelectCommand = "SELECT * FROM Users WHERE (UserLoginName = @UserLoginName)";
                        qrySql.SelectParameters.Add("UserLoginName", HttpContext.Current.User.Identity.Name);
                    }
                    else
                    {
                        qrySql.SelectCommand = "SELECT * FROM Users WHERE (UserLoginName = @UserLoginName) AND (UserGroupName = @UserGroupName)";
                        qrySql.SelectParameters.Add("UserLoginName", logininfo[1]);
                        qrySql.SelectParameters.Add("UserGroupName", logininfo[0]);
                    }

                    // Only the first returned row is used. If no row matches, indexing throws, the
                    // catch absorbs it, and UserInfo and UserLoginName stay unset.
                    dsUser dsU = dsUser.Parse((qrySql.Select(DataSourceSelectArguments.Empty) as DataView).Table.Rows[0]);
                    Session["UserInfo"] = dsU;
                    Session["UserLoginName"] = dsU.UserLoginName;
                }
            }
            catch
            {
            }

            HttpRequest request = HttpContext.Current.Request;
            if (dsMobile.IsAndroidBrowser(request.Browser))
            {
                var appSetting = Util.LoadSettingFromCookie(request, "OpenLinkInApp");
                // With no stored preference, the visitor is sent to the Android download page.
                // Only "true" goes to the app; "false" or any other text stays on the site.
                if (string.IsNullOrEmpty(appSetting))
                {
                    dsMobile.RedirectToAndroid(HttpContext.Current);
                }
                else if (bool.TryParse(appSetting, out bool openInApp) && openInApp)
                {
                    dsMobile.RedirectToApp(HttpContext.Current);
                }
            }
        }

        protected void Session_End(object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
            if (HttpContext.Current.User != null)
            {
                if (HttpContext.Current.User.Identity.IsAuthenticated)
                {
                    if (HttpContext.Current.User.Identity is System.Web.Security.FormsIdentity)
                    {
                        System.Web.Security.FormsIdentity id = (System.Web.Security.FormsIdentity)HttpContext.Current.User.Identity;
                        System.Web.Security.FormsAuthenticationTicket ticket = id.Ticket;
                        string userData = ticket.UserData;
                        // User data "Admin,Editor" gives the roles Admin and Editor, while empty
                        // user data gives one empty role.
                        string[] roles = userData.Split(',');

                        // The new principal keeps the forms identity, so User.IsInRole checks
                        // these roles for the rest of the request.
                        HttpContext.Current.User = new System.Security.Principal.GenericPrincipal(id, roles);
                    }
                }
            }
        }
    }
}
