/*
 * A page queued for checking: its absolute address and the host that decides which links count as
 * internal.
 */
namespace External_Domain_Extractor
{
    public class URLsToCheckObject
    {
        public string URLAddress;
        public string Host;
    }
}
