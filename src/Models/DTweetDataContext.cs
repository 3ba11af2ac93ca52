/*
 * Maps the Accounts, Circles and Tweets tables for LINQ to SQL and builds the context's connection
 * from configuration. Posts point to their author through UserToken, which RssResult resolves
 * against Account.UniqueToken.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace DTweet.Models
{
    /// <summary>
    /// LINQ to SQL context over the database named by the "DTweet" connection string; the connection
    /// comes from the provider its providerName names.
    /// </summary>
    public class DTweetDataContext : DataContext
    {
        public DTweetDataContext() : base(CreateConnection())
        {
        }

        public Table<Account> Accounts { get { return GetTable<Account>(); } }
        public Table<Circle> Circles { get { return GetTable<Circle>(); } }
        public Table<Tweet> Tweets { get { return GetTable<Tweet>(); } }

        private static IDbConnection CreateConnection()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["DTweet"];
            // A missing "DTweet" entry makes settings null and fails here. The connection is
            // returned unopened for the DataContext to open when it runs a query.
            DbConnection connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            return connection;
        }
    }

    [Table(Name = "Accounts")]
    public class Account
    {
        /// <summary>
        /// IsDbGenerated makes SubmitChanges read the new key back into Id after an insert.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int Id { get; set; }
        [Column] public string UserName { get; set; }
        [Column] public string FullName { get; set; }
        [Column] public string Password { get; set; }
        [Column] public string Gravatar { get; set; }
        [Column] public string Website { get; set; }
        [Column] public string About { get; set; }
        [Column] public string UniqueToken { get; set; }
        [Column] public string LoginToken { get; set; }
    }

    [Table(Name = "Circles")]
    public class Circle
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int Id { get; set; }
        [Column] public string Name { get; set; }
        /// <summary>
        /// UpdateCheck.Never leaves this column out of the WHERE clause LINQ to SQL builds for
        /// updates and deletes. The other columns are compared with their loaded values, and a
        /// mismatch raises ChangeConflictException.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public DateTime CreationDate { get; set; }
        [Column] public string UserToken { get; set; }
        [Column] public string Token { get; set; }
        [Column] public string Members { get; set; }
        [Column] public int MembersCount { get; set; }
    }

    [Table(Name = "Tweets")]
    public class Tweet
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int Id { get; set; }
        [Column] public string Message { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public DateTime TweetingTime { get; set; }
        /// <summary>
        /// Null until the post is edited; RssResult then falls back to TweetingTime.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public DateTime? EditingTime { get; set; }
        [Column] public int EditCount { get; set; }
        [Column] public string UserToken { get; set; }
        [Column] public string TweetToken { get; set; }
        /// <summary>
        /// RssForHomepage takes only posts whose value is exactly "Public".
        /// </summary>
        [Column] public string SharedTo { get; set; }
    }
}
