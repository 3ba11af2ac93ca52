/*
 * Handles account sign-up, sign-in and settings on the LINQ to SQL context, and reports problems
 * through ErrorsHelper instead of throwing. Each public operation first clears IsError, then
 * checks its inputs, then reads or writes Accounts and calls SubmitChanges. The caller learns the
 * outcome by reading ErrorsHelper.IsError and ErrorMessage later in the same request. A successful
 * sign-up or login ends in SignIn, which sets the login cookie and stores the account in Session
 * State through Static.
 */
using System;
using System.Linq;
using DTweet.Models;

namespace DTweet.Helpers
{
    public static class AccountExtensions
    {
        public static Account GetAccountByUserToken(this string userToken, DTweetDataContext db)
        {
            // Gives null when no account has this token, and the first match if several do.
            return db.Accounts.FirstOrDefault(a => a.UniqueToken == userToken);
        }

        public static void CreateAccount(this DTweetDataContext db, string userName, string fullName, string password, string gravatar)
        {
            // The error flag lives in the request's Items, so clearing it here keeps an earlier
            // call in the same request from leaving it set.
            ErrorsHelper.IsError = false;

            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(fullName) || string.IsNullOrWhiteSpace(password))
            {
                ErrorsHelper.AlertForError("User name, full name and password are required!");
                return;
            }

            if (db.Accounts.Any(a => a.UserName == userName))
            {
                ErrorsHelper.AlertForError("User name \"" + userName + "\" is already taken!");
                return;
            }

            try
            {
                var account = new Account
                {
                    UserName = userName,
                    FullName = fullName,
                    Password = password,
                    Gravatar = gravatar,
                    UniqueToken = UniqueToken(db, 8),
                    LoginToken = UniqueToken(db, 16)
                };

                db.Accounts.InsertOnSubmit(account);
                db.SubmitChanges();

                // SignIn runs only after SubmitChanges succeeds, so the session gets an account
                // whose database-generated Id is filled in.
                SignIn(account);
            }
            catch (Exception ex)
            {
                ErrorsHelper.AlertForError(ex.Message);
            }
        }

        public static void Login(this DTweetDataContext db, string userName, string password)
        {
            ErrorsHelper.IsError = false;

            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
            {
                ErrorsHelper.AlertForError("User name and password are required!");
                return;
            }

            // One lookup on both columns, so a wrong name and a wrong password give the same
            // message.
            Account account = db.Accounts.FirstOrDefault(a => a.UserName == userName && a.Password == password);
            if (account == null)
            {
                ErrorsHelper.AlertForError("Wrong user name or password!");
                return;
            }

            SignIn(account);
        }

        public static void SaveAccountSettings(this DTweetDataContext db, string fullName, string website, string about)
        {
            ErrorsHelper.IsError = false;

            if (string.IsNullOrWhiteSpace(fullName))
            {
                ErrorsHelper.AlertForError("Full name is required!");
                return;
            }

            try
            {
                // Loads the account through this context so the changes below are tracked and
                // saved; if no account is found, the next line throws and the catch turns that
                // into the error message.
                Account account = Static.CurrentUser.UniqueToken.GetAccountByUserToken(db);
                account.FullName = fullName;
                account.Website = website;
                account.About = about;
                db.SubmitChanges();

                // Replaces the session's copy, which otherwise would keep the old values.
                Static.ValidReqeust(account);
            }
            catch (Exception ex)
            {
                ErrorsHelper.AlertForError(ex.Message);
            }
        }

        private static void SignIn(Account account)
        {
            account.LoginToken.AddCookie();
            Static.ValidReqeust(account);
        }

        private static string UniqueToken(DTweetDataContext db, int length)
        {
            string token;
            do
            {
                // For example, length 8 can give "04718253"; another value is drawn while any
                // account already has it in either token column.
                token = RandomNumbers.GetRandomNumbers(length);
            } while (db.Accounts.Any(a => a.UniqueToken == token || a.LoginToken == token));

            return token;
        }
    }
}
