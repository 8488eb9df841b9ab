/*
 * Builds an analysis of a requested time range from a directory of collected sample files.
 * IntervalHelper picks the files that overlap the range. IncorporateSampleFile and
 * IncorporateSummaryFile read each one into a filesamples_t and merge its modules and processes
 * into interval-wide tables keyed by lower-case file name and main-module index. SampleIterator
 * passes then derive bandwidth, busy and idle time, background load and per-process busy counts
 * into a statistics_t. Two Interval objects can be compared for slowdowns and changed modules.
 * Every constructor runs this work under the invariant culture and restores the local culture
 * afterward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Text;
using Intel.SUR.Common;

namespace Analyzer {
	/// <summary>
	/// The Interval class processes samples collected by the Surveyor collector.
	/// It is important to remember that multiple Intervals can run against the
	/// same set of sample files. Thus each Interval must copy the data it needs in
	/// its statistics_t array (defined below)
	/// </summary>
	
	public class Interval {

		/// <summary>
		/// Slot indexes shared by Sample.ctrvals, which IncorporateSampleFile allocates with length
		/// 3, and by CtrData.ctr. The network, disk and processor totals are stored at these fixed
		/// positions, and the iterator passes read them back through the same index.
		/// </summary>
		private const int ctrNet = 0;
		private const int ctrDisk = 1;
		private const int ctrProc = 2;
		/// <summary>
		/// Largest core count reported by any file header read so far. If no header reports one it
		/// stays 0, and IntervalHelper then falls back to globalData.ncores and writes the final
		/// value back there.
		/// </summary>
		internal int ncores;
		/// <summary>
		/// The backslashes make the slash and colon literal, so these separators appear whatever
		/// culture is active. This format is used for the timestamps written to the summary, DPTF
		/// and hot-process files.
		/// </summary>
		public const String AnalyzerStandardDateTimeFormat = @"MM\/dd\/yyyy HH\:mm\:ss";
		public const String AnalyzerStandardDateFormat = @"MM\/dd\/yyyy";
		/// <summary>
		/// Kinds of C/P-state counter sample. cpC0 is never read from a counter path:
		/// CPStateSummary derives it as 100 minus an instance's C1, C2 and C3 values. cpUnknown is
		/// the default of empty summary objects.
		/// </summary>
		public enum cpstateTypes { cpBusy, cpIdle, cpC0, cpC1, cpC2, cpC3, cpP, cpUnknown };
		/// <summary>
		/// One incorporated file. Summary files get an empty samples list and pcFrequency 1, while
		/// sample files use pcFrequency to turn raw header timestamps into seconds. ctrpaths and
		/// samplestrings are indexed by the counter and string indexes stored in that file's
		/// records, so they only describe that file's samples.
		/// </summary>
		public struct filesamples_t {
			public string path;
			public bool file_is_summary;
			internal List<Sample> samples;
			public ulong pcFrequency;
			public DateTime starttime;
			public DateTime endtime;
			public string[] ctrpaths;
			public string[] samplestrings;
			public TimeSpan duration;
		}
		/// <summary>
		/// Copied from the caller's dtSysInfo in IntervalMediumHelper before any file is read. Its
		/// SurSerialNum names the DPTF and hot-process files, and it is passed to every summary
		/// writer.
		/// </summary>
		public dtSysInfo MySysInfo;

		//NB: ctrpaths and samplestrings are both arrays of strings.  Furthermore these represent
		//1-1 mappings between an index and a string.  It is quite possible that more than one set
		//of Sample Files uses the same set of indices, but with a different set of strings.  We can't
		//tell through the Interval object because intervals are made up of more than one sample
		//file.  For now we only deal with the case in which all the sample files in an interval
		//use the same set of indices.  Really we'd like to put a mapping around that to get something
		//that retains the lifecycle of an individual sample file rather than an entire interval.
		//The day we support more than one data collection interval running at a time this will
		//bite us fo'real.


		private int nsamples;

		/// <summary>
		/// Interval-wide results. Summary files merge their stored statistics into it, and
		/// IntervalHelper merges the values computed from sample files. Because it is a struct, the
		/// Statistics property hands out copies.
		/// </summary>
		private statistics_t _Statistics;
		/// <summary>
		/// Interval-wide module table. A module's position equals its modidx, and modhash maps its
		/// lower-case file name to that position. The same DLL seen in several files is therefore
		/// one entry, possibly with several instances.
		/// </summary>
		private List<SampleModule> _Modules;
		/// <summary>
		/// One entry per distinct main module, not per process ID. prochash maps a module index to
		/// a position in this list, so every run of the same executable across all files
		/// accumulates into one SampleProcess.
		/// </summary>
		public List<SampleProcess> _Processes;
		private Dictionary<string, int> modhash;
		private Dictionary<int, int> prochash;
		/// <summary>
		/// One SampleTime per incorporated file, rebuilt at the end of IntervalHelper in start-time
		/// order. It is an empty array after any early return, and stays null when the constructor
		/// skips the analysis.
		/// </summary>
		private SampleTime[] _SampleIntervals;
		public DateTime intervalstart;
		public DateTime intervalend;
		/// <summary>
		/// Per-file data, kept in incorporation order until IntervalHelper sorts it by start time.
		/// Every SampleIterator pass walks this list.
		/// </summary>
		public List<filesamples_t> filesamples;
		/// <summary>
		/// Cache for ChangedModules. It is null until the first call; after that, later calls
		/// return the cached result whatever second interval they are given.
		/// </summary>
		internal List<SampleModule> changedModules;
		/// <summary>
		/// Fed each sample file while SavePlistForUpload is Yes, then asked to write the process
		/// summary once all files are read.
		/// </summary>
		private ProcessSmryMgr procSmryMgr = new ProcessSmryMgr();
		/// <summary>
		/// Starts with every upload flag Yes. IntervalMediumHelper overwrites it from the caller's
		/// configuration and copies it back afterward, so flag and file-name changes made during
		/// analysis reach the caller.
		/// </summary>
		public dtConfigInfo DtConfigInfo = new dtConfigInfo(dtConfigInfo.SaveDtreeFlag.Yes, dtConfigInfo.SaveForUploadFlag.Yes,
		                                                    dtConfigInfo.SaveAsPreviousFlag.No, dtConfigInfo.SaveDatForUploadFlag.Grant,
		                                                    dtConfigInfo.RequestPeerReptFlag.Grant, "");
		/// <summary>
		/// Per-day C- and P-state accumulators, filled by ComputeSummaries from cpstates_ctrvals
		/// when SaveTdtForUpload is Yes.
		/// </summary>
		public CPStateSummary CPSum = new CPStateSummary();
		public WifiSummary wifiSummary = new WifiSummary();
		/// <summary>
		/// Foreground-time report. When its times and exe_Dict are present, aggregate_processes
		/// classifies any executable named there as an application. For version 6 and above it is
		/// therefore read before the sample files.
		/// </summary>
		private FgndTimeTdtReader.FgndReports fgndReports = new FgndTimeTdtReader.FgndReports();

		/// <summary>
		/// Value of a counter that is none of the three fixed totals. idx is the file-local counter
		/// index into ctrpaths.
		/// </summary>
		internal struct ctrSample {
			internal int idx;
			internal double dval;
		}
		/// <summary>
		/// One processor C- or P-state reading. cpInstance is the text between the parentheses of
		/// the counter path, and val is the raw counter value.
		/// </summary>
		internal struct cpstate_ctrSample{
			internal int idx; 
			internal cpstateTypes cpType; 
			internal String cpInstance; 
			internal double val;
		}
		/// <summary>
		/// Which part of a wifi counter path a sample came from. wifiUnknown marks a path in a
		/// recognised group whose leaf matched nothing.
		/// </summary>
		public enum wifiSampleTypes{
			wifiState,
			wifiError,
			wifiConnBssid,
			wifiConnInterfaceGuid,
			wifiConnInterfaceCard,
			wifiConnLinkSpeed,
			wifiConnLevel,
			wifiConnSecurity,
			wifiConnCypher,
			wifiConnAuthentication,
			wifiConnProfile,
			wifiApBssid,
			wifiApFrequency,
			wifiApLevel,
			wifiUnknown
		};
		/// <summary>
		/// Wifi reading for the wifi summary. wifiString is set only for string records. val is the
		/// parsed connection state for wifiState, and otherwise the integer value of the record.
		/// </summary>
		public struct wifi_ctrSample{
			internal int idx;
			internal wifiSampleTypes wifiType;
			internal String wifiString;
			internal int	val;
		}
		/// <summary>
		/// Per-process activity in one sample, summed over every record for that process and any
		/// children folded into it. The total fields hold the record values, with kernel and user
		/// times multiplied by 1e-07. Each Rate field adds the value divided by the seconds since
		/// that file process was last sampled.
		/// </summary>
		internal struct procSample {
			internal int procidx;
			internal UInt64 IORead, IOWrite, IOOther;
			internal double ProcKernel, ProcUser, ProcPF;
			internal double IOReadRate, IOWriteRate, IOOtherRate;
			internal double ProcKernelRate, ProcUserRate, ProcPFRate;
		}
		/// <summary>
		/// One collection instant. timestamp is in seconds from the file's start time, and ctrvals
		/// holds the three fixed totals. The lists stay null until a record of that kind appears,
		/// so readers check for null.
		/// </summary>
		internal class Sample {
			internal double timestamp;
			internal double[] ctrvals;
			internal List<ctrSample> other_ctrvals;
			internal List<procSample> procs;
			internal List<cpstate_ctrSample> cpstates_ctrvals;
			internal List<wifi_ctrSample> wifi_ctrvals;
		}

		/// <summary>
		/// Statistics computed per interval. Bandwidths keep the estimate with the best confidence,
		/// times are sums in seconds, and BackgroundLoad and MaxProcIORate keep maxima.
		/// </summary>
		internal struct statistics_t {
			// statistics which are computed per interval
			internal double DeliveredNetBandwidth;
			internal double DeliveredDiskBandwidth;
			internal int NetBandwidthConfidence;
			internal int DiskBandwidthConfidence;
			internal double MaxNetBandwidth;
			internal double MaxDiskBandwidth;
			internal double BusyTime;
			internal double IdleTime;
			internal double BusyNet;
			internal double BusyDisk;
			internal double BusyProc;
			internal double BackgroundLoad;
			internal double MaxProcIORate;
			internal double RealTime;
			internal double ProcessorIdleTime;
			/// <summary>
			/// Writes the fifteen fields in a fixed order and fixed binary types. restore must read
			/// them back in exactly this order, so adding a field means changing both methods.
			/// </summary>
			internal void save(BinaryWriter bw) {
				bw.Write(DeliveredNetBandwidth);
				bw.Write(DeliveredDiskBandwidth);
				bw.Write(NetBandwidthConfidence);
				bw.Write(DiskBandwidthConfidence);
				bw.Write(MaxNetBandwidth);
				bw.Write(MaxDiskBandwidth);
				bw.Write(BusyTime);
				bw.Write(IdleTime);
				bw.Write(BusyNet);
				bw.Write(BusyDisk);
				bw.Write(BusyProc);
				bw.Write(BackgroundLoad);
				bw.Write(MaxProcIORate);
				bw.Write(RealTime);
				bw.Write(ProcessorIdleTime);
			}
			/// <summary>
			/// Inverse of save: two doubles, two Int32 confidences, then eleven doubles.
			/// </summary>
			internal void restore(BinaryReader br) {
				DeliveredNetBandwidth = br.ReadDouble();
				DeliveredDiskBandwidth = br.ReadDouble();
				NetBandwidthConfidence = br.ReadInt32();
				DiskBandwidthConfidence = br.ReadInt32();
				MaxNetBandwidth = br.ReadDouble();
				MaxDiskBandwidth = br.ReadDouble();
				BusyTime = br.ReadDouble();
				IdleTime = br.ReadDouble();
				BusyNet = br.ReadDouble();
				BusyDisk = br.ReadDouble();
				BusyProc = br.ReadDouble();
				BackgroundLoad = br.ReadDouble();
				MaxProcIORate = br.ReadDouble();
				RealTime = br.ReadDouble();
				ProcessorIdleTime = br.ReadDouble();
			}

			/// <summary>
			/// The new delivered bandwidth replaces the current one only if its confidence is
			/// higher, or equal with a larger bandwidth. The maximum is merged independently.
			/// Example: with 50 at confidence 3 stored, 80 at confidence 2 is rejected, while 80 at
			/// confidence 3 replaces it.
			/// </summary>
			internal void MergeNet(double newnetbw, int newnetconf, double newmax) {
				if (newnetconf > NetBandwidthConfidence ||
					((newnetconf == NetBandwidthConfidence) && newnetbw > DeliveredNetBandwidth)) {
					NetBandwidthConfidence = newnetconf;
					DeliveredNetBandwidth = newnetbw;
				}
				MaxNetBandwidth = Math.Max(MaxNetBandwidth, newmax);
			}
			/// <summary>
			/// Same rule as MergeNet, applied to disk bandwidth and its confidence.
			/// </summary>
			internal void MergeDisk(double newdiskbw, int newdiskconf, double newmax) {
				if (newdiskconf > DiskBandwidthConfidence ||
					((newdiskconf == DiskBandwidthConfidence) && newdiskbw > DeliveredDiskBandwidth)) {
					DiskBandwidthConfidence = newdiskconf;
					DeliveredDiskBandwidth = newdiskbw;
				}
				MaxDiskBandwidth = Math.Max(MaxDiskBandwidth, newmax);
			}
			/// <summary>
			/// Real time and processor idle time add up across merged sources, in seconds.
			/// </summary>
			internal void MergeRealTime(double newtime) {
				RealTime += newtime;
			}
			internal void MergeProcessorIdleTime(double newtime) {
				ProcessorIdleTime += newtime;
			}
			/// <summary>
			/// Busy and idle seconds, and the busy seconds credited to each counter, are sums.
			/// Merge passes them in the order busy, idle, net, disk, proc.
			/// </summary>
			internal void MergeSampleTimes(double newbusy, double newidle,
			                                    double newbusynet, double newbusydisk,
			                                    double newbusyproc) {
				BusyTime += newbusy;
				IdleTime += newidle;
				BusyNet += newbusynet;
				BusyDisk += newbusydisk;
				BusyProc += newbusyproc;
			}
			/// <summary>
			/// Background load and peak process IO rate keep the larger of the old and new values
			/// instead of summing.
			/// </summary>
			internal void MergeLoad(double newbgload) {
				BackgroundLoad = Math.Max(BackgroundLoad, newbgload);
			}
			internal void MergeIORate(double newiorate) {
				MaxProcIORate = Math.Max(MaxProcIORate, newiorate);
			}
			/// <summary>
			/// Folds a stored statistics block, such as one read from a summary file, into this one
			/// using each field's own merge rule.
			/// </summary>
			internal void Merge(statistics_t newstats) {
				MergeNet(newstats.DeliveredNetBandwidth, newstats.NetBandwidthConfidence,
							  newstats.MaxNetBandwidth);
				MergeDisk(newstats.DeliveredDiskBandwidth, newstats.DiskBandwidthConfidence,
							  newstats.MaxDiskBandwidth);
				MergeRealTime(newstats.RealTime);
				MergeSampleTimes(newstats.BusyTime, newstats.IdleTime, newstats.BusyNet,
									  newstats.BusyDisk, newstats.BusyProc);
				MergeLoad(newstats.BackgroundLoad);
				MergeIORate(newstats.MaxProcIORate);
				MergeProcessorIdleTime(newstats.ProcessorIdleTime);
			}
		}
		/// <summary>
		/// Returns a copy of the struct, so changes made to the result do not reach the interval.
		/// </summary>
		internal statistics_t Statistics {
			get {
				return _Statistics;
			}
		}
		public SampleTime[] SampleIntervals {
			get {
				return _SampleIntervals;
			}
		}
		/// <summary>
		/// Sorts a copy of the process list. _Processes itself keeps its incorporation order, which
		/// the positions stored in prochash rely on.
		/// </summary>
		public SampleProcess[] Processes(ProcessSortType sort) {
			SampleProcess[] p = new SampleProcess[_Processes.Count];
			mycomparer cmp = new mycomparer(sort);
			_Processes.CopyTo(p, 0);
			Array.Sort(p, cmp);
			return p;
		}
		/// <summary>
		/// ByInvocations and ByName sort ascending. ByIO, ByProcessorTime and ByBusyTime compare p2
		/// to p1 and so sort largest first. An unrecognised sort type treats every pair as equal.
		/// </summary>
		internal class mycomparer : IComparer<SampleProcess> {
			private ProcessSortType _sort;
			internal mycomparer(ProcessSortType sort) {
				_sort = sort; 
			}
			public int Compare(SampleProcess p1, SampleProcess p2) {
				switch (_sort) {
				case ProcessSortType.ByInvocations:
					return p1.nInvocations.CompareTo(p2.nInvocations);
				case ProcessSortType.ByIO:
					return p2.IOBytes.CompareTo(p1.IOBytes);
				case ProcessSortType.ByName:
					return p1.MainModule.Name.CompareTo(p2.MainModule.Name);
				case ProcessSortType.ByProcessorTime:
					return p2.ProcessorTime.CompareTo(p1.ProcessorTime);
				case ProcessSortType.ByBusyTime:
					return p2.Busytime.CompareTo(p1.Busytime);
				default:
					return 0;
				}
			}
		}
		/// <summary>
		/// Orders modules by lower-cased file name, the same key modhash uses, so ChangedModules
		/// can walk two sorted lists in step.
		/// </summary>
		internal class modcomparer : IComparer<SampleModule> {
			#region IComparer Members

			public int Compare(SampleModule p1, SampleModule p2) {
				return p1.FileName.ToLowerInvariant().CompareTo(p2.FileName.ToLowerInvariant());
			}

			#endregion

		}
		/// <summary>
		/// Application-type processes, largest processor time first.
		/// </summary>
		public SampleProcess[] ApplicationProcesses() {
			List<SampleProcess> procs = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess p in _Processes) {
				if (p.ProcessType != processType.processApplication)
					continue;
				procs.Add(p);
			}
			SampleProcess[] retval = new SampleProcess[procs.Count];
			procs.CopyTo(retval, 0);
			mycomparer cmp = new mycomparer(ProcessSortType.ByProcessorTime);
			Array.Sort(retval, cmp);
			return retval;
		}
		/// <summary>
		/// processSystem processes, the ones IntervalHelper sums into background load, largest
		/// processor time first.
		/// </summary>
		public SampleProcess[] BackgroundProcesses() {
			List<SampleProcess> procs = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess p in _Processes) {
				if (p.ProcessType != processType.processSystem)
					continue;
				procs.Add(p);
			}
			SampleProcess[] retval = new SampleProcess[procs.Count];
			procs.CopyTo(retval, 0);
			mycomparer cmp = new mycomparer(ProcessSortType.ByProcessorTime);
			Array.Sort(retval, cmp);
			return retval;
		}
		/// <summary>
		/// processUnknown processes, largest processor time first.
		/// </summary>
		public SampleProcess[] UnknownProcesses() {
			List<SampleProcess> procs = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess p in _Processes) {
				if (p.ProcessType != processType.processUnknown)
					continue;
				procs.Add(p);
			}
			SampleProcess[] retval = new SampleProcess[procs.Count];
			procs.CopyTo(retval, 0);
			mycomparer cmp = new mycomparer(ProcessSortType.ByProcessorTime);
			Array.Sort(retval, cmp);
			return retval;
		}
		/// <summary>
		/// Application processes that MarkProcSamples marked busy in at least one sample, longest
		/// busy time first.
		/// </summary>
		public SampleProcess[] IntenseProcesses() {
			List<SampleProcess> procs = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess p in _Processes) {
				if (p.ProcessType != processType.processApplication)
					continue;
				if (p.Nbusy <= 0)
					continue;
				procs.Add(p);
			}
			SampleProcess[] retval = new SampleProcess[procs.Count];
			procs.CopyTo(retval, 0);
			mycomparer cmp = new mycomparer(ProcessSortType.ByBusyTime);
			Array.Sort(retval, cmp);
			return retval;
		}
		/// <summary>
		/// Same filter and ordering as IntenseProcesses.
		/// </summary>
		public SampleProcess[] MostIntenseProcesses() {
			List<SampleProcess> procs = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess p in _Processes) {
				if (p.ProcessType != processType.processApplication)
					continue;
				if (p.Nbusy <= 0)
					continue;
				procs.Add(p);
			}
			SampleProcess[] retval = new SampleProcess[procs.Count];
			procs.CopyTo(retval, 0);
			mycomparer cmp = new mycomparer(ProcessSortType.ByBusyTime);
			Array.Sort(retval, cmp);
			return retval;
		}
		/// <summary>
		/// Every non-system process with at least one busy sample, longest busy time first.
		/// </summary>
		public SampleProcess[] AllIntenseProcesses() {
			List<SampleProcess> procs = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess p in _Processes) {
				if (p.ProcessType == processType.processSystem)
					continue;
				if (p.Nbusy <= 0)
					continue;
				procs.Add(p);
			}
			SampleProcess[] retval = new SampleProcess[procs.Count];
			procs.CopyTo(retval, 0);
			mycomparer cmp = new mycomparer(ProcessSortType.ByBusyTime);
			Array.Sort(retval, cmp);
			return retval;
		}
		/// <summary>
		/// Same filter as IntenseProcesses, but ordered by processor time, largest first.
		/// </summary>
		internal SampleProcess[] DtreeProcesses() {
			List<SampleProcess> procs = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess p in _Processes) {
				if (p.ProcessType != processType.processApplication)
					continue;
				if (p.Nbusy <= 0)
					continue;
				procs.Add(p);
			}
			SampleProcess[] retval = new SampleProcess[procs.Count];
			procs.CopyTo(retval, 0);
			mycomparer cmp = new mycomparer(ProcessSortType.ByProcessorTime);
			Array.Sort(retval, cmp);
			return retval;
		}
		/// <summary>
		/// BackgroundTime returns the IdleTime statistic: the seconds of samples in which no
		/// counter reached its busy cutoff in ComputeTimes.
		/// </summary>
		public void SystemTimes(out double BusyTime, out double BackgroundTime) {
			BusyTime = _Statistics.BusyTime;
			BackgroundTime = _Statistics.IdleTime;
		}
		/// <summary>
		/// Within a sample file, each busy sample's duration is credited to only the one counter
		/// with the highest fraction of its peak. The three outputs therefore add up to that busy
		/// time.
		/// </summary>
		public void BusyTimes(out double NetTime, out double DiskTime, out double ProcTime) {
			ProcTime = _Statistics.BusyProc;
			DiskTime = _Statistics.BusyDisk;
			NetTime = _Statistics.BusyNet;
		}
		/// <summary>
		/// Merge-walks both intervals' modules sorted by lower-cased name. A name found in both
		/// gets the union of its instances, deduplicated with Equals, and is reported as a new
		/// SampleModule when the union holds more than one instance. A name only in this interval
		/// is skipped. A name only in the second interval is reported if it already has several
		/// instances. Example: instance X here and Y there give two instances, so the module is
		/// reported.
		/// </summary>
		public SampleModule[] ChangedModules(Interval SecondInterval) {
			SampleModule[] retval;
			// A result cached by an earlier call is returned as a fresh array.
			if (changedModules != null) {
				retval = new SampleModule[changedModules.Count];
				changedModules.CopyTo(retval, 0);
				return retval;
			}
			changedModules = new List<SampleModule>(10);
			SampleModule[] mods1 = new SampleModule[_Modules.Count];
			SampleModule[] mods2 = new SampleModule[SecondInterval._Modules.Count];
			modcomparer cmp = new modcomparer();
			_Modules.CopyTo(mods1, 0);
			SecondInterval._Modules.CopyTo(mods2, 0);
			Array.Sort(mods1, cmp);
			Array.Sort(mods2, cmp);
			int i1 = 0;
			int i2 = 0;
			while (i1 < mods1.Length && i2 < mods2.Length) {
				int order = mods1[i1].FileName.ToLowerInvariant().CompareTo(mods2[i2].FileName.ToLowerInvariant());
				if (order == 0) {
					List<SampleModuleInstance> instances = new List<SampleModuleInstance>(10);
					foreach (SampleModuleInstance inst in mods1[i1]._Instances)
						instances.Add(inst);
					foreach (SampleModuleInstance inst2 in mods2[i2]._Instances) {
						bool found = false;
						foreach (SampleModuleInstance known in instances) {
							if (known.Equals(inst2)) {
								found = true;
								break;
							}
						}
						if (!found)
							instances.Add(inst2);
					}
					if (instances.Count > 1) {
						// A new SampleModule with its own instance list is built, so this
						// interval's module keeps its original instances.
						SampleModule changed = new SampleModule();
						changed._FileName = mods1[i1]._FileName;
						changed._Instances = instances;
						changed._IsExe = mods1[i1]._IsExe;
						changed._Name = mods1[i1]._Name;
						changed.modidx = mods1[i1].modidx;
						changedModules.Add(changed);
					}
					i1++;
					i2++;
				} else if (order < 0) {
					// Module only in this interval: there is nothing to compare it with.
					i1++;
				} else {
					// Module only in the second interval: it is reported only if it changed within
					// that interval.
					if (mods2[i2]._Instances.Count > 1)
						changedModules.Add(mods2[i2]);
					i2++;
				}
			}
			// Modules left after this interval's list ends exist only in the second interval and
			// follow the same rule.
			while (i2 < mods2.Length) {
				if (mods2[i2]._Instances.Count > 1)
					changedModules.Add(mods2[i2]);
				i2++;
			}
			retval = new SampleModule[changedModules.Count];
			changedModules.CopyTo(retval, 0);
			return retval;
		}
		/// <summary>
		/// Limits ChangedModules to the modules loaded by one process of the second interval. The
		/// process is found there through its main module's lower-cased name, modhash and prochash;
		/// if any lookup fails, procidx stays -1 and the result is empty. Each changed module is
		/// then kept only if that process's module set contains its index in the second interval.
		/// </summary>
		public SampleModule[] ChangedModules(Interval SecondInterval, SampleProcess Process) {
			// Fills the cache on first use; its contents depend on the interval passed that first
			// time.
			if (changedModules == null)
				ChangedModules(SecondInterval);
			string mainName = Process.MainModule.FileName.ToLowerInvariant();
			int procidx = -1;
			if (SecondInterval.modhash.ContainsKey(mainName)) {
				int modidx = SecondInterval.modhash[mainName];
				if (SecondInterval.prochash.ContainsKey(modidx))
					procidx = SecondInterval.prochash[modidx];
			}
			List<SampleModule> mods = new List<SampleModule>(changedModules.Count);
			foreach (SampleModule mod in changedModules) {
				bool inProcess = false;
				string modName = mod.FileName.ToLowerInvariant();
				if (procidx >= 0 && SecondInterval.modhash.ContainsKey(modName)) {
					int modidx = SecondInterval.modhash[modName];
					inProcess = SecondInterval._Processes[procidx].ContainsModule(modidx);
				}
				if (inProcess)
					mods.Add(mod);
			}
			SampleModule[] retval = new SampleModule[mods.Count];
			mods.CopyTo(retval, 0);
			return retval;
		}
		public double MaximumDiskBW {
			get {
				return _Statistics.MaxDiskBandwidth;
			}
		}
		public double MaximumNetBW {
			get {
				return _Statistics.MaxNetBandwidth;
			}
		}
		/// <summary>
		/// For values computed from sample files, the confidence is the number of window samples,
		/// at most 3, within 90% of the peak that set this bandwidth in ComputeRateCounters. 0
		/// means no estimate was made.
		/// </summary>
		public double DeliveredDiskBW(out int confidence) {
			confidence = _Statistics.DiskBandwidthConfidence;
			return _Statistics.DeliveredDiskBandwidth;
		}
		public double DeliveredNetBW(out int confidence) {
			confidence = _Statistics.NetBandwidthConfidence;
			return _Statistics.DeliveredNetBandwidth;
		}
		public double BackgroundLoad {
			get {
				return _Statistics.BackgroundLoad;
			}
		}
		/// <summary>
		/// Relative drop from this interval, the baseline, to SecondInterval. Net and Disk are
		/// (baseline − new) / baseline, so 100 then 80 gives 0.2. Proc compares free processor
		/// share: baseline load 0.2 and new load 0.4 give (0.8 − 0.6) / 0.8 = 0.25.
		/// </summary>
		public void SlowdownPct(Interval SecondInterval, out double Net, out double Disk, out double Proc) {
			int netconf, diskconf;
			double newnetbw = SecondInterval.DeliveredNetBW(out netconf);
			double newdiskbw = SecondInterval.DeliveredDiskBW(out diskconf);
			double newload = SecondInterval.BackgroundLoad;
			// If either side has no estimate, or the baseline is zero and would be divided by, the
			// result is no slowdown. The disk test below follows the same rule.
			if (_Statistics.NetBandwidthConfidence < 1 || netconf < 1 || _Statistics.DeliveredNetBandwidth == 0.0) {
				Net = 0.0;
			} else {
				Net = ( _Statistics.DeliveredNetBandwidth - newnetbw) / _Statistics.DeliveredNetBandwidth;
			}
			if (_Statistics.DiskBandwidthConfidence < 1 || diskconf < 1 || _Statistics.DeliveredDiskBandwidth == 0.0) {
				Disk = 0.0;
			} else {
				Disk = ( _Statistics.DeliveredDiskBandwidth - newdiskbw) / _Statistics.DeliveredDiskBandwidth;
			}
			Proc = ((1 - _Statistics.BackgroundLoad) - (1 - newload)) / (1 - _Statistics.BackgroundLoad);
		}
		/// <summary>
		/// Replays SecondInterval's samples through ComputeNewTimes, scaling each counter by a
		/// throughput ratio against this baseline. Each result is reported as (replayed − measured)
		/// / measured. A measured value of 0 reports 0.
		/// </summary>
		public void AppSlowdownPct(Interval SecondInterval, out double Net, out double Disk, out double Proc, out double All) {
			int netconf, diskconf;
			double rnet, rdisk, rproc;
			double newnetbw = SecondInterval.DeliveredNetBW(out netconf);
			double newdiskbw = SecondInterval.DeliveredDiskBW(out diskconf);
			double newload = SecondInterval.BackgroundLoad;
			// A ratio of 1 leaves that counter's time unscaled in ComputeNewTimes.
			if (_Statistics.NetBandwidthConfidence < 1 || netconf < 1 || _Statistics.DeliveredNetBandwidth == 0.0) {
				rnet = 1.0;
			} else {
				// The ratio is new over baseline, so a baseline of 100 and a new value of 80 give
				// 0.8.
				rnet = newnetbw / _Statistics.DeliveredNetBandwidth;
			}
			if (_Statistics.DiskBandwidthConfidence < 1 || diskconf < 1 || _Statistics.DeliveredDiskBandwidth == 0.0) {
				rdisk = 1.0;
			} else {
				rdisk =  newdiskbw / _Statistics.DeliveredDiskBandwidth;
			}
			// Ratio of free processor share: baseline load 0.2 and new load 0.4 give 0.6 / 0.8 =
			// 0.75.
			rproc = (1 - newload) / (1 - _Statistics.BackgroundLoad);
			// Order matters: index 0 is disk, 1 is network and 2 is processor, matching the
			// CntrProcs[0..2].busy reads below. Disk and network divisors are SecondInterval's
			// peak bandwidths, so pct is a fraction of that peak. The processor counter is a
			// percentage, hence divisor 100 with a fixed confidence of 3; its cutoff is 90% of the
			// baseline's free processor share.
			CtrData[] CntrProcs = {
				new CtrData(ctrDisk, newdiskbw, diskconf, rdisk, 0.5),
				new CtrData(ctrNet, newnetbw, netconf, rnet, 0.5),
				new CtrData(ctrProc, 100, 3, rproc, 0.9 * (1 - _Statistics.BackgroundLoad)),
			};
			// ComputeNewTimes keeps this array and writes busy and nbusy into its elements, so the
			// results below are read from CntrProcs after the pass.
			ComputeNewTimes cnewtimes = new ComputeNewTimes(CntrProcs);
			cnewtimes.isamples(SecondInterval.filesamples);
			double busynet, busydisk, busyproc;
			SecondInterval.BusyTimes(out busynet, out busydisk, out  busyproc);
			double opbusy, opbg;
			SecondInterval.SystemTimes(out opbusy, out opbg);
			// Total replayed busy time, compared with the measured busy time opbusy to give All.
			double newbusy = cnewtimes.NewBusy;
			if (busynet == 0) {
				Net = 0;
			} else {
				Net = (CntrProcs[1].busy - busynet) / busynet;
			}
			if (busydisk == 0) {
				Disk = 0;
			} else {
				Disk = (CntrProcs[0].busy - busydisk) / busydisk;
			}
			if (busyproc == 0) {
				Proc = 0;
			} else {
				Proc = (CntrProcs[2].busy - busyproc) / busyproc;
			}
			if (opbusy == 0) {
				All = 0;
			} else {
				All = (newbusy - opbusy) / opbusy;
			}
		}
		/// <summary>
		/// A disk or network sample counts as busy when its value reaches this fraction of the
		/// estimated peak bandwidth.
		/// </summary>
		private const double BusyCutoff = 0.5;
		/// <summary>
		/// Per-counter working state shared by the iterator passes. ctr selects a Sample.ctrvals
		/// slot, and divisor and confidence describe the peak estimate. val holds the current
		/// sample's value. busy and nbusy accumulate credited seconds and samples, and ratio and
		/// cutoff drive busy detection and rescaling.
		/// </summary>
		internal struct CtrData {
			internal int ctr;
			internal double maxval;
			internal double divisor;
			internal int confidence;
			internal double val;
			internal double busy;
			internal int nbusy;
			internal double ratio;
			internal double cutoff;
			/// <summary>
			/// Fraction of the peak: a disk value of 30 with divisor 60 gives 0.5, which meets the
			/// default cutoff. With confidence 0 the fraction is 0, so a counter without an
			/// estimate cannot make a sample busy while its cutoff is above 0.
			/// </summary>
			internal double pct {
				get {
					return ((confidence > 0) ? (val / divisor) : 0.0);
				}
			}
			/// <summary>
			/// Used for ComputeRateCounters, which fills divisor, confidence and maxval.
			/// </summary>
			internal CtrData(int name) {
				ctr = name;
				divisor = 0;
				confidence = 0;
				val = 0;
				busy = 0;
				nbusy = 0;
				ratio = 0;
				cutoff = BusyCutoff;
				maxval = 0;
			}
			internal CtrData(int name, double d, int c) {
				ctr = name;
				divisor = d;
				confidence = c;
				val = 0;
				busy = 0;
				nbusy = 0;
				ratio = 0;
				cutoff = BusyCutoff;
				maxval = 0;
			}
			/// <summary>
			/// Fully specified counter, used for the AppSlowdownPct replay.
			/// </summary>
			internal CtrData(int name, double d, int c, double r, double cut) {
				ctr = name;
				divisor = d;
				confidence = c;
				ratio = r;
				val = 0;
				busy = 0;
				nbusy = 0;
				cutoff = cut;
				maxval = 0;
			}
		}

		/// <summary>
		/// The analysis runs only when participation is enrolled or the opt-in check is turned off;
		/// otherwise every field keeps its default and SampleIntervals is null. Exceptions from the
		/// analysis are logged, not rethrown, and whatever state was already built remains.
		/// </summary>
		public Interval(string Directory, DateTime StartTime, DateTime EndTime, dtConfigInfo DtConfig, dtSysInfo DtSysInfo) {
			CultureOps.SwitchToInvariantCulture();
			ParticipationController pc = new ParticipationController();
			if (pc.IsEnrolled() || globalData.bOptinCheck == false)
			{
				if (globalData.Version >= 5.0)
				{
					if (globalData.bAnalyzerTaskSupport == false)
					{
						// For version 5 and later without analyzer task support, the collectors
						// are asked to summarize before the files are read.
						ESRVCollectorSummarize(Directory, DtConfigInfo);
					}
				}

				try {
					IntervalMediumHelper(Directory, StartTime, EndTime, true, DtConfig, DtSysInfo);
				}catch (Exception e) {
					globalData.addmsg("Exception below Interval: " + e.ToString()); 
					CultureOps.SwitchToLocalCulture();
				}
			}
			CultureOps.SwitchToLocalCulture();

		}
		/// <summary>
		/// Same as the first constructor, except that aggregate chooses whether child processes of
		/// unknown type are folded into their parents.
		/// </summary>
		public Interval(string Directory, DateTime StartTime, DateTime EndTime, bool aggregate, dtConfigInfo DtConfig, dtSysInfo DtSysInfo) {
			CultureOps.SwitchToInvariantCulture();
			ParticipationController pc = new ParticipationController();
			if (pc.IsEnrolled() || globalData.bOptinCheck == false)
			{
				if (globalData.Version >= 5.0)
				{
					if (globalData.bAnalyzerTaskSupport == false)
					{
						ESRVCollectorSummarize(Directory, DtConfigInfo);
					}
				}

				try
				{
					IntervalMediumHelper(Directory, StartTime, EndTime, aggregate, DtConfig, DtSysInfo);
				}
				catch (Exception e)
				{
					globalData.addmsg("Exception below Interval: " + e.ToString());
					CultureOps.SwitchToLocalCulture();
				}
			}
			CultureOps.SwitchToLocalCulture();
		}
		/// <summary>
		/// Copies the collected files from DataDirectory to TargetDirectory, analyses the copy,
		/// then deletes the staged inputs and generated outputs there. Nothing is analysed when the
		/// target drive lacks space.
		/// </summary>
		public Interval(string DataDirectory, string TargetDirectory, DateTime StartTime, DateTime EndTime, dtConfigInfo DtConfig, dtSysInfo DtSysInfo) {
			CultureOps.SwitchToInvariantCulture();
			ParticipationController pc = new ParticipationController();
			if (pc.IsEnrolled() || globalData.bOptinCheck == false)
			{
				if (globalData.Version >= 5.0)
				{
					if (globalData.bAnalyzerTaskSupport == false)
					{
						ESRVCollectorSummarize(DataDirectory, DtConfigInfo);
					}
				}

                //copy collected data from primary to secondary drive
                if (CopyCollectedData(DataDirectory, TargetDirectory, StartTime, EndTime))
                {
                    // The analysis runs on the staged copy, so its output files land in
                    // TargetDirectory and DeleteCollectedData removes them.
                    try
                    {
                        IntervalMediumHelper(TargetDirectory, StartTime, EndTime, true, DtConfig, DtSysInfo);
                    }
                    catch (Exception e)
                    {
                        globalData.addmsg("Exception below Interval: " + e.ToString());
                        CultureOps.SwitchToLocalCulture();
                    }

                    //Delete the data from staging directory once Analyzer finishes
                    DeleteCollectedData(TargetDirectory);
                }
			}
			CultureOps.SwitchToLocalCulture();
		}

		/// <summary>
		/// Copies the caller's configuration and system information in, runs the analysis, then
		/// copies the configuration back. Fields changed by IntervalHelper, such as file names or
		/// SaveDatForUpload after a failure, thus reach the caller's object.
		/// </summary>
		private void IntervalMediumHelper(string Directory, DateTime StartTime, DateTime EndTime, bool aggregate, dtConfigInfo DtConfig, dtSysInfo DtSysInfo) {
			DtConfigInfo.CopyConfigInfo(DtConfig);
			MySysInfo.CopySysInfo(DtSysInfo);
			IntervalHelper(Directory, StartTime, EndTime, aggregate);
			DtConfig.CopyConfigInfo(DtConfigInfo);
		}
		internal List<SampleModule> Modules {
			get {
				return _Modules;
			}
		}
		internal List<SampleProcess> Procs {
			get {
				return _Processes;
			}
		}

		/// <summary>
		/// Orders files by start time; used to sort filesamples once sample and summary files have
		/// both been incorporated.
		/// </summary>
		internal class mycomparer1 : IComparer<filesamples_t> {
			#region IComparer Members

			public int Compare(filesamples_t d1, filesamples_t d2) {
				return d1.starttime.CompareTo(d2.starttime);
			}

			#endregion
		}
		/// <summary>
		/// For version 5 and later, sends a SUMMARIZE device-control command to a collector at the
		/// loopback address on each port listed under the registry subkeys. A failed request is
		/// logged with its exit code, and the remaining ports are still tried.
		/// </summary>
		public static void ESRVCollectorSummarize(string Directory, dtConfigInfo DTConfigInfo)
		{
			if (globalData.Version >= 5.0)
			{
				CollectorInterface cif = new CollectorInterface();

				EsrvRegistryReader rdr = new EsrvRegistryReader();

				CollectorStatusObject cstat = new CollectorStatusObject(rdr);
				cstat.ports = cif.GetRegistrySubKeys();
				foreach (string apport in cstat.ports) {
					cstat.cmdArgs = "--device_control SUMMARIZE --address 127.0.0.1 --port "
					+apport;
					if (!cif.RequestESRVCommand(cstat)) {
						globalData.addmsg("Warning: User Esrv interface requesting summarize "+
												"failed. Code=" + cstat.exitCode);
					}
				}
			}

            return;
        }

		/// <summary>
		/// Selects the files overlapping the requested range, incorporates sample files and then
		/// summary files, and runs the passes in dependency order. Rate counters give peak
		/// bandwidths, and process IO gives the maximum IO rate that MarkProcSamples needs.
		/// MarkProcSamples gives per-process busy counts, system processor time gives the
		/// background load, and that load sets the processor cutoff for ComputeTimes. Every early
		/// return leaves SampleIntervals empty.
		/// </summary>
		private void IntervalHelper(string Directory, DateTime StartTime, DateTime EndTime, bool aggregate) {
			if (StartTime.CompareTo(EndTime) > 0) {
				_SampleIntervals = new SampleTime[0];
				return;
			}
			smgr sm = new smgr();
			// The bounds come from the first file's start and the last file's end, so the list is
			// treated as ordered by time.
			smgr.summary_t[] files = sm.samplefiles(Directory);
			if (files.Length == 0) {
				_SampleIntervals = new SampleTime[0];
				return;
			}
			SampleTime fileSpan = new SampleTime();
			SampleTime requested = new SampleTime();
			fileSpan.SetSampleTime(files[0].starttime, files[files.Length - 1].endtime);
			requested.SetSampleTime(StartTime, EndTime);
			if (requested.Disjoint(fileSpan)) {
				_SampleIntervals = new SampleTime[0];
				return;
			}
			int first, last;
			// Narrows the range to the files that overlap. Example: files A 0–10, B 10–20 and C
			// 20–30 with a request of 12–25. A ends at 10, not after 12, while B ends after 12, so
			// first is B. C starts at 20, before 25, so last is C, giving two files.
			if (requested.Contains(fileSpan)) {
				first = 0;
				last = files.Length - 1;
			} else {
				first = 0;
				if (requested.StartTime.CompareTo(fileSpan.StartTime) > 0) {
					for (; first < files.Length; first++)
						if (requested.StartTime.CompareTo(files[first].endtime) < 0) break;
				}
				last = files.Length - 1;
				if (requested.EndTime.CompareTo(files[files.Length - 1].endtime) < 0) {
					for (; last >= 0; last--)
						if (requested.EndTime.CompareTo(files[last].starttime) > 0) break;
				}
			}
			// No file qualifies, for example when the request lies entirely in a gap between
			// files.
			int nfiles = last - first + 1;
			if (nfiles <= 0) {
				_SampleIntervals = new SampleTime[0];
				return;
			}
			// When the request runs past the last chosen file, the interval end is clipped to that
			// file's end.
			intervalstart = files[first].starttime;
			if (EndTime > files[last].endtime)
				intervalend = files[last].endtime;
			else
				intervalend = EndTime;
			// The tables are rebuilt for each analysis; the capacities are only initial sizes.
			filesamples = new List<filesamples_t>(nfiles);
			modhash = new Dictionary<string, int>(500);
			_Modules = new List<SampleModule>(500);
			prochash = new Dictionary<int, int>(100);
			_Processes = new List<SampleProcess>(100);
			ncores = 0;
			nsamples = 0;
			DtScpWifiConfigSetup configSetup = new DtScpWifiConfigSetup(Directory, DtConfigInfo);
			// Version 6 and later read the foreground report before incorporating files, because
			// aggregate_processes consults it while classifying processes.
			if (globalData.Version >= 6.0) {
				FgndTimeTdtReader fgndReader = new FgndTimeTdtReader();
				fgndReports = fgndReader.ReadFile(DtConfigInfo);
			}
			// The scanner exists only when summary scanning is enabled. IncorporateSampleFile
			// feeds it .da5 samples under the same flag, and it is closed after all sample files.
			SampleScanner scanner = null;
			if (globalData.bScanSamplesForSummary) {
				scanner = new SampleScanner(Directory + "\\UpldReports", MySysInfo, StartTime, EndTime, "Samples", globalData.messages);
			}
			// Sample files come first, so ComputeInvocations below sees only their time spans;
			// summary files are merged after it.
			for (int i = first; i <= last; i++) {
				if (!files[i].is_summary_file)
					IncorporateSampleFile(files[i], aggregate, ref scanner);
			}
			if (globalData.bScanSamplesForSummary) {
				scanner.CloseEventDetector();
			}
			// Counts the files actually added; a file that failed to read is absent.
			nfiles = filesamples.Count;
			_SampleIntervals = new SampleTime[nfiles];
			for (int i = 0; i < nfiles; i++) {
				_SampleIntervals[i].pathname = filesamples[i].path;
				_SampleIntervals[i].file_is_summary = filesamples[i].file_is_summary;
				_SampleIntervals[i].SetSampleTime(filesamples[i].starttime, filesamples[i].endtime);
			}
			for (int i = 0; i < _Processes.Count; i++)
				_Processes[i].ComputeInvocations(_SampleIntervals);
			// Summary files add a filesamples entry without samples and merge their stored
			// statistics, modules and processes.
			for (int i = first; i <= last; i++) {
				if (files[i].is_summary_file)
					IncorporateSummaryFile(files[i]);
			}
			nfiles = filesamples.Count;
			_SampleIntervals = new SampleTime[nfiles];
			// No file could be read: return with an empty SampleIntervals and default statistics.
			if (nfiles == 0)
				return;
			mycomparer1 cmp = new mycomparer1();
			// Sorting puts sample and summary files in time order for the passes, and for the
			// SampleIntervals[0] and [nfiles − 1] values in the log message.
			filesamples.Sort(cmp);
			for (int i = 0; i < nfiles; i++) {
				_SampleIntervals[i].pathname = filesamples[i].path;
				_SampleIntervals[i].file_is_summary = filesamples[i].file_is_summary;
				_SampleIntervals[i].SetSampleTime(filesamples[i].starttime, filesamples[i].endtime);
			}
			// Falls back to the global core count when no header reported one, then publishes the
			// final count.
			if (ncores == 0)
				ncores = Math.Max(ncores, globalData.ncores);
			globalData.ncores = ncores;
			globalData.addmsg("Info: read " + nfiles.ToString() + " files, " + nsamples.ToString() + " samples, " +
							  ncores.ToString() + " cores, Starttime: " + _SampleIntervals[0].StartTime.ToString() +
							  " Endtime: " + _SampleIntervals[nfiles - 1].EndTime.ToString());
			if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes) {
				CPSum.ComputeSummaries(filesamples);
			}
			// Disk in slot 0 and network in slot 1, with a three-sample window. rateCtrs receives
			// the peak estimates and confidences merged below.
			CtrData[] rateCtrs = { new CtrData(ctrDisk), new CtrData(ctrNet) };
			ComputeRateCounters rates = new ComputeRateCounters(filesamples, rateCtrs, 3);
			rates.docompute();
			_Statistics.MergeDisk(rateCtrs[0].divisor, rateCtrs[0].confidence, rateCtrs[0].maxval);
			_Statistics.MergeNet(rateCtrs[1].divisor, rateCtrs[1].confidence, rateCtrs[1].maxval);
			// RealTime is the sum of the sample durations seen during the rate pass.
			_Statistics.MergeRealTime(rates.RealTime);
			ComputeProcIO procIO = new ComputeProcIO(ctrDisk, ctrNet);
			procIO.isamples(filesamples);
			_Statistics.MergeIORate(procIO.MaxIORate);
			// Needs MaxProcIORate from ComputeProcIO first. It increments Nbusy, Nidle and
			// Busytime on the interval's processes.
			MarkProcSamples marker = new MarkProcSamples(_Statistics.MaxProcIORate, _Processes, ncores);
			marker.isamples(filesamples);
			double systemTime = 0;
			// Processor time of system processes feeds the background load.
			foreach (SampleProcess p in _Processes) {
				if (p.ProcessType == processType.processSystem)
					systemTime += p.ProcessorTime;
			}
			// Processes never seen in any sample window are marked processIgnore, which drops them
			// from the type-filtered and busy-filtered process lists.
			foreach (SampleProcess p in _Processes) {
				if (p.Nidle == 0 && p.Nbusy == 0)
					p.SetProcessType(processType.processIgnore);
			}
			// Background load is system processor seconds / (real seconds × cores), capped at 1.
			// Example: 30 s over 600 s on 4 cores gives 30 / 2400 = 0.0125.
			_Statistics.MergeLoad(systemTime / (_Statistics.RealTime * ncores));
			if (_Statistics.BackgroundLoad > 1.0)
				_Statistics.BackgroundLoad = 1.0;
			// Copying rateCtrs carries the disk and network peak estimates into slots 0 and 1.
			// Slot 2 is the processor total, a percentage, so its divisor is 100. Its cutoff is
			// 90% of the free processor share: a load of 0.2 gives 0.72, so a sample is busy at
			// 72% processor time. A load of 1 would give 0, hence the 0.01 floor.
			CtrData[] timeCtrs = new CtrData[3];
			rateCtrs.CopyTo(timeCtrs, 0);
			timeCtrs[0].cutoff = BusyCutoff;
			timeCtrs[1].cutoff = BusyCutoff;
			timeCtrs[2].ctr = ctrProc;
			timeCtrs[2].confidence = 3;
			timeCtrs[2].divisor = 100;
			timeCtrs[2].cutoff = 0.9 * (1 - _Statistics.BackgroundLoad);
			if (timeCtrs[2].cutoff <= 0)
				timeCtrs[2].cutoff = 0.01;
			ComputeTimes times = new ComputeTimes(timeCtrs);
			times.isamples(filesamples);
			// Slot 1 is network and slot 0 is disk, matching MergeSampleTimes' busynet, busydisk
			// parameter order.
			_Statistics.MergeSampleTimes(times.BusyTime, times.IdleTime, timeCtrs[1].busy, timeCtrs[0].busy, timeCtrs[2].busy);
			// sm.directory comes from the earlier samplefiles call. Without an existing directory
			// no summaries are written, and every file name becomes UnknownName.
			string outDir = sm.directory;
			if (outDir == null) {
				DtConfigInfo.SetAllFileNamesUnknown();
				return;
			}
			DirectoryInfo outDirInfo = new DirectoryInfo(outDir);
			if (!outDirInfo.Exists) {
				DtConfigInfo.SetAllFileNamesUnknown();
				return;
			}
			try {
				// For version 5 and later, the foreground report is read again before the process
				// summary is saved.
				if (DtConfigInfo.SavePlistForUpload == dtConfigInfo.SaveForUploadFlag.Yes) {
					if (globalData.Version >= 5.0) {
						FgndTimeTdtReader fgndReader = new FgndTimeTdtReader();
						fgndReports = fgndReader.ReadFile(DtConfigInfo);
					}
					procSmryMgr.saveProcessSummary(outDir, MySysInfo, fgndReports, DtConfigInfo);
				}
				if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes) {
					CPSum.SaveSummaries(DtConfigInfo, MySysInfo, intervalstart, intervalend);
				}
				if (globalData.Version >= 5.0) {
					if (DtConfigInfo.SaveV5TdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes) {
						// The wifi summary ends at its last sample's time, which can lie after
						// intervalend; that case is logged.
						DateTime lastSample = wifiSummary.ComputeSummaries(filesamples, DtConfigInfo);
						if (lastSample > intervalend)
							globalData.addmsg("Actual file sample came after interval end" + lastSample.ToString() + ", " + intervalend.ToString());
						wifiSummary.SaveSummaries(DtConfigInfo, MySysInfo, intervalstart, lastSample);
					}
				}
				// Before version 6, a decision-tree report is built and a user report is written;
				// the times taken around the build are passed to the writer.
				if (globalData.Version < 6.0) {
					DateTime buildStart = DateTime.Now;
					BuildDtreeReport dtreeReport = new BuildDtreeReport(DtConfigInfo, MySysInfo, filesamples, intervalstart, intervalend, _Processes);
					DateTime buildEnd = DateTime.Now;
					DtreeUserReptWriter reptWriter = new DtreeUserReptWriter(DtConfigInfo);
					reptWriter.WriteDtreeUserRept(DtConfigInfo, MySysInfo, buildStart, buildEnd);
				}
			} catch (Exception e) {
				globalData.addmsg("Warning: Top-Level Exception caught in Analyzer:");
				globalData.addmsg("   " + e.ToString());
				if (DtConfigInfo.SaveDatForUpload != dtConfigInfo.SaveDatForUploadFlag.NoGrant) {
					StreamWriter log = null;
					try {
						log = File.CreateText(Path.Combine(DtConfigInfo.DirName, DtScpWifiConfigSetup.UPLOAD_DIR, "log.txt"));
						foreach (string msg in globalData.messages)
							log.WriteLine(msg);
						log.Close();
					} catch (Exception logEx) {
						globalData.addmsg("Warning: Top-Level Exception caught in Analyzer:");
						globalData.addmsg("   " + logEx.ToString());
					} finally {
						if (log != null) {
							try {
								log.Close();
							} catch (Exception closeEx) {
								globalData.addmsg("Warning: Top-Level Exception caught in Analyzer:");
								globalData.addmsg("   " + closeEx.ToString());
							}
						}
					}
					DtConfigInfo.SaveDatForUpload = dtConfigInfo.SaveDatForUploadFlag.Request;
				}
			}
		}

		/// <summary>
		/// Sums, in megabytes, the files matching the pattern. With bCheckTime set, only files
		/// created at or after StartTime count. A file whose size cannot be read is logged and
		/// skipped; a failing directory listing is logged and the sum so far is returned.
		/// </summary>
		private double GetFileSizeForOneTypeData(string SourceDirectory, string TargetDirectory, string Extension, bool bCheckTime, DateTime StartTime, DateTime EndTime) {
			double size = 0;
			double megabyte = BasicSystemInfo.MegaByte;
			try {
				string[] filePaths = Directory.GetFiles(SourceDirectory, Extension);
				foreach (string filePath in filePaths) {
					try {
						// Strips the directory and the following separator from the listed path,
						// then rebuilds the full path. This relies on GetFiles returning paths
						// that start with SourceDirectory exactly as given.
						string fileName = filePath.Substring(SourceDirectory.Length + 1);
						string sourceFile = Path.Combine(SourceDirectory, fileName);
						if (bCheckTime) {
							DateTime created = File.GetCreationTime(sourceFile);
							if (created >= StartTime)
								size += new FileInfo(sourceFile).Length / megabyte;
						} else {
							size += new FileInfo(sourceFile).Length / megabyte;
						}
					} catch (Exception e) {
						globalData.addmsg("Warning: Failed on get file size " + filePath + " in GetFileSizeForOneTypeData with msg " + e.Message);
					}
				}
			} catch (Exception e) {
				globalData.addmsg("Warning: Failed on copy files " + Extension + " in GetFileSizeForOneTypeData with msg " + e.Message);
			}
			return size;
		}
		/// <summary>
		/// Free megabytes on the ready drive whose root matches the target path, compared
		/// case-insensitively. The result is 0 when no drive matches or an error occurs, which
		/// makes CopyCollectedData refuse to copy.
		/// </summary>
		private double GetDriveFreeSpaceFromPath(string TargetDirectory) {
			double freeSpace = 0;
			double megabyte = BasicSystemInfo.MegaByte;
			try {
				string root = Path.GetPathRoot(TargetDirectory);
				if (root != null) {
					foreach (DriveInfo drive in DriveInfo.GetDrives()) {
						if (drive.IsReady && string.Equals(drive.Name, root, StringComparison.CurrentCultureIgnoreCase)) {
							freeSpace = drive.TotalFreeSpace / megabyte;
							break;
						}
					}
				}
			} catch (Exception e) {
				globalData.addmsg("Warning: Failed on getting drive free space in GetDriveFreeSpaceFromPath with msg " + e.Message);
			}
			return freeSpace;
		}
		/// <summary>
		/// Copies only if the target drive has the estimated size plus a 10 MB margin free.
		/// Example: 120 MB needed and 125 MB free gives 125 &lt; 130, so nothing is copied and
		/// false is returned. Failures on single files are logged and do not change the result.
		/// </summary>
		private bool CopyCollectedData(string SourceDirectory, string TargetDirectory, DateTime StartTime, DateTime EndTime) {
			double needed = 0;
			needed += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "*.dat", true, StartTime, EndTime);
			needed += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "*.dat", true, StartTime, EndTime);
			needed += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "*.da5", true, StartTime, EndTime);
			needed += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "*.td5", true, StartTime, EndTime);
			needed += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "sstates.sdt", false, StartTime, EndTime);
			double available = GetDriveFreeSpaceFromPath(TargetDirectory);
			double margin = 10;
			if (available < needed + margin)
				return false;
			CopyOneTypeData(SourceDirectory, TargetDirectory, "*.dat", true, StartTime, EndTime);
			CopyOneTypeData(SourceDirectory, TargetDirectory, "*.da5", true, StartTime, EndTime);
			CopyOneTypeData(SourceDirectory, TargetDirectory, "*.td5", true, StartTime, EndTime);
			CopyOneTypeData(SourceDirectory, TargetDirectory, "sstates.sdt", false, StartTime, EndTime);
			// User logs go into a userlogs subfolder, created when the source has one. If the
			// source folder is missing, the listing in CopyOneTypeData fails and is logged there.
			string userlogs = "userlogs";
			string sourceLogs = Path.Combine(SourceDirectory, userlogs);
			string targetLogs = Path.Combine(TargetDirectory, userlogs);
			try {
				if (Directory.Exists(sourceLogs)) {
					if (!Directory.Exists(targetLogs))
						Directory.CreateDirectory(targetLogs);
				}
				CopyOneTypeData(sourceLogs, targetLogs, "*.td5", true, StartTime, EndTime);
			} catch (Exception e) {
				globalData.addmsg("Warning: Failed on copy files from UserLogs in CopyCollectedData with msg " + e.Message);
			}
			return true;
		}
		/// <summary>
		/// Copies matching files and overwrites existing ones. With bCheckTime set, only files last
		/// written at or after StartTime are copied. Each file's failure is logged separately.
		/// </summary>
		private void CopyOneTypeData(string SourceDirectory, string TargetDirectory, string Extension, bool bCheckTime, DateTime StartTime, DateTime EndTime) {
			try {
				string[] filePaths = Directory.GetFiles(SourceDirectory, Extension);
				foreach (string filePath in filePaths) {
					try {
						string fileName = filePath.Substring(SourceDirectory.Length + 1);
						string sourceFile = Path.Combine(SourceDirectory, fileName);
						if (bCheckTime) {
							DateTime written = File.GetLastWriteTime(sourceFile);
							if (written >= StartTime)
								File.Copy(sourceFile, Path.Combine(TargetDirectory, fileName), true);
						} else {
							File.Copy(sourceFile, Path.Combine(TargetDirectory, fileName), true);
						}
					} catch (Exception e) {
						globalData.addmsg("Warning: Failed on copy file " + filePath + " in CopyOneTypeData with msg " + e.Message);
					}
				}
			} catch (Exception e) {
				globalData.addmsg("Warning: Failed on copy files " + Extension + " in CopyOneTypeData with msg " + e.Message);
			}
		}
		/// <summary>
		/// Removes the staged inputs and the outputs the analysis wrote into the staging directory.
		/// UR and DT XML reports are removed only for versions up to 5.
		/// </summary>
		private void DeleteCollectedData(string TargetDirectory) {
			DeleteOneTypeData(TargetDirectory, "*.dat");
			DeleteOneTypeData(TargetDirectory, "*.da5");
			DeleteOneTypeData(TargetDirectory, "*.td5");
			DeleteOneTypeData(TargetDirectory, "sstates.sdt");
			string userlogs = "userlogs";
			string targetLogs = Path.Combine(TargetDirectory, userlogs);
			DeleteOneTypeData(targetLogs, "*.td5");
			if (globalData.Version <= 5.0) {
				DeleteOneTypeData(TargetDirectory, "UR*.xml");
				DeleteOneTypeData(TargetDirectory, "DT*.xml");
			}
			DeleteOneTypeData(TargetDirectory, "*.TDT");
			DeleteOneTypeData(TargetDirectory, "*.plist");
		}
		/// <summary>
		/// Deletes matching files through CommonHelper.SafeDeleteFile without a logger. Failures
		/// are logged, and the remaining files are still attempted.
		/// </summary>
		private void DeleteOneTypeData(string TargetDirectory, string Extension) {
			try {
				string[] filePaths = Directory.GetFiles(TargetDirectory, Extension);
				foreach (string filePath in filePaths) {
					try {
						string fileName = filePath.Substring(TargetDirectory.Length + 1);
						CommonHelper.SafeDeleteFile(Path.Combine(TargetDirectory, fileName), (SvcLogger)null);
					} catch (Exception e) {
						globalData.addmsg("Warning: Failed on delete file " + filePath + " in DeleteOneTypeData with msg " + e.Message);
					}
				}
			} catch (Exception e) {
				globalData.addmsg("Warning: Failed on delete files " + Extension + " in DeleteOneTypeData with msg " + e.Message);
			}
		}
		/// <summary>
		/// Copies the last file in the list into uploadDir, creating it if needed, and returns that
		/// file's sample count; the list must not be empty. The file name keeps its leading
		/// backslash from Substring, so plain concatenation forms the target path.
		/// </summary>
		private int UploadSamples(List<filesamples_t> filesamples, string uploadDir) {
			DirectoryInfo dir = new DirectoryInfo(uploadDir);
			if (!dir.Exists)
				dir.Create();
			int count = 0;
			int lastFile = filesamples.Count - 1;
			count += filesamples[lastFile].samples.Count;
			string path = filesamples[lastFile].path;
			string fileName = path.Substring(path.LastIndexOf("\\"));
			File.Copy(path, uploadDir + fileName, true);
			return count;
		}

		/// <summary>
		/// Merges a precomputed summary file. It adds a filesamples entry with no samples, which
		/// every SampleIterator pass skips. It maps the file's modules into the interval tables
		/// through modtrans, merges or adds its processes keyed by main module, and folds its
		/// statistics into _Statistics. A file that cannot be read is logged and ignored.
		/// </summary>
		private void IncorporateSummaryFile(smgr.summary_t file) {
			int[] modtrans;
			Summarize summary = new Summarize();
			filesamples_t fs = new filesamples_t();
			try {
				summary.readfile(file.path);
			} catch (Exception e) {
				globalData.addmsg("Warning: Exception reading " + file.path + ":");
				globalData.addmsg("   " + e.ToString());
				return;
			}
			fs.file_is_summary = true;
			fs.samples = new List<Sample>();
			// No samples are stored, so timestamps are never scaled; 1 only keeps the frequency
			// non-zero.
			fs.pcFrequency = 1;
			fs.starttime = DateTime.FromFileTime(summary.hdr.starttime);
			fs.endtime = DateTime.FromFileTime(summary.hdr.endtime);
			fs.ctrpaths = new string[0];
			fs.samplestrings = new string[0];
			fs.duration = fs.endtime.Subtract(fs.starttime);
			fs.path = file.path;
			filesamples.Add(fs);
			ncores = Math.Max(summary.hdr.ncores, ncores);
			modtrans = new int[summary.modules.Length];
			// modtrans[i] is the interval index of the file's module i. New names take the next
			// index, and instances not already known by Equals are added.
			for (int i = 0; i < summary.modules.Length; i++) {
				SampleModule mod = summary.modules[i];
				int modidx;
				string key = mod._FileName.ToLowerInvariant();
				if (modhash.ContainsKey(key)) {
					modidx = modhash[key];
				} else {
					mod.modidx = _Modules.Count;
					_Modules.Add(mod);
					modidx = mod.modidx;
					modhash[key] = modidx;
				}
				modtrans[i] = modidx;
				foreach (SampleModuleInstance inst in mod._Instances) {
					bool isNew = true;
					foreach (SampleModuleInstance known in _Modules[modidx]._Instances) {
						if (known.Equals(inst)) {
							isNew = false;
							break;
						}
					}
					if (isNew)
						_Modules[modidx]._Instances.Add(inst);
				}
			}
			// Process main-module indexes are file-local, so they are translated through modtrans
			// before SetMainModule resolves them against _Modules.
			for (int i = 0; i < summary.procs.Length; i++) {
				SampleProcess proc = summary.procs[i];
				int mainmod = modtrans[proc.MainModuleIndex];
				proc.MainModuleIndex = mainmod;
				proc.SetMainModule(_Modules);
				int procidx;
				// A process with the same main module is updated in place. Otherwise the summary's
				// own object is appended and registered in prochash.
				if (prochash.ContainsKey(mainmod)) {
					procidx = prochash[mainmod];
					_Processes[procidx].updateProc(proc);
				} else {
					_Processes.Add(proc);
					procidx = _Processes.Count - 1;
					prochash[mainmod] = procidx;
				}
				// Translates the process's file-local module indexes into interval indexes.
				_Processes[procidx].renumberModules(proc._procmodules, modtrans);
			}
			_Statistics.Merge(summary.statistics);
		}

		/// <summary>
		/// Turns a processor counter into a C/P-state sample. Paths under Processor( are classified
		/// by their leaf as busy, idle, C1, C2 or C3. Paths under ProcessorPerformance( or
		/// Processor Information( are P-state frequency readings. The instance is the text inside
		/// the first parentheses after the object name. Unknown leaves log a warning and are
		/// dropped, and paths of other objects are ignored silently.
		/// </summary>
		private void create_cpState_CTRSamples(string ctrpath, int idx, Sample s, double dval) {
			cpstate_ctrSample cpSample = new cpstate_ctrSample();
			string rest;
			int start, end;
			if (ctrpath.Contains("\\Processor(")) {
				cpSample.idx = idx;
				if (ctrpath.Contains("\\% Processor Time"))
					cpSample.cpType = cpstateTypes.cpBusy;
				else if (ctrpath.Contains("\\% Idle Time"))
					cpSample.cpType = cpstateTypes.cpIdle;
				else if (ctrpath.Contains("\\% C1 Time"))
					cpSample.cpType = cpstateTypes.cpC1;
				else if (ctrpath.Contains("\\% C2 Time"))
					cpSample.cpType = cpstateTypes.cpC2;
				else if (ctrpath.Contains("\\% C3 Time"))
					cpSample.cpType = cpstateTypes.cpC3;
				else {
					globalData.addmsg("Warning: Ignoring Unknown C State Counter type.");
					return;
				}
				// Example: for a path ending \Processor(0)\% C1 Time, rest becomes Processor(0)\%
				// C1 Time. The opening parenthesis is at 9 and the closing one at 11, so the
				// instance is the single character at 10, which is 0.
				start = ctrpath.IndexOf("\\Processor(");
				if (start < 0) {
					globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
					return;
				}
				rest = ctrpath.Substring(start + 1);
				start = rest.IndexOf("(");
				if (start < 0) {
					globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
					return;
				}
				start++;
				end = rest.IndexOf(")");
				if (end < 0) {
					globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
					return;
				}
				cpSample.cpInstance = rest.Substring(start, end - start);
				cpSample.val = dval;
				// The list is created on first use, so samples without C/P counters keep it null.
				if (s.cpstates_ctrvals == null)
					s.cpstates_ctrvals = new List<cpstate_ctrSample>();
				s.cpstates_ctrvals.Add(cpSample);
			} else if (ctrpath.Contains("\\ProcessorPerformance(") || ctrpath.Contains("\\Processor Information(")) {
				cpSample.idx = idx;
				if (ctrpath.Contains("\\Processor Frequency") || ctrpath.Contains("\\frequency"))
					cpSample.cpType = cpstateTypes.cpP;
				else {
					globalData.addmsg("Warning: Ignoring Unknown P State Counter type.");
					return;
				}
				if (ctrpath.Contains("\\ProcessorPerformance("))
					start = ctrpath.IndexOf("\\ProcessorPerformance(");
				else if (ctrpath.Contains("\\Processor Information("))
					start = ctrpath.IndexOf("\\Processor Information(");
				else
					start = -1;
				if (start < 0) {
					globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
					return;
				}
				rest = ctrpath.Substring(start + 1);
				start = rest.IndexOf("(");
				if (start < 0) {
					globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
					return;
				}
				start++;
				end = rest.IndexOf(")");
				if (end < 0) {
					globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
					return;
				}
				cpSample.cpInstance = rest.Substring(start, end - start);
				// Commas are replaced because SaveSummaries writes instance names into
				// comma-separated lines; an instance 0,1 becomes 0_1.
				cpSample.cpInstance = cpSample.cpInstance.Replace(',', '_');
				cpSample.val = dval;
				if (s.cpstates_ctrvals == null)
					s.cpstates_ctrvals = new List<cpstate_ctrSample>();
				s.cpstates_ctrvals.Add(cpSample);
			}
		}

		/// <summary>
		/// Turns a wifi counter into a wifi sample. Paths are matched lower-cased, and anything not
		/// containing wifi is ignored. Paths in the state, error, connected-AP or AP-scan groups
		/// are kept even when their leaf is unknown, as wifiUnknown. Any other wifi path logs a
		/// warning and is dropped.
		/// </summary>
		private void create_wifiCtr_Samples(smgr s1, string ctrpath, int idx, Sample s, sample_t s_t) {
			wifi_ctrSample wSample = new wifi_ctrSample();
			string lowpath = ctrpath.ToLower();
			if (!lowpath.Contains("wifi"))
				return;
			wSample.idx = idx;
			wSample.wifiType = wifiSampleTypes.wifiUnknown;
			if (lowpath.Contains("wifi_state")) {
				wSample.wifiType = wifiSampleTypes.wifiState;
			} else if (lowpath.Contains("wifi_errorstr")) {
				wSample.wifiType = wifiSampleTypes.wifiError;
			} else if (lowpath.Contains("ap\\connected")) {
				if (lowpath.Contains("\\bssid"))
					wSample.wifiType = wifiSampleTypes.wifiConnBssid;
				else if (lowpath.Contains("\\linkspeed"))
					wSample.wifiType = wifiSampleTypes.wifiConnLinkSpeed;
				else if (lowpath.Contains("\\level"))
					wSample.wifiType = wifiSampleTypes.wifiConnLevel;
				else if (lowpath.Contains("\\interfaceguid"))
					wSample.wifiType = wifiSampleTypes.wifiConnInterfaceGuid;
				else if (lowpath.Contains("\\interfacenamestr"))
					wSample.wifiType = wifiSampleTypes.wifiConnInterfaceCard;
				else if (lowpath.Contains("\\security"))
					wSample.wifiType = wifiSampleTypes.wifiConnSecurity;
				else if (lowpath.Contains("\\cypheralgo"))
					wSample.wifiType = wifiSampleTypes.wifiConnCypher;
				else if (lowpath.Contains("\\authalgo"))
					wSample.wifiType = wifiSampleTypes.wifiConnAuthentication;
				else if (lowpath.Contains("\\profile"))
					wSample.wifiType = wifiSampleTypes.wifiConnProfile;
			} else if (lowpath.Contains("wifi_ap\\scan")) {
				if (lowpath.Contains("\\bssid"))
					wSample.wifiType = wifiSampleTypes.wifiApBssid;
				else if (lowpath.Contains("\\frequency"))
					wSample.wifiType = wifiSampleTypes.wifiApFrequency;
				else if (lowpath.Contains("\\level"))
					wSample.wifiType = wifiSampleTypes.wifiApLevel;
			} else {
				globalData.addmsg("Warning: Ignoring Unknown Wifi Counter State type.");
				return;
			}
			// String records keep their text; their ival is an index into the file's sample
			// strings.
			wSample.wifiString = null;
			if (s_t.type == sampleTypes.sampleString)
				wSample.wifiString = s1.SampleStrings[s_t.ival];
			// The state is parsed from the sample strings whatever the record type, so a
			// wifi_state record's ival is read as a string index.
			if (wSample.wifiType == wifiSampleTypes.wifiState) {
				WifiState state = new WifiState(s1.SampleStrings[s_t.ival].ToLower());
				wSample.val = (int)state.state;
			} else {
				wSample.val = (int)s_t.ival;
				// Integer records carry ival. When ival is 0, a non-zero double value is used
				// instead, truncated to int.
				if (wSample.val == 0 && s_t.dval != 0)
					wSample.val = (int)s_t.dval;
			}
			if (s.wifi_ctrvals == null)
				s.wifi_ctrvals = new List<wifi_ctrSample>();
			s.wifi_ctrvals.Add(wSample);
		}

		/// <summary>
		/// Reads one sample file and appends its filesamples_t. Modules and processes are merged
		/// into the interval tables first, with child processes optionally aggregated. The records
		/// are then walked: each header gives a record count and a timestamp, followed by counter,
		/// string or per-process records. Side outputs are the DPTF and hot-process files and the
		/// scanner. A read failure skips the file; a later exception leaves it out of filesamples
		/// while keeping the modules and processes already merged.
		/// </summary>
		private void IncorporateSampleFile(smgr.summary_t file, bool aggregate, ref SampleScanner sampleEventDetector) {
			filesamples_t fs = new filesamples_t();
			smgr sm = new smgr();
			try {
				sm.readfile(file.path);
			} catch (Exception e) {
				globalData.addmsg("Warning: Exception reading " + file.path + ":");
				globalData.addmsg("   " + e.ToString());
				return;
			}
			// The DPTF and hot-process files are named from the serial GUID, or a placeholder when
			// it is empty, plus the current time. An existing file is appended to, and a new one
			// gets its header. The writers live on DtConfigInfo and are closed after this file's
			// walk.
			if (globalData.bGenerateDPTFAndHOTPROCESS) {
				try {
					DateTime now = DateTime.Now;
					string guid = MySysInfo.SurSerialNum;
					if (guid == "") {
						guid = dptf_hotprocess_constants.DPTF_HOTPROCESS_NULL_GUID_STRING;
					}
					DtConfigInfo.DPTFFileName = dptf_hotprocess_constants.DPTF_FILE_BASE_NAME_STRING + guid + "_" +
						now.ToString(dptf_hotprocess_constants.DPTF_HOTPROCESS_FILE_NAME_TIMESTAMP_FORMAT_STRING) +
						dptf_hotprocess_constants.DPTF_FILE_EXTENSION_STRING;
					string dptfPath = DtConfigInfo.DirName + "\\" + DtConfigInfo.DPTFFileName;
					if (!File.Exists(dptfPath)) {
						DtConfigInfo.dptf_file = new StreamWriter(File.Open(dptfPath, FileMode.CreateNew), new UTF8Encoding());
						DtConfigInfo.dptf_file.WriteLine(dptf_hotprocess_constants.DPTF_FILE_HEADER_STRING);
					} else {
						DtConfigInfo.dptf_file = new StreamWriter(File.Open(dptfPath, FileMode.Append), new UTF8Encoding());
					}
					DtConfigInfo.HOTPROCESSFileName = dptf_hotprocess_constants.HOTPROCESS_FILE_BASE_NAME_STRING + guid + "_" +
						now.ToString(dptf_hotprocess_constants.DPTF_HOTPROCESS_FILE_NAME_TIMESTAMP_FORMAT_STRING) +
						dptf_hotprocess_constants.HOTPROCESS_FILE_EXTENSION_STRING;
					string hotPath = DtConfigInfo.DirName + "\\" + DtConfigInfo.HOTPROCESSFileName;
					if (!File.Exists(hotPath)) {
						DtConfigInfo.hot_proc_file = new StreamWriter(File.Open(hotPath, FileMode.CreateNew), new UTF8Encoding());
						DtConfigInfo.hot_proc_file.Write(dptf_hotprocess_constants.DPTF_HEADER_TIME_STAMP_STRING);
						// Header for six process slots of 17 columns each; the row writer below
						// emits the same 17 fields per slot.
						for (int t = 1; t <= 6; t++) {
							string n = t.ToString();
							DtConfigInfo.hot_proc_file.Write(", Process name_" + n + ", Process PID_" + n +
								", Process IO read stats_" + n + ", Process IO write stats_" + n +
								", Process IO other stats_" + n + ", Process proc kernel stats_" + n +
								", Process proc user stats_" + n + ", Process proc page fault stats_" + n +
								", Process proc hard pf stats_" + n + ", Process disk IO read stats_" + n +
								", Process disk IO write stats_" + n + ", Process TcpIp send stats_" + n +
								", Process TcpIp receive stats_" + n + ", Process UdpIp send stats_" + n +
								", Process UdpIp receive stats_" + n + ", Process proc work set size stats_" + n +
								", Process proc peak work set size stats_" + n);
						}
						DtConfigInfo.hot_proc_file.Write("\n");
					} else {
						DtConfigInfo.hot_proc_file = new StreamWriter(File.Open(hotPath, FileMode.Append), new UTF8Encoding());
					}
				} catch (Exception e) {
					globalData.addmsg("Warning: Exception creating DPTF or HOTPROCESS files :");
					globalData.addmsg("   " + e.ToString());
				}
			}
			try {
				// The process summary manager sees every sample file, independently of the
				// interval's own tables.
				if (DtConfigInfo.SavePlistForUpload == dtConfigInfo.SaveForUploadFlag.Yes) {
					procSmryMgr.incorporateASampleFile(sm);
				}
				fs.file_is_summary = false;
				fs.samples = new List<Sample>((int)sm.hdr.nsamples);
				fs.pcFrequency = sm.hdr.pcFrequency;
				fs.starttime = DateTime.FromFileTime(sm.hdr.starttime);
				fs.endtime = DateTime.FromFileTime(sm.hdr.endtime);
				fs.ctrpaths = sm.Ctrpaths;
				fs.samplestrings = sm.SampleStrings;
				fs.path = file.path;
				ncores = Math.Max(ncores, sm.hdr.ncores);

				// map the file's modules onto the interval's modules
				int[] modtrans = new int[sm.Modules.Length];
				// Example: if this file's module 4 is a DLL already at interval index 17,
				// modtrans[4] = 17, while a new name gets the next interval index. An instance is
				// identified by file time, size and both version strings. It is added when not yet
				// known and stamped with this file's start time.
				for (int i = 0; i < sm.Modules.Length; i++) {
					modinfo_t mi = sm.Modules[i];
					string fileVersion = utils.cvtversion(mi.version.dwFileVersionMS, mi.version.dwFileVersionLS);
					string productVersion = utils.cvtversion(mi.version.dwProductVersionMS, mi.version.dwProductVersionLS);
					DateTime fileTime = DateTime.FromFileTime(mi.filetime);
					int modidx;
					string key = mi.filename.ToLowerInvariant();
					if (modhash.ContainsKey(key)) {
						modidx = modhash[key];
					} else {
						SampleModule mod = new SampleModule();
						mod._Instances = new List<SampleModuleInstance>(5);
						mod._FileName = mi.filename;
						mod._Name = mi.modname;
						// EndsWith with ignoreCase true and a null culture compares
						// case-insensitively under the current culture.
						mod._IsExe = mod._Name.EndsWith(".exe", true, null);
						mod.modidx = _Modules.Count;
						_Modules.Add(mod);
						modidx = mod.modidx;
						modhash[key] = modidx;
					}
					modtrans[i] = modidx;
					bool isNew = true;
					foreach (SampleModuleInstance inst in _Modules[modidx]._Instances) {
						if (inst.Equals(fileTime, mi.filesize, fileVersion, productVersion)) {
							isNew = false;
							break;
						}
					}
					if (isNew) {
						SampleModuleInstance inst = new SampleModuleInstance();
						inst._FileSize = mi.filesize;
						inst._FileTime = fileTime;
						inst._FileVersion = fileVersion;
						inst._ProductVersion = productVersion;
						inst._TimeSeen = fs.starttime;
						_Modules[modidx]._Instances.Add(inst);
					}
				}

				// map the file's processes onto the interval's processes
				int[] proctrans = new int[sm.Procs.Length];
				// Starts as an identity map; aggregate_processes redirects the entries of folded
				// children to their parent's index.
				for (int i = 0; i < sm.Procs.Length; i++)
					proctrans[i] = i;
				aggregate_processes(sm, proctrans, aggregate);
				// Maps a file process index to its interval index. Entries of skipped processes
				// stay 0, which is why records are first routed through proctrans to a kept
				// ancestor.
				int[] procmap = new int[sm.Procs.Length];
				for (int i = 0; i < sm.Procs.Length; i++) {
					procinfo_t pi = sm.Procs[i];
					// The idle process adds its kernel plus user time, scaled by 1e-07, to
					// ProcessorIdleTime and is not kept as a process.
					if ((pi.flags & procBits.bitIdleProc) != 0) {
						_Statistics.MergeProcessorIdleTime(pi.stats[(int)procStats.statProcKernel] * 1e-07 + pi.stats[(int)procStats.statProcUser] * 1e-07);
						continue;
					}
					if ((pi.flags & procBits.bitDummyProc) != 0)
						continue;
					// Processes folded into a parent are typed processIgnore and are not added.
					if (pi.type == processType.processIgnore)
						continue;
					// Processes are keyed by interval main-module index, so every process ID of
					// one executable shares one SampleProcess. A new entry takes its type and
					// algorithm from the classification.
					int mainmod = modtrans[pi.main_module];
					int procidx;
					SampleProcess proc;
					if (prochash.ContainsKey(mainmod)) {
						procidx = prochash[mainmod];
						proc = _Processes[procidx];
					} else {
						proc = new SampleProcess(_Modules[mainmod]);
						_Processes.Add(proc);
						proc.SetProcessType(pi.type);
						proc.Algorithm = pi.alg;
						procidx = _Processes.Count - 1;
						prochash[mainmod] = procidx;
					}
					// filesamples.Count is the position this file will take once it is appended.
					proc.updateStats(ref pi, filesamples.Count);
					procmap[i] = procidx;
					foreach (pmodinfo_t pm in pi.modules.Values)
						_Processes[procidx].addProcMod(modtrans[pm.module]);
				}
				// From header version 6 on, process records identify a process by pid rather than
				// by file index, and this map translates them. A pid missing from it throws; the
				// outer catch logs it and the file is dropped.
				Dictionary<int, int> pidToProcess = new Dictionary<int, int>(sm.Procs.Length);
				if (sm.hdr.version >= 6) {
					for (int i = 0; i < sm.Procs.Length; i++) {
						procinfo_t pi = sm.Procs[i];
						pidToProcess[pi.pid] = i;
					}
				}

				// walk the samples
				Dictionary<int, int> touchedProcs = new Dictionary<int, int>();
				// touchedProcs remembers which file processes had records in the current sample,
				// so their lasttime can be advanced after the whole sample is read.
				int sampidx = 0;
				int nfilesamples = 0;
				int lastHotSample = 0;
				// Each sample starts with a header record whose index is the number of records in
				// the sample, header included, and whose ival is the timestamp in ticks. Example:
				// a count of 4 means the header plus three records, so the --count loop runs three
				// times.
				while (sampidx < sm.Samples.Length) {
					Sample samp = new Sample();
					uint count;
					ulong timestamp;
					// A record found where a header was expected: skip up to the next header and
					// log how many records were dropped.
					if (sm.Samples[sampidx].type != sampleTypes.sampleHeader) {
						int skipStart = sampidx;
						sampidx++;
						while (sampidx < sm.Samples.Length && sm.Samples[sampidx].type != sampleTypes.sampleHeader)
							sampidx++;
						int skipped = sampidx - skipStart;
						globalData.addmsg("File " + file.path + " sample " + skipStart.ToString() + " not header; skipped " + skipped.ToString());
						continue;
					}
					count = sm.Samples[sampidx].index;
					timestamp = sm.Samples[sampidx].ival;
					// Ticks to seconds: 5,000,000 ticks at 1,000,000 ticks per second give 5.0.
					samp.timestamp = (double)timestamp / (double)fs.pcFrequency;
					samp.ctrvals = new double[3];
					// A count of 0 cannot cover even the header, and --count on an unsigned 0
					// would wrap, so the sample is skipped up to the next header.
					if (count == 0) {
						int skipStart = sampidx;
						sampidx++;
						while (sampidx < sm.Samples.Length && sm.Samples[sampidx].type != sampleTypes.sampleHeader)
							sampidx++;
						int skipped = sampidx - skipStart;
						globalData.addmsg("File " + file.path + " sample " + skipStart.ToString() + " bad count; skipped " + skipped.ToString());
						continue;
					}
					while (--count != 0) {
						sampidx++;
						int ctridx;
						// Hot-process and DPTF rows come only from .da5 files.
						if (globalData.bGenerateDPTFAndHOTPROCESS && sm.filename.Contains(".da5")) {
							try {
								int prefixPos;
								// A new hot-process row starts when the sample number has changed
								// since the last row, or at the file's first record. It writes the
								// time and resets every slot field to Missing, so slots not filled
								// in this sample print Missing.
								if (lastHotSample != nfilesamples || sampidx == 1) {
									lastHotSample = nfilesamples;
									DateTime hotTime = DateTime.FromFileTime(sm.hdr.starttime) + new TimeSpan((long)timestamp);
									DtConfigInfo.hot_proc_file.Write(hotTime.ToString(AnalyzerStandardDateTimeFormat));
									dptf_hotprocess_globals.hot_process_index = 0;
									for (int k = 0; k < dptf_hotprocess_globals.nHotProcesses; k++) {
										dptf_hotprocess_globals.process_blob_type_flag[k] = "Missing";
										dptf_hotprocess_globals.process_name[k] = "Missing";
										dptf_hotprocess_globals.process_pid[k] = "Missing";
										dptf_hotprocess_globals.process_io_read_stats[k] = "Missing";
										dptf_hotprocess_globals.process_io_write_stats[k] = "Missing";
										dptf_hotprocess_globals.process_io_other_stats[k] = "Missing";
										dptf_hotprocess_globals.process_proc_kernel_stats[k] = "Missing";
										dptf_hotprocess_globals.process_proc_user_stats[k] = "Missing";
										dptf_hotprocess_globals.process_proc_page_fault_stats[k] = "Missing";
										dptf_hotprocess_globals.process_proc_hard_pf_stats[k] = "Missing";
										dptf_hotprocess_globals.process_disk_io_read_stats[k] = "Missing";
										dptf_hotprocess_globals.process_disk_io_write_stats[k] = "Missing";
										dptf_hotprocess_globals.process_tcpip_send_stats[k] = "Missing";
										dptf_hotprocess_globals.process_tcpip_receive_stats[k] = "Missing";
										dptf_hotprocess_globals.process_udpip_send_stats[k] = "Missing";
										dptf_hotprocess_globals.process_udpip_receive_stats[k] = "Missing";
										dptf_hotprocess_globals.process_proc_work_set_size_stats[k] = "Missing";
										dptf_hotprocess_globals.process_proc_peak_work_set_size_stats[k] = "Missing";
									}
								}
								uint ctrIndex = sm.Samples[sampidx].index;
								prefixPos = -1;
								if (ctrIndex < fs.ctrpaths.Length) {
									prefixPos = fs.ctrpaths[ctrIndex].IndexOf(dptf_hotprocess_constants.DPTF_INPUT_NAME_PREFIX_STRING);
								}
								// Counters whose name begins with the DPTF prefix are written to
								// the DPTF file as a line of time, counter name and string value.
								if (prefixPos != -1 && fs.ctrpaths[ctrIndex].Length > 0 && prefixPos == 0) {
									DateTime dptfTime = DateTime.FromFileTime(sm.hdr.starttime) + new TimeSpan((long)timestamp);
									DtConfigInfo.dptf_file.WriteLine(dptfTime.ToString(AnalyzerStandardDateTimeFormat) + ", " +
										fs.ctrpaths[ctrIndex] + ", " + fs.samplestrings[sm.Samples[sampidx].ival]);
								}
								if (ctrIndex < fs.ctrpaths.Length) {
									int hp = dptf_hotprocess_globals.hot_process_index;
									string ivalText = sm.Samples[sampidx].ival.ToString();
									bool hotCounter = true;
									// Hot-process counters fill slot hot_process_index. The peak
									// working set counter closes the slot and moves on to the next
									// one.
									switch (fs.ctrpaths[ctrIndex]) {
									case "Process blob type flag":
										dptf_hotprocess_globals.process_blob_type_flag[hp] = ivalText;
										break;
									case "Process name":
										dptf_hotprocess_globals.process_name[hp] = fs.samplestrings[sm.Samples[sampidx].ival];
										break;
									case "Process PID":
										if (sm.Samples[sampidx].ival == dptf_hotprocess_constants.DPTF_HOTPROCESS_NEGATIVE_ONE_AS_ULL)
											dptf_hotprocess_globals.process_pid[hp] = dptf_hotprocess_constants.DPTF_HOTPROCESS_NEGATIVE_ONE_AS_ULL_STRING;
										else
											dptf_hotprocess_globals.process_pid[hp] = ivalText;
										break;
									case "Process IO read stats":
										dptf_hotprocess_globals.process_io_read_stats[hp] = ivalText;
										break;
									case "Process IO write stats":
										dptf_hotprocess_globals.process_io_write_stats[hp] = ivalText;
										break;
									case "Process IO other stats":
										dptf_hotprocess_globals.process_io_other_stats[hp] = ivalText;
										break;
									case "Process proc kernel stats":
										dptf_hotprocess_globals.process_proc_kernel_stats[hp] = ivalText;
										break;
									case "Process proc user stats":
										dptf_hotprocess_globals.process_proc_user_stats[hp] = ivalText;
										break;
									case "Process proc page fault stats":
										dptf_hotprocess_globals.process_proc_page_fault_stats[hp] = ivalText;
										break;
									case "Process proc hard pf stats":
										dptf_hotprocess_globals.process_proc_hard_pf_stats[hp] = ivalText;
										break;
									case "Process disk IO read stats":
										dptf_hotprocess_globals.process_disk_io_read_stats[hp] = ivalText;
										break;
									case "Process disk IO write stats":
										dptf_hotprocess_globals.process_disk_io_write_stats[hp] = ivalText;
										break;
									case "Process TcpIp send stats":
										dptf_hotprocess_globals.process_tcpip_send_stats[hp] = ivalText;
										break;
									case "Process TcpIp receive stats":
										dptf_hotprocess_globals.process_tcpip_receive_stats[hp] = ivalText;
										break;
									case "Process UdpIp send stats":
										dptf_hotprocess_globals.process_udpip_send_stats[hp] = ivalText;
										break;
									case "Process UdpIp receive stats":
										dptf_hotprocess_globals.process_udpip_receive_stats[hp] = ivalText;
										break;
									case "Process proc work set size stats":
										dptf_hotprocess_globals.process_proc_work_set_size_stats[hp] = ivalText;
										break;
									case "Process proc peak work set size stats":
										dptf_hotprocess_globals.process_proc_peak_work_set_size_stats[hp] = ivalText;
										dptf_hotprocess_globals.hot_process_index++;
										break;
									default:
										hotCounter = false;
										break;
									}
									// When the sixth slot closes, one row with 17 fields per slot
									// is written, matching the header.
									if (hotCounter && dptf_hotprocess_globals.hot_process_index == 6) {
										for (int k = 0; k < dptf_hotprocess_globals.nHotProcesses; k++) {
											DtConfigInfo.hot_proc_file.Write(", " + dptf_hotprocess_globals.process_name[k] +
												", " + dptf_hotprocess_globals.process_pid[k] +
												", " + dptf_hotprocess_globals.process_io_read_stats[k] +
												", " + dptf_hotprocess_globals.process_io_write_stats[k] +
												", " + dptf_hotprocess_globals.process_io_other_stats[k] +
												", " + dptf_hotprocess_globals.process_proc_kernel_stats[k] +
												", " + dptf_hotprocess_globals.process_proc_user_stats[k] +
												", " + dptf_hotprocess_globals.process_proc_page_fault_stats[k] +
												", " + dptf_hotprocess_globals.process_proc_hard_pf_stats[k] +
												", " + dptf_hotprocess_globals.process_disk_io_read_stats[k] +
												", " + dptf_hotprocess_globals.process_disk_io_write_stats[k] +
												", " + dptf_hotprocess_globals.process_tcpip_send_stats[k] +
												", " + dptf_hotprocess_globals.process_tcpip_receive_stats[k] +
												", " + dptf_hotprocess_globals.process_udpip_send_stats[k] +
												", " + dptf_hotprocess_globals.process_udpip_receive_stats[k] +
												", " + dptf_hotprocess_globals.process_proc_work_set_size_stats[k] +
												", " + dptf_hotprocess_globals.process_proc_peak_work_set_size_stats[k]);
										}
										DtConfigInfo.hot_proc_file.Write("\n");
									}
								}
							} catch (Exception e) {
								globalData.addmsg("Warning: Exception processing DPTF or HOTPROCESS sample :");
								globalData.addmsg("   " + e.ToString());
							}
						}
						// Index of the counter, or of the process for process records.
						ctridx = (int)sm.Samples[sampidx].index;
						sampleTypes stype = sm.Samples[sampidx].type;
						if (sm.hdr.version >= 6 && stype != sampleTypes.sampleCtr && stype != sampleTypes.sampleIntCtr &&
							stype != sampleTypes.sampleString) {
							ctridx = pidToProcess[ctridx];
						}
						// Numeric .da5 records with a known counter path are fed to the scanner.
						// Their absolute time is the file start plus ticks divided by pcFrequency.
						if (globalData.bScanSamplesForSummary && sm.filename.Contains(".da5")) {
							SampleData sd = new SampleData();
							DateTime fileStart = DateTime.FromFileTime(sm.hdr.starttime);
							TimeSpan offset = TimeSpan.FromSeconds((double)timestamp / (double)fs.pcFrequency);
							sd.TimeStamp = fileStart + offset;
							if (sm.Samples[sampidx].type == sampleTypes.sampleIntCtr || sm.Samples[sampidx].type == sampleTypes.sampleIntCtrV6) {
								sd.type = SampleDataType.NUM;
								sd.dval = sm.Samples[sampidx].ival;
							} else if (sm.Samples[sampidx].type == sampleTypes.sampleCtr) {
								sd.type = SampleDataType.NUM;
								sd.dval = sm.Samples[sampidx].dval;
							} else {
								sd.type = SampleDataType.STRING;
							}
							if (sd.type == SampleDataType.NUM && ctridx < fs.ctrpaths.Length) {
								sd.CounterName = fs.ctrpaths[ctridx];
								sampleEventDetector.FeedInSampleLikeDataStreamForHistograms(sd);
							}
						}
						// Counter and string records; an index beyond ctrpaths skips just this
						// record.
						if (stype == sampleTypes.sampleCtr || stype == sampleTypes.sampleIntCtr || stype == sampleTypes.sampleString) {
							if (ctridx >= fs.ctrpaths.Length)
								continue;
							string ctrpath = fs.ctrpaths[ctridx];
							// The three totals go to their fixed slots by exact path match. Every
							// other counter keeps its file index in other_ctrvals, with integer
							// records converted from ival.
							if (ctrpath.Equals("\\Processor(_Total)\\% Processor Time")) {
								samp.ctrvals[ctrProc] = sm.Samples[sampidx].dval;
							} else if (ctrpath.Equals("\\PhysicalDisk(_Total)\\Disk Bytes/sec")) {
								samp.ctrvals[ctrDisk] = sm.Samples[sampidx].dval;
							} else if (ctrpath.Equals("\\Network Interface(*)\\Bytes Total/sec")) {
								samp.ctrvals[ctrNet] = sm.Samples[sampidx].dval;
							} else {
								if (samp.other_ctrvals == null)
									samp.other_ctrvals = new List<ctrSample>();
								ctrSample other;
								other.idx = ctridx;
								if (stype == sampleTypes.sampleIntCtr)
									other.dval = sm.Samples[sampidx].ival;
								else
									other.dval = sm.Samples[sampidx].dval;
								samp.other_ctrvals.Add(other);
							}
							// C/P-state and wifi samples are derived only when the TDT summary
							// will be saved.
							if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes) {
								create_cpState_CTRSamples(ctrpath, ctridx, samp, sm.Samples[sampidx].dval);
							}
							if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes) {
								create_wifiCtr_Samples(sm, ctrpath, ctridx, samp, sm.Samples[sampidx]);
							}
						} else {
							// Process record: follow proctrans to the ancestor that absorbed this
							// process, then procmap to its interval index. Example: proctrans =
							// [0, 1, 1, 2] routes index 3 to 2, then to 1, where the chain stops
							// because proctrans[1] is 1.
							int origidx = ctridx;
							while (proctrans[ctridx] != ctridx)
								ctridx = proctrans[ctridx];
							ctridx = procmap[ctridx];
							if (!touchedProcs.ContainsKey(origidx))
								touchedProcs[origidx] = ctridx;
							// Seconds since this file process's previous sample, using its own
							// index rather than the ancestor's. An elapsed time of 0 is replaced
							// by 1 so the rates stay finite.
							ulong delta = timestamp - sm.Procs[origidx].lasttime;
							double elapsed = (double)delta / (double)fs.pcFrequency;
							if (elapsed == 0)
								elapsed = 1;
							int found = -1;
							procSample ps = new procSample();
							if (samp.procs == null)
								samp.procs = new List<procSample>(3);
							// There is one procSample per interval process per sample, so records
							// of a parent and its folded children merge into one entry. procSample
							// is a struct, so the updated copy is written back below.
							for (int k = 0; k < samp.procs.Count; k++) {
								if (samp.procs[k].procidx == ctridx) {
									found = k;
									ps = samp.procs[k];
									break;
								}
							}
							if (found == -1) {
								ps.procidx = ctridx;
							}
							ulong ival = sm.Samples[sampidx].ival;
							switch (stype) {
							case sampleTypes.sampleProcIORead:
								ps.IORead += ival;
								ps.IOReadRate += ival / elapsed;
								break;
							case sampleTypes.sampleProcIOWrite:
								ps.IOWrite += ival;
								ps.IOWriteRate += ival / elapsed;
								break;
							case sampleTypes.sampleProcIOOther:
								ps.IOOther += ival;
								ps.IOOtherRate += ival / elapsed;
								break;
							case sampleTypes.sampleProcKernel:
								ps.ProcKernel += ival * 1e-07;
								ps.ProcKernelRate += ival * 1e-07 / elapsed;
								break;
							case sampleTypes.sampleProcUser:
								ps.ProcUser += ival * 1e-07;
								ps.ProcUserRate += ival * 1e-07 / elapsed;
								break;
							case sampleTypes.sampleProcPF:
								ps.ProcPF += ival;
								ps.ProcPFRate += ival / elapsed;
								break;
							case sampleTypes.sampleIntCtrV6:
								break;
							}
							if (found == -1)
								samp.procs.Add(ps);
							else
								samp.procs[found] = ps;
						}
					}
					// lasttime advances only after the whole sample, so every record of a process
					// within one sample uses the same elapsed time.
					foreach (int key in touchedProcs.Keys)
						sm.Procs[key].lasttime = timestamp;
					touchedProcs.Clear();
					sampidx++;
					fs.samples.Add(samp);
					nfilesamples++;
				}
				// The writers are closed after each sample file; the next file reopens them in
				// append mode.
				if (globalData.bGenerateDPTFAndHOTPROCESS) {
					try {
						DtConfigInfo.dptf_file.Close();
						DtConfigInfo.hot_proc_file.Close();
					} catch (Exception e) {
						globalData.addmsg("Warning: Exception closing DPTF or HOTPROCESS files :");
						globalData.addmsg("   " + e.ToString());
					}
				}
				// A count that differs from the header is only logged.
				if (nfilesamples != (long)file.hdr.nsamples) {
					globalData.addmsg("File " + file.path + " nsamples was " + nfilesamples.ToString() + " should have been " + file.hdr.nsamples.ToString());
				}
				nsamples += nfilesamples;
				// The last sample's time replaces the header's end time when that end is 60 s or
				// more after the last sample, or before the start. Example: last sample at 300 s
				// and header end at 400 s: the 100 s gap sets the end to 300 s.
				if (nfilesamples > 0) {
					DateTime lastTime = fs.starttime.Add(TimeSpan.FromSeconds(fs.samples[nfilesamples - 1].timestamp));
					if (fs.endtime.Subtract(lastTime).TotalSeconds >= 60 || fs.endtime.CompareTo(fs.starttime) < 0) {
						globalData.addmsg("File " + file.path + " end time adjusted: was " + fs.endtime.ToString() + " is now " + lastTime.ToString());
						fs.endtime = lastTime;
					}
				} else if (fs.endtime.CompareTo(fs.starttime) < 0) {
					// No samples and an end before the start: the end is set to the start, giving
					// zero duration.
					DateTime newEnd = fs.starttime;
					globalData.addmsg("File " + file.path + " end time adjusted: was " + fs.endtime.ToString() + " is now " + newEnd.ToString());
					fs.endtime = newEnd;
				}
				fs.duration = fs.endtime.Subtract(fs.starttime);
				filesamples.Add(fs);
			} catch (Exception e) {
				// Errors after reading leave this file out of filesamples, but the modules and
				// processes merged before the error stay.
				globalData.addmsg("Warning: Exception Incorporating Sample File " + file.path + ":");
				globalData.addmsg("   " + e.ToString());
			}
		}

		/// <summary>
		/// Classifies each file process, then, when aggregate is set, folds unknown-type leaves
		/// into their parent. Dummy processes become unknown and block aggregation. A procTable
		/// entry for the lower-cased module name sets the type and whether aggregation stops there.
		/// Application flags, store-app flags (version 6 on) or a foreground report entry make an
		/// application. A non-user SID makes a system process, and the rest are unknown. Parent
		/// index 0 means no parent.
		/// </summary>
		private void aggregate_processes(smgr s, int[] proctrans, bool aggregate) {
			for (int i = 0; i < s.Procs.Length; i++) {
				if ((s.Procs[i].flags & procBits.bitDummyProc) != 0) {
					s.Procs[i].stop_aggregation = true;
					s.Procs[i].type = processType.processUnknown;
					continue;
				}
				string modname = s.Modules[s.Procs[i].main_module].modname.ToLowerInvariant();
				if (sysinfo.procTable.ContainsKey(modname)) {
					procTableEntry entry = sysinfo.procTable[modname];
					s.Procs[i].type = entry.type;
					s.Procs[i].stop_aggregation = entry.stop_aggregation;
					s.Procs[i].alg = processTypeAlgorithm.algorithmTable;
				} else if ((s.Procs[i].flags & procBits.bitAppProc) != 0 ||
						   (globalData.Version >= 6.0 && (s.Procs[i].flags & procBits.bitStoreAppProc) != 0) ||
						   (fgndReports.times != null && fgndReports.times.exe_Dict.ContainsKey(modname))) {
					s.Procs[i].type = processType.processApplication;
					s.Procs[i].stop_aggregation = false;
					s.Procs[i].alg = processTypeAlgorithm.algorithmWindow;
				} else if (!IsUserSid(s.Procs[i].sid)) {
					s.Procs[i].type = processType.processSystem;
					s.Procs[i].stop_aggregation = false;
					s.Procs[i].alg = processTypeAlgorithm.algorithmSID;
				} else {
					s.Procs[i].type = processType.processUnknown;
					s.Procs[i].stop_aggregation = false;
					s.Procs[i].alg = processTypeAlgorithm.algorithmNone;
				}
				// Child counts let the second pass recognise leaves.
				if (s.Procs[i].parent != 0)
					s.Procs[s.Procs[i].parent].nchildren++;
			}
			if (!aggregate)
				return;
			// Bottom-up passes: a leaf with a parent decrements its parent's child count, so the
			// parent becomes a leaf later; each process is handled once, so the loop ends.
			// Example: A(1) ← B(2) ← C(3), all unknown and aggregable. Pass one skips A and B,
			// which still have children, and folds C into B. Pass two folds B, now holding C's
			// stats, into A.
			bool changed = true;
			while (changed) {
				changed = false;
				for (int i = 0; i < s.Procs.Length; i++) {
					if ((s.Procs[i].flags & (procBits.bitIdleProc | procBits.bitDummyProc)) != 0)
						continue;
					if (s.Procs[i].nchildren > 0)
						continue;
					if (s.Procs[i].processed)
						continue;
					s.Procs[i].processed = true;
					int parent = s.Procs[i].parent;
					if (parent == 0)
						continue;
					changed = true;
					s.Procs[parent].nchildren--;
					// Only unknown-type children are folded; application and system children stay
					// separate.
					if (s.Procs[i].type != processType.processUnknown)
						continue;
					// Folding adds the child's stats to the parent, merges its modules and marks
					// it processIgnore. IncorporateSampleFile then skips it while routing its
					// records to the parent.
					if (!s.Procs[parent].stop_aggregation) {
						proctrans[i] = parent;
						for (int k = 0; k < s.Procs[parent].stats.Length; k++)
							s.Procs[parent].stats[k] += s.Procs[i].stats[k];
						s.Procs[i].type = processType.processIgnore;
						foreach (int mod in s.Procs[i].modules.Keys) {
							if (!s.Procs[parent].modules.ContainsKey(mod))
								s.Procs[parent].modules.Add(mod, s.Procs[i].modules[mod]);
						}
					} else if (s.Procs[parent].type == processType.processApplication || s.Procs[parent].type == processType.processSystem) {
						// A parent that blocks aggregation instead passes its application or
						// system type down to the unknown child.
						s.Procs[i].type = s.Procs[parent].type;
					}
				}
			}
		}
		/// <summary>
		/// SIDs beginning with S-1-5-21- are Windows account SIDs and count as a user. Any other
		/// SID makes the process a system process in aggregate_processes.
		/// </summary>
		private bool IsUserSid(string p) {
			return p.StartsWith("S-1-5-21-");
		}
		
		#region ComputeRateCounters
		/// <summary>
		/// Estimates each rate counter's peak bandwidth in three passes over all files with a
		/// three-sample window. Pass one finds the maximum, and pass two histograms the values into
		/// 20 buckets of it. Pass three looks only at windows whose peak reaches the highest bucket
		/// holding at least two samples. Confidence is the number of window samples within 90% of
		/// that peak, and divisor keeps the peak with the best confidence.
		/// </summary>
		private class ComputeRateCounters : SampleIterator {
			private const int nbuckets = 20;
			/// <summary>
			/// Buckets below 6 are never a target. A counter with fewer than two samples in every
			/// bucket from 6 up therefore gets no estimate.
			/// </summary>
			private const int minbucket = 6;
			private CtrData[] _ctrs;
			private ctrdata[] d;
			private double realtime;

			/// <summary>
			/// samplefuncs holds one handler per phase, so AtSample dispatches to the method for
			/// the current pass.
			/// </summary>
			private phase computephase;
			private delegate void samplefunc();
			private samplefunc[] samplefuncs;
			private enum phase {
				findmax, computehistogram, findbest, nphases
			}
			private struct ctrdata {
				internal int[] histogram;
				internal int maxbucket;
				internal double bottom;
				internal double top;
			}
			private List<filesamples_t> filesamples;
			internal double RealTime {
				get {
					return realtime;
				}
			}
			internal ComputeRateCounters(List<filesamples_t> fs, CtrData[] ctrs, int wsize) : base(wsize) {
				filesamples = fs;
				_ctrs = ctrs;
				int nctrs = ctrs.Length;
				d = new ctrdata[nctrs];
				for (int i = 0; i < nctrs; i++) {
					d[i].histogram = new int[nbuckets];
					_ctrs[i].confidence = 0;
					_ctrs[i].divisor = 0;
				}
				samplefuncs = new samplefunc[(int)phase.nphases];
				samplefuncs[(int)phase.findmax] = new samplefunc(AtSampleMax);
				samplefuncs[(int)phase.computehistogram] = new samplefunc(AtSampleHist);
				samplefuncs[(int)phase.findbest] = new samplefunc(AtSampleBest);
			}
			internal void docompute() {
				computephase = phase.findmax;
				isamples(filesamples);

				for (int i = 0; i < d.Length; i++) {
					// A counter that stayed at 0 gets a maximum of 1, so the histogram pass does
					// not divide by zero.
					if (_ctrs[i].maxval == 0) {
						_ctrs[i].maxval = 1;
					}
				}
				computephase = phase.computehistogram;
				isamples(filesamples);
				for (int i = 0; i < d.Length; i++) {
					// Highest bucket with at least two samples, searching down to minbucket.
					// Example: a maximum of 1000 and bucket 17 give a bottom of 850 and a top of
					// 900.
					int bucket = nbuckets-1;
					for (; bucket >= minbucket; bucket--)
						if (d[i].histogram[bucket] >= 2) break;
					d[i].maxbucket = bucket;
					d[i].bottom = (_ctrs[i].maxval / nbuckets) * bucket;
					d[i].top = (_ctrs[i].maxval / nbuckets) * (bucket+1);
				}
				computephase = phase.findbest;
				isamples(filesamples);
			}
			internal override void AtSample() {
				samplefuncs[(int)computephase]();
			}
			/// <summary>
			/// The first pass also sums the sample durations into realtime.
			/// </summary>
			private void AtSampleMax() {
				realtime += window.CurElem.ctrDuration;
				for (int i = 0; i < d.Length; i++) {
					_ctrs[i].maxval = Math.Max(window.CurElem.sample.ctrvals[_ctrs[i].ctr], _ctrs[i].maxval);
				}
			}
			private void AtSampleHist() {
				for (int i = 0; i < d.Length; i++) {
					double ctrval = window.CurElem.sample.ctrvals[_ctrs[i].ctr];
					// Bucket = ceiling(value / max × 20) − 1, except that 0 stays in bucket 0. The
					// maximum itself gives 20 → 19, half the maximum gives 10 → 9, and 0.51 of it
					// gives 10.2 → 10.
					double xval = (ctrval / _ctrs[i].maxval) * nbuckets;
					if (xval != 0)
						xval = Math.Ceiling(xval) - 1;
					int bucket = (int)xval;
					d[i].histogram[bucket]++;
				}
			}
			private void AtSampleBest() {
				for (int i = 0; i < d.Length; i++) {
					// Counters without a target bucket keep confidence 0.
					if (d[i].maxbucket < minbucket) continue;
					int ctr = _ctrs[i].ctr;
					double maxval = -1;
					int maxidx = -1;
					for (int j = 0; j < window.Size; j++) {
						if (window[j].sample.ctrvals[ctr] > maxval) {
							maxval = window[j].sample.ctrvals[ctr];
							maxidx = j;
						}
					}
					// Is maxval in our bucket range?
					if (maxval >= d[i].bottom) {
						// Example: window 80, 100, 95 with a bottom of 85. The peak 100 is in
						// range, 80 is below 90 so the left scan stops, and 95 counts, giving
						// confidence 2.
						int conf = 1;
						// go lower looking for 90% of max
						for (int k = maxidx - 1; k >= 0; k--) {
							double val = window[k].sample.ctrvals[ctr];
							if (val < 0.9 * maxval) break;
							conf++;
						}
						// go higher looking for 90% of max
						for (int k = maxidx + 1; k < window.Size; k++) {
							double val = window[k].sample.ctrvals[ctr];
							if (val < 0.9 * maxval) break;
							conf++;
						}
						// A higher confidence replaces the estimate; an equal one keeps the larger
						// peak.
						if (conf > _ctrs[i].confidence) {
							_ctrs[i].confidence = conf;
							_ctrs[i].divisor = maxval;
						} else if (conf == _ctrs[i].confidence) {
							if (maxval > _ctrs[i].divisor)
								_ctrs[i].divisor = maxval;
						}
					}
				}
			}
		}
		#endregion

		#region ComputeProcIO
		/// <summary>
		/// Single-sample pass that sums each process's read plus write bytes and tracks the largest
		/// per-sample rate. procDuration is the time since the previous sample that had process
		/// data.
		/// </summary>
		private class ComputeProcIO : SampleIterator {
			private UInt64 _IObytes;
			private double duration;
			private double IOmaxrate;
			private int ctrdisk;
			private int ctrnet;
			internal ComputeProcIO(int ctrd, int ctrn) {
				ctrdisk = ctrd;
				ctrnet = ctrn;
			}
			internal double AveIORate {
				get {
					return _IObytes / duration;
				}
			}
			internal double MaxIORate {
				get {
					return IOmaxrate;
				}
			}
			internal override void AtSample() {
				Sample cursamp = window.CurElem.sample;
				if (window.CurElem.sample.procs != null) {
					duration += window.CurElem.procDuration;
					// udpate bytes
					for (int i = 0; i < cursamp.procs.Count; i++) {
						UInt64 ioval = (cursamp.procs[i].IORead + cursamp.procs[i].IOWrite);
						_IObytes += ioval;
						// Samples with zero process duration, such as the first of each file, add
						// bytes but no rate.
						if (window.CurElem.procDuration > 0)
							IOmaxrate = Math.Max(IOmaxrate, ioval / window.CurElem.procDuration);
					}
				}
			}
		}
		#endregion
		#region MarkProcSamples
		/// <summary>
		/// Counts, per interval process, the samples where it was busy or idle. Busy means an IO
		/// rate of at least 30% of the interval's peak process IO rate, or a processor share of at
		/// least 0.30 divided by the core count. Example on 4 cores: 0.6 s of CPU in a 2 s sample
		/// is 0.6 / 8 = 0.075, which meets 0.3 / 4, so Nbusy increases and Busytime grows by 2 s.
		/// </summary>
		private class MarkProcSamples : SampleIterator {
			private const double IObusyThreshold = 0.30;
			private const double SingleProcBusyThreshold = 0.30;
			private double procBusyThreshold;

			private double MaxIORate;
			private List<SampleProcess> _procs;
			private int _nprocessors;
			internal MarkProcSamples(double rate, List<SampleProcess> procs, int ncores) {
				MaxIORate = rate;
				_procs = procs;
				_nprocessors = ncores;
				procBusyThreshold = SingleProcBusyThreshold / _nprocessors;
			}
			internal override void AtSample() {
				Sample cursamp = window.CurElem.sample;
				if (window.CurElem.sample.procs != null) {
					for (int i = 0; i < cursamp.procs.Count; i++) {
						double deltaT = window.CurElem.procDuration;
						// The first sample of a file has no elapsed time and is not counted.
						if (deltaT <= 0) continue;
						int idx = cursamp.procs[i].procidx;
						UInt64 ioDelta = (cursamp.procs[i].IORead + cursamp.procs[i].IOWrite);
						double procDelta = (cursamp.procs[i].ProcKernel + cursamp.procs[i].ProcUser);
						double IORate = ioDelta / deltaT;
						double totalProc = deltaT * _nprocessors;
						double actIORate = IORate / MaxIORate;
						double actProcRate = procDelta / totalProc;
						if ((actIORate >= IObusyThreshold) ||
												(actProcRate >= procBusyThreshold)) {
							_procs[idx].Nbusy++;
							_procs[idx].Busytime += deltaT;
						} else {
							_procs[idx].Nidle++;
						}
					}
				}
			}
		}
		#endregion
		#region computeTimes
		/// <summary>
		/// Single-sample pass that splits real time into busy and idle. A sample is busy if any
		/// counter's fraction of its peak reaches its cutoff. Its duration then goes to busytime
		/// and to the busy total of the counter with the highest fraction.
		/// </summary>
		private class ComputeTimes : SampleIterator {
			private CtrData[] _ctrs;
			private double busytime;
			private double idletime;
			private double realtime;
			private int nbusy;
			private int nidle;
			private int nsamples;
			internal ComputeTimes(CtrData[] ctrs) {
				_ctrs = ctrs;
				for (int i = 0; i < ctrs.Length; i++) {
					_ctrs[i].busy = 0;
					_ctrs[i].nbusy = 0;
				}
				busytime = 0;
				realtime = 0;
				idletime = 0;
				nbusy = 0;
				nidle = 0;
				nsamples = 0;
			}
			internal double BusyTime {
				get {
					return busytime;
				}
			}
			internal double IdleTime {
				get {
					return idletime;
				}
			}
			//
			// If any single counter is busy (its busy pct reaches its cutoff)
			//	then add time to busy time; else add time to idle time (or background load)
			// Also find which counter was "busiest" (highest pct of max) and give it
			//	count by increasing its "busy" counter
			//
			internal override void AtSample() {
				for (int i = 0; i < _ctrs.Length; i++) {
					_ctrs[i].val = window.CurElem.sample.ctrvals[_ctrs[i].ctr];
				}
				realtime += window.CurElem.ctrDuration;
				nsamples++;
				bool busy = false;
				for (int i = 0; i < _ctrs.Length; i++) {
					busy = busy || (_ctrs[i].pct >= _ctrs[i].cutoff);
				}
				// Example: disk at 0.7 (cutoff 0.5), network at 0.2 and processor at 0.3 make the
				// sample busy, and its duration is credited to disk.
				if (busy) {
					busytime += window.CurElem.ctrDuration;
					nbusy++;
					double max = 0;
					int mid = -1;
					for (int i = 0; i < _ctrs.Length; i++)
						if (_ctrs[i].pct > max) {
							max = _ctrs[i].pct;
							mid = i;
						}
					_ctrs[mid].busy += window.CurElem.ctrDuration;
					_ctrs[mid].nbusy++;
				} else {
					idletime += window.CurElem.ctrDuration;
					nidle++;
				}
			}
		}

		/// <summary>
		/// Replays samples with per-counter throughput ratios. For a busy sample of duration d,
		/// each counter's scaled time is d × (1 + pct × (ratio − 1)), and the largest becomes the
		/// sample's new time. That time is credited to the counter with the largest pct × ratio × d
		/// / new time.
		/// </summary>
		private class ComputeNewTimes : SampleIterator {
			private CtrData[] _ctrs;
			private double busytime;
			internal ComputeNewTimes(CtrData[] ctrs) {
				_ctrs = ctrs;
				busytime = 0;
			}
			internal double NewBusy {
				get {
					return busytime;
				}
			}
			internal override void AtSample() {
				for (int i = 0; i < _ctrs.Length; i++)
					_ctrs[i].val = window.CurElem.sample.ctrvals[_ctrs[i].ctr];

				bool busy = false;
				for (int i = 0; i < _ctrs.Length; i++)
					busy = busy || (_ctrs[i].pct >= _ctrs[i].cutoff);

				if (!busy) return;

				// The first sample of each file has zero duration and contributes nothing.
				if (window.CurElem.ctrDuration == 0) return;

				// Example: d = 1 s. Disk pct 0.8 with ratio 1.5 gives 1.4, processor 0.9 with
				// ratio 1.2 gives 1.18, and network 0.1 with ratio 1 gives 1, so the maximum is
				// 1.4. Shares are disk 1.2 / 1.4 ≈ 0.86, processor 1.08 / 1.4 ≈ 0.77 and network ≈
				// 0.07, so disk is credited 1.4 s.
				double maxscaledtime = -1;
				for (int i = 0; i < _ctrs.Length; i++) {
					double scaledtime = (window.CurElem.ctrDuration) * 
														(1 + _ctrs[i].pct * (_ctrs[i].ratio - 1));
					maxscaledtime = Math.Max(scaledtime, maxscaledtime);
				}
				busytime += maxscaledtime;
				double maxpct = -1;
				int mid = -1;
				for (int i = 0; i < _ctrs.Length; i++) {
					double thispct = _ctrs[i].pct * _ctrs[i].ratio *
							(window.CurElem.ctrDuration / maxscaledtime);
					if (thispct > maxpct) {
						maxpct = thispct;
						mid = i;
					}
				}
				_ctrs[mid].busy += maxscaledtime;
				_ctrs[mid].nbusy++;
			}
		}
		#endregion

		/// <summary>
		/// System description written into the summary headers. Its values come from constructor
		/// arguments, /sysinfo/ options or WMI queries on the local machine.
		/// </summary>
		public struct dtSysInfo {
			public string Model, ModelVendor, ModelName, ModelVersion, SerialNum, SurSerialNum, Stag;
			public string Cpu;
			public string MaxClockSpeed;
			internal DateTime systemFirstBootDate;
			/// <summary>
			/// Option prefixes, compared with lower-cased, trimmed arguments in SetFromOptions.
			/// </summary>
			static string pre = "/sysinfo";
			static string modelToken = pre + "/model=";
			static string serialNumToken = pre + "/serialnum=";
			static string stagToken = pre + "/stag=";
			static string cpuToken = pre + "/cpu=";
			static string maxClockSpeedToken = pre + "/maxclockspeed=";
			static string systemFirstBootDateToken = pre + "/systemfirstbootdate=";
			/// <summary>
			/// Every field starts empty and the boot date at MinValue before the main constructor
			/// fills them.
			/// </summary>
			public dtSysInfo(string Model, string SerialNum, string Stag, string Cpu, String MaxClockSpeed, String systemFirstBootDate) {
				this.Model = String.Empty;
				this.ModelVersion = String.Empty;
				this.ModelVendor = String.Empty;
				this.ModelName = String.Empty;
				this.SerialNum = String.Empty;
				this.SurSerialNum = String.Empty;
				this.Stag = String.Empty;
				this.Cpu = String.Empty;
				this.MaxClockSpeed = String.Empty;
				this.systemFirstBootDate = DateTime.MinValue;
				dtSysInfoMainConstructor(Model, SerialNum, Stag, Cpu, MaxClockSpeed, systemFirstBootDate);
			}
			public dtSysInfo(string SerialNum, string Stag, string systemFirstBootDate) {
				this.Model = String.Empty;
				this.ModelVersion = String.Empty;
				this.ModelVendor = String.Empty;
				this.ModelName = String.Empty;
				this.SerialNum = String.Empty;
				this.SurSerialNum = String.Empty;
				this.Stag = String.Empty;
				this.Cpu = String.Empty;
				this.MaxClockSpeed = String.Empty;
				this.systemFirstBootDate = DateTime.MinValue;
				dtSysInfoMainConstructor(String.Empty, SerialNum, Stag, String.Empty, String.Empty, systemFirstBootDate);
			}
			#region helpconstructor
			/// <summary>
			/// Fills fields from the arguments, then from WMI. A non-empty Model argument is kept,
			/// and Cpu and MaxClockSpeed arguments are taken only before version 6. Above version
			/// 6, SurSerialNum is read or created through InternalGuid. A boot date that does not
			/// parse becomes MinValue and is then replaced by the OS InstallDate.
			/// </summary>
			internal void dtSysInfoMainConstructor(string Model, string SerialNum, string Stag, string Cpu, String MaxClockSpeed, String systemFirstBootDate) {
				if (!String.IsNullOrEmpty(Model))
					this.Model = Model;
				this.SerialNum = SerialNum;
				this.Stag = Stag;
				if (globalData.Version < 6.0) {
					if (!String.IsNullOrEmpty(Cpu))
						this.Cpu = Cpu;
					if (!String.IsNullOrEmpty(MaxClockSpeed))
						this.MaxClockSpeed = MaxClockSpeed;
				}
				if (globalData.Version > 6.0) {
					SurSerialNum = InternalGuid.GetOrSetGUID();
				}

				bool parsed;
				DateTime dt;
				parsed = DateTime.TryParse(systemFirstBootDate, out dt);
				if (parsed)
					this.systemFirstBootDate = dt;
				else
					this.systemFirstBootDate = DateTime.MinValue;

				using (ManagementObjectSearcher surSearcher = new ManagementObjectSearcher()) {
					if (String.IsNullOrEmpty(this.Cpu) || String.IsNullOrEmpty(this.MaxClockSpeed) || this.Cpu != "unknown" || this.MaxClockSpeed != "unknown") {
						surSearcher.Query.QueryString = "select * from Win32_Processor";
						// If several processors are returned, the values of the last one remain.
						foreach (ManagementObject oReturn in surSearcher.Get()) {
							this.Cpu = (string)(oReturn["Name"]);
							this.MaxClockSpeed = Convert.ToString((uint)oReturn["MaxClockSpeed"]);
						}
						this.Cpu.Trim();
						this.MaxClockSpeed.Trim();
					}

					// When this block runs, Model is rebuilt from vendor, name and version joined
					// with a space and a vertical bar, replacing any value passed in.
					if (String.IsNullOrEmpty(Model) || Model != "unknown") {
						surSearcher.Query.QueryString = "select * from Win32_ComputerSystemProduct";
						foreach (ManagementObject oReturn in surSearcher.Get()) {
							this.ModelVendor = (string)(oReturn["Vendor"]);
							this.ModelName = (string)(oReturn["Name"]);
							this.ModelVersion = (string)(oReturn["Version"]);
						}
						ModelVendor.Trim();
						ModelName.Trim();
						ModelVersion.Trim();
						this.Model = ModelVendor + " |" + ModelName + " |" + ModelVersion;
					}

					if (this.systemFirstBootDate == DateTime.MinValue) {

						surSearcher.Query.QueryString = "select * from Win32_OperatingSystem";
						foreach (ManagementObject oReturn in surSearcher.Get()) {
							string prop = oReturn.GetPropertyValue("InstallDate").ToString();
							// InstallDate is a CIM datetime string, converted by
							// ManagementDateTimeConverter.
							this.systemFirstBootDate = ManagementDateTimeConverter.ToDateTime(prop);
						}
					}
				}
			}
#endregion
			/// <summary>
			/// Copies every field of FromSysInfo.
			/// </summary>
			internal void CopySysInfo (dtSysInfo FromSysInfo) {
				this.Model = FromSysInfo.Model;
				this.ModelName = FromSysInfo.ModelName;
				this.ModelVendor = FromSysInfo.ModelVendor;
				this.ModelVersion = FromSysInfo.ModelVersion;
				this.SerialNum = FromSysInfo.SerialNum;
				this.SurSerialNum = FromSysInfo.SurSerialNum;
				this.Stag = FromSysInfo.Stag;
				this.Cpu = FromSysInfo.Cpu;
				this.MaxClockSpeed = FromSysInfo.MaxClockSpeed;
				this.systemFirstBootDate = FromSysInfo.systemFirstBootDate;
			}
			/// <summary>
			/// Reads /sysinfo/ options. Each argument is trimmed of trailing commas and spaces and
			/// lower-cased, so stored values are lower case. Matched arguments are removed from the
			/// returned list, which keeps the others in order. Example: /sysinfo/model=ABC, sets
			/// both Model and ModelVersion to abc. A boot date that DateTime.Parse rejects throws.
			/// </summary>
			public List<String> SetFromOptions(List<String> argList) {
				List<String> overflow = new List<String>();
				overflow.AddRange(argList);
				foreach (String arg in argList) {
					char[] charsToTrim = { ',', ' ' };
					string lowarg = arg.TrimEnd(charsToTrim).ToLower();

					if (lowarg.StartsWith(modelToken)) {
						this.Model = lowarg.Remove(0, modelToken.Length);
						this.ModelVersion = this.Model;
						overflow.Remove(arg);
						continue;
					}
					if (lowarg.StartsWith(serialNumToken)) {
						this.SerialNum = lowarg.Remove(0, serialNumToken.Length);
						overflow.Remove(arg);
						continue;
					}
					if (lowarg.StartsWith(stagToken)) {
						this.Stag = lowarg.Remove(0, stagToken.Length);
						overflow.Remove(arg);
						continue;
					}
					if (lowarg.StartsWith(cpuToken)) {
						this.Cpu = lowarg.Remove(0, cpuToken.Length);
						overflow.Remove(arg);

						continue;
					}
					if (lowarg.StartsWith(maxClockSpeedToken)) {
						this.MaxClockSpeed = lowarg.Remove(0, maxClockSpeedToken.Length);
						overflow.Remove(arg);

						continue;
					}
					if (lowarg.StartsWith(systemFirstBootDateToken)) {
						this.systemFirstBootDate = DateTime.Parse(lowarg.Remove(0, systemFirstBootDateToken.Length));
						overflow.Remove(arg);
						continue;
					}
				}
				return overflow;
			}
		}

		#region config
		/// <summary>
		/// Output configuration: per-type upload flags, the directory and file names of the
		/// summaries, and the DPTF and hot-process writers shared across sample files.
		/// </summary>
		public class dtConfigInfo {
			/// <summary>
			/// Grant-style flags use -1 for NoGrant, 0 for Request and 1 for Grant, so Request is
			/// also the default value of such a field.
			/// </summary>
			public enum RequestPeerReptFlag { NoGrant = -1, Request = 0, Grant = 1 }
			public enum SaveAsPreviousFlag { Yes, No }
			public enum SaveDatForUploadFlag { NoGrant = -1, Request = 0, Grant = 1 }
			public enum SaveDtreeFlag { Yes, No }
			public enum SaveForUploadFlag { Yes, No }

			public SaveDtreeFlag SaveDtrees;
			public SaveForUploadFlag SaveForUpload;
			public SaveForUploadFlag SaveDtForUpload;
			public SaveForUploadFlag SaveUrForUpload;
			public SaveForUploadFlag SavePlistForUpload;
			public SaveForUploadFlag SaveTdtForUpload;
			public SaveForUploadFlag SaveV5TdtForUpload;
			public SaveAsPreviousFlag SaveAsPrevious;
			public SaveDatForUploadFlag SaveDatForUpload;
			public RequestPeerReptFlag RequestPeerRept;
			public string FileBaseName;
			public string DirName;
			public string DtreeReptFileName;
			public string UserReptFileName;
			public string PeerReptFileName;
			public string SCPStatesFileName;
			public string WifiFileName;
			public string BattFileName;
			public string ThermFileName;
			public string FgndFileName;
			public string DiskTraceFileName;
			public string DeviceUseFileName;
			public string QnRFileName;
			public string ProcHotPLogFileName;
			public string FindWifiFiles;
			public string FindBattFiles;
			public string FindThermFiles;
			public string FindFgndFiles;
			public string FindDiskTraceFiles;
			public string FindDeviceUseFiles;
			public string FindQnRFiles;
			public string FindProcHotPLogFiles;
			public string DPTFFileName;
			public StreamWriter dptf_file;
			public string HOTPROCESSFileName;
			public StreamWriter hot_proc_file;
			public string ApFileName;
			public DateTime VersionDate;
			internal const string UnknownName = "UnknownName";
			/// <summary>
			/// Parsed whenever an instance is created; a BuildDate not in the standard format makes
			/// ParseExact throw, so construction fails.
			/// </summary>
			internal DateTime BuildDate = DateTime.ParseExact(globalData.BuildDate, AnalyzerStandardDateTimeFormat, CultureInfo.InvariantCulture);

			private static string pre = "/configinfo";
			private static string SaveForUploadToken = pre + "/saveforupload=";
			private static string SaveDtForUploadToken = pre + "/savedtforupload=";
			private static string SaveUrForUploadToken = pre + "/saveurforupload=";
			private static string SavePlistForUploadToken = pre + "/saveplistforupload=";
			private static string SaveTdtForUploadToken = pre + "/savetdtforupload=";
			private static string SaveV5TdtForUploadToken = pre + "/savev5tdtforupload=";
			private static string SaveDatForUploadToken = pre + "/savedatforupload=";
			private static string FileBaseNameToken = pre + "/filebasename=";

			/// <summary>
			/// Leaves Yes/No flags at their first member, Yes, grant-style flags at Request, and
			/// strings null.
			/// </summary>
			public dtConfigInfo() {
			}
			public dtConfigInfo(SaveDtreeFlag __SaveDtrees, SaveForUploadFlag __SaveForUpload, SaveAsPreviousFlag __SaveAsPrevious,
			                    SaveDatForUploadFlag __SaveDatForUpload, RequestPeerReptFlag __RequestPeerRept, string __FileBaseName) {
				SetdtConfigInfo(__SaveDtrees, __SaveForUpload, __SaveAsPrevious, __SaveDatForUpload, __RequestPeerRept, __FileBaseName);
			}
			/// <summary>
			/// Grants .dat upload and peer reports by default.
			/// </summary>
			public dtConfigInfo(SaveDtreeFlag __SaveDtrees, SaveForUploadFlag __SaveForUpload, SaveAsPreviousFlag __SaveAsPrevious, string __FileBaseName) {
				SaveDatForUpload = SaveDatForUploadFlag.Grant;
				RequestPeerRept = RequestPeerReptFlag.Grant;
				SetdtConfigInfo(__SaveDtrees, __SaveForUpload, __SaveAsPrevious, SaveDatForUpload, RequestPeerRept, __FileBaseName);
			}
			/// <summary>
			/// SaveForUpload fans out to the five per-type flags. The listed file names are reset
			/// to empty, ApFileName becomes AP.td5, and VersionDate takes the build date.
			/// </summary>
			internal void SetdtConfigInfo(SaveDtreeFlag __SaveDtrees, SaveForUploadFlag __SaveForUpload, SaveAsPreviousFlag __SaveAsPrevious,
			                              SaveDatForUploadFlag __SaveDatForUpload, RequestPeerReptFlag __RequestPeerRept, string __FileBaseName) {
				SaveDtrees = __SaveDtrees;
				if (__SaveForUpload == SaveForUploadFlag.Yes) {
					SaveDtForUpload = SaveForUploadFlag.Yes;
					SaveUrForUpload = SaveForUploadFlag.Yes;
					SavePlistForUpload = SaveForUploadFlag.Yes;
					SaveTdtForUpload = SaveForUploadFlag.Yes;
					SaveV5TdtForUpload = SaveForUploadFlag.Yes;
				} else {
					SaveDtForUpload = SaveForUploadFlag.No;
					SaveUrForUpload = SaveForUploadFlag.No;
					SavePlistForUpload = SaveForUploadFlag.No;
					SaveTdtForUpload = SaveForUploadFlag.No;
					SaveV5TdtForUpload = SaveForUploadFlag.No;
				}
				SaveAsPrevious = __SaveAsPrevious;
				SaveDatForUpload = __SaveDatForUpload;
				RequestPeerRept = __RequestPeerRept;
				FileBaseName = __FileBaseName;
				DirName = "";
				DtreeReptFileName = "";
				UserReptFileName = "";
				PeerReptFileName = "";
				SCPStatesFileName = "";
				WifiFileName = "";
				BattFileName = "";
				FindWifiFiles = "";
				FindBattFiles = "";
				ThermFileName = "";
				FindThermFiles = "";
				ApFileName = "AP.td5";
				VersionDate = BuildDate;
				DeviceUseFileName = "";
				DiskTraceFileName = "";
				QnRFileName = "";
				ProcHotPLogFileName = "";
				FindDiskTraceFiles = "";
				FindDeviceUseFiles = "";
				FindQnRFiles = "";
				FindProcHotPLogFiles = "";
			}
			/// <summary>
			/// Copies flags and names. Fields not assigned here, such as SaveForUpload, VersionDate
			/// and the DPTF and hot-process writers, keep this object's values.
			/// </summary>
			internal void CopyConfigInfo(dtConfigInfo __DtConfigInfo) {
				SaveDtrees = __DtConfigInfo.SaveDtrees;
				SaveDtForUpload = __DtConfigInfo.SaveDtForUpload;
				SaveUrForUpload = __DtConfigInfo.SaveUrForUpload;
				SaveTdtForUpload = __DtConfigInfo.SaveTdtForUpload;
				SaveV5TdtForUpload = __DtConfigInfo.SaveV5TdtForUpload;
				SavePlistForUpload = __DtConfigInfo.SavePlistForUpload;
				SaveAsPrevious = __DtConfigInfo.SaveAsPrevious;
				SaveDatForUpload = __DtConfigInfo.SaveDatForUpload;
				RequestPeerRept = __DtConfigInfo.RequestPeerRept;
				FileBaseName = __DtConfigInfo.FileBaseName;
				DirName = __DtConfigInfo.DirName;
				DtreeReptFileName = __DtConfigInfo.DtreeReptFileName;
				UserReptFileName = __DtConfigInfo.UserReptFileName;
				PeerReptFileName = __DtConfigInfo.PeerReptFileName;
				SCPStatesFileName = __DtConfigInfo.SCPStatesFileName;
				WifiFileName = __DtConfigInfo.WifiFileName;
				BattFileName = __DtConfigInfo.BattFileName;
				ThermFileName = __DtConfigInfo.ThermFileName;
				FgndFileName = __DtConfigInfo.FgndFileName;
				FindWifiFiles = __DtConfigInfo.FindWifiFiles;
				FindBattFiles = __DtConfigInfo.FindBattFiles;
				FindThermFiles = __DtConfigInfo.FindThermFiles;
				FindFgndFiles = __DtConfigInfo.FindFgndFiles;
				ApFileName = __DtConfigInfo.ApFileName;
				FindDiskTraceFiles = __DtConfigInfo.FindDiskTraceFiles;
				FindDeviceUseFiles = __DtConfigInfo.FindDeviceUseFiles;
			}
			/// <summary>
			/// Reads /configinfo/ options, applying only the first matching prefix per argument.
			/// yes or y sets a flag to Yes, and any other value sets No. The .dat option maps to
			/// Grant or NoGrant, never to Request. FileBaseName is stored lower-cased.
			/// </summary>
			public List<String> SetFromOptions(List<String> argList) {
				List<String> overflow = new List<String>();
				overflow.AddRange(argList);
				foreach (String arg in argList) {
					char[] charsToTrim = { ',', ' ' };
					string lowarg = arg.TrimEnd(charsToTrim).ToLower();
					if (lowarg.StartsWith(SaveForUploadToken)) {
						SetFlagYesNo(ref SaveForUpload, lowarg, SaveForUploadToken);
						overflow.Remove(arg);
					} else if (lowarg.StartsWith(SaveDtForUploadToken)) {
						SetFlagYesNo(ref SaveDtForUpload, lowarg, SaveDtForUploadToken);
						overflow.Remove(arg);
					} else if (lowarg.StartsWith(SaveUrForUploadToken)) {
						SetFlagYesNo(ref SaveUrForUpload, lowarg, SaveUrForUploadToken);
						overflow.Remove(arg);
					} else if (lowarg.StartsWith(SavePlistForUploadToken)) {
						SetFlagYesNo(ref SavePlistForUpload, lowarg, SavePlistForUploadToken);
						overflow.Remove(arg);
					} else if (lowarg.StartsWith(SaveTdtForUploadToken)) {
						SetFlagYesNo(ref SaveTdtForUpload, lowarg, SaveTdtForUploadToken);
						overflow.Remove(arg);
					} else if (lowarg.StartsWith(SaveV5TdtForUploadToken)) {
						SetFlagYesNo(ref SaveV5TdtForUpload, lowarg, SaveV5TdtForUploadToken);
						overflow.Remove(arg);
					} else if (lowarg.StartsWith(SaveDatForUploadToken)) {
						string value = lowarg.Remove(0, SaveDatForUploadToken.Length);
						if (value == "yes" || value == "y")
							SaveDatForUpload = SaveDatForUploadFlag.Grant;
						else
							SaveDatForUpload = SaveDatForUploadFlag.NoGrant;
						overflow.Remove(arg);
					} else if (lowarg.StartsWith(FileBaseNameToken)) {
						FileBaseName = lowarg.Remove(0, FileBaseNameToken.Length);
						overflow.Remove(arg);
					}
				}
				return overflow;
			}
			/// <summary>
			/// Returns the value text that follows the token.
			/// </summary>
			private string SetFlagYesNo(ref SaveForUploadFlag flag, string arg, string token) {
				string value = arg.Remove(0, token.Length);
				if (value == "yes" || value == "y")
					flag = SaveForUploadFlag.Yes;
				else
					flag = SaveForUploadFlag.No;
				return value;
			}
			/// <summary>
			/// Copies only directory and file-name fields, leaving every flag unchanged.
			/// </summary>
			internal void SetFileNames(dtConfigInfo newConf) {
				DirName = newConf.DirName;
				FileBaseName = newConf.FileBaseName;
				DtreeReptFileName = newConf.DtreeReptFileName;
				UserReptFileName = newConf.UserReptFileName;
				SCPStatesFileName = newConf.SCPStatesFileName;
				WifiFileName = newConf.WifiFileName;
				BattFileName = newConf.BattFileName;
				ThermFileName = newConf.ThermFileName;
				FgndFileName = newConf.FgndFileName;
				FindWifiFiles = newConf.FindWifiFiles;
				FindBattFiles = newConf.FindBattFiles;
				FindThermFiles = newConf.FindThermFiles;
				FindFgndFiles = newConf.FindFgndFiles;
				ApFileName = newConf.ApFileName;
				DeviceUseFileName = newConf.DeviceUseFileName;
				DiskTraceFileName = newConf.DiskTraceFileName;
				ProcHotPLogFileName = newConf.ProcHotPLogFileName;
				QnRFileName = newConf.QnRFileName;
				FindDiskTraceFiles = newConf.FindDiskTraceFiles;
				FindDeviceUseFiles = newConf.FindDeviceUseFiles;
				FindProcHotPLogFiles = newConf.FindProcHotPLogFiles;
				FindQnRFiles = newConf.FindQnRFiles;
			}
			/// <summary>
			/// Marks the outputs as unavailable when no output directory exists.
			/// </summary>
			internal void SetAllFileNamesUnknown() {
				DirName = UnknownName;
				FileBaseName = UnknownName;
				DtreeReptFileName = UnknownName;
				UserReptFileName = UnknownName;
				SCPStatesFileName = UnknownName;
				WifiFileName = UnknownName;
				BattFileName = UnknownName;
				FgndFileName = UnknownName;
				ThermFileName = UnknownName;
				FindBattFiles = UnknownName;
				FindWifiFiles = UnknownName;
				FindFgndFiles = UnknownName;
				FindThermFiles = UnknownName;
				ApFileName = UnknownName;
				FindDiskTraceFiles = UnknownName;
				FindDeviceUseFiles = UnknownName;
				FindProcHotPLogFiles = UnknownName;
				FindQnRFiles = UnknownName;
			}
			/// <summary>
			/// Joins with the platform separator, so an empty DirName yields a path that starts
			/// with the separator.
			/// </summary>
			public string FullPathname(string fileName) {
				return DirName + Path.DirectorySeparatorChar + fileName;
			}
		}
		#endregion

		#region C/P state summaries
		/// <summary>
		/// Per-day, per-instance accumulator for one C-state counter. Sum and count give the
		/// average, and _HistArr counts samples in ten 10-percent buckets.
		/// </summary>
		public class CStateData : IComparable<CStateData> {
			internal DateTime _Date;
			internal string _InstanceName;
			internal cpstateTypes _State;
			internal double _Sum;
			internal double[] _HistArr;
			internal int _HistSz;
			internal int _HistMod;
			internal double _nrSamples;
			public DateTime Date {
				get {
					return _Date;
				}
			}
			public string InstanceName {
				get {
					return _InstanceName;
				}
			}
			public cpstateTypes State {
				get {
					return _State;
				}
			}
			public double Sum {
				get {
					return _Sum;
				}
			}
			public double nrSamples {
				get {
					return _nrSamples;
				}
			}
			public double[] HistArr {
				get {
					return _HistArr;
				}
			}
			/// <summary>
			/// Orders by date, then instance name, then state, which is the order CData is written
			/// in.
			/// </summary>
			public int CompareTo(CStateData other) {
				if (_Date != other.Date)
					return _Date.CompareTo(other.Date);
				else if (_InstanceName != other.InstanceName)
					return _InstanceName.CompareTo(other.InstanceName);
				else if (_State != other.State)
					return _State.CompareTo(other.State);
				else
					return 0;
			}
			public CStateData() {
				_Date = DateTime.MinValue;
				_InstanceName = "";
				_State = cpstateTypes.cpUnknown;
				_Sum = 0;
				_nrSamples = 0;
				_HistSz = 10;
				_HistMod = 100 / _HistSz;
				_HistArr = new double[_HistSz];
				for (int i = 0; i < _HistArr.Length; i++)
					_HistArr[i] = 0;
			}
			public CStateData(DateTime SummaryDate, string Name, cpstateTypes cpType) {
				_Date = SummaryDate;
				_InstanceName = Name;
				_State = cpType;
				_Sum = 0;
				_nrSamples = 0;
				_HistSz = 10;
				_HistMod = 100 / _HistSz;
				_HistArr = new double[_HistSz];
				for (int i = 0; i < _HistArr.Length; i++)
					_HistArr[i] = 0;
			}
			/// <summary>
			/// The bucket is the integer part divided by 10, so 37.8 gives 37 / 10 = 3. Values of
			/// 100 or more go to the last bucket and negative values to the first.
			/// </summary>
			public void AddSample(double val) {
				_Sum += val;
				_nrSamples++;
				int index = (int)val / _HistMod;
				if (val >= 100)
					index = _HistArr.Length - 1;
				if (val < 0)
					index = 0;
				if (index >= 0 && index < _HistArr.Length)
					_HistArr[index]++;
				else
					globalData.addmsg("Warning: CState:AddSample: Invalid Hist Index. Ignoring. val=" + val.ToString() + " index=" + index.ToString());
			}
		}

		/// <summary>
		/// Per-day, per-instance counts of how often each P-state frequency value was seen.
		/// </summary>
		internal class PStateHistNode : IComparable<PStateHistNode> {
			internal DateTime _Date;
			internal string _InstanceName;
			internal cpstateTypes _State;
			internal List<pstatenode> _PNodes;
			public DateTime Date {
				get {
					return _Date;
				}
			}
			public string InstanceName {
				get {
					return _InstanceName;
				}
			}
			public cpstateTypes State {
				get {
					return _State;
				}
			}
			public List<pstatenode> PNodes {
				get {
					return _PNodes;
				}
			}
			public int CompareTo(PStateHistNode other) {
				if (_Date != other.Date)
					return _Date.CompareTo(other.Date);
				else if (_InstanceName != other.InstanceName)
					return _InstanceName.CompareTo(other.InstanceName);
				else if (_State != other.State)
					return _State.CompareTo(other.State);
				else
					return 0;
			}
			public PStateHistNode() {
				_Date = DateTime.MinValue;
				_InstanceName = "";
				_State = cpstateTypes.cpUnknown;
				_PNodes = null;
			}
			public PStateHistNode(DateTime pdatetime, string instance, cpstateTypes cpT) {
				// Only P-state nodes are allowed; any other type is logged and throws.
				if (cpT != cpstateTypes.cpP) {
					globalData.addmsg("PStateHistNode: Invalid State Type.");
					throw new Exception("PStateHistNode: Invalid State type.");
				}
				_Date = pdatetime;
				_InstanceName = instance;
				_State = cpT;
				_PNodes = new List<pstatenode>();
			}
			public PStateHistNode(DateTime pdatetime, string instance, double pname) {
				pstatenode node = new pstatenode(pname);
				_Date = pdatetime;
				_InstanceName = instance;
				_PNodes = new List<pstatenode>();
				_PNodes.Add(node);
			}
			/// <summary>
			/// Samples for another date or instance are logged and ignored. Frequencies are matched
			/// by exact equality, and an unseen one gets its own node.
			/// </summary>
			public void AddSample(DateTime SampleDate, string instance, double pname) {
				if (SampleDate != _Date) {
					globalData.addmsg("Warning: PState:AddSample: Invalid Sample Date. Ignoring.");
					return;
				}
				if (instance != _InstanceName) {
					globalData.addmsg("Warning: PState:AddSample: Invalid Instance Name. Ignoring.");
					return;
				}
				if (_PNodes == null)
					_PNodes = new List<pstatenode>();
				pstatenode node = _PNodes.Find(psn => psn.PState == pname);
				if (node == null) {
					node = new pstatenode(pname);
					_PNodes.Add(node);
				}
				node.AddSample();
			}
			/// <summary>
			/// Returns 0 when the value never occurred.
			/// </summary>
			public double getNrSamples(double pstate_val) {
				pstatenode node = _PNodes.Find(psn => psn.PState == pstate_val);
				if (node == null)
					return 0;
				return node.nrSamples;
			}
			/// <summary>
			/// Returns the stored value, or 0 when it is absent, so a stored frequency of 0 looks
			/// absent. SaveSummaries treats 0 as no samples.
			/// </summary>
			public double getPStateVal(double pstate_val) {
				pstatenode node = _PNodes.Find(psn => psn.PState == pstate_val);
				if (node == null)
					return 0;
				return node.PState;
			}
			/// <summary>
			/// Sorts by frequency value.
			/// </summary>
			internal class pstatenode : IComparable<pstatenode> {
				private double _PState;
				private double _nrSamples;
				public double PState {
					get {
						return _PState;
					}
				}
				public double nrSamples {
					get {
						return _nrSamples;
					}
				}
				public int CompareTo(pstatenode other) {
					return _PState.CompareTo(other.PState);
				}
				public pstatenode() {
					_PState = 0;
					_nrSamples = 0;
				}
				public pstatenode(double p) {
					_PState = p;
					_nrSamples = 0;
				}
				public void AddSample() {
					_nrSamples++;
				}
			}
		}

		/// <summary>
		/// Collects the C1, C2 and C3 values of each instance at one sample time, so CPStateSummary
		/// can derive C0.
		/// </summary>
		public class c1c2c3samples {
			private int Valid;
			public DateTime SampleDatetime;
			public List<c1c2c3internal> S;
			public c1c2c3samples() {
				Valid = 0;
				SampleDatetime = DateTime.MinValue;
				S = new List<c1c2c3internal>();
			}
			// returns 0 if the sample belongs to another time, 2 when every instance has C1, C2 and C3, else 1
			public int AddCSample(DateTime date, string inst, cpstateTypes state, double value) {
				// Valid 1 means the set is bound to SampleDatetime; a value for another time
				// returns 0 without being stored.
				if (Valid == 1 && SampleDatetime != date)
					return 0;
				if (Valid == 0) {
					Valid = 1;
					SampleDatetime = date;
				}
				c1c2c3internal entry = S.Find(cst => cst.InstanceName == inst);
				if (entry == null) {
					entry = new c1c2c3internal(inst);
					S.Add(entry);
				}
				entry.AddSample(inst, state, value);
				// The set is complete when every instance seen so far has all three values.
				// Example: once instance 0 has reported C1, C2 and C3, and before instance 1
				// appears, the set is already complete and 2 is returned.
				int complete = 1;
				for (int i = 0; i < S.Count; i++) {
					if (S[i].nrC != 3) {
						complete = 0;
						break;
					}
				}
				if (complete == 1)
					return 2;
				return 1;
			}
			/// <summary>
			/// Unbinds the time and drops all instance entries.
			/// </summary>
			public void Clear() {
				Valid = 0;
				SampleDatetime = DateTime.MinValue;
				if (S == null)
					return;
				S.Clear();
			}
			public class c1c2c3internal {
				public string InstanceName;
				public int nrC;
				public double C1val;
				public double C2val;
				public double C3val;
				public c1c2c3internal() {
					InstanceName = "";
					nrC = 0;
					C1val = -1;
					C2val = -1;
					C3val = -1;
				}
				public c1c2c3internal(string inst) {
					InstanceName = inst;
					nrC = 0;
					C1val = -1;
					C2val = -1;
					C3val = -1;
				}
				/// <summary>
				/// Only the first value of each state counts; -1 marks an unset value.
				/// </summary>
				public void AddSample(string inst, cpstateTypes state, double val) {
					if (inst != InstanceName)
						return;
					if (state == cpstateTypes.cpC1 && C1val == -1) {
						C1val = val;
						nrC++;
					}
					if (state == cpstateTypes.cpC2 && C2val == -1) {
						C2val = val;
						nrC++;
					}
					if (state == cpstateTypes.cpC3 && C3val == -1) {
						C3val = val;
						nrC++;
					}
				}
			}
		}

		/// <summary>
		/// Builds and writes the C- and P-state summary. ComputeSummaries fills the per-day lists
		/// from samples, and SaveSummaries writes them as comma-separated sections.
		/// </summary>
		public class CPStateSummary {
			internal List<CStateData> CData;
			internal List<PStateHistNode> PData;
			internal List<string> C_InstanceNames;
			internal List<double> P_States;
			internal List<string> P_InstanceNames;
			internal int CHistSz;
			public CPStateSummary() {
				CData = new List<CStateData>();
				PData = new List<PStateHistNode>();
				C_InstanceNames = new List<string>();
				P_States = new List<double>();
				P_InstanceNames = new List<string>();
				CHistSz = 10;
			}
			/// <summary>
			/// Walks every sample of the sample files; a sample's time is its file start plus its
			/// timestamp in seconds, and the date part picks the day bucket. Busy, idle and C1–C3
			/// readings go to CStateData. C1–C3 also go to S123, and each complete instance gets C0
			/// = 100 − (C1 + C2 + C3), so 20, 30 and 10 give 40. P readings count frequency values
			/// per day and instance.
			/// </summary>
			internal void ComputeSummaries(List<filesamples_t> filesamples) {
				c1c2c3samples S123 = new c1c2c3samples();
				S123.Clear();
				int nfiles = filesamples.Count;
				for (int f = 0; f < nfiles; f++) {
					if (filesamples[f].file_is_summary)
						continue;
					for (int n = 0; n < filesamples[f].samples.Count; n++) {
						Sample smp = filesamples[f].samples[n];
						DateTime sampleTime = filesamples[f].starttime;
						sampleTime = sampleTime.AddSeconds(smp.timestamp);
						DateTime SummaryDateTime = sampleTime.Date;
						for (int t = 0; smp.cpstates_ctrvals != null && t < smp.cpstates_ctrvals.Count; t++) {
							cpstate_ctrSample cpCtr = smp.cpstates_ctrvals[t];
							if (cpCtr.cpType == cpstateTypes.cpBusy || cpCtr.cpType == cpstateTypes.cpIdle ||
								cpCtr.cpType == cpstateTypes.cpC1 || cpCtr.cpType == cpstateTypes.cpC2 ||
								cpCtr.cpType == cpstateTypes.cpC3) {
								if (CData == null)
									CData = new List<CStateData>();
								CStateData cdata = CData.Find(csd => csd.Date == SummaryDateTime && csd.InstanceName == cpCtr.cpInstance && csd.State == cpCtr.cpType);
								if (cdata == null) {
									cdata = new CStateData(SummaryDateTime, cpCtr.cpInstance, cpCtr.cpType);
									CData.Add(cdata);
								}
								cdata.AddSample(cpCtr.val);
								if (!C_InstanceNames.Contains(cpCtr.cpInstance))
									C_InstanceNames.Add(cpCtr.cpInstance);
								if (cpCtr.cpType == cpstateTypes.cpC1 || cpCtr.cpType == cpstateTypes.cpC2 || cpCtr.cpType == cpstateTypes.cpC3) {
									int result = S123.AddCSample(sampleTime, cpCtr.cpInstance, cpCtr.cpType, cpCtr.val);
									// A reading for a new time discards the incomplete set, and
									// that reading is not carried into a new set.
									if (result == 0) {
										S123.Clear();
									} else if (result == 2) {
										// all instances have C1, C2 and C3: derive C0
										for (int lidx = 0; lidx < S123.S.Count; lidx++) {
											double c0val = 100 - (S123.S[lidx].C1val + S123.S[lidx].C2val + S123.S[lidx].C3val);
											if (CData == null)
												CData = new List<CStateData>();
											CStateData c0data = CData.Find(csd => csd.Date == S123.SampleDatetime.Date && csd.InstanceName == S123.S[lidx].InstanceName && csd.State == cpstateTypes.cpC0);
											if (c0data == null) {
												c0data = new CStateData(S123.SampleDatetime.Date, S123.S[lidx].InstanceName, cpstateTypes.cpC0);
												CData.Add(c0data);
											}
											c0data.AddSample(c0val);
											if (!C_InstanceNames.Contains(cpCtr.cpInstance))
												C_InstanceNames.Add(cpCtr.cpInstance);
										}
										S123.Clear();
									}
								}
							} else if (cpCtr.cpType == cpstateTypes.cpP) {
								if (PData == null)
									PData = new List<PStateHistNode>();
								PStateHistNode pdata = PData.Find(psh => psh.Date == SummaryDateTime && psh.InstanceName == cpCtr.cpInstance);
								if (pdata == null) {
									pdata = new PStateHistNode(SummaryDateTime, cpCtr.cpInstance, cpCtr.cpType);
									PData.Add(pdata);
								}
								pdata.AddSample(SummaryDateTime, cpCtr.cpInstance, cpCtr.val);
								if (!P_InstanceNames.Contains(cpCtr.cpInstance))
									P_InstanceNames.Add(cpCtr.cpInstance);
								if (!P_States.Contains(cpCtr.val))
									P_States.Add(cpCtr.val);
							}
						}
					}
				}
				// Sorting fixes the output order of rows, columns and frequency nodes.
				C_InstanceNames.Sort();
				P_InstanceNames.Sort();
				P_States.Sort();
				CData.Sort();
				PData.Sort();
				for (int i = 0; i < PData.Count; i++) {
					PData[i].PNodes.Sort();
				}
			}
			/// <summary>
			/// Writes the version, header, C-state averages with histograms, P-state histograms and
			/// appended S-state events to the SCP states file in DirName. If TDT upload is on, the
			/// file is then moved into the upload directory. Errors in the outer block are logged
			/// and end the writing.
			/// </summary>
			public void SaveSummaries(dtConfigInfo DtConfig, dtSysInfo MySysInfo, DateTime RequestedIntervalStart, DateTime RequestedIntervalEnd) {
				string summaryPath = DtConfig.DirName + "\\" + DtConfig.SCPStatesFileName;
				StreamWriter sw = null;
				try {
					sw = new StreamWriter(new FileStream(summaryPath, FileMode.OpenOrCreate, FileAccess.ReadWrite), new UTF8Encoding());
					sw.WriteLine("[VersionDate]");
					sw.WriteLine("{0}", DtConfig.VersionDate.ToString(AnalyzerStandardDateTimeFormat));
					sw.WriteLine("[Header]");
					sw.WriteLine("{0},{1},{2},{3},{4}", "Num", "Model", "MaxClockSpeed", "IntervalStart", "IntervalEnd");
					sw.WriteLine("{0},{1},{2},{3},{4}", MySysInfo.SerialNum, MySysInfo.Model, MySysInfo.MaxClockSpeed,
								 RequestedIntervalStart.ToString(AnalyzerStandardDateTimeFormat),
								 RequestedIntervalEnd.ToString(AnalyzerStandardDateTimeFormat));
					sw.WriteLine("[CStateAverages]");
					sw.Write("{0},{1},{2},{3},{4}", "Date", "Instance", "State", "nrSamples", "Average");
					for (int h = 0; h < CHistSz; h++)
						sw.Write(",{0}{1}", "nrS", h);
					sw.WriteLine();
					// The average is Sum / nrSamples, followed by the ten histogram counts.
					for (int t = 0; t < CData.Count; t++) {
						sw.Write("{0},{1},{2},{3},{4}", CData[t].Date.ToString("MM/dd/yyyy"), CData[t].InstanceName, CData[t].State,
								 CData[t].nrSamples, CData[t].Sum / CData[t].nrSamples);
						for (int h = 0; h < CData[t].HistArr.Length; h++)
							sw.Write(",{0}", CData[t].HistArr[h]);
						sw.WriteLine();
					}
					// With up to 30 distinct frequencies, each is written as its own value,count
					// pair.
					int maxPStates = 30;
					// MaxClockSpeed must be numeric text. Otherwise Convert throws, and the outer
					// catch ends the summary before the P-state section.
					int maxClock = Convert.ToInt32(MySysInfo.MaxClockSpeed);
					if (P_States.Count <= maxPStates) {
						sw.WriteLine("[PStateHistograms]");
						sw.Write("{0},{1},{2}", "Date", "Instance", "State");
						for (int k = 0; k < P_States.Count; k++)
							sw.Write(",{0},{1}", P_States[k], P_States[k]);
						sw.WriteLine();
						for (int n = 0; n < PData.Count; n++) {
							sw.Write("{0},{1},{2}", PData[n].Date.ToString("MM/dd/yyyy"), PData[n].InstanceName, PData[n].State);
							for (int k = 0; k < P_States.Count; k++) {
								double nr = PData[n].getNrSamples(P_States[k]);
								double pval = PData[n].getPStateVal(P_States[k]);
								// A stored value that differs from the column's value is counted
								// as 0.
								if (pval != 0 && pval != P_States[k]) {
									globalData.addmsg("Warning: P_STATE value mismatch ignoring");
									nr = 0;
								}
								if (pval == 0)
									nr = 0;
								sw.Write(",{0},{1}", P_States[k], nr);
							}
							sw.WriteLine();
						}
					} else {
						// too many P states: group the ones between the lowest and the max clock speed
						double lowest = P_States[0];
						// With more than 30 frequencies, the lowest state and the top state get
						// their own columns; the top is the max clock speed, or the largest
						// frequency if that is smaller. States in between are grouped step at a
						// time, step = middle count / 27 when the middle count exceeds 27, so 60
						// middle states give step 2. All states above the top share one final
						// column.
						double highest = maxClock;
						if (highest > P_States[P_States.Count - 1])
							highest = P_States[P_States.Count - 1];
						int nmiddle = 0;
						int step = 1;
						for (int k = 0; k < P_States.Count; k++) {
							if (P_States[k] > lowest && P_States[k] < highest)
								nmiddle++;
						}
						if (nmiddle > maxPStates - 3) {
							step = nmiddle / (maxPStates - 3);
						}
						sw.WriteLine("[PStateHistograms]");
						sw.Write("{0},{1},{2}", "Date", "Instance", "State");
						for (int k = 0; k < P_States.Count; k++) {
							// A column starts at each middle state whose index k satisfies (k − 1)
							// % step == 0. The first state above the top writes the column for the
							// largest frequency and ends the header.
							if (P_States[k] == lowest || P_States[k] == highest) {
								sw.Write(",{0},{1}", P_States[k], P_States[k]);
							} else if (P_States[k] < highest) {
								if ((k - 1) % step == 0)
									sw.Write(",{0},{1}", P_States[k], P_States[k]);
							} else {
								sw.Write(",{0},{1}", P_States[P_States.Count - 1], P_States[P_States.Count - 1]);
								break;
							}
						}
						sw.WriteLine();
						// Each row accumulates counts into the open bucket until the next bucket
						// start, writing the previous bucket first. The open bucket is also
						// written when the top state is reached and at the end of the row, and
						// states above the top sum into the final bucket.
						for (int n = 0; n < PData.Count; n++) {
							sw.Write("{0},{1},{2}", PData[n].Date.ToString("MM/dd/yyyy"), PData[n].InstanceName, PData[n].State);
							double bucketSamples = 0;
							double bucketState = 0;
							double writtenState = 0;
							for (int k = 0; k < P_States.Count; k++) {
								double nr = PData[n].getNrSamples(P_States[k]);
								double pval = PData[n].getPStateVal(P_States[k]);
								if (pval != 0 && pval != P_States[k]) {
									globalData.addmsg("Warning: P_STATE value mismatch ignoring");
									nr = 0;
								}
								if (pval == 0)
									nr = 0;
								if (P_States[k] == lowest) {
									sw.Write(",{0},{1}", P_States[k], nr);
								} else if (P_States[k] < highest) {
									if ((k - 1) % step == 0) {
										if (writtenState != bucketState) {
											sw.Write(",{0},{1}", bucketState, bucketSamples);
											writtenState = bucketState;
										}
										bucketSamples = nr;
										bucketState = P_States[k];
									} else {
										bucketSamples += nr;
									}
								} else if (P_States[k] == highest) {
									if (writtenState != bucketState) {
										sw.Write(",{0},{1}", bucketState, bucketSamples);
										writtenState = bucketState;
									}
									sw.Write(",{0},{1}", P_States[k], nr);
								} else {
									if (writtenState == bucketState)
										bucketSamples = nr;
									else
										bucketSamples += nr;
									bucketState = P_States[k];
								}
							}
							if (writtenState != bucketState) {
								sw.Write(",{0},{1}", bucketState, bucketSamples);
							}
							sw.WriteLine();
						}
					}
					// S-state events are copied from sstates.sdt in the same directory. A missing
					// file logs a warning, and the rest of the summary is still kept.
					string sstatesPath = DtConfig.DirName + "\\sstates.sdt";
					try {
						sw.WriteLine("[SStatesEvents]");
						StreamReader sr = File.OpenText(sstatesPath);
						if (sr != null) {
							string line = "";
							while ((line = sr.ReadLine()) != null) {
								sw.WriteLine(line);
							}
							sr.Close();
						}
					} catch (Exception e) {
						globalData.addmsg("Warning: Exception while appending S-State summary. Src: <" + summaryPath + ">; Dst:<" + sstatesPath + ">: " + e.Message);
					}
					sw.Close();
				} catch (Exception e) {
					globalData.addmsg("Warning: Exception writing S, C, P States Summary to file: <" + summaryPath + ">. Exception: <" + e.Message + ">.");
				} finally {
					if (sw != null) {
						try {
							sw.Close();
						} catch (Exception e) {
							globalData.addmsg("Warning: Exception in closing S, C, P States Summary file: <" + summaryPath + ">. Exception: <" + e.Message + ">.");
						}
					}
				}
				// File.Move fails if the target already exists; that failure is logged and the
				// summary stays in DirName.
				if (DtConfig.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes) {
					try {
						DirectoryInfo uploadDir = new DirectoryInfo(Path.Combine(DtConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR));
						if (!uploadDir.Exists)
							uploadDir.Create();
						File.Move(summaryPath, Path.Combine(DtConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR, DtConfig.SCPStatesFileName));
					} catch (Exception e) {
						globalData.addmsg("Warning: Exception copying S, C, P States Summary file: <" + summaryPath + "> to file: <" +
										  Path.Combine(DtConfig.DirName, DtScpWifiConfigSetup.UPLOAD_DIR, DtConfig.SCPStatesFileName) +
										  ">. Exception: <" + e.Message + ">.");
					}
				}
			}
		}
		#endregion

		#region SampleIterator class
		/// <summary>
		/// Fixed-size circular buffer with an odd size. Logical index 0 is the oldest element,
		/// curidx is a logical cursor, and Middle is size / 2, so 1 for size 3.
		/// </summary>
		internal class Window<T> {
			private T[] elements;
			private int lastidx, firstidx, curidx, mididx, size;

			internal int Size {
				get {
					return size;
				}
			}
			/// <summary>
			/// Maps a logical index to a storage slot: size 3 with firstidx 2 maps 0, 1 and 2 to
			/// slots 2, 0 and 1.
			/// </summary>
			internal T this[int item] {
				get {
					if (item < 0 || item >= size)
						throw new Exception("Window index out of range");
					int i = (firstidx + item) % size;
					return elements[i];
				}
			}
			internal T CurElem {
				get {
					return this[curidx];
				}
			}
			internal int Current {
				get {
					return curidx;
				}
			}
			internal int Middle {
				get {
					return mididx;
				}
			}

			internal Window(int wsize) {
				// An odd size of at least 1 guarantees a single middle position.
				if (wsize < 1 || ((wsize & 0x01) == 0)) throw new Exception("Window size error");
				size = wsize;
				elements = new T[wsize];
				lastidx = 0;
				firstidx = 0;
				curidx = -1;
				mididx = wsize >> 1;
			}
			/// <summary>
			/// Appends during the initial fill, before any Advance.
			/// </summary>
			internal void Fill(ref T elem) {
				if (lastidx > size) throw new Exception("Window overflow");
				elements[lastidx++] = elem;
			}
			/// <summary>
			/// Overwrites the oldest slot with elem, rotates the start by one, and moves the cursor
			/// forward until it reaches the middle. With size 1 the single slot is replaced each
			/// time and the cursor stays on it, so CurElem is the element just added.
			/// </summary>
			internal void Advance(ref T elem) {
				lastidx %= size;
				elements[lastidx] = elem;
				lastidx++;
				firstidx++; firstidx %= size;
				if (curidx < mididx) curidx++;
			}
			/// <summary>
			/// Moves only the cursor, without inserting, at the edges of a file where the window
			/// does not slide.
			/// </summary>
			internal void Advance() {
				if (!(curidx < size)) throw new Exception("Window index out of range");
				curidx++;
			}
			/// <summary>
			/// Resets the positions for a new file; the stored elements are overwritten by the next
			/// fill.
			/// </summary>
			internal void Clear() {
				lastidx = 0;
				firstidx = 0;
				curidx = -1;
			}
		}
		/// <summary>
		/// Base for the analysis passes. isamples walks each file separately through a window and
		/// calls the subclass's AtSample once per sample, with window.CurElem holding the visited
		/// sample and its durations.
		/// </summary>
		internal abstract class SampleIterator {
			internal bool newFile;
			internal DateTime filestart;
			/// <summary>
			/// ctrDuration is the seconds since the previous sample, and procDuration the seconds
			/// since the last sample with process data. Both are 0 for a file's first sample.
			/// </summary>
			internal struct welem {
				internal Sample sample;
				internal double ctrDuration;
				internal double procDuration;
			}
			internal Window<welem> window;
			internal SampleIterator(int wsize) {
				window = new Window<welem>(wsize);
			}
			/// <summary>
			/// Window of 1: every sample is visited without neighbours.
			/// </summary>
			internal SampleIterator() {
				window = new Window<welem>(1);
			}
			internal void isamples(List<filesamples_t> filesamples) {
				// iterate through samples
				int nfsamples = filesamples.Count;
				// Windows never span files. Each file starts with a cleared window and newFile
				// set, and a file with fewer samples than the window, such as any summary file, is
				// skipped.
				for (int i = 0; i < nfsamples; i++) {
					window.Clear();
					newFile = true;
					filestart = filesamples[i].starttime;
					List<Sample> tsamples = filesamples[i].samples;
					if (tsamples.Count < window.Size)
						continue; // not enough samples in this file

					// fill the elements of window
					double lasttimestamp = tsamples[0].timestamp;
					double proclasttime = tsamples[0].timestamp;
					// Larger windows are prefilled with the file's first Size samples and their
					// durations.
					if (window.Size > 1) {
						for (int j = 0; j < window.Size; j++) {
							welem w;
							w.ctrDuration = (tsamples[j].timestamp - lasttimestamp);
							w.procDuration = (tsamples[j].timestamp - proclasttime);
							w.sample = tsamples[j];
							window.Fill(ref w);
							lasttimestamp = tsamples[j].timestamp;
							if (tsamples[j].procs != null)
								proclasttime = tsamples[j].timestamp;
						}
					}
					lasttimestamp = tsamples[0].timestamp;
					// Window of 1: each sample is pushed and visited in turn.
					if (window.Size == 1) {
						for (int j = 0; j < tsamples.Count; j++) {
							welem w;
							w.ctrDuration = (tsamples[j].timestamp - lasttimestamp);
							w.procDuration = (tsamples[j].timestamp - proclasttime);
							w.sample = tsamples[j];
							window.Advance(ref w);
							this.AtSample();
							lasttimestamp = tsamples[j].timestamp;
							if (tsamples[j].procs != null)
								proclasttime = tsamples[j].timestamp;
							newFile = false;
						}
					} else {
						// For the first and last Middle samples the cursor only moves; for the
						// others, a new element with its durations is pushed. AtSample runs once
						// for every sample of the file.
						for (int j = 0; j < tsamples.Count; j++) {
							if (j < window.Middle || j >= tsamples.Count - window.Middle) {
								window.Advance();
								lasttimestamp = window.CurElem.sample.timestamp;
							} else {
								welem w;
								w.ctrDuration = (tsamples[j].timestamp - lasttimestamp);
								w.procDuration = (tsamples[j].timestamp - proclasttime);
								lasttimestamp = tsamples[j].timestamp;
								if (tsamples[j].procs != null)
									proclasttime = tsamples[j].timestamp;
								w.sample = tsamples[j];
								window.Advance(ref w);
							}
							this.AtSample();
							newFile = false;
						}
					}
				}
			}
			/// <summary>
			/// Per-sample handler of each pass. It reads window.CurElem and, in windowed passes,
			/// the neighbouring elements through the indexer.
			/// </summary>
			internal abstract void AtSample();
		}
		#endregion
	}
}
