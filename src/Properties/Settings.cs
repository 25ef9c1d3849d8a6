/*
 * Declares user-scoped settings on ApplicationSettingsBase. Each property reads and writes the
 * store under its own name and casts the boxed value back to its type, and the attribute text is
 * the default until a value is stored.
 */
using System.Configuration;

namespace External_Domain_Extractor.Properties
{
    /// <summary>
    /// The crawler's user-scoped settings; a user changes them in the userSettings section of
    /// ExternalDomainExtractor.dll.config beside the program.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that reads and writes from several threads are
        /// locked.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int ConcurrentThreadsPerWebsiteCrawl
        {
            get { return (int)this["ConcurrentThreadsPerWebsiteCrawl"]; }
            set { this["ConcurrentThreadsPerWebsiteCrawl"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool RememberShowWebsiteBeingCrawled
        {
            get { return (bool)this["RememberShowWebsiteBeingCrawled"]; }
            set { this["RememberShowWebsiteBeingCrawled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CrawlerLimitPagesToCrawl
        {
            get { return (bool)this["CrawlerLimitPagesToCrawl"]; }
            set { this["CrawlerLimitPagesToCrawl"] = value; }
        }

        /// <summary>
        /// The count applies only while CrawlerLimitPagesToCrawl is true; the page-limit test sets
        /// both and expects exactly that many pages.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int CrawlerLimitPagesToCrawlCount
        {
            get { return (int)this["CrawlerLimitPagesToCrawlCount"]; }
            set { this["CrawlerLimitPagesToCrawlCount"] = value; }
        }

        /// <summary>
        /// Default 3; the block test expects a run of 403 or 429 answers this long to end the crawl
        /// and count the website as blocking.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public int CrawlerBlockThreshold
        {
            get { return (int)this["CrawlerBlockThreshold"]; }
            set { this["CrawlerBlockThreshold"] = value; }
        }

        /// <summary>
        /// True makes Main print only domain names; false makes it print the domain, page, link and
        /// anchor text separated by tabs.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DomainsOnly
        {
            get { return (bool)this["DomainsOnly"]; }
            set { this["DomainsOnly"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool RememberWriteResultsIntoResultsTxtfile
        {
            get { return (bool)this["RememberWriteResultsIntoResultsTxtfile"]; }
            set { this["RememberWriteResultsIntoResultsTxtfile"] = value; }
        }
    }
}
