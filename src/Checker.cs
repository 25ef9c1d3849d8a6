/*
 * Downloads one page with a shared HttpClient, parses its anchors with HtmlAgilityPack and sorts
 * the resolved http and https links by host. A 403 or 429 answer returns at once with only the
 * blocked flag set.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace External_Domain_Extractor
{
    public class Checker
    {
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Fetches the page and sorts its links into same-host and other-host lists. Never throws:
        /// a failed request gives an empty, unblocked result so that the crawl can still end.
        /// </summary>
        public async Task<URLCheckResultObject> PerformCheckOnURL(URLsToCheckObject URLToCheck)
        {
            URLCheckResultObject result = new URLCheckResultObject();
            try
            {
                var pageUri = new Uri(URLToCheck.URLAddress);
                using (HttpResponseMessage response = await httpClient.GetAsync(pageUri))
                {
                    // Other error statuses fall through, and their body is parsed like any other
                    // page.
                    if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.TooManyRequests)
                    {
                        result.CrawlerBlocked = true;
                        return result;
                    }

                    var document = new HtmlAgilityPack.HtmlDocument();
                    document.LoadHtml(await response.Content.ReadAsStringAsync());
                    // SelectNodes gives null, not an empty collection, when no anchor matches.
                    var anchors = document.DocumentNode.SelectNodes("//a[@href]");
                    if (anchors == null)
                        return result;

                    foreach (var anchor in anchors)
                    {
                        string href = HtmlAgilityPack.HtmlEntity.DeEntitize(anchor.GetAttributeValue("href", "")).Trim();
                        if (!Uri.TryCreate(pageUri, href, out Uri linkUri) || (linkUri.Scheme != Uri.UriSchemeHttp && linkUri.Scheme != Uri.UriSchemeHttps))
                            continue;

                        var link = new LinkObject
                        {
                            destinationURL = linkUri.GetLeftPart(UriPartial.Query),
                            anchorText = HtmlAgilityPack.HtmlEntity.DeEntitize(anchor.InnerText).Trim()
                        };

                        // Uri.Host leaves out scheme and port, so https links to the same host
                        // count as internal, while a subdomain counts as external.
                        if (linkUri.Host == URLToCheck.Host)
                            result.NewListOfURLsToCheck.Add(link);
                        else
                            result.ListOfExternalDomainsFromURL.Add(link);
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
