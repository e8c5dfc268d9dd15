/*
 * Detects Android browsers and redirects the response to URLs read from the AppSettings
 * configuration section.
 */
using System.Configuration;
using System.Web;

public static class dsMobile
{
    public static bool IsAndroidBrowser(HttpBrowserCapabilities browser)
    {
        return browser.IsBrowser("Android");
    }

    public static void RedirectToAndroid(HttpContext context)
    {
        context.Response.Redirect(ConfigurationManager.AppSettings["AndroidDownloadUrl"]);
    }

    public static void RedirectToApp(HttpContext context)
    {
        // Appends the requested path and query string to the configured app URL, so the redirect
        // keeps the page being requested.
        context.Response.Redirect(ConfigurationManager.AppSettings["AndroidAppUrl"] + context.Request.Url.PathAndQuery);
    }
}
