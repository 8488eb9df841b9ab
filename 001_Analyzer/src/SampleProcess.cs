using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Analyzer
{
    /// <summary>
    /// A process of an interval, keyed by its main module: the processor time, I/O and busy samples
    /// of all its instances in the sample and summary files.
    /// </summary>
    public class SampleProcess
    {
        private int _MainModuleIndex;
        private SampleModule _MainModule;
        private processType _ProcessType = processType.processUnknown;
        internal processTypeAlgorithm Algorithm = processTypeAlgorithm.algorithmNone;
        internal List<int> _procmodules = new List<int>();

        private ulong _IOBytes;
        private double _ProcessorTime;
        internal int nInvocations;
        internal int Nbusy;
        internal int Nidle;
        internal double Busytime;

        // start time (file time) of each instance seen, with the index of the sample file it was seen in
        private List<KeyValuePair<long, int>> _Instances = new List<KeyValuePair<long, int>>();

        internal SampleProcess()
        {
        }

        internal SampleProcess(SampleModule mainModule)
        {
            _MainModule = mainModule;
            _MainModuleIndex = mainModule.modidx;
        }

        public SampleModule MainModule
        {
            get { return _MainModule; }
        }

        internal int MainModuleIndex
        {
            get { return _MainModuleIndex; }
            set { _MainModuleIndex = value; }
        }

        public processType ProcessType
        {
            get { return _ProcessType; }
        }

        /// <summary>
        /// Bytes read, written and other I/O.
        /// </summary>
        public ulong IOBytes
        {
            get { return _IOBytes; }
        }

        /// <summary>
        /// Kernel and user processor time in seconds.
        /// </summary>
        public double ProcessorTime
        {
            get { return _ProcessorTime; }
        }

        /// <summary>
        /// The file description of the main module's file, empty when it cannot be read.
        /// </summary>
        internal string ProcessDescription
        {
            get
            {
                try
                {
                    string description = FileVersionInfo.GetVersionInfo(_MainModule.FileName).FileDescription;
                    return description == null ? "" : description;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        internal void SetProcessType(processType type)
        {
            _ProcessType = type;
        }

        internal void SetMainModule(List<SampleModule> modules)
        {
            _MainModule = modules[_MainModuleIndex];
        }

        internal bool ContainsModule(int modidx)
        {
            return _procmodules.Contains(modidx);
        }

        internal void addProcMod(int modidx)
        {
            if (!_procmodules.Contains(modidx))
                _procmodules.Add(modidx);
        }

        /// <summary>
        /// Adds the statistics of one process instance of the sample file numbered fileIndex.
        /// </summary>
        internal void updateStats(ref procinfo_t pi, int fileIndex)
        {
            _IOBytes += pi.stats[(int)procStats.statIORead] + pi.stats[(int)procStats.statIOWrite] + pi.stats[(int)procStats.statIOOther];
            _ProcessorTime += (pi.stats[(int)procStats.statProcKernel] + pi.stats[(int)procStats.statProcUser]) * 1e-07;
            _Instances.Add(new KeyValuePair<long, int>(pi.starttime, fileIndex));
        }

        /// <summary>
        /// Counts the instances started while their sample file was collected (not before it).
        /// </summary>
        internal void ComputeInvocations(SampleTime[] intervals)
        {
            nInvocations = 0;
            foreach (KeyValuePair<long, int> instance in _Instances)
            {
                if (instance.Key == 0 || instance.Value >= intervals.Length)
                    continue;
                if (DateTime.FromFileTime(instance.Key) >= intervals[instance.Value].StartTime)
                    nInvocations++;
            }
        }

        /// <summary>
        /// Adds the statistics of the same process read from a summary file.
        /// </summary>
        internal void updateProc(SampleProcess proc)
        {
            _IOBytes += proc._IOBytes;
            _ProcessorTime += proc._ProcessorTime;
            nInvocations += proc.nInvocations;
            Nbusy += proc.Nbusy;
            Nidle += proc.Nidle;
            Busytime += proc.Busytime;
        }

        /// <summary>
        /// Adds the modules of a summary file's process, translated to this interval's module indexes.
        /// </summary>
        internal void renumberModules(List<int> procmodules, int[] modtrans)
        {
            if (procmodules == _procmodules)
                _procmodules = new List<int>(procmodules.Count);
            foreach (int modidx in procmodules)
                addProcMod(modtrans[modidx]);
        }

        internal void save(BinaryWriter bw)
        {
            bw.Write(_MainModuleIndex);
            bw.Write((int)_ProcessType);
            bw.Write((int)Algorithm);
            bw.Write(_IOBytes);
            bw.Write(_ProcessorTime);
            bw.Write(nInvocations);
            bw.Write(Nbusy);
            bw.Write(Nidle);
            bw.Write(Busytime);
            bw.Write(_procmodules.Count);
            foreach (int modidx in _procmodules)
                bw.Write(modidx);
        }

        internal void restore(BinaryReader br)
        {
            _MainModuleIndex = br.ReadInt32();
            _ProcessType = (processType)br.ReadInt32();
            Algorithm = (processTypeAlgorithm)br.ReadInt32();
            _IOBytes = br.ReadUInt64();
            _ProcessorTime = br.ReadDouble();
            nInvocations = br.ReadInt32();
            Nbusy = br.ReadInt32();
            Nidle = br.ReadInt32();
            Busytime = br.ReadDouble();
            int count = br.ReadInt32();
            _procmodules = new List<int>(count);
            for (int i = 0; i < count; i++)
                _procmodules.Add(br.ReadInt32());
        }
    }
}
