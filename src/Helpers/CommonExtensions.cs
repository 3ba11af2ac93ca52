using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using DTweet.Models;

namespace DTweet.Helpers
{
    /// <summary>
    /// Covers post markup (*bold*, _italic_, t-title-t, code-...-code), URL slugs, digit encoding
    /// for cookies, and circle summaries.
    /// </summary>
    public static class CommonExtensions // This class is for Common Extensions!
    {
        #region [PUBLIC] [SIMPLE EXTENSIONS] [Truncate|SplitString|FormateLines|MachineTime]
        /// <summary>
        /// Truncate a string!
        /// </summary>
        /// <param name="text">It's the string that is going to be Truncated!</param>
        /// <param name="maxLength">Maximum length of string after truncation!</param>
        /// <param name="insertDots">If you want to add dots at the end of truncated string!</param>
        /// <returns>It returns truncated string!</returns>
        public static string Truncate(this string text, int maxLength, bool insertDots = true)
        {
            // Null, empty or a maxLength of zero or less gives an empty string. The dots come on
            // top of maxLength, so 80 characters with maxLength 70 gives 73.
            return string.IsNullOrEmpty(text) || maxLength <= 0 ? string.Empty :
                text.Length > maxLength ? text.Substring(0, maxLength) + (insertDots ? "..." : "") : text;
        }

        /// <summary>
        /// Split string using " " (0x20).
        /// </summary>
        /// <param name="original">The string that is to be Split!</param>
        /// <returns>String array!</returns>
        public static string[] SplitString(this string original)
        {
            if (string.IsNullOrEmpty(original)) return new string[0];
            // Only the space character splits, so tabs and newlines stay inside pieces. Runs of
            // spaces are dropped, so "a  b " gives ["a","b"].
            return original.Split(' ').Select(piece => piece.Trim())
                .Where(piece => !string.IsNullOrEmpty(piece)).ToArray();
        }

        public static string Validate(this string value) // This function is used for decoding escaped characters!
        {
            // Order matters. "-nsign" is replaced before "-n" so it isn't cut short, and "__"
            // becomes "-" last so a literal dash isn't read as another escape. For example
            // "a--b-qmark" gives "a b?".
            return value.Replace("--", " ").Replace("-qmark", "?").Replace("-nsign", "#").Replace("-n", " <br />").
                Replace("-lt", "&lt;").Replace("-gt", "&gt;").Replace("-amp", "&amp;").Replace("__", "-");
        }

        /// <summary>
        /// Generate Description for Post!
        /// </summary>
        /// <param name="text">Meta Description of Post!</param>
        /// <returns>Truncated String!</returns>
        public static string GenerateDescription(this string text)
        {
            // The cut happens at 145 characters before entities are resolved, so the result can
            // end up shorter.
            return Truncate(text, 145, false).ResolveForTitleAndDescription();
        }

        /// <summary>
        /// Validate Email-Address.
        /// </summary>
        /// <param name="email">Email-Address which is going to be validated!</param>
        /// <returns>A boolean!</returns>
        public static bool IsEmail(this string email)
        {
            var wordsRegex = new Regex(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
            return wordsRegex.IsMatch(email);
        }

        /// <summary>
        /// Parse string to int.
        /// </summary>
        /// <param name="input">String to parse!</param>
        /// <returns>Parsed integer, or 0 if string doesn't contain a valid integer!</returns>
        public static int ToInt(this string input)
        {
            int result;
            // Null, non-numeric or out-of-range input leaves result at 0, so 0 also means the
            // parse failed.
            int.TryParse(input, out result); // validate if string contains integer?
            return result;
        }

        /// <summary>
        /// This function would fromate string lines by adding "&lt;br /&gt;", after every line.
        /// </summary>
        /// <param name="stringToFormat">String you want to format!</param>
        /// <returns>Formatted string!</returns>
        public static string FormateLines(this string stringToFormat)
        {
            // Every line gets a trailing <br />, the last one included, so "a\nb" gives "a<br
            // />b<br />". Null input throws.
            var sb = new StringBuilder();
            var stringReader = new StringReader(stringToFormat);
            string s;
            do
            {
                s = stringReader.ReadLine();
                if (s == null) continue;
                sb.Append(s);
                sb.Append("<br />");
            } while (s != null);
            return sb.ToString();
        }

        public static bool HasHtml(this string input)
        {
            // Only raw angle brackets count; encoded entities such as &lt; are not detected. Null
            // input throws.
            return input.Contains("<") || input.Contains(">");
        }

        public static string ToMachineTime(this DateTime dateToConvert)
        {
            // Builds yyyy-MM-ddTHH:mm:ss with no offset, e.g. 2011-03-07T09:05:02. DateTime.Kind
            // is ignored.
            var year = dateToConvert.Year.ToString(CultureInfo.InvariantCulture);

            var month = dateToConvert.Month.ToString(CultureInfo.InvariantCulture);
            if (month.Length == 1) month = "0" + month;

            var day = dateToConvert.Day.ToString(CultureInfo.InvariantCulture);
            if (day.Length == 1) day = "0" + day;

            string time = dateToConvert.ToString("H:mm:ss", CultureInfo.InvariantCulture);
            // "H" gives a single digit before 10 o'clock, so a zero is prefixed to keep two hour
            // digits.
            if (dateToConvert.Hour.ToString(CultureInfo.InvariantCulture).Length == 1) time = "0" + time;
            return year + "-" + month + "-" + day + "T" + time;
        }

        public static string ToNumbers(this string numbers)
        {
            // This undoes ToText(string). The codes must stay in step with it, or cookie values
            // written by AddCookie stop decoding in ValidateCookie.
            return numbers.Replace("xG", "1").Replace("kaH", "2").Replace("Qb", "3").Replace("ldC", "4").Replace("Wew", "5")
                .Replace("Lpv", "6").Replace("scD", "7").Replace("rBq", "8").Replace("htA", "9").Replace("yXg", "0");
        }

        public static string ToText(this int numbers)
        {
            // Invariant culture keeps the digits ASCII. A minus sign passes through unchanged.
            return numbers.ToString(CultureInfo.InvariantCulture).ToText();
        }

        public static string ToText(this string numbers)
        {
            // Each digit becomes a fixed letter code and other characters pass through, e.g. "42"
            // gives "ldCkaH". The codes contain no digits, so later replacements never touch
            // earlier ones.
            return numbers.Replace("1", "xG").Replace("2", "kaH").Replace("3", "Qb").Replace("4", "ldC").Replace("5", "Wew")
                .Replace("6", "Lpv").Replace("7", "scD").Replace("8", "rBq").Replace("9", "htA").Replace("0", "yXg");
        }
        #endregion

        #region [PUBLIC] Format Text

        /// <summary>
        /// Handle Pre Line-Break!
        /// </summary>
        /// <param name="text">Text/String that has line-breaks!</param>
        /// <returns>Returns string!</returns>
        public static string HandlePreLineBreak(this string text)
        {
            // A line break directly inside the pre tags is dropped before links are turned into
            // anchors.
            text = text.Replace("<pre><br />", "<pre>").Replace("<br /></pre>", "</pre>");
            return text.ResolveLinks();
        }

        /// <summary>
        /// Turns the links in a formatted message into anchors, with the "_" that <see cref="HandleAllThings"/>
        /// kept as "%%" inside them.
        /// </summary>
        public static string ResolveLinks(this string text)
        {
            return Regex.Replace(text, @"(http://|https://|www\.)[A-Z0-9.-:]{2,}\.[0-9A-Z?;~&#=\-_%\./]{5,}", link =>
            {
                string url = link.Value.Replace("%%", "_");
                return "<a href=\"" + (url.StartsWith("www.") ? "http://" + url : url) + "\">" + url + "</a>";
            }, RegexOptions.IgnoreCase);
        }

        public static string ReplaceAll(this string inputString) // Formate Text!
        {
            // "*" is rewritten to "-b-" because the keywords become regex patterns in Replace,
            // where a bare "*" would be a quantifier.
            inputString = inputString.Replace("*", "-b-");
            string[] startKeywords = { "-b-", "_", "t-", "code-" }, endKeywords = { "-b-", "_", "-t", "-code" };
            string[] startTags = { "<b>", "<i>", "<h2 class=\"tweet-title\">", "<pre>" }, endTags = { "</b>", "</i>", "</h2>", "</pre>" };
            // Marker pairs are matched lazily in this order, e.g. "*hi*" gives "<b>hi</b>" and
            // "t-Intro-t" gives the title heading. Unpaired markers stay as typed.
            return inputString.Replace(startKeywords, endKeywords, startTags, endTags);
        }

        /// <summary>
        /// Specify Word Length.
        /// </summary>
        /// <param name="text">Text/String which you want to be processed!</param>
        /// <returns></returns>
        public static string SpecifyWordLength(this string text)
        {
            // Words over 70 characters are cut to 70 plus "..." and keep the full word in the abbr
            // title. The word is decoded before it is attribute-encoded so existing entities
            // aren't encoded twice. The result always ends with a space.
            string[] wordsArray = text.Split(' ');
            string all = string.Empty;
            foreach (string word in wordsArray)
            {
                if (word.Length > 70)
                    all += "<abbr title=\"" + HttpUtility.HtmlAttributeEncode(HttpUtility.HtmlDecode(word)) + "\">" + Truncate(word, 70) + "</abbr> ";
                else all += word + " ";
            }
            return all;
        }

        public static string HandleAllThings(this string input) // Format Post Text/Body!
        {
            // Underscores inside links are hidden as "%%" before ReplaceAll runs, so the italic
            // rule can't wrap parts of a URL. ResolveLinks turns them back into underscores.
            var linkRegex = new Regex(@"((http://|https://|www\.)([A-Z0-9.-:]{2,})\.[0-9A-Z?;~&#=\-_\./]{5,})", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            foreach (Match link in linkRegex.Matches(input))
            {
                //-- to do that, simply check for "_" and replace it with "%%"!
                input = input.Replace(link.Value, link.Value.Replace("_", "%%"));
            }

            //-- check pre line-break
            input = input.ReplaceAll().HandlePreLineBreak();
            return input;
        }
        #endregion

        #region [PUBLIC] Get Circles Info [From/For A Particular User Account]
        public static CircleInfoHelper GetOtherUsersWhoCircledHim(this DTweetDataContext db, string userToken)
        {
            return db.GetUsersFromHisCircles(userToken, isGetOtherUsersWhoCircledHim: true);
        }

        /// <summary>
        /// This function would returrn Circle info helper which includes info/data about circles.
        /// <para>
        /// Get members count and members names that you've circled
        /// </para>
        /// <para>
        /// Get specific info from <see cref="DTweetDataContext.Circles"/>
        /// </para>
        /// </summary>
        /// <param name="db">Database's instance. To be used for various purposes</param>
        /// <param name="userToken">UserToken of any valid account for which we want to get circles data/info</param>
        /// <param name="isGetOtherUsersWhoCircledHim">
        /// <para>
        /// [optional] its a boolean checker via which we can determine if return data is for
        /// circles which you created or any other users (other than you) have created, for you!
        /// </para>
        /// <para>
        /// Set it to <c>True</c> if you want to get circles detail which any other user have created, for you!
        /// Set it to <c>False</c> if you want circles your details!
        /// </para>
        /// </param>
        /// <returns>
        /// it returns <see cref="CircleInfoHelper"/> which has all the data/detail about circles,
        /// e.g. members count, names etc.
        /// </returns>
        public static CircleInfoHelper GetUsersFromHisCircles(this DTweetDataContext db, string userToken, bool isGetOtherUsersWhoCircledHim = false)
        {
            // By default these are the circles the user owns. With the flag set, they are other
            // users' non-empty circles whose Members text contains this user's token.
            IQueryable<Circle> circles = db.Circles.Where(c => c.UserToken == userToken);
            var noOneIsFollowing = "Not following anyone!";
            if (isGetOtherUsersWhoCircledHim)
            {
                //-- has members, has members.Ccontains userToken name,
                circles = db.Circles.Where(c => c.UserToken != userToken && c.MembersCount > 0 && c.Members.Contains(userToken));
                noOneIsFollowing = "Not followed by anyone!";
            }

            int circleMembersCount = 0;
            var circleMembers = string.Empty;
            if (circles.Any())
            {
                if (isGetOtherUsersWhoCircledHim)
                {
                    //-- Circles which any other user(s) have created for you!
                    foreach (Circle circle in circles)
                    {
                        // Owner tokens are collected here, so Count becomes the number of distinct
                        // users who circled him.
                        circleMembers += circle.UserToken + ',';
                    }
                }
                else
                {
                    //-- Circles which you've created!
                    foreach (Circle userCircle in circles)
                    {
                        // Empty circles are skipped so they add no stray commas.
                        if (!(userCircle.MembersCount > 0)) continue;
                        circleMembers += userCircle.Members + ',';
                    }
                }
            }
            else circleMembers = noOneIsFollowing;

            // The "not following/followed" text is returned as it is, with Count 0.
            if (circleMembers != noOneIsFollowing)
            {
                if (circleMembers.Contains(",")) // now get members count
                {
                    // Drops the trailing comma. "a,b,a," becomes "a,b,a", and Count is 2 because a
                    // member in several circles is counted once.
                    circleMembers = circleMembers.Substring(0, circleMembers.Length - 1);
                    circleMembersCount = circleMembers.Split(',').Distinct().Count();
                }

                // When every owned circle was empty the list is blank and "No members" is shown
                // instead. Names are cut to 50 characters plus "...".
                circleMembers = (!string.IsNullOrWhiteSpace(circleMembers) ? db.GetCircleMembersNames(circleMembers) : "No members").Truncate(50);
            }

            return new CircleInfoHelper
            {
                Count = circleMembersCount,
                Members = circleMembers
            };
        }
        #endregion [End of function]

        #region [PUBLIC] Replacer
        /// <summary>
        /// Keywords go into the regex unescaped, so regex metacharacters must not appear in them
        /// raw. Lists of unequal length return null rather than throwing.
        /// </summary>
        public static string Replace(this string inputString, IList<string> startKeywords, IList<string> endKeywords, IList<string> startTag, IList<string> endTag)
        {
            // General Error Check
            if (startKeywords.Count != startTag.Count || startTag.Count != endTag.Count || startKeywords.Count != endKeywords.Count)
                return null;
            for (int iKeyword = 0; iKeyword < startKeywords.Count; iKeyword++)
            {
                // The lazy group takes the shortest span, and "." doesn't cross a newline, so a
                // pair split across lines is left alone.
                var regExp = new Regex(startKeywords[iKeyword] + "(.*?)" + endKeywords[iKeyword]);
                MatchCollection matchCollection = regExp.Matches(inputString);
                for (int iCol = 0; iCol < matchCollection.Count; iCol++)
                {
                    // string.Replace swaps every copy of the matched text, so a later identical
                    // match finds nothing left to change. Inner text is trimmed, so "* hi *" gives
                    // "<b>hi</b>".
                    inputString = inputString.Replace(matchCollection[iCol].Groups[0].Value, startTag[iKeyword] + matchCollection[iCol].Groups[1].Value.Trim() + endTag[iKeyword]);
                }
            }
            return inputString;
        }
        #endregion [End of region]

        #region [PUBLIC] RemoveUnnecessaryStuff [RegExp] [e-g #Title URLs etc.]
        /// <summary>
        /// This function will Resolve pre-defined (pre/simple) escape characters for title/description etc.
        /// </summary>
        /// <param name="input">Input string (to update/remove escape chars)</param>
        /// <returns>Updated input strings, after removing Html escape things!</returns>
        public static string ResolveForTitleAndDescription(this string input)
        {
            // Angle-bracket entities are dropped, not decoded. "&amp;" is handled last, so a typed
            // "&amp;lt;" ends up as the text "&lt;" instead of being removed.
            return input.Replace(" <br />", " ").Replace("&lt;", "").Replace("&gt;", "").Replace("&amp;", "&");
        }
        public static string ResolveForUserDescription(this string input)
        {
            // Null gives a generic description stamped with the server's local time.
            if (input == null)
                return "DTweet | A dashing way of tweeting. " + DateTime.Now;
            //-- Resolve characters for user description!
            var noDesChars = new[] { "*", "_", "code-", "-code", "t-", "-t" };
            // Formatting markers are stripped, so "*Hi* t-there-t" becomes "Hi there".
            input = noDesChars.Aggregate(input, (current, item) => current.Replace(item, ""));
            return input.Trim();
        }
        public static string RemoveUnnecessaryStuff(this string input, bool postUrl = false)
        {
            // Title and code pairs collapse to dash wrappers, so "t-Hi-t" becomes "-Hi-".
            input = input.Replace(new[] { "t-", "code-" }, new[] { "-t", "-code" }, new[] { "-", "-" }, new[] { "-", "-" });

            if (postUrl) // [-replace pre-defined escape characters-]
            {
                // For post URLs each listed punctuation mark becomes "-", so "Hi, you!" becomes
                // "Hi- you-".
                var escapeChars = new[]
                {
                    "!", ",","'", "(",")","[","]","$","#",".","?","&","~","@","%","+","=","/",";",":","|","\\", "*",@""""
                };

                //-- escape now!
                input = escapeChars.Aggregate(input, (current, item) => current.Replace(item, "-"));
            }

            // Repeats until no "--" is left, because one pass turns "a---b" into "a--b". Each pass
            // shortens the string, so the loop ends.
            while (true)
            {
                if (!input.Contains("--")) break;
                input = input.Replace("--", "-");
            }
            return input.Trim();
        }

        /// <summary>
        /// This function will fetch/get clean/processed title for a specified/provided(valid) tweet message.
        /// </summary>
        /// <param name="tweetMessage">Tweet message/body from which we are going to fetch/get clean title. It could be 'with or without!' html-r-things!</param>
        /// <returns>Clean processed title for a tweet message!</returns>
        public static string FetchTitle(this string tweetMessage)
        {
            tweetMessage = tweetMessage.ResolveForTitleAndDescription();

            // The first t-...-t pair wins. Without one, the whole message becomes the title, cut
            // to 65 characters with no dots. Every dash is removed either way, so "e-mail" becomes
            // "email".
            var regExp = new Regex("t-(.*?)-t");
            MatchCollection titleMatches = regExp.Matches(tweetMessage);

            return titleMatches.Count > 0 ? titleMatches[0].Groups[1].Value.RemoveUnnecessaryStuff().Replace("-", "").Trim() :
                tweetMessage.RemoveUnnecessaryStuff().Replace("-", "").Trim().Truncate(65, false);
        }

        /// <summary>
        /// This function would fetch clean and valid title using <see cref="FetchTitle"/> function, and
        /// would convert that title to a valid post url with all required "-"s.
        /// </summary>
        /// <param name="tweetMessage">Tweet message from which you need title to be converted to post url!</param>
        /// <returns>A valid post url!</returns>
        public static string FetchPostUrl(this string tweetMessage)
        {
            string postUrl = tweetMessage.FetchTitle().RemoveUnnecessaryStuff(true);
            // Collapses dash runs and strips trailing dashes before the words are joined.
            while (true)
                if (postUrl.Contains("--")) postUrl = postUrl.Replace("--", "-");
                else if (postUrl.EndsWith("-")) postUrl = postUrl.Substring(0, postUrl.Length - 1);
                else break;
            string[] words = postUrl.SplitString();
            // Spaces become single dashes, so "Hello world again" gives "Hello-world-again".
            postUrl = words.Aggregate(string.Empty, (current, s) => current + s + "-");
            // An empty title gives an empty URL. Otherwise the dash left by the join is removed.
            if (postUrl.Length > 0)
                postUrl = postUrl.Substring(0, postUrl.Length - 1);
            return postUrl;
        }
        #endregion [End of region]

        public static string ResolveForEdit(this string input)
        {
            // Maps the stored tags back to the markers users type. Bold comes back as "*" rather
            // than "-b-".
            return input.Trim().Replace("<br />", "\n").Replace("<h2 class=\"tweet-title\">", "t-").Replace("</h2>", "-t")
                .Replace("<b>", "*").Replace("</b>", "*").Replace("<i>", "_").Replace("</i>", "_").Replace("<pre>", "code-")
                .Replace("</pre>", "-code");
        }

        public static string GetEditTimes(this int editCount)
        {
            // The singular is used only for exactly 1, so 0 reads "Edited 0 times".
            return editCount == 1 ? "Edited " + editCount + " time" : "Edited " + editCount + " times";
        }
    }
}









/* ========================================================
   [END OF FILE]
   ======================================================== */
