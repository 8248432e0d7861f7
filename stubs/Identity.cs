// Stands in for ASP.NET Identity (Microsoft.AspNet.Identity and
// Microsoft.AspNet.Identity.EntityFramework), which no registry here serves: the user entity, its
// DbContext and store, creating a user with a hashed password, finding one by name and password,
// and the making of a sign-in identity for a user.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity
{
    /// <summary>
    /// Names of the authentication types the application signs in with.
    /// </summary>
    public static class DefaultAuthenticationTypes
    {
        public const string ApplicationCookie = "ApplicationCookie";
    }

    /// <summary>
    /// Whether an operation succeeded, and the errors when it did not.
    /// </summary>
    public class IdentityResult
    {
        public IdentityResult(params string[] errors)
        {
            Errors = errors;
        }

        public bool Succeeded { get { return !Errors.Any(); } }

        public IEnumerable<string> Errors { get; private set; }
    }

    /// <summary>
    /// Works with the users of type TUser kept in the store. Passwords are kept as salted
    /// PBKDF2 hashes: 16 bytes of salt then 32 of hash, in Base64.
    /// </summary>
    public class UserManager<TUser> where TUser : IdentityUser
    {
        private readonly UserStore<TUser> Store;

        public UserManager(UserStore<TUser> store)
        {
            Store = store;
        }

        /// <summary>
        /// Adds the user with a new Id and the password's hash; a taken name or an empty password
        /// fails.
        /// </summary>
        public async Task<IdentityResult> CreateAsync(TUser user, string password)
        {
            if (string.IsNullOrEmpty(password))
                return new IdentityResult("密码不能为空。");
            if (Store.Context.Set<TUser>().Any(u => u.UserName == user.UserName))
                return new IdentityResult("用户名 " + user.UserName + " 已被使用。");
            user.Id = Guid.NewGuid().ToString();
            byte[] salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            user.PasswordHash = Convert.ToBase64String(salt.Concat(Hash(password, salt)).ToArray());
            Store.Context.Set<TUser>().Add(user);
            await Store.Context.SaveChangesAsync();
            return new IdentityResult();
        }

        /// <summary>
        /// The user with that name whose password matches, or null.
        /// </summary>
        public Task<TUser> FindAsync(string userName, string password)
        {
            TUser user = Store.Context.Set<TUser>().FirstOrDefault(u => u.UserName == userName);
            if (user == null || password == null)
                return Task.FromResult<TUser>(null);
            byte[] stored = Convert.FromBase64String(user.PasswordHash);
            bool matches = Hash(password, stored.Take(16).ToArray()).SequenceEqual(stored.Skip(16));
            return Task.FromResult(matches ? user : null);
        }

        private static byte[] Hash(string password, byte[] salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                return pbkdf2.GetBytes(32);
            }
        }

        /// <summary>
        /// An identity of the given type naming the user: its Id as NameIdentifier, its UserName
        /// as Name.
        /// </summary>
        public Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            var identity = new ClaimsIdentity(authenticationType);
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id));
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
            return Task.FromResult(identity);
        }
    }
}

namespace Microsoft.AspNet.Identity.EntityFramework
{
    /// <summary>
    /// A user stored by Entity Framework; Id is the key.
    /// </summary>
    public class IdentityUser
    {
        public string Id { get; set; }

        public string UserName { get; set; }

        public string PasswordHash { get; set; }
    }

    /// <summary>
    /// The users of type TUser in a DbContext.
    /// </summary>
    public class UserStore<TUser> where TUser : IdentityUser
    {
        public UserStore(DbContext context)
        {
            Context = context;
        }

        public DbContext Context { get; private set; }
    }

    /// <summary>
    /// A DbContext holding the users of type TUser.
    /// </summary>
    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        /// <summary>
        /// throwIfV1Schema is taken for the callers; no schema is checked.
        /// </summary>
        public IdentityDbContext(string nameOrConnectionString, bool throwIfV1Schema)
            : base(nameOrConnectionString)
        {
        }

        public virtual IDbSet<TUser> Users { get; set; }
    }
}
