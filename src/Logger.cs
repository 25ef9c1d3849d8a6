/*
 * Writes an activity message to standard output with the crawl type in brackets first, as in
 * "[DomainCrawl] message".
 */
using System;

namespace External_Domain_Extractor
{
    public static class Logger
    {
        public static void AddToActivityLog(string message, CrawlType crawlType)
        {
            Console.WriteLine("[" + crawlType + "] " + message);
        }
    }
}
