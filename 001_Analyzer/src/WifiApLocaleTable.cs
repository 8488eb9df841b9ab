namespace Analyzer
{
    /// <summary>
    /// The Wi-Fi locales manager of one summary: a new one starts with no current locale.
    /// </summary>
    public class WifiApLocaleTable
    {
        public WifiApLocaleTable()
        {
            WifiApLocale.currLocale = new WifiApLocale(WifiConnectedTable.unkAp);
        }
    }
}
