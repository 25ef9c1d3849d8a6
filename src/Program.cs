using System;
using System.Threading;

namespace External_Domain_Extractor
{
    internal static class Program
    {
        /// <summary>
        /// Crawls each website named on the command line in turn, then prints what was found.
        /// Ctrl+C cancels the crawl; the results so far still print.
        /// </summary>
        internal static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: ExternalDomainExtractor <website> [<website> ...]");
                Environment.ExitCode = 1;
                return;
            }

            CrawlingDetailsObject CrawlingDetailsObject = new CrawlingDetailsObject { CrawlType = CrawlType.DomainCrawl };
            CrawlingDataObject CrawlingDataObject = new CrawlingDataObject();
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                cancellationTokenSource.Cancel();
            };

            foreach (string website in args)
            {
                if (cancellationTokenSource.IsCancellationRequested)
                    break;

                new DomainCrawler().StartCrawlOfDomain(website, CrawlingDetailsObject, CrawlingDataObject, cancellationTokenSource.Token);
            }

            // Workers still finishing a check may add to the results, so they are read under lock.
            lock (CrawlingDetailsObject)
            {
                foreach (ExternalDomain externalDomain in CrawlingDetailsObject.ExternalDomainsToAddToDataGrid)
                {
                    if (Properties.Settings.Default.DomainsOnly)
                        Console.WriteLine(externalDomain.DomainName);
                    else
                        Console.WriteLine(string.Join("\t", externalDomain.DomainName, externalDomain.URL, externalDomain.FullLink, externalDomain.AnchorText));
                }

                Console.WriteLine("Websites crawled: " + CrawlingDetailsObject.WebsitesCrawled + ", pages crawled: " + CrawlingDetailsObject.PagesCrawled
                    + ", external domains found: " + CrawlingDetailsObject.ExternalDomainsFound + ", websites blocking crawls: " + CrawlingDetailsObject.WebsitesBlockingCrawls);
            }
        }
    }
}
