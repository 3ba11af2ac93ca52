/*
 * Extension methods over the LINQ to SQL data context that create, fetch, edit and check
 * visibility of tweets, with visibility kept as a comma-separated list of user tokens (or
 * "Public") in SharedTo. Posting and page building read the signed-in account from
 * Static.CurrentUser, and IsSharedWith is the common exact-token membership test. Status and the
 * two-argument SubmitChanges return nothing: they reset, then fill, ResultHelper fields and report
 * failures through ErrorsHelper, so callers read those after the call.
 */
using DTweet.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace DTweet.Helpers
{
    public static class TweetsExtensions
    {
        public static Tweet AddTweet(this DTweetDataContext db, string message, string circles, string users)
        {
            // A "Public" circle choice overrides any chosen users; otherwise users and circle
            // members are merged, and with no users and no matching non-empty circles SharedTo
            // ends up empty.
            string allMembers = "";

            if (users != "NoUser")
                allMembers = users;

            if (circles == "Public")
                allMembers = "AllUsers";
            else
            {
                string[] circleTokens = circles.Split(',');

                // The users' tokens keep their trailing comma, and each circle's member list is
                // appended followed by a comma; a token listed by two sources appears twice in SharedTo.
                allMembers = circleTokens.Select(s => db.Circles.FirstOrDefault(c => c.Token == s)).Where(circle => circle != null && circle.MembersCount > 0).Aggregate(allMembers, (current, circle) => current + (circle.Members + ","));

                if (allMembers.EndsWith(","))
                    allMembers = allMembers.Substring(0, allMembers.Length - 1);
            }


            Tweet newTweet = new Tweet
            {
                Message = message,
                TweetingTime = DateTime.Now,
                UserToken = Static.CurrentUser.UniqueToken,
                TweetToken = TrackTweetToken(db),
                SharedTo = allMembers != "AllUsers" ? allMembers : "Public"
            };

            // If the insert fails, the error is reported but the unsaved tweet object is still
            // returned.
            try
            {
                db.Tweets.InsertOnSubmit(newTweet);
                db.SubmitChanges();
            }
            catch (Exception ex)
            {
                ErrorsHelper.AlertForError(ex.Message);
            }

            return newTweet;

        }

        /// <summary>
        /// Calls GetRandomNumbers(6) repeatedly, querying the database each time, until no stored
        /// tweet has that token.
        /// </summary>
        private static string TrackTweetToken(DTweetDataContext db)
        {
            string randomNumber;
            do
            {
                randomNumber = RandomNumbers.GetRandomNumbers(6);
            } while (db.Tweets.Where(a => a.TweetToken == randomNumber).FirstOrDefault() != null);

            return randomNumber;
        }

        /// <summary>
        /// Matches on both token and author, so the same token under another author gives null.
        /// </summary>
        public static Tweet GetTweet(this string tweetToken, string userToken, DTweetDataContext db)
        {
            return db.Tweets.Where(t => t.TweetToken == tweetToken && t.UserToken == userToken).FirstOrDefault();
        }

        public static List<Tweet> GetTweetsForUserPage(this DTweetDataContext db, string userToken)
        {
            Account currentUser = Static.CurrentUser;

            // This query is deferred and is only run inside the owner branch below, where
            // currentUser is known to be non-null.
            var circles = db.Circles.Where(c => c.UserToken == currentUser.UniqueToken);

            List<Tweet> tweets = db.Tweets.Where(t => t.UserToken == userToken).ToList();

            if (currentUser == null)
                tweets = tweets.Where(t => t.SharedTo == "Public").ToList();

            // On the viewer's own page, adds tweets from every member of each of their non-empty
            // circles that are public or shared with the viewer. The SQL Contains is a substring
            // match (token "12" also hits "123"), so IsSharedWith then keeps only exact tokens in
            // memory.
            if (currentUser != null && currentUser.UniqueToken == userToken)
            {
                foreach (var circle in circles)
                {
                    if (circle.MembersCount > 0)
                    {
                        string[] circleMembers = circle.Members.Split(',');

                        foreach (var list in circleMembers.Select(m => db.Tweets.Where(t => t.UserToken == m.Trim() && (t.SharedTo == "Public" || t.SharedTo.Contains(currentUser.UniqueToken))).AsEnumerable().Where(t => t.SharedTo == "Public" || IsSharedWith(t, currentUser.UniqueToken))))
                        {
                            tweets.AddRange(list);
                        }
                    }
                }
            }



            // On someone else's page, the owner's tweets are limited to public ones and those
            // naming the viewer.
            if (currentUser != null && currentUser.UniqueToken != userToken)
                tweets = tweets.Where(t => (t.SharedTo == "Public") || IsSharedWith(t, currentUser.UniqueToken)).ToList();

            // Distinct collapses tweets added twice, such as from a member in two of the viewer's
            // circles; then the 20 highest Ids are kept.
            tweets = tweets.Distinct().OrderByDescending(t => t.Id).Take(20).ToList();

            return tweets;
        }

        /// <summary>
        /// Passes only if the token exists and the URL form of the message equals postTitle. A
        /// non-public tweet also needs a signed-in viewer who is either listed in SharedTo or the
        /// author.
        /// </summary>
        public static void Status(this DTweetDataContext db, string tweetToken, string postTitle)
        {
            ErrorsHelper.IsError = false;
            ResultHelper.Tweet = null;
            ResultHelper.User = null;

            try
            {
                Tweet post = db.Tweets.Where(t => t.TweetToken == tweetToken).FirstOrDefault();

                if (post == null || CommonExtensions.FetchPostUrl(post.Message) != postTitle)
                    throw new Exception("goto homepage");

                Account user = Static.CurrentUser;

                if (post.SharedTo != "Public" && user == null)
                    throw new Exception("goto homepage");

                if (user != null)
                {
                    if (post.SharedTo != "Public")
                    {
                        string uniqueToken = Static.CurrentUser.UniqueToken;

                        if (!IsSharedWith(post, uniqueToken))
                        {
                            if (post.UserToken != uniqueToken)
                                throw new Exception("goto homepage");
                        }
                    }

                }

                Account postUser = db.Accounts.Where(a => a.UniqueToken == post.UserToken).FirstOrDefault();

                ResultHelper.Tweet = post;
                ResultHelper.User = postUser;

            }
            catch (Exception ex)
            {
                ErrorsHelper.AlertForError(ex.Message);
            }
        }

        /// <summary>
        /// The two string arguments select this extension; the parameterless db.SubmitChanges()
        /// inside resolves to the DataContext method, not back to this one.
        /// </summary>
        public static void SubmitChanges(this DTweetDataContext db, string id, string tweetMessage)
        {
            ErrorsHelper.IsError = false;
            ResultHelper.TweetMessage = null;

            try
            {
                // Matching on the current user's token as well means only the author can edit.
                Tweet post = db.Tweets.Where(t => t.TweetToken == id && t.UserToken == Static.CurrentUser.UniqueToken).FirstOrDefault();

                if (post == null)
                    throw new Exception("Post not found or you are not the owner!");

                post.Message = CommonExtensions.Validate(tweetMessage);

                post.EditingTime = DateTime.Now;

                if (post.EditCount == 0)
                    post.EditCount = 1;
                else
                    post.EditCount += 1;

                db.SubmitChanges();

                // The result is built from the validated, saved message, not the raw input.
                ResultHelper.TweetMessage = CommonExtensions.ReplaceAll(post.Message);
            }
            catch (Exception ex)
            {
                ErrorsHelper.AlertForError(ex.Message);
            }
        }

        /// <summary>
        /// A viewer not listed in SharedTo, including the author of a private tweet, gets an empty
        /// label.
        /// </summary>
        public static string CheckIfPrivate(this Tweet tweet)
        {
            Account user = Static.CurrentUser;

            if (user == null || tweet == null || (tweet.SharedTo == "Public"))
                return "";

            if (tweet.SharedTo == user.UniqueToken)
                return "Private (Only shared with you!)";

            if (IsSharedWith(tweet, user.UniqueToken))
                return "Private (Shared with you and " + (tweet.SharedTo.Split(',').Count() - 1) + " others)";

            return "";

        }

        private static bool IsSharedWith(Tweet tweet, string userToken)
        {
            if (tweet == null || tweet.SharedTo == null || string.IsNullOrEmpty(userToken))
                return false;

            // Entries are trimmed and compared whole, so "12" does not match an entry "123".
            return tweet.SharedTo.Split(',').Any(m => m.Trim() == userToken);
        }
    }
}
