/*
 * Handles the site's pages and AJAX endpoints for accounts, posts ("tweets"), circles and RSS
 * feeds, and hands most of the work to methods on the shared DTweetDataContext. Most JSON actions
 * call one _db method and then read the static ErrorsHelper and ResultHelper values, so that call
 * must come before the read. The Error flag in these JSON replies is false when ErrorsHelper
 * reports a failure and true on success. The current user is read from Static.CurrentUser, and the
 * actions marked ValidateRequest rely on it being set.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DTweet.Helpers;
using System.Web.Security;
using DTweet.Models;
using System.ServiceModel.Syndication;

namespace DTweet.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// One data context per controller instance. Views receive it directly as their model, and
        /// it is released in Dispose.
        /// </summary>
        private readonly DTweetDataContext _db = new DTweetDataContext();

        public HomeController()
        {
            // Runs once per request, before any action, because MVC builds a new controller for
            // each request.
            _db.ValidateCookie(0);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the context only on an explicit dispose, not when called from a finalizer.
            if (disposing) _db.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The view gets the whole context and does its own paging from ViewBag.PageNumber. This is
        /// 0 when the parameter is omitted, and null when the route gives an empty value.
        /// </summary>
        public ActionResult Homepage(int? pageNumber = 0)
        {      
            ViewBag.PageNumber = pageNumber;
            return View(_db);
        }

        public ActionResult AboutUs()
        {
            return View();
        }

        public ActionResult RSS(string userToken)
        {
            // The literal token "homepage" is not looked up as a user. It redirects to an external
            // feed instead.
            if (userToken == "homepage") return Redirect("http://feeds.feedburner.com/DTweet");

            var userAccount = userToken.GetAccountByUserToken(_db);
            // Only tweets whose SharedTo is exactly "Public" go into a user's feed. Posts shared
            // to circles or users are left out.
            var tweets = _db.Tweets.Where(t => t.UserToken == userAccount.UniqueToken && t.SharedTo == "Public").ToList();

            return new RssResult(tweets, userAccount.FullName, _db);
        }

        public ActionResult Feed()
        {
            return new RssForHomepage(_db);
        }

        public ActionResult UserPage(string userToken, string fullName)
        {
            ViewBag.UserToken = userToken;
            ViewBag.FullName = fullName;
            return View(_db);
        }

        public ActionResult UsersList()
        {
            return View(_db);
        }

        public ActionResult Account()
        {
            return View();
        }

        [HttpPost]
        public JsonResult CreateAccount(string userName, string fullName, string password, string gravatar)
        {
            // Reads the account from Static.CurrentUser after this call, so the token returned on
            // success is the one left there by CreateAccount.
            _db.CreateAccount(userName, fullName, password, gravatar);

            return ErrorsHelper.IsError ?
                Json(new { Error = false, Message = ErrorsHelper.ErrorMessage }) :
                Json(new { Error = true, Token = Static.CurrentUser.UniqueToken });
        }

        [HttpPost]
        public JsonResult Login(string userName, string password)
        {
            // On success the login token is taken from Static.CurrentUser, as in CreateAccount.
            _db.Login(userName, password);

            return ErrorsHelper.IsError ?
                Json(new { Message = ErrorsHelper.ErrorMessage, Error = false }) :
                Json(new { Token = Static.CurrentUser.UniqueToken, Error = true });
        }

        [ValidateRequest]
        [HttpPost]
        public JsonResult Logout()
        {
            try
            {
                // Clears the cookie tied to the current user's login token. Any exception,
                // including one from a missing current user, comes back as its message string
                // instead of true.
                CookieExtensions.RemoveCookie(Static.CurrentUser.LoginToken);
                return Json(true);
            }
            catch (Exception ex)
            {
                return Json(ex.Message);
            }
        }

        [ValidateRequest]
        public ActionResult AccountSettings()
        {
            return View();
        }

        [HttpPost]
        [ValidateRequest]
        public JsonResult SaveAccountSettings(string fullName, string website, string about)
        {
            _db.SaveAccountSettings(fullName, website, about);

            return ErrorsHelper.IsError ?
                Json(new { Error = false, Message = ErrorsHelper.ErrorMessage }) :
                Json(new { Error = true });
        }

        [HttpPost]
        [ValidateRequest]
        public JsonResult Tweet(string message, string circles, string users)
        {
            // The message passes through Validate before it is stored. The reply renders the
            // stored message with HandleAllThings and gives both a relative and an absolute
            // creation time.
            Tweet tweet = _db.AddTweet(message.Validate(), circles, users);
            Account account = Static.CurrentUser;

            return ErrorsHelper.IsError ?
                Json(new { Error = false, Message = ErrorsHelper.ErrorMessage }) :
                Json(new
                {
                    Error = true,
                    Message = tweet.Message.HandleAllThings(),
                    FullName = account.FullName,
                    UserToken = account.UniqueToken,
                    TweetToken = tweet.TweetToken,
                    SinceCreated = tweet.TweetingTime.ToMachineTime(),
                    CreationTime = tweet.TweetingTime.ToString(),
                    Link =tweet.Message.FetchPostUrl()
                });
        }

        public ActionResult Status(string tweetToken, string postTitle)
        {
            _db.Status(tweetToken, postTitle);
            // A missing or invalid status sends a permanent redirect to the site root instead of
            // an error page.
            if (ErrorsHelper.IsError) return RedirectPermanent("/");

            // Status fills ResultHelper with the tweet and its author, and these are copied to
            // ViewBag for the view.
            ViewBag.Tweet = ResultHelper.Tweet;
            ViewBag.User = ResultHelper.User;
            return View(_db);
        }

        [ValidateRequest]
        public JsonResult GetForEdit(string id)
        {
            // Matching on both the tweet token and the current user's token means another user's
            // post reads the same as a missing one.
            var tweet = _db.Tweets.FirstOrDefault(t => t.TweetToken == id && t.UserToken == Static.CurrentUser.UniqueToken);
            if (tweet == null) return Json(new { Error = false, Message = "Post not found or you are not the owner!" });

            // The reply carries the message after ResolveForEdit, not the stored text.
            var message = tweet.Message.ResolveForEdit();
            return Json(new { Error = true, Message = message });
        }

        [HttpPost]
        [ValidateRequest]
        public JsonResult SubmitChanges(string id, string tweetMessage)
        {
            _db.SubmitChanges(id, tweetMessage);

            return ErrorsHelper.IsError ?
                Json(new { Error = false, Message = ErrorsHelper.ErrorMessage }) :
                Json(new { Error = true, tweetMessage = ResultHelper.TweetMessage });
        }

        [HttpPost]
        [ValidateRequest]
        public JsonResult CreateCircle(string circleName, string userToken)
        {
            _db.CreateCircle(circleName, userToken);

            return ErrorsHelper.IsError ?
                Json(new { Error = false, Message = ErrorsHelper.ErrorMessage }) :
                Json(new { Error = true });
        }

        [HttpPost]
        [ValidateRequest]
        public JsonResult InOrOutFromCircle(string circleName, string userToken)
        {
            _db.InOrOutFromCircle(circleName, userToken);

            return ErrorsHelper.IsError ?
                Json(new { Error = false, Message = ErrorsHelper.ErrorMessage }) :
                Json(new { Error = true, InCircle = ResultHelper.InCircle, FoundinAnyCircle = ResultHelper.FoundInAnyCircle });
        }

        [ValidateRequest]
        [HttpPost]
        public JsonResult ValidatecircleOrUser(string value)
        {
            _db.ValidatecircleOrUser(value);

            // A circle match takes priority. The user fields are returned only when
            // ResultHelper.IsCircle is false.
            return ErrorsHelper.IsError ?
                Json(new { Error = false, Message = ErrorsHelper.ErrorMessage }) :
                ResultHelper.IsCircle ?
                Json(new
                {
                    Error = true,
                    ResultHelper.IsCircle,
                    Name = ResultHelper.CircleName,
                    Token = ResultHelper.CircleToken
                }) :
                Json(new
                {
                    Error = true,
                    ResultHelper.IsUser,
                    Name = ResultHelper.UserFullName,
                    Token = ResultHelper.UserToken
                });
        }

        [ValidateRequest]
        public ActionResult Circles()
        {
            return View(_db);
        }

        [HttpPost]
        [ValidateRequest]
        public JsonResult GetMembersFromCircle(string circleToken)
        {
            var circleMembers = _db.GetMembersFromCircle(circleToken);
            // A null result is checked before the error flag, so a missing circle gets its own
            // message.
            if (circleMembers == null) return Json(new { Error = false, Message = "Circle not found!" });

            return ErrorsHelper.IsError ?
                Json(new { Error = false, Message = ErrorsHelper.ErrorMessage }) :
                Json(new { Error = true, circleMembers.Members, circleMembers.Tokens });
        }

        [ValidateRequest]
        [HttpPost]
        public JsonResult UpdateCircleName(string circleName, string circleToken)
        {
            _db.UpdateCircleName(circleName, circleToken);

            return ErrorsHelper.IsError ?
                Json(new { Error = false, ErrorMessage = ErrorsHelper.ErrorMessage }) :
                Json(new { Error = true });
        }

        [HttpPost]
        [ValidateRequest]
        public JsonResult RemoveUserFromCircle(string circleToken, string userToken)
        {
            _db.RemoveUserFromCircle(circleToken, userToken);

            return ErrorsHelper.IsError ?
                Json(new { Error = false, Message = ErrorsHelper.ErrorMessage }) :
                Json(new { Error = true, Message = ResultHelper.UserFullName });
            
        }

        [HttpPost]
        [ValidateRequest]
        public JsonResult DeleteCircle(string circleToken)
        {
            _db.DeleteCircle(circleToken);

            return ErrorsHelper.IsError ?
                Json(new { Error = false, Message = ErrorsHelper.ErrorMessage }) :
                Json(new { Error = true });
        }

        [HttpPost]
        public JsonResult GetFollowingOrFollowers(string userToken, string followingOrFollowers)
        {
            if (string.IsNullOrWhiteSpace(userToken) || string.IsNullOrWhiteSpace(followingOrFollowers))
                return Json(new { Error = false, Message = "Invalid request" });

            // The flag is true for any value other than the exact, case-sensitive "following". For
            // example, "followers" and "Following" both pass true.
            var usersFromHisCircles = _db.GetUsersFromHisCircles(userToken, followingOrFollowers != "following");
            return Json(new { Error = true, usersFromHisCircles.Members });
        }

        [ValidateRequest]
        [HttpPost]
        public JsonResult GettingYourCircles(string userToken)
        {
            // Lists the current user's circles and marks whether userToken is a member of each. A
            // circle whose MembersCount is 0 reports false without checking Members.
            var circles = _db.Circles.Where(c => c.UserToken == Static.CurrentUser.UniqueToken)
                                     .Select(c => new
                                     {
                                         Name = c.Name,
                                         MembersCount = c.MembersCount,
                                         InThisCircle = c.MembersCount > 0 && c.Members.Contains(userToken)
                                     });
            // The query is deferred and only runs when the JSON result is serialized.
            return Json(circles);
        }

        [ValidateRequest]
        [HttpPost]
        public JsonResult DeletePost(string id)
        {
            var post = _db.Tweets.FirstOrDefault(t => t.TweetToken == id && t.UserToken == Static.CurrentUser.UniqueToken);
            // Failures return a plain string and success returns true, so the caller tells them
            // apart by the value's type.
            if (post == null) return Json("Post not found or you are not the owner!");

            try
            {
                _db.Tweets.DeleteOnSubmit(post);
                _db.SubmitChanges();
                return Json(true);
            }
            catch (Exception ex)
            {
                return Json(ex.Message);
            }
        }

        [ValidateRequest]
        [HttpPost]
        public JsonResult DeleteAccountPermanently(string securityToken)
        {
            var currentToken = RandomNumbers.SecurityTokenForAccountDeleteRequest;
            // The request is rejected unless the stored delete token is non-blank and exactly
            // equals the submitted one.
            if (currentToken == null || string.IsNullOrWhiteSpace(currentToken) || securityToken != currentToken)
            {
                return Json(new { Error = false, Message = "Something went wrong. Please refresh the page and try again." });
            }

            var user = _db.Accounts.FirstOrDefault(a => a.UniqueToken == Static.CurrentUser.UniqueToken);
            if (user == null) return Json(new { Error = false, Message = "Something went wrong. Please refresh the page and try again." });

            // Every circle owned by the user is queued for deletion. Nothing is removed until
            // SubmitChanges runs.
            var circleList = _db.Circles.Where(c => c.UserToken == user.UniqueToken);
            if (circleList.Any())
            {
                foreach (var circle in circleList)
                {
                    _db.Circles.DeleteOnSubmit(circle);
                }
            }

            // Every tweet written by the user is queued for deletion in the same way.
            var tweetsList = _db.Tweets.Where(t => t.UserToken == user.UniqueToken);
            if (tweetsList.Any())
            {
                foreach (var tweet in tweetsList)
                {
                    _db.Tweets.DeleteOnSubmit(tweet);
                }
            }

            // The login cookie is removed before the database submit. If the submit then fails,
            // the exception is not caught here.
            CookieExtensions.RemoveCookie(user.LoginToken);
            _db.Accounts.DeleteOnSubmit(user);

            // One submit applies the queued circle, tweet and account deletions together.
            _db.SubmitChanges();

            return Json(new { Error = true });
        }
    }
}
