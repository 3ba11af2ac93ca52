/*
 * Exercises the circle actions: creating, toggling membership, looking up a circle or user by
 * name, following and followers, and renaming, emptying and deleting by the owner only. Circles
 * are named in URL paths when created and addressed by token afterwards; the CircleToken helper
 * turns a name into that token through ValidatecircleOrUser. The JSON answers follow the same
 * convention as the account tests, with "Error":true for an action that went through and
 * "Error":false for one that was refused.
 */
using Xunit;

namespace DTweet.Tests
{
    [Collection("site")]
    public class CircleTests
    {
        private readonly Site _site;

        public CircleTests(Site site)
        {
            _site = site;
        }

        /// <summary>
        /// Fails the test unless the name resolves to a circle rather than to a user, then reads
        /// its token.
        /// </summary>
        private string CircleToken(Visitor owner, string name)
        {
            string json = owner.Post("ValidatecircleOrUser/" + name);
            Assert.Contains("\"IsCircle\":true", json);
            return Visitor.Value(json, "Token");
        }

        [Fact]
        public void CreateCircleHoldsTheUserAndRefusesADuplicateName()
        {
            var owner = Visitor.SignedUp(_site);
            var member = Visitor.SignedUp(_site, "Member One");

            string name = Visitor.NewName();
            Assert.Contains("\"Error\":true", owner.Post("CreateCircle/" + name + "/" + member.Token));
            // A second circle with the same name for the same owner is refused.
            Assert.Contains("\"Error\":false", owner.Post("CreateCircle/" + name + "/" + member.Token));

            // Answers for the given member from the caller's side: the single circle, its one
            // member, and that the member is in it.
            Assert.Equal("[{\"Name\":\"" + name + "\",\"MembersCount\":1,\"InThisCircle\":true}]", owner.Post("GettingYourCircles", "userToken", member.Token));
            // Members holds full names and Tokens holds user tokens, in the same order.
            Assert.Contains("\"Members\":\"Member One\",\"Tokens\":\"" + member.Token + "\"", owner.Post("GetMembersFromCircle/" + CircleToken(owner, name)));
        }

        [Fact]
        public void InOrOutFromCircleTogglesMembership()
        {
            var owner = Visitor.SignedUp(_site);
            var member = Visitor.SignedUp(_site);
            owner.Post("CreateCircle/Friends/" + member.Token);

            // The member is already in the circle after creation, so the first toggle takes them
            // out and they are in no circle; the second puts them back. Assert.Contains is
            // case-sensitive, so the key must read exactly FoundinAnyCircle.
            Assert.Contains("\"InCircle\":false,\"FoundinAnyCircle\":false", owner.Post("InOrOutFromCircle/Friends/" + member.Token));
            Assert.Contains("\"InCircle\":true,\"FoundinAnyCircle\":true", owner.Post("InOrOutFromCircle/Friends/" + member.Token));
            // A circle name that doesn't exist is refused.
            Assert.Contains("\"Error\":false", owner.Post("InOrOutFromCircle/Nowhere/" + member.Token));
        }

        [Fact]
        public void ValidatecircleOrUserResolvesAUserByName()
        {
            var owner = Visitor.SignedUp(_site);
            string fullName = "Findable " + Visitor.NewName();
            var member = Visitor.SignedUp(_site, fullName);

            // The full name contains a space, so it is escaped for the URL path.
            string json = owner.Post("ValidatecircleOrUser/" + System.Uri.EscapeDataString(fullName));

            Assert.Contains("\"IsUser\":true", json);
            Assert.Equal(member.Token, Visitor.Value(json, "Token"));
            // A fresh random name matches no user.
            Assert.Contains("\"IsUser\":false", owner.Post("ValidatecircleOrUser/" + Visitor.NewName()));
        }

        [Fact]
        public void FollowingAndFollowersNameTheCircledUsers()
        {
            var owner = Visitor.SignedUp(_site, "Circle Owner");
            var member = Visitor.SignedUp(_site, "Circled Member");
            owner.Post("CreateCircle/Friends/" + member.Token);

            // "following" lists the users in the given user's circles, and "followers" lists the
            // owners whose circles hold the given user; any other value is refused.
            Assert.Contains("\"Members\":\"Circled Member\"", owner.Post("GetFollowingOrFollowers", "userToken", owner.Token, "followingOrFollowers", "following"));
            Assert.Contains("\"Members\":\"Circle Owner\"", owner.Post("GetFollowingOrFollowers", "userToken", member.Token, "followingOrFollowers", "followers"));
            Assert.Contains("\"Error\":false", owner.Post("GetFollowingOrFollowers", "userToken", member.Token, "followingOrFollowers", ""));
        }

        [Fact]
        public void OwnerRenamesEmptiesAndDeletesACircle()
        {
            var owner = Visitor.SignedUp(_site);
            var member = Visitor.SignedUp(_site, "Removed Member");
            string name = Visitor.NewName();
            owner.Post("CreateCircle/" + name + "/" + member.Token);
            string circle = CircleToken(owner, name);

            // Another signed-in user may not rename the circle; the owner may, and the token stays
            // the same after the rename.
            Assert.Contains("\"Error\":false", Visitor.SignedUp(_site).Post("UpdateCircleName/" + circle + "/Stolen"));
            Assert.Contains("\"Error\":true", owner.Post("UpdateCircleName/" + circle + "/" + name + "Pals"));
            Assert.Equal(circle, CircleToken(owner, name + "Pals"));

            // The removal answers with the removed member's full name as its message.
            Assert.Contains("\"Message\":\"Removed Member\"", owner.Post("RemoveUserFromCircle", "circleToken", circle, "userToken", member.Token));
            // An empty circle reports this placeholder instead of an empty list.
            Assert.Contains("\"Members\":\"No members yet!\"", owner.Post("GetMembersFromCircle/" + circle));

            // Only the owner may delete; once it is deleted, asking for its members is refused.
            Assert.Contains("\"Error\":false", Visitor.SignedUp(_site).Post("DeleteCircle", "circleToken", circle));
            Assert.Contains("\"Error\":true", owner.Post("DeleteCircle", "circleToken", circle));
            Assert.Contains("\"Error\":false", owner.Post("GetMembersFromCircle/" + circle));
        }
    }
}
