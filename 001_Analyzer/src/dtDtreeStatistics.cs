namespace Analyzer
{
    /// <summary>
    /// The settings and counters of the tree being generated (static), and the copy logged with a tree.
    /// </summary>
    class dtDtreeStatistics
    {
        // tree being generated
        internal static int DtProcIdx;
        internal static double dtInfoGainCutOff;
        internal static int dtNodeCriticalMass;
        internal static int dtMinSplitOff;
        internal static double dtFractionInMinCluster;
        internal static int DtStatNumNodes;
        internal static int DtStatNotCriticalMass;
        internal static int DtStatNotEnoughInfoGain;
        internal static int DtStatNotEnoughSplitOff;
        internal static int DtStatNum3WaySplits;

        // logged with a tree
        internal int LogDtProcIdx;
        internal double LogdtInfoGainCutOff;
        internal double LogdtNodeCriticalMass;
        internal double LogdtMinSplitOff;
        internal double LogdtFractionInMinCluster;
        internal int LogDtStatNumNodes;
        internal int LogDtStatNotCriticalMass;
        internal int LogDtStatNotEnoughInfoGain;
        internal int LogDtStatNotEnoughSplitOff;
        internal int LogDtStatNum3WaySplits;

        /// <summary>
        /// Logs the settings and counters of the tree generated last.
        /// </summary>
        internal dtDtreeStatistics()
        {
            LogDtProcIdx = DtProcIdx;
            LogdtInfoGainCutOff = dtInfoGainCutOff;
            LogdtNodeCriticalMass = dtNodeCriticalMass;
            LogdtMinSplitOff = dtMinSplitOff;
            LogdtFractionInMinCluster = dtFractionInMinCluster;
            LogDtStatNumNodes = DtStatNumNodes;
            LogDtStatNotCriticalMass = DtStatNotCriticalMass;
            LogDtStatNotEnoughInfoGain = DtStatNotEnoughInfoGain;
            LogDtStatNotEnoughSplitOff = DtStatNotEnoughSplitOff;
            LogDtStatNum3WaySplits = DtStatNum3WaySplits;
        }

        /// <summary>
        /// Starts the counters of a new tree for the process ProcIdx.
        /// </summary>
        internal static void dtZeroDtreeStatistics(int ProcIdx)
        {
            DtProcIdx = ProcIdx;
            DtStatNumNodes = 0;
            DtStatNotCriticalMass = 0;
            DtStatNotEnoughInfoGain = 0;
            DtStatNotEnoughSplitOff = 0;
            DtStatNum3WaySplits = 0;
        }
    }
}
