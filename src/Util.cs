/*
 * Returns the value of a named request cookie, or null when that cookie is absent.
 */
using System.Web;

public static class Util
{
    public static string LoadSettingFromCookie(HttpRequest request, string name)
    {
        HttpCookie cookie = request.Cookies[name];
        return cookie == null ? null : cookie.Value;
    }
}
