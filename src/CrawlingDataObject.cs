/*
 * Three thread-safe string bags shared across crawls; the crawler records each external host in
 * ExternalWebsitesWeHaveChecked so that, in domains-only mode, a host is reported once.
 */
namespace External_Domain_Extractor
{
    public class CrawlingDataObject
    {
        public System.Collections.Concurrent.ConcurrentBag<string> ExternalWebsitesWeHaveChecked = new System.Collections.Concurrent.ConcurrentBag<string>();
        public System.Collections.Concurrent.ConcurrentBag<string> ExternalWebsitesWeNeedToCrawl = new System.Collections.Concurrent.ConcurrentBag<string>();
        public System.Collections.Concurrent.ConcurrentBag<string> ExternalWebsitesHaveAlreadyCrawled = new System.Collections.Concurrent.ConcurrentBag<string>();
    }
}
