/*
 * Fetches rendered pages and checks their markup: the home page, the about and sign-in pages, a
 * single post, profile visibility, the users list, the circles page and the settings page. NewPost
 * creates a post and builds its relative link "/TweetToken/Link", the same shape RssResult uses
 * for item links. Paths are handed to the Visitor without a leading slash, which is why links are
 * trimmed before they are fetched.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace DTweet.Tests
{
    [Collection("site")]
    public class PageTests
    {
        private readonly Site _site;

        public PageTests(Site site)
        {
            _site = site;
        }

        /// <summary>
        /// With the defaults the post is public; passing an empty circles value and "token," as
        /// users shares it with that one user.
        /// </summary>
        private static string NewPost(Visitor author, string message, string circles = "Public", string users = "NoUser")
        {
            string json = author.Post("NewTweet", "message", message, "circles", circles, "users", users);
            return "/" + Visitor.Value(json, "TweetToken") + "/" + Visitor.Value(json, "Link");
        }

        [Fact]
        public void HomePageShowsNewestPublicPostsAndThePostBox()
        {
            var author = Visitor.SignedUp(_site, "Home Author");
            string link = NewPost(author, "Newest--on--home");

            string home = author.GetText("");
            Assert.Contains("href=\"" + link + "\"", home);
            // The post box appears only for a signed-in visitor.
            Assert.Contains("id=\"post-box\"", home);
            Assert.DoesNotContain("id=\"post-box\"", new Visitor(_site).GetText(""));
            // Page 1 links back to page 0.
            Assert.Contains("href=\"/?pageNumber=0\"", author.GetText("?pageNumber=1"));
        }

        [Fact]
        public void AboutAndSignInPagesOpen()
        {
            var visitor = new Visitor(_site);

            Assert.Contains("<h1>About</h1>", visitor.GetText("About-Velviro-Belvito"));
            string login = visitor.GetText("login");
            Assert.Contains("/loginRequest", login);
            Assert.Contains("/CreateAccount", login);
        }

        [Fact]
        public void PostPageNeedsItsTitleAndItsAudience()
        {
            var author = Visitor.SignedUp(_site);
            var friend = Visitor.SignedUp(_site);
            string link = NewPost(author, "t-Shared--title-t--text", "", friend.Token + ",");

            // The page title comes from the message, and the page marks the post as shared
            // privately with this reader.
            Assert.Contains("<title>Shared title</title>", friend.GetText(link.Substring(1)));
            Assert.Contains("Private (Only shared with you!)", friend.GetText(link.Substring(1)));
            // Both a stranger and a link with the wrong trailing part get a permanent redirect
            // instead of the post.
            Assert.Equal(System.Net.HttpStatusCode.MovedPermanently, new Visitor(_site).Get(link.Substring(1)).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.MovedPermanently, friend.Get(link.Substring(1) + "-wrong").StatusCode);
        }

        [Fact]
        public void ProfileShowsFollowingAndThePostsTheVisitorMaySee()
        {
            var owner = Visitor.SignedUp(_site, "Profile Owner");
            var member = Visitor.SignedUp(_site);
            owner.Post("CreateCircle/Pals/" + member.Token);
            string publicLink = NewPost(owner, "public--post");
            string privateLink = NewPost(owner, "private--post", "", member.Token + ",");

            // A profile page lives at "/" followed by the user's token.
            string asMember = member.GetText(owner.Token);
            Assert.Contains("<h1>Profile Owner</h1>", asMember);
            // The one circled member counts as one followed user.
            Assert.Contains("Following: 1", asMember);
            Assert.Contains(publicLink, asMember);
            Assert.Contains(privateLink, asMember);
            Assert.Contains("data-user=\"" + owner.Token + "\"", asMember);

            string asStranger = new Visitor(_site).GetText(owner.Token);
            Assert.Contains(publicLink, asStranger);
            // A visitor outside the audience sees the public post but not the private one.
            Assert.DoesNotContain(privateLink, asStranger);
        }

        [Fact]
        public void UsersListLinksEveryAccount()
        {
            var user = Visitor.SignedUp(_site, "Listed User");

            Assert.Contains("<a href=\"/" + user.Token + "\">Listed User</a>", new Visitor(_site).GetText("UsersList"));
        }

        [Fact]
        public void CirclesPageListsOnesCircles()
        {
            var owner = Visitor.SignedUp(_site);
            owner.Post("CreateCircle/Family/" + Visitor.SignedUp(_site).Token);

            // The parentheses are escaped because Assert.Matches takes a regular expression.
            Assert.Matches("<b>Family</b> \\(1 members\\)", owner.GetText("Circles"));
        }

        [Fact]
        public void SettingsPageTokenDeletesTheAccount()
        {
            var user = Visitor.SignedUp(_site, "Leaving User");
            NewPost(user, "last--words");

            string settings = user.GetText("AccountSettings");
            Assert.Contains("value=\"Leaving User\"", settings);
            // The settings page embeds the delete token as the digits in deleteAccount('...');
            // posting that token is accepted.
            string token = Regex.Match(settings, "deleteAccount\\('([0-9]+)'\\)").Groups[1].Value;

            Assert.Contains("\"Error\":true", user.Post("DeleteAccountPermanently", "securityToken", token));
            // The closing quote keeps a longer token that starts with the same digits from
            // matching.
            Assert.DoesNotContain("/" + user.Token + "\"", new Visitor(_site).GetText("UsersList"));
        }
    }
}
