/*
 * Starts the MVC application: Application_Start registers areas, adds a global error filter,
 * builds the route table and leaves Razor as the only view engine. The routes map fixed URL names
 * onto Home controller actions. The route table is matched in registration order, so the literal
 * routes must stay above the catch-all patterns at the end, which would otherwise capture every
 * one- or two-segment URL.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace DTweet
{
    // Note: For instructions on enabling IIS6 or IIS7 classic mode, 
    // visit http://go.microsoft.com/?LinkId=9394801

    public class MvcApplication : HttpApplication
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            // Runs for every action, turning unhandled exceptions into the error view when custom
            // errors are enabled.
            filters.Add(new HandleErrorAttribute());
        }

        public static void RegisterRoutes(RouteCollection routes)
        {
            // Keeps handler requests such as WebResource.axd out of MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // Lets robots.txt at any depth be served as a file instead of falling into the
            // single-segment user route below.
            routes.IgnoreRoute("{*robotstxt}", new { robotstxt = @"(.*/)?robots.txt(/.*)?" });

            routes.MapRoute("feed", "feed", new { controller = "Home", action = "Feed" });
            // The public login URL serves the account action, while loginRequest goes to Login.
            routes.MapRoute("login", "login", new { controller = "Home", action = "account" });
            routes.MapRoute("logout", "logout", new { controller = "Home", action = "logout" });
            routes.MapRoute("loginRequest", "loginRequest", new { controller = "Home", action = "Login" });
            routes.MapRoute("GetForEdit", "GetForEdit/{id}", new { controller = "Home", action = "GetForEdit" });
            routes.MapRoute("SubmitChanges", "SubmitChanges", new { controller = "Home", action = "SubmitChanges" });
            routes.MapRoute("InOrOutFromCircle", "InOrOutFromCircle/{circleName}/{userToken}",
                new { controller = "Home", action = "InOrOutFromCircle" });
            routes.MapRoute("CreateCircle", "CreateCircle/{circleName}/{userToken}",
                new { controller = "Home", action = "CreateCircle" });
            routes.MapRoute("ValidatecircleOrUser", "ValidatecircleOrUser/{value}",
                new { controller = "Home", action = "ValidatecircleOrUser" });
            routes.MapRoute("NewTweet", "NewTweet", new { controller = "Home", action = "Tweet" });
            routes.MapRoute("DeletePost", "DeletePost/{id}", new { controller = "Home", action = "DeletePost" });
            // The URL text differs from the action name, so links must use this path or route
            // name.
            routes.MapRoute("AboutUs", "About-Velviro-Belvito", new { controller = "Home", action = "AboutUs" });

            routes.MapRoute("HomePage", "HomePage", new { controller = "Home", action = "HomePage" });
            routes.MapRoute("UsersList", "UsersList", new { controller = "Home", action = "UsersList" });
            routes.MapRoute("AccountSettings", "AccountSettings",
                new { controller = "Home", action = "AccountSettings" });
            routes.MapRoute("CreateAccount", "CreateAccount", new { controller = "Home", action = "CreateAccount" });
            routes.MapRoute("Circles", "Circles", new { controller = "Home", action = "Circles" });
            routes.MapRoute("GettingYourCircles", "GettingYourCircles",
                new { controller = "Home", action = "GettingYourCircles" });
            routes.MapRoute("DeleteAccountPermanently", "DeleteAccountPermanently",
                new { controller = "Home", action = "DeleteAccountPermanently" });
            routes.MapRoute("RemoveUserFromCircle", "RemoveUserFromCircle",
                new { controller = "Home", action = "RemoveUserFromCircle" });
            routes.MapRoute("DeleteCircle", "DeleteCircle", new { controller = "Home", action = "DeleteCircle" });
            routes.MapRoute("GetFollowingOrFollowers", "GetFollowingOrFollowers",
                new { controller = "Home", action = "GetFollowingOrFollowers" });
            routes.MapRoute("GetMembersFromCircle", "GetMembersFromCircle/{circleToken}",
                new { controller = "Home", action = "GetMembersFromCircle" });
            routes.MapRoute("UpdateCircleName", "UpdateCircleName/{circleToken}/{circleName}",
                new { controller = "Home", action = "UpdateCircleName" });
            routes.MapRoute("SaveAccountSettings", "SaveAccountSettings",
                new { controller = "Home", action = "SaveAccountSettings" });
            routes.MapRoute("RSS", "RSS/{userToken}", new { controller = "Home", action = "RSS" });
            // Any two-segment URL not matched above, e.g. /123/my-title, reaches Status with
            // tweetToken=123 and postTitle=my-title. A new two-segment fixed route must be
            // registered above this one.
            routes.MapRoute("status", "{tweetToken}/{postTitle}", new { controller = "Home", action = "Status" });

            // Any single-segment URL left over, such as /Home, becomes a user page with
            // userToken=Home.
            routes.MapRoute("user", "{userToken}", new { controller = "Home", action = "UserPage" });
            // Reached only by the empty URL, which goes to Homepage, and by three-segment URLs,
            // since one- and two-segment URLs are taken above.
            routes.MapRoute(
                "Default", // Route name
                "{controller}/{action}/{id}", // URL with parameters
                new { controller = "Home", action = "Homepage", id = UrlParameter.Optional } // Parameter defaults
                );
        }

        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();

            RegisterGlobalFilters(GlobalFilters.Filters);
            RegisterRoutes(RouteTable.Routes);
            // Clearing first removes the default WebForms engine, so view lookup probes only Razor
            // files.
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new RazorViewEngine());
        }
    }
}









/* ========================================================
                    [END OF FILE]
   ======================================================== */
