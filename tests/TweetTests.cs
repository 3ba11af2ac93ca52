/*
 * Drives posting, editing and deleting tweets over HTTP against the shared site. It checks the
 * JSON answers as well as the author's RSS feed and the public feed. Each test signs up its own
 * author so its tokens stay separate.
 */
using Xunit;

namespace DTweet.Tests
{
    [Collection("site")]
    public class TweetTests
    {
        private readonly Site _site;

        public TweetTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void NewTweetComesBackFormattedAndReachesTheFeeds()
        {
            var author = Visitor.SignedUp(_site);

            // The assertions expect *bold* to come back as <b>bold</b>, the URL's "a__b_c" as
            // "a-b_c", and the link text to be "Feed-check".
            string json = author.Post("NewTweet", "message", "t-Feed--check-t-n*bold*--http://example.com/a__b_c", "circles", "Public", "users", "NoUser");

            Assert.Contains("\"Error\":true", json);
            Assert.Contains("\\u003cb\\u003ebold\\u003c/b\\u003e", json);
            Assert.Contains("href=\\\"http://example.com/a-b_c\\\"", json);
            Assert.Equal("Feed-check", Visitor.Value(json, "Link"));
            string link = "/" + Visitor.Value(json, "TweetToken") + "/Feed-check</link>";
            Assert.Contains(link, author.GetText("RSS/" + author.Token));
            Assert.Contains(link, author.GetText("feed"));
        }

        [Fact]
        public void SharedTweetStaysOutOfTheFeeds()
        {
            var author = Visitor.SignedUp(_site);
            var friend = Visitor.SignedUp(_site);

            // Empty circles and a single user make this a direct share, so its token must not show
            // up in either feed as a "/token/" path segment.
            string token = Visitor.Value(author.Post("NewTweet", "message", "only--for--you", "circles", "", "users", friend.Token + ","), "TweetToken");

            Assert.DoesNotContain("/" + token + "/", author.GetText("RSS/" + author.Token));
            Assert.DoesNotContain("/" + token + "/", author.GetText("feed"));
        }

        [Fact]
        public void OnlyTheAuthorEditsAPost()
        {
            var author = Visitor.SignedUp(_site);
            string token = Visitor.Value(author.Post("NewTweet", "message", "*first*--text", "circles", "Public", "users", "NoUser"), "TweetToken");

            // GetForEdit returns the stored source with "--" shown as a space, while SubmitChanges
            // answers with the rendered HTML.
            Assert.Contains("\"Message\":\"*first* text\"", author.Post("GetForEdit/" + token));
            Assert.Contains("\"tweetMessage\":\"\\u003cb\\u003esecond\\u003c/b\\u003e text\"", author.Post("SubmitChanges", "id", token, "tweetMessage", "*second*--text"));

            var other = Visitor.SignedUp(_site);
            Assert.Contains("\"Error\":false", other.Post("GetForEdit/" + token));
            Assert.Contains("\"Error\":false", other.Post("SubmitChanges", "id", token, "tweetMessage", "stolen"));
            // The RSS holds the HTML-escaped second version, which shows the other visitor's
            // "stolen" text did not replace it.
            Assert.Contains("&lt;b&gt;second&lt;/b&gt; text", author.GetText("RSS/" + author.Token));
        }

        [Fact]
        public void OnlyTheAuthorDeletesAPost()
        {
            var author = Visitor.SignedUp(_site);
            string token = Visitor.Value(author.Post("NewTweet", "message", "to--delete", "circles", "Public", "users", "NoUser"), "TweetToken");

            // A fresh visitor's DeletePost must not answer "true", and the post must still be
            // there for the author's own delete to answer "true".
            Assert.NotEqual("true", Visitor.SignedUp(_site).Post("DeletePost/" + token));
            Assert.Equal("true", author.Post("DeletePost/" + token));

            Assert.DoesNotContain("/" + token + "/", author.GetText("RSS/" + author.Token));
        }
    }
}
