/*
 * Runs DomainCrawler end to end against local HttpListener sites that map request paths to pages.
 * The tests check reported links, counters, the results file, the page limit, block handling,
 * cancellation, bad input and Main's output. They run one at a time because they share static
 * settings, results.txt and the console.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace External_Domain_Extractor.Tests
{
    /// <summary>A small website on 127.0.0.1: maps each request path to a status code and a body.</summary>
    sealed class TestSite : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Address carries no scheme, the form the tests pass to the crawler and to Main.
        /// </summary>
        public readonly string Address = "127.0.0.1:" + FreePort();

        public TestSite(Func<string, (int status, string body)> page)
        {
            listener.Prefixes.Add("http://" + Address + "/");
            listener.Start();
            // The accept loop ends when Dispose closes the listener and GetContextAsync throws.
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); } catch { return; }
                    // Each request gets its own task, so a page that sleeps doesn't hold up the
                    // others.
                    _ = Task.Run(() =>
                    {
                        try
                        {
                            var (status, body) = page(context.Request.Url.AbsolutePath);
                            byte[] bytes = Encoding.UTF8.GetBytes(body);
                            context.Response.StatusCode = status;
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            // Failures while answering, such as a client that gave up, are
                            // ignored.
                            context.Response.Close();
                        }
                        catch { }
                    });
                }
            });
        }

        /// <summary>
        /// Binding to port 0 makes the system choose a free port; the probe stops so that the site
        /// can use that port, or no one can in the unreachable test.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() => listener.Close();
    }

    public class CrawlTests
    {
        /// <summary>
        /// Reload drops unsaved values that an earlier test set, so each test starts from the
        /// stored or default values.
        /// </summary>
        public CrawlTests() => Properties.Settings.Default.Reload();

        static (int, string) Html(string links) => (200, "<html><body>" + links + "</body></html>");

        static CrawlingDetailsObject Crawl(string website, CrawlingDataObject data = null, CancellationToken token = default)
        {
            var details = new CrawlingDetailsObject { CrawlType = CrawlType.DomainCrawl };
            var crawl = Task.Run(() => new DomainCrawler().StartCrawlOfDomain(website, details, data ?? new CrawlingDataObject(), token));
            // A crawl that hangs fails the test after 60 seconds instead of stalling the run.
            Assert.True(crawl.Wait(TimeSpan.FromSeconds(60)), "the crawl did not end");
            return details;
        }

        [Fact]
        public void FullLinkModeReportsEveryExternalLinkWithPageAndAnchorText()
        {
            Properties.Settings.Default.DomainsOnly = false;
            // Deleting results.txt first leaves only this crawl's lines in the file.
            File.Delete("results.txt");
            using var site = new TestSite(path => path == "/"
                ? Html("<a href='inner.html'>Inner</a> <a href='http://ext.test/x'> Ext &amp; co </a> <a href='mailto:a@b.test'>Mail</a>")
                : Html("<a href='http://ext.test/y#part'>Again</a>"));

            var details = Crawl(site.Address);

            string home = "http://" + site.Address, inner = home + "/inner.html";
            // The mailto link is dropped, "&amp;" is decoded, the fragment is cut and each link
            // names the page it was found on; ordering by FullLink hides which page finished
            // first.
            Assert.Equal(new[] { ("ext.test", home, "http://ext.test/x", "Ext & co"), ("ext.test", inner, "http://ext.test/y", "Again") },
                details.ExternalDomainsToAddToDataGrid.Select(d => (d.DomainName, d.URL, d.FullLink, d.AnchorText)).OrderBy(d => d.FullLink));
            // Two pages are crawled, the home page and inner.html; ext.test is reported but never
            // fetched.
            Assert.Equal((2, 2, 1), (details.PagesCrawled, details.ExternalDomainsFound, details.WebsitesCrawled));
            Assert.Equal(new[] { "ext.test," + home + ",,http://ext.test/x", "ext.test," + inner + ",,http://ext.test/y" },
                File.ReadAllLines("results.txt").OrderBy(l => l.Length));
        }

        [Fact]
        public void DomainsOnlyModeListsEachDomainOnceAcrossCrawls()
        {
            // DomainsOnly is back at its default of True, so ext.test over http and https counts
            // as one domain; the shared data object leaves the second crawl nothing new to report.
            using var site = new TestSite(path => Html("<a href='http://ext.test/a'>A</a> <a href='https://ext.test/b'>B</a> <a href='http://other.test/'>O</a>"));
            var data = new CrawlingDataObject();

            var first = Crawl(site.Address, data);
            var second = Crawl(site.Address, data);

            Assert.Equal(new[] { "ext.test", "other.test" }, first.ExternalDomainsToAddToDataGrid.Select(d => d.DomainName).OrderBy(d => d));
            Assert.Empty(second.ExternalDomainsToAddToDataGrid);
        }

        [Fact]
        public void PageLimitStopsTheCrawl()
        {
            Properties.Settings.Default.CrawlerLimitPagesToCrawl = true;
            Properties.Settings.Default.CrawlerLimitPagesToCrawlCount = 3;
            using var site = new TestSite(path => Html(string.Concat(Enumerable.Range(1, 50).Select(i => "<a href='/p" + i + "'>p</a>"))));

            // Every page links to 50 more, so only the limit of 3 can stop this crawl.
            Assert.Equal(3, Crawl(site.Address).PagesCrawled);
        }

        // Odd pages answer 403 and even ones 429; with an OK page between each two blocked ones
        // the count of blocked answers in a row never reaches the threshold.
        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 0)]
        public void BlockedAnswersInARowEndTheCrawl(bool okBetween, int blocking)
        {
            Properties.Settings.Default.ConcurrentThreadsPerWebsiteCrawl = 1;
            using var site = new TestSite(path =>
            {
                if (path == "/")
                    return Html(string.Concat(Enumerable.Range(1, 100).Select(i => "<a href='/b" + i + "'>b</a>" + (okBetween ? "<a href='/ok" + i + "'>ok</a>" : ""))));
                Thread.Sleep(10);
                // Substring(2) of "/b7" is "7", which is odd, so that page answers 403; "/b8"
                // answers 429, and "/ok" pages answer 200.
                return path.StartsWith("/ok") ? Html("") : (int.Parse(path.Substring(2)) % 2 == 1 ? 403 : 429, "");
            });

            var details = Crawl(site.Address);

            Assert.Equal(blocking, details.WebsitesBlockingCrawls);
            // Without OK pages the default threshold of 3 stops the crawl well under 50 pages;
            // with them, all 1 + 100 + 100 = 201 pages are fetched.
            Assert.True(okBetween ? details.PagesCrawled == 201 : details.PagesCrawled < 50, details.PagesCrawled + " pages");
        }

        [Fact]
        public void CancellationEndsTheCrawl()
        {
            // An endless chain of pages, so only the cancellation can end this crawl.
            using var site = new TestSite(path => { Thread.Sleep(20); return Html("<a href='" + path + "x'>next</a>"); });

            // The token cancels after 500 ms while "/" leads on to "/x", "/xx" and so on without
            // end.
            var details = Crawl(site.Address, token: new CancellationTokenSource(500).Token);

            Assert.Equal(1, details.WebsitesCrawled);
        }

        [Fact]
        public void UnreachableSiteOrEmptyDomainEndsWithoutResults()
        {
            // A free port with no listener makes the request fail, yet the site still counts as
            // crawled with one page.
            var unreachable = Crawl("127.0.0.1:" + TestSite.FreePort());
            var empty = Crawl("");

            Assert.Equal((1, 1, 0), (unreachable.WebsitesCrawled, unreachable.PagesCrawled, unreachable.ExternalDomainsToAddToDataGrid.Count));
            // An empty address crawls no pages.
            Assert.Equal((0, 0), (empty.PagesCrawled, empty.ExternalDomainsToAddToDataGrid.Count));
        }

        [Fact]
        public void MainPrintsResultsAndTotals()
        {
            using var site = new TestSite(path => Html("<a href='/next'>Next</a> <a href='http://ext.test/'>Ext</a>"));
            var output = new StringWriter();
            var console = Console.Out;
            // Main writes to Console.Out, which is captured here and restored even if Main throws.
            Console.SetOut(output);
            try { Program.Main(new[] { site.Address }); }
            finally { Console.SetOut(console); }

            string[] lines = output.ToString().Split(Environment.NewLine);
            Assert.Contains("ext.test", lines);
            // Both "/" and "/next" are crawled, and ext.test, linked from both, is counted once.
            Assert.Contains("Websites crawled: 1, pages crawled: 2, external domains found: 1, websites blocking crawls: 0", lines);
        }
    }
}
