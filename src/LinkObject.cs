/*
 * One resolved link from a page: its address without fragment and its decoded, trimmed anchor
 * text.
 */
namespace External_Domain_Extractor
{
    public class LinkObject
    {
        public string destinationURL;
        public string anchorText;
    }
}
