using System;
using System.Linq;
using System.Web;
using DTweet.Models;

namespace DTweet.Helpers
{
    /// <summary>
    /// The login state lives in an HttpOnly "Login-Token" cookie. AddCookie stores the token in
    /// ToText form, and ValidateCookie decodes it with ToNumbers.
    /// </summary>
    public static class CookieExtensions
    {
        private const string CookieToken = "Login-Token";

        /// <summary>
        /// <para>
        /// This is the first step of Cookie Extensions!
        /// </para>
        /// <para>
        /// This function will remove any cookie with "Login-Token" name.
        /// </para>
        /// </summary>
        /// <param name="loginToken">
        /// This parameter is useless. It would be good to add, in future. Don't remove it!
        /// </param>
        public static void RemoveCookie(this string loginToken)
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Nothing is written when the browser sent no such cookie.
            if (request.Cookies[CookieToken] == null) return;
            //-- [START] [Remove Old Cookie]
            response.Cookies.Remove(CookieToken);
            // Sending an already expired copy is what makes the browser delete it. Removing it
            // from Response.Cookies only affects this response.
            var old = new HttpCookie(CookieToken) { Expires = DateTime.Now.AddDays(-10) };
            response.Cookies.Add(old);
            response.Cookies[CookieToken].HttpOnly = true;
            //-- [END] [Remove Old Cookie]
        }

        /// <summary>
        /// <para>
        /// Add cookie value!
        /// </para>
        /// <para>
        /// This function will add a new cookie using "loginToken" as AccountToken's value.
        /// </para>
        /// <para>
        /// This function would add cookie with name: "Login-Token", with "loginToken" value!
        /// </para>
        /// </summary>
        /// <param name="loginToken">
        /// This parameter is going to be value that would be set for cookie with "Login-Token" name.
        /// </param>
        public static void AddCookie(this string loginToken)
        {
            AddOrRemove(CookieToken, loginToken.ToText());
        }

        /// <summary>
        /// Browsers that report no cookie support get nothing written. Otherwise a fresh cookie
        /// always replaces any copy already set in this response.
        /// </summary>
        private static void AddOrRemove(string cookieName, string cookieValue)
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Is cookies are enabled/supported by currently visiting browser
            if (!request.Browser.Cookies) return;
            if (request.Cookies[cookieName] == null)
            {
                //-- Add new cookie
                AddCookie(cookieValue, response, cookieName);
            }
            else if (request.Cookies[cookieName] != null)
            {
                response.Cookies.Remove(cookieName);

                //-- Add new cookie
                AddCookie(cookieValue, response, cookieName);
            }
        }

        private static void AddCookie(this string value, HttpResponse responce, string cookieName)
        {
            // Expires one year from the server's local time. HttpOnly keeps the cookie out of page
            // scripts.
            var cookie = new HttpCookie(cookieName) { Value = value, Expires = DateTime.Now.AddYears(1) };
            responce.Cookies.Add(cookie);
            responce.Cookies[cookieName].HttpOnly = true;
        }

        /// <summary>
        /// <para>
        /// Validate Cookie!
        /// </para>
        /// <para>
        /// This function would validate cookie and simply logs you in (if things are alright). Any logged-in
        /// thing is stored in Session State.
        /// </para>
        /// </summary>
        /// <param name="db">
        /// This would provide ability to get account using AccountToken. This parameter is <see cref="DTweetDataContext"/>
        /// object.
        /// </param>
        /// <param name="index">
        /// This is not required right now, since it's not being used. It would be good to add functionality which allows
        /// us to have multiple cookies/tokens (for one account). Right now: AccountToken/Login-Cookie can be one for an account.
        /// </param>
        public static void ValidateCookie(this DTweetDataContext db, int index = 0)
        {
            HttpRequest request = HttpContext.Current.Request;

            //-- Is cookies are enabled/supported by currently visiting browser
            if (!request.Browser.Cookies || request.Cookies.Count <= 0 || request.Cookies[CookieToken] == null)
            {
                // A missing cookie, or a browser without cookie support, counts as logged out.
                Static.InvalidReqeust();
            }
            else
            {
                string name = request.Cookies[CookieToken].Name;
                string value = request.Cookies[CookieToken].Value;

                if (name != null && value != null)
                {
                    // The cookie holds the ToText form, so it is decoded before being matched
                    // against LoginToken.
                    string loginToken = value.ToNumbers();
                    Account account = db.Accounts.FirstOrDefault(a => a.LoginToken == loginToken);
                    if (account != null)
                        Static.ValidReqeust(account);
                    else
                        Static.InvalidReqeust();
                }
                else Static.InvalidReqeust();
            }
        }
    }
}









/* ========================================================
                    [END OF FILE]
   ======================================================== */
