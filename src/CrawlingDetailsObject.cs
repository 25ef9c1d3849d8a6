using System.Collections.Generic;

namespace External_Domain_Extractor
{
    public class CrawlingDetailsObject
    {
        public CrawlType CrawlType;
        public int PagesCrawled;
        public int ExpiredDomainsFound;
        public int WebsitesBlockingCrawls;
        public int WebsiteCrawled;
        public List<ExternalDomain> ExpiredDomainsToAddToDataGrid = new List<ExternalDomain>();
    }
}
