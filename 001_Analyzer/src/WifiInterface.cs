using System;
using DtShim;

namespace Analyzer
{
    /// <summary>
    /// One Wi-Fi interface (card) of a summary: follows its samples to count the time in each state,
    /// the state transitions, the connections to each access point and the errors.
    /// </summary>
    public class WifiInterface
    {
        /// <summary>
        /// When the next sample file starts later than this after a file ends, the states end with the file.
        /// </summary>
        private static readonly TimeSpan MaxFileGap = TimeSpan.FromSeconds(60);

        public WifiSampleState currState = new WifiSampleState();
        public WifiStateTable wifiStateTable = new WifiStateTable();
        public WifiConnectedTable wifiConnectedTable = new WifiConnectedTable();
        public WifiErrorTable wifiErrorTable = new WifiErrorTable();

        private ApHash apHash;
        private Platformisms fromPlatform;
        private DateTime stateEntered = DateTime.MinValue;   // MinValue: no state yet
        private DateTime connectStart = DateTime.MinValue;   // MinValue: not connected
        private int lastRss;

        internal WifiInterface(ApHash apHash, Platformisms fromPlatform)
        {
            this.apHash = apHash;
            this.fromPlatform = fromPlatform;
        }

        internal void StoreSample(WifiSampleState sample, ApRegistry apRegistry, DateTime when)
        {
            WifiState.Types state = sample.State.state;
            if (stateEntered == DateTime.MinValue || state != currState.State.state)
            {
                if (stateEntered != DateTime.MinValue)
                {
                    EndState(when);
                    wifiStateTable.stateTransitTable.Store(currState.State.state, state, when);
                }
                wifiStateTable.stateTable.Get(when, state).occurred++;
                stateEntered = when;
            }

            bool connected = state == WifiState.Types.connected;
            if (connectStart != DateTime.MinValue && (!connected || sample.ConnBssid != currState.ConnBssid))
                EndConnection(when);
            if (connected)
            {
                if (connectStart == DateTime.MinValue)
                    connectStart = when;
                lastRss = fromPlatform.RssPercent(sample.ConnLevel);
                apRegistry.GetAp(sample.ConnBssid).StoreConnected(sample, when, lastRss);
            }

            if (sample.Error != currState.Error && sample.Error != new WifiSampleState().Error)
                wifiErrorTable.StoreError(when, sample.Error, connected ? apHash.GetApId(sample.ConnBssid) : WifiConnectedTable.unkAp);

            currState.CopyFrom(sample);
        }

        /// <summary>
        /// At the end of a sample file: unless the next file follows closely, the state and the
        /// connection end at the file's last sample.
        /// </summary>
        internal void CloseStates(TimeSpan gapToNextFile, WifiSampleState lastSample, DateTime lastDt)
        {
            if (gapToNextFile <= MaxFileGap)
                return;
            if (stateEntered != DateTime.MinValue)
                EndState(lastDt);
            stateEntered = DateTime.MinValue;
            if (connectStart != DateTime.MinValue)
                EndConnection(lastDt);
        }

        private void EndState(DateTime when)
        {
            wifiStateTable.stateTable.Get(stateEntered, currState.State.state).timeInState += when - stateEntered;
        }

        private void EndConnection(DateTime when)
        {
            wifiConnectedTable.StoreConnection(apHash.GetApId(currState.ConnBssid), when - connectStart, lastRss);
            connectStart = DateTime.MinValue;
        }
    }
}
