/*
 * Declares types shared across the analyzer: maps that describe the collected counters and input
 * libraries, the per-sample record passed to ProcessSampleDelegate callbacks, and enums for
 * data-tree attributes, process flags and statistics, and raw sample record kinds. Most are plain
 * data. Several enums carry explicit values, and some members are counts or aliases rather than
 * distinct entries, so renumbering changes their meaning.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Intel.SUR.Common;
using Microsoft.Win32;
namespace Analyzer 
{
    // Interface data structure
    //
    // Note the only way to determine the set of counters that was
    //  collected in the end is to analyze the list of samples. Therefore
    //  this structure is incomplete until the files are read.

    public struct keydata_t
    {
        internal Dictionary<string, int> counters_to_id_map;
        internal Dictionary<string, string> inputlibraries_to_version;
        internal Dictionary<string, int> inputlibraries_to_id_map;
        internal Dictionary<string, string> inputs_to_counters;
    }


    // The sample data structure returned by the interface

    public delegate void ProcessSampleDelegate(SampleData sample);

    public enum SampleDataType { NUM, STRING };

    public struct SampleData
    {
        public DateTime TimeStamp;
        public string CounterName;
        public ushort flags;
        public SampleDataType type;
        public string sval;
        public double dval;
    };
    
    // Sorting data structure

    public enum ProcessSortType {ByName, ByProcessorTime, ByIO, ByInvocations, ByBusyTime};

    // Attributes of the data tree nodes

    internal enum dtAttrib
    {
        /// <summary>
        /// dtLeafNode is -1, outside the 0-based attribute range. dtLastAttrib (19) is one past the
        /// last attribute, so values 0 to 18 cover 19 attributes.
        /// </summary>
        dtLeafNode = -1,
        dtCtrNetBytesPerSec = 0,
        dtCtrDiskBytesPerSec = 1,
        dtCtrPercentProcTime = 2,
        dtCtrIORead = 3,
        dtCtrIOWrite = 4,
        dtCtrIOOther = 5,
        dtCtrProcKernel = 6,
        dtCtrProcUser = 7,
        dtCtrProcPF = 8,
        dtCtrIOReadRate = 9,
        dtCtrIOWriteRate = 10,
        dtCtrIOOtherRate = 11,
        dtCtrProcKernelRate = 12,
        dtCtrProcUserRate = 13,
        dtCtrProcPFRate = 14,
        dtCtrIOAll = 15,
        dtCtrIOAllRate = 16,
        dtCtrProcTime = 17,
        dtCtrProcTimeRate = 18,
        dtLastAttrib = 19
    };

    internal enum dtProcType { dtSystem = -1, dtProc = 0 };

    /// <summary>
    /// Each value is a single bit, so flags combine; for example, bitAppProc | bitNoModules is 0xA.
    /// bitTemp uses the top bit of the uint.
    /// </summary>
    [Flags]
    internal enum procBits : uint
    {
        bitIdleProc = 0x1,
        bitAppProc = 0x2,
        bitDummyProc = 0x4,
        bitNoModules = 0x8,
        bitStoreAppProc = 0x10,
        bitTemp = 0x80000000
    };

    internal enum procStats
    {
        statIORead = 0,
        statIOWrite = 1,
        statIOOther = 2,
        statProcKernel = 3,
        statProcUser = 4,
        statProcPF = 5,
        /// <summary>
        /// statN, statN_V6 and statN_V7 are counts, not statistics: 6, 13 and 15 equal the number
        /// of statistics declared before each of them. statN and statN_V6 also share their values
        /// with the statistic that follows them, statProcHardPF and statProcWorkSetSize.
        /// </summary>
        statN = 6,
        statProcHardPF = 6,
        statDiskIOReadEtw = 7,
        statDiskIOWriteEtw = 8,
        statTcpIpSend = 9,
        statTcpIpReceive = 10,
        statUdpIpSend = 11,
        statUdpIpReceive = 12,
        statN_V6 = 13,
        statProcWorkSetSize = 13,
        statProcPeakWorkSetSize = 14,
        statN_V7 = 15
    };

    public enum processType { processUnknown, processApplication, processSystem, processIgnore };

    internal enum processTypeAlgorithm { algorithmNone, algorithmTable, algorithmSID, algorithmWindow, algorithmInternal };

    internal enum sampleBits { bitRequested = 1 };

    internal enum sampleTypes
    {
        sampleHdr,
        sampleCtr,
        sampleProcIORead,
        sampleProcIOWrite,
        sampleProcIOOther,
        sampleProcKernel,
        sampleProcUser,
        sampleProcPF,
        sampleString,
        sampleIntCtr,
        sampleIntCtrV6,
        sampleLast,
        /// <summary>
        /// sampleHeader is an alias with the same value as sampleHdr. sampleLast is one past the
        /// last record kind, sampleIntCtrV6.
        /// </summary>
        sampleHeader = sampleHdr
    };
}
