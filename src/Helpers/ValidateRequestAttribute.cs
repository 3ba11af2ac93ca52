using System.Web.Mvc;

namespace DTweet.Helpers
{
    /// <summary>
    /// Lets the action run only for a signed-in visitor; anyone else is sent to the sign-in page.
    /// </summary>
    public class ValidateRequestAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (Static.CurrentUser == null)
                filterContext.Result = new RedirectResult("/login");
        }
    }
}
