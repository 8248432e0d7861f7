/*
 * Checks the seeded start data: the city route lists the four seeded cities in order, and a forced
 * second initialization neither drops added rows nor seeds again.
 */
using System.Data.Entity;
using System.Linq;
using CommunityBackend.Models;
using Xunit;

namespace CommunityBackend.Tests
{
    public class StartTests
    {
        [Fact]
        public void CitiesRouteAnswersTheSeededCities()
        {
            var answer = WebHost.Get("api/StaticData/City");

            Assert.Equal(1, (int)answer["Status"]);
            Assert.Equal(new[] { "北京", "上海", "深圳", "辽宁" },
                         answer["Cities"].Select(c => (string)c["CityName"]).ToArray());
        }

        [Fact]
        public void SecondStartKeepsTheDatabaseAndDoesNotSeedAgain()
        {
            using (var db = WebHost.Db())
            {
                db.Database.Initialize(false);
                db.Cities.Add(new City { CityName = "大连" });
                db.SaveChanges();
            }

            using (var db = WebHost.Db())
            {
                // Passing true forces the initializer to run again; 5 is the four seeded cities
                // plus the added one.
                db.Database.Initialize(true);
                Assert.Equal(5, db.Cities.Count());
                Assert.Equal(1, db.Users.Count(u => u.phonenumber == "13800000123"));
                // Removing the added city brings back the four cities the route test expects.
                db.Cities.Remove(db.Cities.Single(c => c.CityName == "大连"));
                db.SaveChanges();
            }
        }
    }
}
