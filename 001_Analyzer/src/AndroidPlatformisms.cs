namespace DtShim
{
    /// <summary>
    /// Android reports the frequency in MHz and the signal level in dBm (-100 dBm is 0 %, -50 dBm is 100 %).
    /// </summary>
    public class AndroidPlatformisms : Platformisms
    {
        internal override int RssPercent(int level)
        {
            return base.RssPercent(2 * (level + 100));
        }
    }
}
