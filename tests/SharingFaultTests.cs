/*
 * Checks circle and sharing behaviour through live HTTP calls against one started site, with each
 * test signing up fresh visitors so its users and circles are its own. Circles are built with
 * CreateCircle and InOrOutFromCircle or resolved with ValidatecircleOrUser, and each test then
 * asserts on the JSON or page the server sends back.
 */
using Xunit;

namespace DTweet.Tests
{
    /// <summary>
    /// Faults in the circle and sharing code that gave wrong results.
    /// </summary>
    [Collection("site")]
    public class SharingFaultTests
    {
        private readonly Site _site;

        /// <summary>
        /// xUnit hands in the single Site shared by every class in the "site" collection, so the
        /// site starts only once for all of them.
        /// </summary>
        public SharingFaultTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void PostSharedWithAUserAndACircleReachesBoth()
        {
            var author = Visitor.SignedUp(_site);
            var user = Visitor.SignedUp(_site);
            var circleMember = Visitor.SignedUp(_site);
            string name = Visitor.NewName();
            author.Post("CreateCircle/" + name + "/" + circleMember.Token);
            // Resolving the circle name yields the circle's token, which NewTweet takes in place
            // of the name.
            string circle = Visitor.Value(author.Post("ValidatecircleOrUser/" + name), "Token");

            string json = author.Post("NewTweet", "message", "for--both", "circles", circle, "users", user.Token + ",");
            string page = Visitor.Value(json, "TweetToken") + "/" + Visitor.Value(json, "Link");

            // One recipient is named directly and the other only through the circle; each must
            // open the page with their own cookies.
            Assert.Equal(System.Net.HttpStatusCode.OK, user.Get(page).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.OK, circleMember.Get(page).StatusCode);
        }

        [Fact]
        public void TakingOutTheFirstMemberLeavesNoEmptyEntry()
        {
            var owner = Visitor.SignedUp(_site);
            var first = Visitor.SignedUp(_site);
            var second = Visitor.SignedUp(_site);
            string name = Visitor.NewName();
            owner.Post("CreateCircle/" + name + "/" + first.Token);
            owner.Post("InOrOutFromCircle/" + name + "/" + second.Token);

            // Taking out the member the circle was created with must report that member as no
            // longer in.
            Assert.Contains("\"InCircle\":false", owner.Post("InOrOutFromCircle/" + name + "/" + first.Token));

            // The trailing space keeps a count such as "Following: 10 " from matching; only the
            // second member should remain.
            Assert.Contains("Following: 1 ", owner.GetText(owner.Token));
        }

        [Fact]
        public void CircleNameResolvesAmongOnesOwnCircles()
        {
            var other = Visitor.SignedUp(_site);
            var owner = Visitor.SignedUp(_site);
            var member = Visitor.SignedUp(_site);
            string name = Visitor.NewName();
            other.Post("CreateCircle/" + name + "/" + member.Token);
            // Both visitors create a circle with the same name, the other one first, so the name
            // alone does not single out one circle on the site.
            owner.Post("CreateCircle/" + name + "/" + member.Token);

            string circle = Visitor.Value(owner.Post("ValidatecircleOrUser/" + name), "Token");

            Assert.Contains("\"Error\":true", owner.Post("GetMembersFromCircle/" + circle));
        }
    }
}
