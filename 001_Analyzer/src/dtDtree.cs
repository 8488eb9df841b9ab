/*
 * Holds one decision tree with its identity: the process it was built for, that process's display
 * details, the time interval its samples cover, the attribute list, and the root node.
 */
using System;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// A decision tree of the whole system (DtProcIdx -1) or of one process, over an interval.
    /// </summary>
    class dtDtree
    {
        internal int DtProcIdx;
        internal processType DtProcType;
        internal string DtMainModuleName;
        internal string DtIconId;
        internal string DtProcessDescription;
        internal DateTime DtIntervalStart;
        internal DateTime DtIntervalEnd;
        internal List<dtAttrib> DtreeAttribs;
        internal dtNode DtreeRoot;
        /// <summary>
        /// The constructor does not set this, so it stays null until assigned after construction.
        /// </summary>
        internal dtDtreeStatistics DtreeStatistics;

        internal dtDtree(int ProcIdx, processType ProcType, string MainModuleName, string IconId, string ProcessDescription,
                         DateTime IntervalStart, DateTime IntervalEnd, List<dtAttrib> Attribs, dtNode Root)
        {
            DtProcIdx = ProcIdx;
            DtProcType = ProcType;
            DtMainModuleName = MainModuleName;
            DtIconId = IconId;
            DtProcessDescription = ProcessDescription;
            DtIntervalStart = IntervalStart;
            DtIntervalEnd = IntervalEnd;
            // Stores the caller's list reference, not a copy, so later changes to that list show
            // up in the tree.
            DtreeAttribs = Attribs;
            DtreeRoot = Root;
        }
    }
}
