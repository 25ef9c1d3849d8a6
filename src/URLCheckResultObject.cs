/*
 * Outcome of checking one page: whether it answered 403 or 429, the same-host links to queue next
 * and the other-host links to report.
 */
using System.Collections.Generic;

namespace External_Domain_Extractor
{
    public class URLCheckResultObject
    {
        public bool CrawlerBlocked;
        public List<LinkObject> NewListOfURLsToCheck = new List<LinkObject>();
        public List<LinkObject> ListOfExternalDomainsFromURL = new List<LinkObject>();
    }
}
