namespace Analyzer
{
    /// <summary>
    /// The states of a Wi-Fi interface and the transitions between them.
    /// </summary>
    public class WifiStateTable
    {
        public StateTable stateTable = new StateTable();
        public WifiTransitTable stateTransitTable = new WifiTransitTable();
    }
}
