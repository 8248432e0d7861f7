// Stands in for the pieces of the Web API help page package (Microsoft.AspNet.WebApi.HelpPage) that
// the HelpPage area calls; the package's area files are not served by any registry here.
using System.Net.Http.Headers;
using System.Web.Http;

namespace CommunityBackend.Areas.HelpPage
{
    /// <summary>
    /// A sample shown as plain text.
    /// </summary>
    public class TextSample
    {
        public TextSample(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public static class HelpPageConfigurationExtensions
    {
        /// <summary>
        /// Keeps sample in config.Properties under "HelpPage.SampleForMediaType:" and the media type.
        /// </summary>
        public static void SetSampleForMediaType(this HttpConfiguration config, object sample, MediaTypeHeaderValue mediaType)
        {
            config.Properties["HelpPage.SampleForMediaType:" + mediaType] = sample;
        }
    }
}
