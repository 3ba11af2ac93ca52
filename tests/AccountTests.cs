/*
 * Drives the account actions over HTTP against the shared Site: sign-up, login, the login cookie,
 * logout, settings, account deletion and the error redirect. Each test makes fresh Visitor
 * objects, each with its own cookies, and names accounts with Visitor.NewName so tests sharing one
 * database don't collide. As these tests expect it, a JSON answer carries "Error":true when an
 * action went through, and "Error":false with a non-empty "Message" when it was refused.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;

namespace DTweet.Tests
{
    /// <summary>
    /// The "site" xUnit collection runs these classes one after another and hands each the same
    /// Site through the constructor.
    /// </summary>
    [Collection("site")]
    public class AccountTests
    {
        private readonly Site _site;

        public AccountTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void CreateAccountSignsTheNewUserIn()
        {
            var visitor = Visitor.SignedUp(_site);

            // The token is digits only, as RandomNumbers produces for UniqueToken.
            Assert.Matches("^[0-9]+$", visitor.Token);
            Assert.NotNull(visitor.Cookies.GetCookies(_site.Address)["Login-Token"]);
            // Posting is guarded by sign-in, so this success shows the sign-up left the visitor
            // signed in.
            Assert.Contains("\"Error\":true", visitor.Post("NewTweet", "message", "hi", "circles", "Public", "users", "NoUser"));
        }

        [Fact]
        public void CreateAccountRefusesTakenOrEmptyFields()
        {
            string name = Visitor.NewName();
            // The first sign-up with a fresh name goes through.
            Assert.Contains("\"Error\":true", new Visitor(_site).Post("CreateAccount", "userName", name, "fullName", "A", "password", "p", "gravatar", ""));

            // The same user name again, then an empty full name; both are refused by
            // CreateAccount's checks.
            string taken = new Visitor(_site).Post("CreateAccount", "userName", name, "fullName", "B", "password", "p", "gravatar", "");
            string empty = new Visitor(_site).Post("CreateAccount", "userName", Visitor.NewName(), "fullName", "", "password", "p", "gravatar", "");

            foreach (string json in new[] { taken, empty })
            {
                Assert.Contains("\"Error\":false", json);
                Assert.NotEqual("", Visitor.Value(json, "Message"));
            }
        }

        [Fact]
        public void LoginSignsInOnlyWithTheRightPassword()
        {
            string name = Visitor.NewName();
            string token = Visitor.Value(new Visitor(_site).Post("CreateAccount", "userName", name, "fullName", "A", "password", "right", "gravatar", ""), "Token");

            var wrong = new Visitor(_site);
            Assert.Contains("\"Error\":false", wrong.Post("loginRequest", "userName", name, "password", "wrong"));
            // The refused login leaves the visitor signed out, so the guarded Circles page
            // redirects.
            Assert.Equal(HttpStatusCode.Redirect, wrong.PostForResponse("Circles").StatusCode);

            var right = new Visitor(_site);
            // The right password gives back the token that sign-up returned; the new account is in
            // no circle, hence "[]".
            Assert.Equal(token, Visitor.Value(right.Post("loginRequest", "userName", name, "password", "right"), "Token"));
            Assert.Equal("[]", right.Post("GettingYourCircles", "userToken", token));
        }

        [Fact]
        public void LoginCookieAloneKeepsTheVisitorSignedIn()
        {
            var visitor = Visitor.SignedUp(_site);
            var returning = new Visitor(_site);
            // Only the Login-Token cookie is copied into a fresh cookie jar, without any session
            // cookie, so sign-in must be restored from that cookie alone.
            returning.Cookies.Add(_site.Address, visitor.Cookies.GetCookies(_site.Address)["Login-Token"]);

            Assert.Contains("\"Error\":true", returning.Post("NewTweet", "message", "back", "circles", "Public", "users", "NoUser"));
        }

        [Fact]
        public void LogoutEndsTheSignIn()
        {
            var visitor = Visitor.SignedUp(_site);

            Assert.Equal("true", visitor.Post("logout"));

            var answer = visitor.PostForResponse("NewTweet", "message", "x", "circles", "Public", "users", "NoUser");
            Assert.Equal(HttpStatusCode.Redirect, answer.StatusCode);
            // This is where ValidateRequestAttribute sends anyone not signed in.
            Assert.Equal("/login", answer.Headers.Location.OriginalString);
        }

        [Fact]
        public void SaveAccountSettingsChangesTheFullName()
        {
            var visitor = Visitor.SignedUp(_site);

            Assert.Contains("\"Error\":true", visitor.Post("SaveAccountSettings", "fullName", "Renamed Person", "website", "http://example.org", "about", "me"));
            // A full name of only a space counts as empty and is refused.
            Assert.Contains("\"Error\":false", visitor.Post("SaveAccountSettings", "fullName", " ", "website", "", "about", ""));

            // The feed's title is the account's full name, so the rename shows there.
            Assert.Contains("<title>Renamed Person</title>", visitor.GetText("RSS/" + visitor.Token));
        }

        [Fact]
        public void DeleteAccountPermanentlyRefusesAWrongToken()
        {
            var visitor = Visitor.SignedUp(_site);

            // "123" is not the token the settings page stored in this session, so deletion is
            // refused.
            Assert.Contains("\"Error\":false", visitor.Post("DeleteAccountPermanently", "securityToken", "123"));
        }

        [Fact]
        public void AnUnhandledErrorSendsTheVisitorHome()
        {
            var visitor = new Visitor(_site);

            // The test expects the feed for "000", which no eight-digit account token can equal,
            // to fail; the site answers with a redirect whose target in turn redirects permanently
            // to the home page.
            var error = visitor.Get("RSS/000");
            Assert.Equal(HttpStatusCode.Redirect, error.StatusCode);
            var home = visitor.Get(error.Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.MovedPermanently, home.StatusCode);
            Assert.Equal("/", home.Headers.Location.OriginalString);
        }
    }
}
