/*
 * Builds decision trees from sampled counter data and can write them to a report file. The
 * constructor first builds one tree over three whole-system counters. It then builds up to seven
 * trees over three per-process counters, for busy application and system processes ranked by
 * processor time, and collects every tree in one list. Each tree comes from GenerateDecisionTree,
 * which also returns the interval it covered. When saving is on, DtreeWrite writes the whole list
 * to one file, which may then be copied into an upload folder and a previous-reports folder.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.IO;

using Microsoft.Win32;

namespace Analyzer
{
    public class BuildDtreeReport
    {
        internal const int dtMaxInterval = 2;
        internal const int dtMaxDtSamples = 8200;

        public BuildDtreeReport(Interval.dtConfigInfo DtConfig, Interval.dtSysInfo MySysInfo, List<Interval.filesamples_t> filesamples,
             DateTime RequestedIntervalStart, DateTime RequestedIntervalEnd, List<SampleProcess> proc_list)
        {
            int ip;
            bool bSaveDtrees = DtConfig.SaveDtrees == Interval.dtConfigInfo.SaveDtreeFlag.Yes;

            List<dtDtree> DtreeList = new List<dtDtree>();

            // Build a dtree for the whole system.

            List<dtAttrib> WholeSysDtAttribs = new List<dtAttrib>();
            WholeSysDtAttribs.Add(dtAttrib.dtCtrNetBytesPerSec);
            WholeSysDtAttribs.Add(dtAttrib.dtCtrDiskBytesPerSec);
            WholeSysDtAttribs.Add(dtAttrib.dtCtrPercentProcTime);

            DateTime IntervalStart = RequestedIntervalStart;
            DateTime IntervalEnd = RequestedIntervalEnd;
            // An index of -1 is passed for the system-wide tree, so it is not tied to any entry of
            // proc_list.
            ip = -1;
            GenerateDecisionTree WholeSysDecisionTree = new GenerateDecisionTree(filesamples, out IntervalStart, out IntervalEnd, ip, WholeSysDtAttribs);
            TimeSpan IntervalLength = IntervalEnd - IntervalStart;

            if (DtConfig.SaveDatForUpload == Interval.dtConfigInfo.SaveDatForUploadFlag.Grant)
            {
                // A Grant is lowered back to Request only when the whole-system root node has both
                // bounds at exactly 0.0. Any other pair of bounds leaves the grant in place.
                if (WholeSysDecisionTree.RootDTNode.LowerBound == 0.0 && WholeSysDecisionTree.RootDTNode.UpperBound == 0.0)
                {    
                    DtConfig.SaveDatForUpload = Interval.dtConfigInfo.SaveDatForUploadFlag.Request;
                }
            }

            dtDtreeStatistics WholeSysDtStats = new dtDtreeStatistics();
            // The whole-system entry gets processIgnore and fixed label strings where a process
            // tree has its module name and description. Its statistics object is new and left
            // unfilled.
            dtDtree WholeSysDtree = new dtDtree(ip, processType.processIgnore, "Whole System", "UnkIcon",
                "SystemNotProcess", IntervalStart, IntervalEnd, WholeSysDtAttribs, WholeSysDecisionTree.RootDTNode);
            WholeSysDtree.DtreeStatistics = WholeSysDtStats;
            DtreeList.Add(WholeSysDtree);

            // Build a dtree for significant processes.

            List<dtAttrib> ProcDtAttribs = new List<dtAttrib>();
            ProcDtAttribs.Add(dtAttrib.dtCtrIOAllRate);
            ProcDtAttribs.Add(dtAttrib.dtCtrProcTimeRate);
            ProcDtAttribs.Add(dtAttrib.dtCtrProcPFRate);

            // Sort busy processes by ProcessorTime and build dtrees for the first n=7

            List<SampleProcess> SortedProcList = new List<SampleProcess>(proc_list.Count);

            foreach (SampleProcess sampleProc in proc_list)
            {
                // Only application and system processes with a nonzero busy count become
                // candidates. Every other process type, and every idle process, gets no tree.
                if ((sampleProc.ProcessType == processType.processApplication) || (sampleProc.ProcessType == processType.processSystem))
                {
                    if (sampleProc.Nbusy > 0)
                        SortedProcList.Add(sampleProc);
                }
            }

            SampleProcess[] sProcArray = new SampleProcess[SortedProcList.Count];
            SortedProcList.CopyTo(sProcArray);

            // sort processes

            Interval.mycomparer sc = new Interval.mycomparer(ProcessSortType.ByProcessorTime);
            Array.Sort(sProcArray, sc);
            // Because i is incremented before the check, at most seven trees are built: the eighth
            // entry makes i equal 8, which exceeds 7 and ends the loop. With fewer candidates,
            // fewer trees are built.
            int procMax = 7;

            int i = 0;
            foreach (SampleProcess sampleProc in sProcArray)
            {
                i++;
                if (i > procMax)
                {
                    break;
                }

                // The sorted array is in a different order from proc_list, so the process is
                // looked up again in proc_list by its main module index. The position ip found
                // there is what GenerateDecisionTree and the dtDtree fields use.
                int processModuleIndex = sampleProc.MainModuleIndex;
                int j = 0;
                for (; proc_list[j].MainModuleIndex != processModuleIndex && j < proc_list.Count; j++)
                {
                }

                ip = j;

                // Each call overwrites IntervalStart and IntervalEnd, so each process tree records
                // the interval returned for it.
                GenerateDecisionTree DecisionTree = new GenerateDecisionTree(filesamples, out IntervalStart, out IntervalEnd, ip, ProcDtAttribs);

                dtDtreeStatistics DtStats = new dtDtreeStatistics();
                dtDtree currDt = new dtDtree(ip, proc_list[ip].ProcessType, proc_list[ip].MainModule.Name, "UnkIcon",
                    proc_list[ip].ProcessDescription, IntervalStart, IntervalEnd, ProcDtAttribs, DecisionTree.RootDTNode);
                currDt.DtreeStatistics = DtStats;
                DtreeList.Add(currDt);
            }

            // Save decision trees if required.

            if (DtConfig.SaveDtrees == Interval.dtConfigInfo.SaveDtreeFlag.Yes)
            {
                // The path joins DirName and the report file name with a backslash. Both copies
                // below are taken from this written file, so they run only after WriteDtree
                // returns.
                string dtreeFileName = DtConfig.DirName + "\\" + DtConfig.DtreeReptFileName;
                DtreeWrite DtreeFile = new DtreeWrite(dtreeFileName);
                DtreeFile.WriteDtree(DtreeList, MySysInfo, DtConfig);

                if (DtConfig.SaveDtForUpload == Interval.dtConfigInfo.SaveForUploadFlag.Yes)
                {
                    // The upload folder is created when it is missing, and an existing copy there
                    // is overwritten.
                    DirectoryInfo dirInfo = new DirectoryInfo(Path.Combine(DtConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR));
                    if (!dirInfo.Exists)
                        dirInfo.Create();
                    File.Copy(dtreeFileName, Path.Combine(DtConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR, DtConfig.DtreeReptFileName),true);
                }

                if (DtConfig.SaveAsPrevious == Interval.dtConfigInfo.SaveAsPreviousFlag.Yes)
                {
                    // The PrevReports folder follows the same pattern: it is created if missing,
                    // and the copy overwrites any earlier file.
                    DirectoryInfo dirInfo = new DirectoryInfo(DtConfig.DirName + "\\PrevReports");
                    if (!dirInfo.Exists)
                        dirInfo.Create();
                    File.Copy(dtreeFileName, DtConfig.DirName + "\\PrevReports\\" + DtConfig.DtreeReptFileName, true);
                }
            }
        } // mf constructor
    } //class buildDtreeReport
} //namespace-Analyzer
