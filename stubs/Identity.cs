// Stands in for ASP.NET Identity (Microsoft.AspNet.Identity and
// Microsoft.AspNet.Identity.EntityFramework), which no registry here serves: the user entity, its
// DbContext and the making of a sign-in identity for a user.
using System.Data.Entity;
using System.Security.Claims;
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
    /// Works with the users of type TUser.
    /// </summary>
    public class UserManager<TUser> where TUser : IdentityUser
    {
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
