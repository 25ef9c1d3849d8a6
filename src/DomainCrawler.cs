/*
 * Crawls one website from a seed address. Several worker tasks share a FIFO queue of URLs tagged
 * with the seed's host. Each worker takes a URL and has Checker fetch it, then queues newly seen
 * links and reports links to other hosts into the shared CrawlingDetailsObject and
 * CrawlingDataObject. The calling thread polls shared counters every 100 ms and raises KillThreads
 * when the crawl is finished, the page limit is reached, too many checks in a row report blocking,
 * or cancellation is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace External_Domain_Extractor
{
    internal class DomainCrawler
    {
        public bool CrawlRunning = true;

        /// <summary>
        /// Holds the caller until the monitor loop ends; the worker tasks are not awaited, and they
        /// stop on their own once they see KillThreads.
        /// </summary>
        public void StartCrawlOfDomain(string DomainToCrawl, CrawlingDetailsObject CrawlingDetailsObject, CrawlingDataObject CrawlingDataObject, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                // Every URL ever queued in this crawl, used to keep a page from being queued
                // twice; it is local, so each call starts empty.
                System.Collections.Concurrent.ConcurrentBag<string> URLsWeKnowAbout = new System.Collections.Concurrent.ConcurrentBag<string>();

                if (!DomainToCrawl.ToLower().StartsWith("http://") && !DomainToCrawl.ToLower().StartsWith("https://"))
                {
                    DomainToCrawl = "http://" + DomainToCrawl;
                }

                // Throws for a string that is still not an absolute URI, which the catch at the
                // end logs as a failed crawl.
                var uriWebToCrawl = new Uri(DomainToCrawl);

                string host = uriWebToCrawl.Host;
                // Set only by the monitor loop; workers read it at the top of each pass, so a page
                // already being checked still finishes.
                bool KillThreads = false;
                // Counts blocked results in a row across all workers, in completion order; any
                // unblocked result resets it to zero.
                int BlockCounter = 0;

                // Starts at 1 for the seed and rises once per newly discovered URL, even when the
                // page limit keeps that URL out of the queue.
                int UrlsToProcess = 1;
                int UrlsProcessed = 0;

                // Keeps WebsitesBlockingCrawls from being raised more than once per crawl while
                // the threshold stays exceeded.
                bool BlockManaged = false;



                object UrlsProcessedLockObject = new object();
                object UrlsToProcessLockObject = new object();

                bool CrawlerBlocked = false;

                List<System.Threading.Tasks.Task> tasks = new List<System.Threading.Tasks.Task>();
                List<URLsToCheckObject> URLsToCheck = new List<URLsToCheckObject>();
                // The seed URL is known from the start, so a link back to it is not queued again.
                URLsWeKnowAbout.Add(uriWebToCrawl.AbsoluteUri);
                URLsToCheck.Add(new URLsToCheckObject { URLAddress = DomainToCrawl, Host = host });

                for (int i = 0; i < Properties.Settings.Default.ConcurrentThreadsPerWebsiteCrawl; i++)
                {
                    System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Factory.StartNew(async () =>
                    {

                        // An empty queue does not end a worker, because a page still being checked
                        // elsewhere may queue more links; it waits 500 ms and looks again.
                        bool SleepForNewUrls = false;

                        while (true)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            { break; }


                            if (SleepForNewUrls)
                            {
                                System.Threading.Thread.Sleep(500);
                            }

                            if (KillThreads == true)
                                return;

                            URLsToCheckObject URLToCheck;

                            lock (URLsToCheck)
                            {
                                if (URLsToCheck.Count == 0)
                                {
                                    SleepForNewUrls = true;
                                    continue;
                                }

                                // Taking from the front makes the crawl breadth-first, so pages
                                // nearest the seed are checked first.
                                URLToCheck = URLsToCheck.First();
                                URLsToCheck.RemoveAt(0);
                                SleepForNewUrls = false;
                            }

                            Checker checker = new Checker();




                            if (Properties.Settings.Default.RememberShowWebsiteBeingCrawled)
                            {
                                Logger.AddToActivityLog("Checking " + URLToCheck.URLAddress + "....", CrawlingDetailsObject.CrawlType);
                            }

                            lock (CrawlingDetailsObject)
                            {
                                // Counted before the check, so pages whose check reports blocking
                                // are included.
                                CrawlingDetailsObject.PagesCrawled += 1;

                            }


                            URLCheckResultObject URLCheckResultObject = await checker.PerformCheckOnURL(URLToCheck);


                            lock (CrawlingDetailsObject)
                            if (URLCheckResultObject.CrawlerBlocked)
                            {
                                BlockCounter += 1;
                            }
                            else
                            {
                                BlockCounter = 0;
                            }



                            if (URLCheckResultObject.NewListOfURLsToCheck != null)
                            {
                                foreach (LinkObject link in URLCheckResultObject.NewListOfURLsToCheck)
                                {
                                    // Contains and Add are done under one lock, so two workers
                                    // cannot both queue the same URL.
                                    lock (URLsWeKnowAbout)
                                    if (!URLsWeKnowAbout.Contains(link.destinationURL))
                                    {
                                        URLsWeKnowAbout.Add(link.destinationURL);

                                        // This page's new URLs are counted before its own
                                        // UrlsProcessed increment; for example, a seed with 3 new
                                        // links takes UrlsToProcess from 1 to 4 while
                                        // UrlsProcessed is still 0.
                                        lock (UrlsToProcessLockObject)
                                        {
                                            UrlsToProcess += 1;
                                        }

                                        if (Properties.Settings.Default.CrawlerLimitPagesToCrawl == true)
                                        {
                                            lock (UrlsToProcessLockObject)
                                            {
                                                // With a limit of 50, the seed counts as 1, so 49
                                                // discovered URLs are queued; later ones still raise
                                                // UrlsToProcess but are dropped.
                                                if (UrlsToProcess <= Properties.Settings.Default.CrawlerLimitPagesToCrawlCount)
                                                {
                                                    lock (URLsToCheck)
                                                    URLsToCheck.Add(new URLsToCheckObject { URLAddress = link.destinationURL, Host = host });
                                                }
                                            }
                                        }
                                        else
                                        {
                                            lock (URLsToCheck)
                                            {
                                                URLsToCheck.Add(new URLsToCheckObject { URLAddress = link.destinationURL, Host = host });
                                            }
                                        }



                                    }
                                }
                            }



                            if (URLCheckResultObject.ListOfExternalDomainsFromURL != null)
                            {
                                foreach (LinkObject link in URLCheckResultObject.ListOfExternalDomainsFromURL)
                                {
                                    string domainname = new Uri(link.destinationURL).Host;

                                    // One lock around the check, the add and the file write keeps
                                    // two workers from reporting the same host or interleaving
                                    // lines in results.txt.
                                    lock (CrawlingDetailsObject)
                                    {

                                        if (Properties.Settings.Default.DomainsOnly)
                                        {
                                            // The bag belongs to the CrawlingDataObject passed in,
                                            // so a host already reported by any crawl sharing it
                                            // is skipped; continue also skips
                                            // ExternalDomainsFound.
                                            if (CrawlingDataObject.ExternalWebsitesWeHaveChecked.Contains(domainname))
                                                continue;

                                            CrawlingDataObject.ExternalWebsitesWeHaveChecked.Add(domainname);
                                            CrawlingDetailsObject.ExternalDomainsToAddToDataGrid.Add(new ExternalDomain { DomainName = domainname });
                                            try
                                            {
                                                if (Properties.Settings.Default.RememberWriteResultsIntoResultsTxtfile)
                                                    System.IO.File.AppendAllText("results.txt", domainname + Environment.NewLine);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                        else
                                        {
                                            // Without DomainsOnly, every external link gets its
                                            // own row with its source page and anchor text, and
                                            // there is no duplicate check.
                                            CrawlingDetailsObject.ExternalDomainsToAddToDataGrid.Add(new ExternalDomain { DomainName = domainname, URL = URLToCheck.URLAddress, FullLink = link.destinationURL, AnchorText = link.anchorText });

                                            try
                                            {
                                                if (Properties.Settings.Default.RememberWriteResultsIntoResultsTxtfile)
                                                    System.IO.File.AppendAllText("results.txt", domainname + "," + URLToCheck.URLAddress + ",," + link.destinationURL + Environment.NewLine);
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        }
                                        CrawlingDetailsObject.ExternalDomainsFound += 1;
                                    }
                                }
                            }


                            // Once BlockCounter reaches CrawlerBlockThreshold, for example 5
                            // blocked results in a row with a threshold of 5, CrawlerBlocked tells
                            // the monitor loop to stop.
                            lock (CrawlingDetailsObject)
                            if (BlockCounter >= Properties.Settings.Default.CrawlerBlockThreshold && BlockManaged == false)
                            {
                                lock (CrawlingDetailsObject)
                                {
                                    CrawlingDetailsObject.WebsitesBlockingCrawls += 1;
                                    BlockManaged = true;
                                }

                                CrawlerBlocked = true;
                            }

                            // Done last, so the equality test in the monitor loop cannot succeed
                            // while this page's discoveries are still being added.
                            lock (UrlsProcessedLockObject)
                                UrlsProcessed += 1;




                        }

                    }, TaskCreationOptions.LongRunning);

                    tasks.Add(task);
                }

                // Polls every 100 ms; whichever condition is met first sets KillThreads, and the
                // workers exit on their next pass.
                while (true)
                {
                    lock (UrlsProcessedLockObject)

                        if (UrlsProcessed == UrlsToProcess || CrawlerBlocked == true)
                        {
                            KillThreads = true;
                            break;
                        }

                    if (Properties.Settings.Default.CrawlerLimitPagesToCrawl == true)
                    {
                        // Needed because extra discovered links raise UrlsToProcess past what is
                        // queued, so the equality test above may never hold while a limit is set.
                        if (UrlsProcessed >= Properties.Settings.Default.CrawlerLimitPagesToCrawlCount)
                        {
                            KillThreads = true;
                            break;
                        }
                    }

                    if (cancellationToken.IsCancellationRequested)
                    {
                        KillThreads = true;
                        break;
                    }


                    System.Threading.Thread.Sleep(100);
                }

                lock (CrawlingDetailsObject)
                {
                    CrawlingDetailsObject.WebsitesCrawled += 1;
                }


            }
            catch (Exception exception)
            {
                // Only exceptions on this thread reach here, such as a bad seed address;
                // exceptions inside the worker tasks stay in those tasks.
                Logger.AddToActivityLog("Crawl of " + DomainToCrawl + " failed: " + exception.Message, CrawlingDetailsObject.CrawlType);
           }
        }

    }
}
