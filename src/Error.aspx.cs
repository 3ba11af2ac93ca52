/*
 * Any request reaching this error page gets a permanent (301) redirect to the site root, so
 * nothing renders.
 */
using System;
using System.Web;
using System.Web.UI;

namespace DTweet
{
    public class Error : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            HttpContext.Current.Response.RedirectPermanent("/");
        }
    }
}









/* ========================================================
                    [END OF FILE]
   ======================================================== */
