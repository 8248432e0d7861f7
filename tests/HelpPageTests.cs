/*
 * Checks that the help index links each API by an ID made from its method and route, GET
 * api/Advart/Top/{Count} becoming GET-api-Advart-Top-Count, that the page shows the route and
 * parameter, and that unknown IDs get a message.
 */
using Xunit;

namespace CommunityBackend.Tests
{
    public class HelpPageTests
    {
        [Fact]
        public void HelpListsTheRoutesApisAndOpensOneByItsId()
        {
            var browser = new Browser();
            Assert.Contains("href=\"/Help/Api/GET-api-Advart-Top-Count\"", browser.Get("Help/Index").Body);

            var api = browser.Get("Help/Api/GET-api-Advart-Top-Count").Body;
            Assert.Contains("GET api/Advart/Top/{Count}", api);
            Assert.Contains("<td>Count</td>", api);
            Assert.Contains("没有这个 API", browser.Get("Help/Api/GET-api-none").Body);
        }
    }
}
