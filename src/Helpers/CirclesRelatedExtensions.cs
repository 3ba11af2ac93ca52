/*
 * Extension methods on the data context manage the current user's circles, each of which stores
 * its members as one comma-separated string of account tokens plus a separate member count. Most
 * lookups are limited to circles whose owner token equals Static.CurrentUser.UniqueToken, so that
 * user must be set before any call. Results are reported through shared static state rather than
 * return values: failures go to ErrorsHelper.AlertForError, and ResultHelper fields carry outcomes
 * such as whether a user ended up in a circle. Changes are saved with SubmitChanges, and
 * exceptions raised inside the try blocks become alerts instead of reaching the caller.
 */
using System;
using System.Linq;
using DTweet.Models;

namespace DTweet.Helpers
{
    public static class CirclesRelatedExtensions
    {
        // Create circle
        public static void CreateCircle(this DTweetDataContext db, string circleName, string userToFollow)
        {
            // Resetting IsError first keeps a value left by an earlier call from remaining.
            ErrorsHelper.IsError = false;

            // Names only have to be unique per owner, so two different users may each own a circle
            // with the same name. This check runs outside the try block, so a failing query here
            // reaches the caller.
            if (db.Circles.Where(c => (c.Name == circleName && c.UserToken == Static.CurrentUser.UniqueToken)).FirstOrDefault() != null)
            {
                ErrorsHelper.AlertForError("Duplicate names are not allowed for circles.");
                return;
            }

            try
            {
                // A new circle starts with exactly one member: Members holds the single token
                // userToFollow with no comma, and MembersCount is 1.
                Circle newCircle = new Circle()
                {
                    Name = circleName,
                    CreationDate = DateTime.Now,
                    UserToken = Static.CurrentUser.UniqueToken,
                    Token = UniqueTokenForCircle(db),
                    Members = userToFollow,
                    MembersCount = 1
                };

                db.Circles.InsertOnSubmit(newCircle);
                db.SubmitChanges();
            }
            catch (Exception ex)
            {
                ErrorsHelper.AlertForError(ex.Message);
            }

        }

        /// <summary>
        /// Draws a value from RandomNumbers.GetRandomNumbers(6) and repeats until no circle of any
        /// owner already has it as its Token. The loop has no retry limit and ends only when a free
        /// value is found.
        /// </summary>
        private static string UniqueTokenForCircle(DTweetDataContext db)
        {
            String randomNumber;
            Circle c;

            do
            {
                randomNumber = RandomNumbers.GetRandomNumbers(6);
                c = db.Circles.Where(a => a.Token == randomNumber).FirstOrDefault();
            }
            while (c != null);

            return randomNumber;
        }

        //=============================================================

        public static void InOrOutFromCircle(this DTweetDataContext db, string circleName, string userToken)
        {
            // All three result flags are cleared so callers see only this call's outcome. If an
            // exception occurs, InCircle and FoundInAnyCircle stay false.
            ErrorsHelper.IsError = false;
            ResultHelper.InCircle = false;
            ResultHelper.FoundInAnyCircle = false;
            try
            {
                string currentUserToken = Static.CurrentUser.UniqueToken;
                Circle targetCircle = db.Circles.Where(c => c.Name == circleName && c.UserToken == currentUserToken)
                             .FirstOrDefault();

                if (targetCircle == null)
                    throw new Exception("Circle \"" + circleName + "\" not found!");



                // The method toggles membership: a token that is present is removed, and one that
                // is absent is appended. For example, removing "b" from "a,b,c" replaces ",b" and
                // gives "a,c". Removing "a" turns it into ",b,c", and TrimStart then gives "b,c".
                if (targetCircle.MembersCount > 0 && targetCircle.Members.Contains(userToken))
                {
                    // A non-leading token is removed together with the comma before it, a leading
                    // token together with the comma after it.
                    if (!targetCircle.Members.StartsWith(userToken))
                        targetCircle.Members = targetCircle.Members.Replace("," + userToken, "");
                    else
                        targetCircle.Members = targetCircle.Members.Replace(userToken, "").TrimStart(',');

                    targetCircle.MembersCount--;
                    ResultHelper.InCircle = false;
                }
                else
                {
                    // With a count of zero, Members is overwritten rather than appended to, which
                    // discards any text left from earlier removals. For example, "a" with count 1
                    // becomes "" with count 0 after a removal, and adding "d" then gives "d".
                    if (targetCircle.MembersCount > 0)
                        targetCircle.Members += ',' + userToken;
                    else
                        targetCircle.Members = userToken;

                    targetCircle.MembersCount++;
                    ResultHelper.InCircle = true;
                }

                // The change is saved before the query below so that the query sees the updated
                // member list.
                db.SubmitChanges();

                // Tells whether the user is still listed in at least one of the current user's
                // circles after the toggle. After a removal, this stays true if another circle
                // still lists them.
                Circle circleExists = db.Circles.Where(c => c.UserToken == currentUserToken
                                    && c.MembersCount > 0
                                    && c.Members.Contains(userToken)).FirstOrDefault();
                ResultHelper.FoundInAnyCircle = circleExists != null;
            }
            catch (Exception ex)
            {
                ErrorsHelper.AlertForError(ex.Message);
            }
        }

        //==============================

        public static void ValidatecircleOrUser(this DTweetDataContext db, string input)
        {
            // Sets IsCircle and IsUser but leaves ErrorsHelper.IsError alone. When the input names
            // a circle, the user fields keep their earlier values. The account search covers all
            // accounts, matches either UserName or FullName, and takes the first hit.
            try
            {
                // A circle name is looked up among the current user's own circles. Circles take
                // precedence over user names.
                Circle targetCircle = db.Circles
                          .Where(c => c.Name == input && c.UserToken == Static.CurrentUser.UniqueToken)
                          .FirstOrDefault();

                if (targetCircle != null)
                {
                    ResultHelper.IsCircle = true;
                    ResultHelper.CircleName = targetCircle.Name;
                    ResultHelper.CircleToken = targetCircle.Token;
                }
                else
                {
                    Account targetProfile = db.Accounts
                                  .Where(a => a.UserName == input
                                    || a.FullName == input)
                                  .FirstOrDefault();
                    // A match on the current user's own account counts as no user.
                    if (targetProfile != null && targetProfile.UniqueToken != Static.CurrentUser.UniqueToken)
                    {
                        ResultHelper.IsUser = true;
                        ResultHelper.UserToken = targetProfile.UniqueToken;
                        ResultHelper.UserFullName = targetProfile.FullName;
                    }
                    else
                        ResultHelper.IsUser = false;

                    ResultHelper.IsCircle = false;
                }
            }
            catch (Exception ex)
            {
                ErrorsHelper.AlertForError(ex.Message);
            }
        }

        /// <summary>
        /// Converts a comma-separated token string into a display string of full names. Distinct
        /// drops repeated tokens, and tokens with no matching account are skipped.
        /// </summary>
        public static string GetCircleMembersNames(this DTweetDataContext db, string circleMembers)
        {
            var memberTokens = circleMembers.Split(',').Distinct();

            string memberNames = "";
            foreach (var memberToken in memberTokens)
            {
                Account user = memberToken.GetAccountByUserToken(db);
                if (user != null)
                    memberNames += user.FullName + ", ";
            }


            // Each name is appended with ", ", so a comma shows that at least one name was added.
            // Trimming the last two characters turns "X, Y, " into "X, Y". An empty string is left
            // unchanged.
            if (memberNames.Contains(","))
                memberNames = memberNames.Substring(0, memberNames.Length - 2);

            // Output is cut to its first 60 characters plus "...", so it is at most 63 characters
            // long.
            if (memberNames.Length > 60)
                memberNames = memberNames.Substring(0, 60) + "...";

            return memberNames;
        }

        /// <summary>
        /// UserFullName is cleared first and set once the account is found, so a caller can show
        /// the name even if a later step fails. The circle must belong to the current user and have
        /// at least one member.
        /// </summary>
        public static void RemoveUserFromCircle(this DTweetDataContext db, string circleToken, string userToken)
        {
            ErrorsHelper.IsError = false;
            ResultHelper.UserFullName = null;
            Account user = db.Accounts.Where(a => a.UniqueToken == userToken).FirstOrDefault();
            if (user == null)
            {
                ErrorsHelper.AlertForError("Invalid user token detected. Please refresh the page and try again.");
                return;
            }

            ResultHelper.UserFullName = user.FullName;

            Circle circle = db.Circles.Where(c => c.Token == circleToken
                              && c.UserToken == Static.CurrentUser.UniqueToken)
                              .FirstOrDefault();

            if (circle == null || circle.MembersCount <= 0)
            {
                ErrorsHelper.AlertForError("");
                return;
            }

            try
            {

                // The count drops once if the token appears anywhere. The branches below then
                // remove the token along with a neighbouring comma, preferring the one after it.
                // For example, with "a,b,c", removing "b" matches "b," and gives "a,c". Removing
                // "c" matches ",c" and gives "a,b". A sole member "a" matches neither comma form
                // and becomes "". Replace removes every occurrence of the matched text.
                if (circle.Members.Contains(userToken))
                {
                    circle.MembersCount -= 1;
                }

                if (circle.Members.Contains(userToken + ","))
                {
                    circle.Members = circle.Members.Replace(userToken + ",", "");
                }
                else if (circle.Members.Contains("," + userToken))
                {
                    circle.Members = circle.Members.Replace("," + userToken, "");
                }
                else if (circle.Members.Contains(userToken))
                {
                    circle.Members = circle.Members.Replace(userToken, "");
                }


                db.SubmitChanges();
            }
            catch (Exception ex)
            {
                ErrorsHelper.AlertForError(ex.Message);
            }

        }

        //=============================================

        public static void DeleteCircle(this DTweetDataContext db, string circleToken)
        {
            // The lookup requires both the token and the current owner, so another user's circle
            // is treated the same as a missing one.
            ErrorsHelper.IsError = false;
            try
            {
                Circle circleToDelete = db.Circles.Where(c => c.Token == circleToken
                                          && c.UserToken == Static.CurrentUser.UniqueToken)
                                          .FirstOrDefault();

                if (circleToDelete == null)
                    throw new Exception("Circle not exists! -- or -- you are not the owner of this circle!!");

                db.Circles.DeleteOnSubmit(circleToDelete);
                db.SubmitChanges();
            }
            catch (Exception ex)
            {
                ErrorsHelper.AlertForError(ex.Message);
            }
        }

        //==========================================

        public static CircleMembers GetMembersFromCircle(this DTweetDataContext db, string circleToken)
        {
            // Returns the members' full names joined by commas without spaces, along with the raw
            // token string in Tokens. A circle with a count of zero or less yields placeholder
            // text instead. The method returns null after any exception, once the alert has been
            // raised.
            ErrorsHelper.IsError = false;
            try
            {
                Circle circle = db.Circles.Where(c => c.Token == circleToken
                                          && c.UserToken == Static.CurrentUser.UniqueToken)
                                          .FirstOrDefault();

                if (circle == null)
                    throw new Exception("Circle not found!");

                if (circle.MembersCount <= 0)
                {
                    return new CircleMembers() { Members = "No members yet!" };
                }
                else
                {
                    string circleMembers = "";
                    foreach (var member in circle.Members.Split(','))
                    {
                        Account user = member.GetAccountByUserToken(db);
                        if (user != null)
                        {
                            circleMembers += user.FullName + ",";
                        }
                    }
                    // Drops the comma after the last name, turning "X,Y," into "X,Y". Unlike
                    // GetCircleMembersNames, this path neither removes repeated tokens nor
                    // shortens the result.
                    circleMembers = circleMembers.Substring(0, circleMembers.Length - 1);
                    return new CircleMembers()
                    {
                        Members = circleMembers,
                        Tokens = circle.Members
                    };

                }
            }
            catch (Exception ex)
            {
                ErrorsHelper.AlertForError(ex.Message);
            }
            // Reached only through the catch block.
            return null;
        }

        public static void UpdateCircleName(this DTweetDataContext db, string circleName, string circleToken)
        {
            ErrorsHelper.IsError = false;
            try
            {
                // The circle is found by token only, and ownership is checked separately so a
                // different error message can be given. As in CreateCircle, the new name must not
                // be one of the owner's other circles.
                Circle circle = db.Circles.Where(c => c.Token == circleToken)
                                          .FirstOrDefault();
                if (circle == null)
                    throw new Exception("Circle not found!");

                if (circle.UserToken != Static.CurrentUser.UniqueToken)
                    throw new Exception("You are not the owner of this circle!");

                // Excluding the circle's own token lets a circle be renamed to its current name
                // without being reported as a duplicate.
                if (db.Circles.Any(c => c.Name == circleName && c.UserToken == circle.UserToken && c.Token != circleToken))
                    throw new Exception("Duplicate names are not allowed for circles.");

                circle.Name = circleName;

                db.SubmitChanges();
            }
            catch (Exception ex)
            {
                ErrorsHelper.AlertForError(ex.Message);
            }
        }
    }
}
