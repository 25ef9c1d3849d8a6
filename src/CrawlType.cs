/*
 * Names the kind of crawl; its one member tags log lines and crawl details.
 */
namespace External_Domain_Extractor
{
    public enum CrawlType
    {
        DomainCrawl
    }
}
