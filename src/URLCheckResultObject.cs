using System.Collections.Generic;

namespace External_Domain_Extractor
{
    public class URLCheckResultObject
    {
        public bool CrawlerBlocked;
        public List<LinkObject> NewListOFURLSToCheck = new List<LinkObject>();
        public List<LinkObject> ListOfExternalDomainsFromURL = new List<LinkObject>();
    }
}
