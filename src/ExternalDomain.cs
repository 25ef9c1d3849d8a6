/*
 * One reported external link: its domain, the page it was found on, the link itself and its anchor
 * text.
 */
namespace External_Domain_Extractor
{
    public class ExternalDomain
    {
        public string DomainName;
        public string URL;
        public string FullLink;
        public string AnchorText;
    }
}
