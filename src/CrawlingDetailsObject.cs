/*
 * Holds one crawl's counters and the external domains found so far; Main reads it under a lock on
 * the instance once crawling ends.
 */
using System.Collections.Generic;

namespace External_Domain_Extractor
{
    public class CrawlingDetailsObject
    {
        public CrawlType CrawlType;
        public int PagesCrawled;
        public int ExternalDomainsFound;
        public int WebsitesBlockingCrawls;
        public int WebsitesCrawled;
        public List<ExternalDomain> ExternalDomainsToAddToDataGrid = new List<ExternalDomain>();
    }
}
