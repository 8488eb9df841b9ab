/*
 * Turns each sample of an interval into one genericSample holding, in AttribList order, the value
 * of every decision tree attribute, and appends it to a list the caller supplies. For the system
 * index the values come straight from the sample's counter array; for a process index they come
 * from that process's entry in the sample.
 */
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Walks the samples of an interval and collects, for the whole system (process index -1) or for one
    /// process, the values of the decision tree's attributes as genericSamples.
    /// </summary>
    class MarkDTSamplesClass : Interval.SampleIterator
    {
        /// <summary>
        /// Either (int)dtProcType.dtSystem or a value compared with procSample.procidx to find the
        /// process in each sample.
        /// </summary>
        private int DtProcIdx;
        private List<dtAttrib> AttribList;
        /// <summary>
        /// AtSample only appends to this list, so samples from earlier walks stay in it.
        /// </summary>
        private List<genericSample> GenericSamples;

        internal MarkDTSamplesClass(int __DtProcIdx, List<dtAttrib> __AttribList, List<genericSample> __GenericSamples)
        {
            DtProcIdx = __DtProcIdx;
            AttribList = __AttribList;
            GenericSamples = __GenericSamples;
        }

        internal override void AtSample()
        {
            Interval.Sample sample = window.CurElem.sample;
            genericSample marked = new genericSample(AttribList.Count);
            if (DtProcIdx == (int)dtProcType.dtSystem)
            {
                // The attribute's enum value doubles as its index into ctrvals, so Value[i] holds
                // the counter named by AttribList[i].
                for (int i = 0; i < AttribList.Count; i++)
                    marked.Value[i] = sample.ctrvals[(int)AttribList[i]];
            }
            else
            {
                // A sample with no process list, or without this process, adds nothing rather than
                // a row of zeros, so the list can be shorter than the interval.
                if (sample.procs == null)
                    return;
                int found = sample.procs.FindIndex(p => p.procidx == DtProcIdx);
                if (found < 0)
                    return;
                Interval.procSample ps = sample.procs[found];
                for (int i = 0; i < AttribList.Count; i++)
                    marked.Value[i] = ProcValue(ps, AttribList[i]);
            }
            GenericSamples.Add(marked);
        }

        /// <summary>
        /// Combined attributes sum their parts, e.g. IORead 100, IOWrite 50 and IOOther 10 give
        /// dtCtrIOAll 160; an attribute with no process field gives 0.0.
        /// </summary>
        private static double ProcValue(Interval.procSample ps, dtAttrib attrib)
        {
            switch (attrib)
            {
                case dtAttrib.dtCtrIORead: return ps.IORead;
                case dtAttrib.dtCtrIOWrite: return ps.IOWrite;
                case dtAttrib.dtCtrIOOther: return ps.IOOther;
                case dtAttrib.dtCtrProcKernel: return ps.ProcKernel;
                case dtAttrib.dtCtrProcUser: return ps.ProcUser;
                case dtAttrib.dtCtrProcPF: return ps.ProcPF;
                case dtAttrib.dtCtrIOReadRate: return ps.IOReadRate;
                case dtAttrib.dtCtrIOWriteRate: return ps.IOWriteRate;
                case dtAttrib.dtCtrIOOtherRate: return ps.IOOtherRate;
                case dtAttrib.dtCtrProcKernelRate: return ps.ProcKernelRate;
                case dtAttrib.dtCtrProcUserRate: return ps.ProcUserRate;
                case dtAttrib.dtCtrProcPFRate: return ps.ProcPFRate;
                case dtAttrib.dtCtrIOAll: return ps.IORead + ps.IOWrite + ps.IOOther;
                case dtAttrib.dtCtrIOAllRate: return ps.IOReadRate + ps.IOWriteRate + ps.IOOtherRate;
                case dtAttrib.dtCtrProcTime: return ps.ProcKernel + ps.ProcUser;
                case dtAttrib.dtCtrProcTimeRate: return ps.ProcKernelRate + ps.ProcUserRate;
                default: return 0.0;
            }
        }
    }
}
