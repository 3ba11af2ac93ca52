/*
 * An Entity Framework object context that exposes the Accounts, Circles and Tweets entity sets.
 * Each set is created on first access and then cached in a private field. The AddTo methods mark a
 * new entity as added under the matching set name, so it is inserted when the context saves its
 * changes.
 */
namespace DTweet.Models {
    using System.Data.Objects;
    using System.Data.EntityClient;
    
    public class DatabaseEntities : ObjectContext {
        private ObjectSet<Account> _Accounts;
        private ObjectSet<Circle> _Circles;
        private ObjectSet<Tweet> _Tweets;
    
        /// <summary>
        /// Reads the connection string named DatabaseEntities from configuration. The second
        /// argument is the default container that resolves the set names used below.
        /// </summary>
        public DatabaseEntities()
            : base("name=DatabaseEntities", "DatabaseEntities") {
            // Every constructor turns lazy loading on, so navigation properties load from the
            // database when first read.
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        public DatabaseEntities(string connectionString)
            : base(connectionString, "DatabaseEntities") {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        public DatabaseEntities(EntityConnection connection)
            : base(connection, "DatabaseEntities") {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        public ObjectSet<Account> Accounts {
            get {
                // The set is built on first read and reused afterwards, so each context holds one
                // set per entity type.
                if ((_Accounts == null)) {
                    _Accounts = CreateObjectSet<Account>("Accounts");
                }
                return _Accounts;
            }
        }
        public ObjectSet<Circle> Circles {
            get {
                if ((_Circles == null)) {
                    _Circles = CreateObjectSet<Circle>("Circles");
                }
                return _Circles;
            }
        }
        public ObjectSet<Tweet> Tweets {
            get {
                if ((_Tweets == null)) {
                    _Tweets = CreateObjectSet<Tweet>("Tweets");
                }
                return _Tweets;
            }
        }
    
        public void AddToAccounts(Account account) {
            // This name must match the one passed to CreateObjectSet for Accounts.
            base.AddObject("Accounts", account);
        }
    
        public void AddToCircles(Circle circle) {
            base.AddObject("Circles", circle);
        }
    
        public void AddToTweets(Tweet tweet) {
            base.AddObject("Tweets", tweet);
        }
    }
}
