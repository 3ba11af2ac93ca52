/*
 * Turns a list of posts into an RSS 2.0 document written straight to the response. Posts are
 * ordered by descending Id, and each becomes an item whose absolute link is built from the
 * request's scheme, host and port. Each item's author is looked up through the context passed in,
 * so that context must still be usable when the result executes. RssForHomepage fills the list
 * with the posts shared as "Public", reading them when it is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Web.Mvc;
using System.Xml;
using DTweet.Models;

namespace DTweet.Helpers
{
    /// <summary>
    /// RSS 2.0 feed of the given posts.
    /// </summary>
    public class RssResult : ActionResult
    {
        private readonly List<Tweet> _tweets;
        private readonly string _title;
        private readonly DTweetDataContext _db;

        public RssResult(List<Tweet> tweets, string fullName, DTweetDataContext db)
        {
            _tweets = tweets;
            _title = fullName;
            _db = db;
        }

        public override void ExecuteResult(ControllerContext context)
        {
            Uri requestUrl = context.HttpContext.Request.Url;
            var site = new Uri(requestUrl.GetLeftPart(UriPartial.Authority));

            var items = _tweets.OrderByDescending(t => t.Id).Select(t =>
            {
                // The last argument is the item's last-updated time: the edit time when there is
                // one, otherwise the posting time.
                var item = new SyndicationItem(t.Message.FetchTitle(), SyndicationContent.CreateHtmlContent(t.Message.HandleAllThings()),
                    new Uri(site, "/" + t.TweetToken + "/" + t.Message.FetchPostUrl()), t.TweetToken, t.EditingTime ?? t.TweetingTime);
                item.PublishDate = t.TweetingTime;
                // One query per post; an author whose account is gone is left out of the item.
                Account author = t.UserToken.GetAccountByUserToken(_db);
                if (author != null) item.Authors.Add(new SyndicationPerson { Name = author.FullName });
                return item;
            }).ToList();

            var feed = new SyndicationFeed(_title, "Posts of " + _title, site, items);

            context.HttpContext.Response.ContentType = "application/rss+xml";
            using (XmlWriter writer = XmlWriter.Create(context.HttpContext.Response.Output))
                new Rss20FeedFormatter(feed).WriteTo(writer);
        }
    }

    /// <summary>
    /// RSS 2.0 feed of the public posts of all users.
    /// </summary>
    public class RssForHomepage : RssResult
    {
        public RssForHomepage(DTweetDataContext db)
            : base(db.Tweets.Where(t => t.SharedTo == "Public").ToList(), "Public posts", db)
        {
        }
    }
}
