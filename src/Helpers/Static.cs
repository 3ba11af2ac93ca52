/*
 * Holds the per-user and per-request state that helpers and controllers share. Static keeps the
 * signed-in Account object in Session State. ErrorsHelper and ResultHelper keep their values in
 * HttpContext.Items through RequestItems, so those values are gone when the request ends.
 * RandomNumbers makes the digit strings used for tokens. Everything here except GetRandomNumbers
 * goes through HttpContext.Current, so it only works on a thread that is serving a request.
 */
using System;
using System.Text;
using System.Web;
using DTweet.Models;

namespace DTweet.Helpers
{
    /// <summary>
    /// The signed-in account, kept in Session State.
    /// </summary>
    public static class Static
    {
        private const string CurrentUserKey = "CurrentUser";

        public static Account CurrentUser
        {
            // Null when nobody is signed in. The stored object is a snapshot, so account changes
            // show here only after ValidReqeust stores the new one.
            get { return HttpContext.Current.Session[CurrentUserKey] as Account; }
        }

        public static void ValidReqeust(Account account)
        {
            HttpContext.Current.Session[CurrentUserKey] = account;
        }

        public static void InvalidReqeust()
        {
            HttpContext.Current.Session.Remove(CurrentUserKey);
        }
    }

    /// <summary>
    /// The error of the current request.
    /// </summary>
    public static class ErrorsHelper
    {
        public static bool IsError
        {
            // An unset entry reads as false, so each request starts with no error.
            get { return RequestItems.Get<bool>("IsError"); }
            set { RequestItems.Set("IsError", value); }
        }

        public static string ErrorMessage
        {
            get { return RequestItems.Get<string>("ErrorMessage"); }
            set { RequestItems.Set("ErrorMessage", value); }
        }

        public static void AlertForError(string message)
        {
            IsError = true;
            ErrorMessage = message;
        }
    }

    /// <summary>
    /// What the extensions found for the current request.
    /// </summary>
    public static class ResultHelper
    {
        /// <summary>
        /// Each property is a typed view of one Items entry; unset ones read as null or false.
        /// </summary>
        public static Tweet Tweet { get { return RequestItems.Get<Tweet>("Tweet"); } set { RequestItems.Set("Tweet", value); } }
        public static Account User { get { return RequestItems.Get<Account>("User"); } set { RequestItems.Set("User", value); } }
        public static string TweetMessage { get { return RequestItems.Get<string>("TweetMessage"); } set { RequestItems.Set("TweetMessage", value); } }
        public static bool InCircle { get { return RequestItems.Get<bool>("InCircle"); } set { RequestItems.Set("InCircle", value); } }
        public static bool FoundInAnyCircle { get { return RequestItems.Get<bool>("FoundInAnyCircle"); } set { RequestItems.Set("FoundInAnyCircle", value); } }
        public static bool IsCircle { get { return RequestItems.Get<bool>("IsCircle"); } set { RequestItems.Set("IsCircle", value); } }
        public static string CircleName { get { return RequestItems.Get<string>("CircleName"); } set { RequestItems.Set("CircleName", value); } }
        public static string CircleToken { get { return RequestItems.Get<string>("CircleToken"); } set { RequestItems.Set("CircleToken", value); } }
        public static bool IsUser { get { return RequestItems.Get<bool>("IsUser"); } set { RequestItems.Set("IsUser", value); } }
        public static string UserFullName { get { return RequestItems.Get<string>("UserFullName"); } set { RequestItems.Set("UserFullName", value); } }
        public static string UserToken { get { return RequestItems.Get<string>("UserToken"); } set { RequestItems.Set("UserToken", value); } }
    }

    internal static class RequestItems
    {
        public static T Get<T>(string key)
        {
            // The "DTweet." prefix keeps these keys apart from other entries in the request's
            // Items.
            object value = HttpContext.Current.Items["DTweet." + key];
            // An absent entry gives default(T); an entry of another type throws
            // InvalidCastException at the cast.
            return value == null ? default(T) : (T)value;
        }

        public static void Set(string key, object value)
        {
            HttpContext.Current.Items["DTweet." + key] = value;
        }
    }

    public static class RandomNumbers
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// A string of <paramref name="count"/> random digits.
        /// </summary>
        public static string GetRandomNumbers(int count)
        {
            var digits = new StringBuilder(count);
            // System.Random is not thread-safe and this single instance serves every request, so
            // each draw happens under the lock.
            lock (Random)
                for (int i = 0; i < count; i++)
                    digits.Append((char)('0' + Random.Next(10)));
            return digits.ToString();
        }

        /// <summary>
        /// The token the settings page hands out for a delete-account request, kept in Session State.
        /// </summary>
        public static string SecurityTokenForAccountDeleteRequest
        {
            // Null until a token has been stored in this session.
            get { return HttpContext.Current.Session["SecurityTokenForAccountDeleteRequest"] as string; }
            set { HttpContext.Current.Session["SecurityTokenForAccountDeleteRequest"] = value; }
        }
    }

    public class CircleInfoHelper
    {
        public int Count { get; set; }
        public string Members { get; set; }
    }

    public class CircleMembers
    {
        public string Members { get; set; }
        public string Tokens { get; set; }
    }
}
