/*
 * Builds daily histograms of memory counters from a stream of samples and writes them to a
 * comma-separated sectioned file at the end. The constructor fixes the reporting interval and
 * registers three histograms, each a HistogramList that starts a new Histogram or
 * MultiCountersHistogram per calendar day. Callers push each sample through
 * FeedInSampleLikeDataStreamForHistograms, and may push it through
 * FeedInSampleLikeDataStreamForEvents, which tracks runs of in-window values per counter and
 * appends each finished run to EventSummaryFile. CloseEventDetector must come last: it writes
 * every collected histogram into one TDT file named after the interval end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Intel.SUR.Common;
using System.IO;



namespace Analyzer
{
	/// <summary>
	/// Every public entry point catches its own exceptions and appends a warning to Msgs instead of
	/// throwing, so callers must inspect Msgs to learn of failures.
	/// </summary>
	public class SampleScanner
	{
		internal string EventSummaryFile = null;
		/// <summary>
		/// The slashes and colons are escaped so they print literally rather than being replaced by
		/// the current culture's date and time separators.
		/// </summary>
		internal const string StandardDateTimeFormat = "MM\\/dd\\/yyyy HH\\:mm\\:ss";
		internal List<string> Msgs;

		/// <summary>
		/// Union of every counter name used by any histogram; both feed methods drop samples whose
		/// counter is not in it.
		/// </summary>
		public HashSet<string> AllCountersSet;
		public Dictionary<string, SampleEvent> SampleEventDictionary;
		public Dictionary<string, HistogramList> HistogramsDictionary;
		public HeaderData TdtHeaderData;

		public SampleScanner(string TdtFileFolder, Interval.dtSysInfo sysInfo, DateTime intervalStart, DateTime intervalEnd, string component, List<string> msgs)
		{
			// Assigned before the try block so the catch handler can record a warning even if
			// folder creation fails.
			Msgs = msgs;
			try
			{
				if (!Directory.Exists(TdtFileFolder))
					Directory.CreateDirectory(TdtFileFolder);
				ParseConfig(sysInfo, intervalStart, intervalEnd, component, TdtFileFolder);
			}
			catch (Exception ex)
			{
				Msgs.Add("Warning: Failed in SampleScanner with mgs: " + ex.Message);
			}
		}

		/// <summary>
		/// Resets all collections, so calling it again discards earlier histograms. TdtHeaderData
		/// is a struct field, so its members are set in place here and later copied into the TDT
		/// file header.
		/// </summary>
		public void ParseConfig(Interval.dtSysInfo sysInfo, DateTime intervalStart, DateTime intervalEnd, string component, string tdtFileFolder)
		{
			AllCountersSet = new HashSet<string>();
			HistogramsDictionary = new Dictionary<string, HistogramList>();
			SampleEventDictionary = new Dictionary<string, SampleEvent>();

			TdtHeaderData.FileDirectory = tdtFileFolder;
			TdtHeaderData.SerialNum = sysInfo.SerialNum;
			TdtHeaderData.Model = sysInfo.Model;
			TdtHeaderData.Component = component;
			TdtHeaderData.IntervalStart = intervalStart;
			TdtHeaderData.IntervalEnd = intervalEnd;
			// Both local and UTC bounds are kept because the file header prints both pairs.
			TdtHeaderData.IntervalStartUTC = intervalStart.ToUniversalTime();
			TdtHeaderData.IntervalEndUTC = intervalEnd.ToUniversalTime();

			string histogramname, xAxisCounterName, yAxisCounterName;
			double XAxisMin = 0;
			// Used as the upper x bound for the two histograms keyed on available memory, after
			// division by BasicSystemInfo.MegaByte.
			double physicalMemoryBytes = BasicSystemInfo.countPhysicalMemory();
			double XAxisMax;
			// With DeltaSecond of 1, a histogram accepts a sample only if it is at least 4 seconds
			// after its last accepted one.
			double samplingPeriodSeconds = 5;

			histogramname = "MemoryAvailPercent";
			xAxisCounterName = @"\Memory\Available Mbytes";
			yAxisCounterName = null;
			XAxisMax = physicalMemoryBytes / BasicSystemInfo.MegaByte;
			AddCounter(histogramname, xAxisCounterName, XAxisMin, XAxisMax, yAxisCounterName, Histogram.BinHeaderType.PERCENTAGE, samplingPeriodSeconds);

			histogramname = "MemoryPagesReadPerSec";
			xAxisCounterName = @"\Memory\Page Reads/sec";
			yAxisCounterName = null;
			XAxisMax = 10000;
			AddCounter(histogramname, xAxisCounterName, XAxisMin, XAxisMax, yAxisCounterName, Histogram.BinHeaderType.RAW_VALUE, samplingPeriodSeconds);

			// Pairs the two counters at equal timestamps: available memory chooses the bin, and
			// the bin stores the mean page-read rate.
			histogramname = "MemoryPagesReadPerSecByAvailBin";
			xAxisCounterName = @"\Memory\Available Mbytes";
			yAxisCounterName = @"\Memory\Page Reads/sec";
			XAxisMax = physicalMemoryBytes / BasicSystemInfo.MegaByte;
			AddCounter(histogramname, xAxisCounterName, XAxisMin, XAxisMax, yAxisCounterName, Histogram.BinHeaderType.PERCENTAGE, samplingPeriodSeconds);

		}

		/// <summary>
		/// A duplicate HistogramName makes Dictionary.Add throw, which is caught and logged; by
		/// then the counter names are already in AllCountersSet.
		/// </summary>
		internal void AddCounter(string HistogramName, string XAxisCounterName, double XAxisMin, double XAxisMax, string YAxisCounterName, Histogram.BinHeaderType headerType, double samplingPeriodSeconds)
		{
			try
			{
				if (!AllCountersSet.Contains(XAxisCounterName))
					AllCountersSet.Add(XAxisCounterName);
				if (!String.IsNullOrEmpty(YAxisCounterName))
					AllCountersSet.Add(YAxisCounterName);
				HistogramsDictionary.Add(HistogramName, new HistogramList(HistogramName, XAxisCounterName, XAxisMin, XAxisMax, YAxisCounterName, headerType, samplingPeriodSeconds));
			}
			catch (Exception ex)
			{
				Msgs.Add("Warning: Failed in AddCounter with mgs: " + ex.Message);
			}

		}

		/// <summary>
		/// Inclusive value range; SampleEvent uses it to decide whether a sample continues an
		/// event.
		/// </summary>
		public class WindowFilter
		{
			internal const int DefaultMin = 0;
			internal const int DefaultMax = 100;
			internal double Min;
			internal double Max;
			public WindowFilter(double min, double max)
			{
				Min = min;
				Max = max;
			}
		}

		/// <summary>
		/// Carries all settings a Histogram needs to initialize its bins; an empty y counter
		/// becomes "nrSamples", which marks a plain counting histogram.
		/// </summary>
		public class HistogramWindowFilter : WindowFilter
		{
			internal const int DefaultBinNums = 21;
			internal int BinNums;
			internal Histogram.BinHeaderType binHeaderType;
			internal string XAxisCounterName = "";
			internal string YAxisCounterName = "";
			internal string DefaultYAxisCounterName = "nrSamples";
			internal double SamplingPeriodSeconds = 5;
			public HistogramWindowFilter(double min, double max, string xAxisCounterName, string yAxisCounterName, Histogram.BinHeaderType headerType, double samplingPeriodSeconds)
				: base(min, max)
			{
				Min = min;
				Max = max;
				BinNums = DefaultBinNums;
				XAxisCounterName = xAxisCounterName;
				if (string.IsNullOrEmpty(yAxisCounterName))
					YAxisCounterName = DefaultYAxisCounterName;
				else
					YAxisCounterName = yAxisCounterName;
				binHeaderType = headerType;
				SamplingPeriodSeconds = samplingPeriodSeconds;
			}
		}

		public class Histogram
		{
			public enum BinHeaderType
			{
				RAW_VALUE,
				PERCENTAGE
			}
			public DateTime StartTime; // The start sampling time of this histogram
			public DateTime EndTime; // The end sampling time of this histogram
			public double SamplingPeriodSeconds;
			public double DeltaSecond = 1;
			public int nrSamples; // the number of samples in this histogram
			public double Average; // the average value of counter counter value of this histogram
			public List<double> HistogramValues; // contains one value per bin
			public List<string> HistogramHeaders; // contains one string per bin to represent the bin's header
			public double Min; // The min value of the XAxisCounter
			/// <summary>
			/// Values strictly above Max go to the last bin; a value equal to Max lands there too,
			/// because floor((Max - Min) / BinWidth) equals BinNums - 1.
			/// </summary>
			public double Max; // The max value of the XAxisCounter --> HistogramValues[bins-1] = sum(time of XAxisCounter > max)
			public int BinNums; // The Bins number
			/// <summary>
			/// With 21 bins, Min 0 and Max 10000, BinWidth is 10000 / 20 = 500.
			/// </summary>
			public double BinWidth; // = (Max - Min)/(Bins - 1)
			public const int XAxisCounterIndex = 0;
			public const int YAxisCounterIndex = 1;
			public string XAxisCounterName; // The x-axis counter name
			public string YAxisCounterName; // The y-axis counter name
			public BinHeaderType BinHeaderStrType; // represents how to display bin's Header

			public Histogram(HistogramWindowFilter histoWinFil)
			{
				InitializeHistogram(histoWinFil);
			}

			internal void InitializeHistogram(HistogramWindowFilter histoWinFil)
			{
				XAxisCounterName = histoWinFil.XAxisCounterName;
				// Always the default name here; MultiCountersHistogram overwrites it with the real
				// y counter after this runs.
				YAxisCounterName = histoWinFil.DefaultYAxisCounterName;
				SamplingPeriodSeconds = histoWinFil.SamplingPeriodSeconds;
				StartTime = DateTime.MinValue;
				EndTime = DateTime.MinValue;
				Min = histoWinFil.Min;
				Max = histoWinFil.Max;
				BinNums = histoWinFil.BinNums;
				HistogramValues = new List<double>();
				HistogramHeaders = new List<string>();
				BinHeaderStrType = histoWinFil.binHeaderType;
				// Bins hold the half-open range [Min + i*BinWidth, Min + (i+1)*BinWidth), so a
				// value of 1234 with width 500 goes to bin 2.
				double BinWidth1 = (histoWinFil.Max - histoWinFil.Min) / (1.0 * (histoWinFil.BinNums - 1));
				double Start = 0;
				for (int i = 0; i < histoWinFil.BinNums; ++i)
				{
					// Each header shows the bin's upper edge; with width 500, bin 2 is labelled
					// 1500.000.
					Start = histoWinFil.Min + BinWidth1 * (i + 1);
					HistogramValues.Add(0);
					if (i != histoWinFil.BinNums - 1)
					{
						if (BinHeaderStrType == BinHeaderType.PERCENTAGE)
							Start = Start / Max * 100;
						HistogramHeaders.Add(Start.ToString("F3"));
					}
					else
						HistogramHeaders.Add(@"AboveMax");

				}
				BinWidth = BinWidth1;
				nrSamples = 0;
				Average = 0;
			}

			public virtual void UpdateHistogram(SampleData sample)
			{
				// Throttles to roughly one sample per period: with period 5, samples at 0 s, 2 s
				// and 5 s after the last accepted one give 2 < 4 skipped, 5 >= 4 kept. The first
				// sample always passes because EndTime starts at DateTime.MinValue.
				if ((sample.TimeStamp - EndTime).TotalSeconds < SamplingPeriodSeconds - DeltaSecond)
					return;
				if (StartTime == DateTime.MinValue)
				{
					StartTime = sample.TimeStamp;
				}
				EndTime = sample.TimeStamp;
				double val = sample.dval;
				if (val > Max)
					HistogramValues[BinNums - 1]++;
				else
				{
					// A value below Min yields a negative index here, and the resulting exception
					// surfaces in the feed method's catch.
					int bucket = (int)Math.Floor((val - Min) / BinWidth);
					HistogramValues[bucket]++;
				}
				// Running mean without storing samples: with Average 10 over 2 samples and a new
				// value 16, it becomes 2/3*10 + 16/3 = 12.
				Average = nrSamples / (1.0 * (nrSamples + 1)) * Average + val / (1.0 * (nrSamples + 1));
				nrSamples++;
			}
		}

		/// <summary>
		/// Bins by the x counter, but each bin stores the running mean of the y counter over the
		/// samples in that bin, not a count. BinSampleCounts keeps the per-bin sample count that
		/// this mean needs.
		/// </summary>
		private class MultiCountersHistogram : Histogram
		{
			/// <summary>
			/// Slot 0 holds the x value and slot 1 the y value for the timestamp in MetaTimeStamp.
			/// </summary>
			private int MetaCounterNum;
			private DateTime MetaTimeStamp;
			private double[] MetaCounters;
			private bool[] MetaCountersAvail;
			private int[] BinSampleCounts;

			internal MultiCountersHistogram(HistogramWindowFilter histoWinFil, string yAxisCounterName)
				: base(histoWinFil)
			{
				InitializeHistogram(histoWinFil);
				MetaCounterNum = 2;
				BinSampleCounts = new int[BinNums];
				MetaCounters = new double[MetaCounterNum];
				MetaCountersAvail = new bool[MetaCounterNum];
				for (int i = 0; i < MetaCounterNum; ++i)
				{
					MetaCounters[i] = 0;
					MetaCountersAvail[i] = false;
				}
				MetaTimeStamp = DateTime.MinValue;
				XAxisCounterName = histoWinFil.XAxisCounterName;
				YAxisCounterName = yAxisCounterName;
			}

			public override void UpdateHistogram(SampleData sample)
			{
				// After a pair is binned, EndTime equals its timestamp, so further samples at that
				// same timestamp fail this check; at most one pair is recorded per timestamp.
				if ((sample.TimeStamp - EndTime).TotalSeconds < SamplingPeriodSeconds - DeltaSecond)
					return;
				int Index = -1;
				if (sample.CounterName == XAxisCounterName)
					Index = XAxisCounterIndex;
				if (sample.CounterName == YAxisCounterName)
					Index = YAxisCounterIndex;
				// A new timestamp clears both slots, so x and y are only paired when they arrive
				// with identical timestamps, in either order.
				if (DateTime.Compare(MetaTimeStamp, sample.TimeStamp) != 0)
				{
					for (int i = 0; i < MetaCounterNum; ++i)
					{
						MetaCountersAvail[i] = false;
						MetaCounters[i] = 0;
					}
					MetaTimeStamp = sample.TimeStamp;
					if (Index != -1)
					{
						MetaCounters[Index] = sample.dval;
						MetaCountersAvail[Index] = true;
					}
				}
				else
				{
					if (Index != -1)
					{
						MetaCounters[Index] = sample.dval;
						MetaCountersAvail[Index] = true;
						if (MetaCountersAvail[XAxisCounterIndex] && MetaCountersAvail[YAxisCounterIndex])
						{
							int Bucket = -1;
							if (MetaCounters[XAxisCounterIndex] > Max)
								Bucket = BinNums - 1;
							else
							{
								Bucket = (int)Math.Floor((MetaCounters[XAxisCounterIndex] - Min) / BinWidth);

							}
							// Guards against values below Min, which give a negative bucket and
							// are skipped.
							if (Bucket >= 0)
							{
								if (StartTime == DateTime.MinValue)
								{
									StartTime = sample.TimeStamp;
								}
								EndTime = sample.TimeStamp;
								// Per-bin running mean of y: a bin holding 3.0 from one sample
								// that receives y = 6 becomes 3.0*(1/2) + 6*(1/2) = 4.5.
								HistogramValues[Bucket] = HistogramValues[Bucket] * (BinSampleCounts[Bucket] / (1.0 * (BinSampleCounts[Bucket] + 1))) + MetaCounters[YAxisCounterIndex] * (1.0 / (1.0 * (BinSampleCounts[Bucket] + 1)));
								BinSampleCounts[Bucket]++;
                                Average = nrSamples / (1.0 * (nrSamples + 1)) * Average + MetaCounters[YAxisCounterIndex] / (1.0 * (nrSamples + 1));
								nrSamples++;
							}
						}
					}
					else
						return;
				}
			}

		}

		/// <summary>
		/// Holds one histogram per calendar day for a single histogram definition, in arrival
		/// order; the writer prints one row per entry.
		/// </summary>
		public class HistogramList
		{
			string XAxisCounterName;
			string YAxisCounterName;
			string HistogramName;
			DateTime CurrentStartTime;
			public HashSet<string> CounterSet;
			/// <summary>
			/// Entries are all Histogram or MultiCountersHistogram instances, cast back on update
			/// and on write.
			/// </summary>
			public List<object> HistoList;
			HistogramWindowFilter HistoWindowFilter;
			public HistogramList(string histogramName, string xAxisCounterName, double xAxisMin, double xAxisMax, string yAxisCounterName, Histogram.BinHeaderType headerType, double samplingPeriodSeconds)
			{
				HistogramName = histogramName;
				CounterSet = new HashSet<string>();
				XAxisCounterName = xAxisCounterName;
				HistoWindowFilter = new HistogramWindowFilter(xAxisMin, xAxisMax, xAxisCounterName, yAxisCounterName, headerType, samplingPeriodSeconds);
				CounterSet.Add(XAxisCounterName);
				// Passing "nrSamples" explicitly behaves the same as passing no y counter.
				if (String.IsNullOrEmpty(yAxisCounterName) || yAxisCounterName == HistoWindowFilter.DefaultYAxisCounterName)
				{
					YAxisCounterName = HistoWindowFilter.DefaultYAxisCounterName;
				}
				else
				{
					YAxisCounterName = yAxisCounterName;
					CounterSet.Add(YAxisCounterName);
				}
				HistoList = new List<object>();
			}

			public void UpdateHistogramList(SampleData sample)
			{
				// Only samples of this definition's own counters reach the histograms, so one
				// available-memory sample can update two different lists.
				if (!CounterSet.Contains(sample.CounterName))
					return;
				object histo = null;
				// A sample on a later calendar date than the current histogram's first sample
				// starts a fresh histogram, whose first sample passes the throttle because EndTime
				// is reset.
				if (HistoList.Count == 0 || (sample.TimeStamp.Date > CurrentStartTime.Date))
				{
					if (YAxisCounterName == HistoWindowFilter.DefaultYAxisCounterName)
						histo = new Histogram(HistoWindowFilter);
					else
						histo = new MultiCountersHistogram(HistoWindowFilter, YAxisCounterName);
					HistoList.Add(histo);
					CurrentStartTime = sample.TimeStamp;
				}
				// Always the newest histogram; out-of-order samples from an earlier day update it
				// as well.
				histo = HistoList[HistoList.Count - 1];
				if (histo != null)
				{
					if (YAxisCounterName == HistoWindowFilter.DefaultYAxisCounterName)
					{
						Histogram histoItem = (Histogram)HistoList[HistoList.Count - 1];
						histoItem.UpdateHistogram(sample);
					}
					else
					{
						MultiCountersHistogram histoItem = (MultiCountersHistogram)HistoList[HistoList.Count - 1];
						histoItem.UpdateHistogram(sample);
					}
				}

			}
		}

		/// <summary>
		/// State of one counter's current run of in-window values; bEvent is true while a run is
		/// open.
		/// </summary>
		public class SampleEvent
		{
			internal DateTime StartTime;
			internal DateTime EndTime;
			internal int nrSamples;
			internal double Average;
			internal bool bEvent;
			internal WindowFilter windowFilter;
			public SampleEvent(double min, double max)
			{
				StartTime = DateTime.MinValue;
				EndTime = DateTime.MinValue;
				nrSamples = 0;
				Average = 0;
				bEvent = false;
				windowFilter = new WindowFilter(min, max);
			}

		}


		public void FeedInSampleLikeDataStreamForHistograms(SampleData sample)
		{
			try
			{
				// Non-numeric samples carry no dval worth binning.
				if (sample.type != SampleDataType.NUM)
				{
					return;
				}
				if (!AllCountersSet.Contains(sample.CounterName))
				{
					return;
				}
				// Both interval bounds are inclusive.
				if (sample.TimeStamp >= TdtHeaderData.IntervalStart && sample.TimeStamp <= TdtHeaderData.IntervalEnd)
				{
					foreach (KeyValuePair<string, HistogramList> item in HistogramsDictionary)
					{
						HistogramList histo = item.Value;
						histo.UpdateHistogramList(sample);
					}
				}
			}
			catch (Exception ex)
			{
				Msgs.Add("Warning: Failed in FeedInSampleLikeDataStreamForHistograms with mgs: " + ex.Message);
			}

		}

		public void FeedInSampleLikeDataStreamForEvents(SampleData sample)
		{
			try
			{
				if (!AllCountersSet.Contains(sample.CounterName))
				{
					return;
				}
				if (sample.type != SampleDataType.NUM)
				{
					return;
				}
				SampleEvent counterEvent;
				// Only counters with an entry in SampleEventDictionary are tracked for events.
				if (!SampleEventDictionary.TryGetValue(sample.CounterName, out counterEvent))
				{
					return;
				}
				var counterWindow = counterEvent.windowFilter;
				double val = sample.dval;
				// Window bounds are inclusive; values inside either open a run or extend it.
				if (sample.dval >= counterWindow.Min && sample.dval <= counterWindow.Max)
				{
					SampleEvent value;
					if (!SampleEventDictionary.TryGetValue(sample.CounterName, out value))
					{
						return;
					}
					if (!value.bEvent)
					{
						// The first in-window sample opens the run, with its value as the initial
						// average and a count of 1.
						value.StartTime = sample.TimeStamp;
						value.Average = sample.dval;
						value.nrSamples++;
						value.bEvent = true;
						value.EndTime = sample.TimeStamp;
					}
					else
					{
						// Same running-mean update as in Histogram, over the in-window samples
						// only.
						value.Average = value.Average * value.nrSamples / (value.nrSamples + 1) + sample.dval / (value.nrSamples + 1);
						value.nrSamples++;
						value.EndTime = sample.TimeStamp;
					}
					//update the SampleEventDictionary
					SampleEventDictionary[sample.CounterName] = value;
				}
				else
				{
					SampleEvent value;
					if (!SampleEventDictionary.TryGetValue(sample.CounterName, out value))
					{
						return;
					}
					if (!value.bEvent)// haven't start counting, so don't need to end it
					{
						return;
					}
					if (value.bEvent)
					{
						// The run ends at the first out-of-window sample, so EndTime is that
						// sample's timestamp while the count and average cover only in-window
						// samples.
						value.EndTime = sample.TimeStamp;
						RecordEvent(sample.CounterName, value);

						// Replaces the finished run with a fresh one using the same window, so the
						// next in-window sample opens a new run.
						SampleEvent initvalue = new SampleEvent(value.windowFilter.Min, value.windowFilter.Max);
						SampleEventDictionary[sample.CounterName] = initvalue;
						return;
					}
				}
			}
			catch (Exception ex)
			{
				Msgs.Add("Warning: Failed in FeedInSampleLikeDataStreamForEvents with mgs: " + ex.Message);
			}

		}
		/// <summary>
		/// Opens, appends one line and closes the file on each event, so earlier lines persist even
		/// if a later write fails.
		/// </summary>
		internal void RecordEvent(string counterName, SampleEvent sampleEvent)
		{

			StreamWriter writer = null;
			try
			{
				writer = new StreamWriter(new FileStream(EventSummaryFile, FileMode.Append, FileAccess.Write), new UTF8Encoding());
				// Line layout: start, end, counter name, sample count, average, followed by a
				// trailing comma.
				writer.WriteLine(sampleEvent.StartTime.ToString(StandardDateTimeFormat) + "," + sampleEvent.EndTime.ToString(StandardDateTimeFormat) + "," + counterName + "," + sampleEvent.nrSamples.ToString() + "," + sampleEvent.Average.ToString() + ",");
				writer.Close();
			}
			catch (System.Exception ex)
			{
				if (writer != null)
					writer.Close();
				Msgs.Add("Warning: Failed in RecordEvent with mgs: " + ex.Message);
			}
		}

		internal void RecordHistograms()
		{
			try
			{
				// Must be set before TDTFile is built, because the prefix goes into the file name
				// and also filters which histogram names are written; all three registered names
				// start with "Memory".
				TdtHeaderData.MetricPrefix = "Memory";
				TDTFile histogramFile = new TDTFile(TdtHeaderData);
				histogramFile.WriteTDTFile(HistogramsDictionary, true);
			}
			catch (Exception ex)
			{
				Msgs.Add("Warning: Failed in RecordHistograms with mgs: " + ex.Message);
			}

		}

		/// <summary>
		/// Writes only the histograms; an event run still open at this point is not written.
		/// </summary>
		public void CloseEventDetector()
		{
			RecordHistograms();
		}

		public struct HeaderData
		{
			public string FileDirectory;
			public string SerialNum;
			public string Model;
			public string Component;
			public string MetricPrefix;
			public DateTime IntervalStart;
			public DateTime IntervalEnd;
			public DateTime IntervalStartUTC;
			public DateTime IntervalEndUTC;
		}
		/// <summary>
		/// Writes a header followed by one section per histogram definition into a newly created
		/// file; the constructor opens the stream, so WriteTDTFile must be called once to write and
		/// close it.
		/// </summary>
		public class TDTFile
		{
			public string TDTFileName;
			public string TDTFileFullName = null;
			public HeaderData headerData;
			public StreamWriter sw = null;
			public string dateTimeFormat = "MM\\/dd\\/yyyy HH\\:mm\\:ss";
			public string VersionDate = "01/01/2020 00:00:00";

			public TDTFile(HeaderData tdtheaderData)
			{
				// HeaderData is a struct, so this is a copy; later changes to TdtHeaderData do not
				// reach this file.
				headerData = tdtheaderData;
				// Name is prefix + component + interval end timestamp + ".TDT"; FileMode.Create
				// overwrites an existing file with that name.
				TDTFileName = headerData.MetricPrefix + headerData.Component + headerData.IntervalEnd.ToString("yyyyMMddhhmmss") + ".TDT";
				TDTFileFullName = Path.Combine(tdtheaderData.FileDirectory, TDTFileName);
				sw = new StreamWriter(new FileStream(TDTFileFullName, FileMode.Create, FileAccess.ReadWrite), new UTF8Encoding());

				sw.AutoFlush = true;
			}
			public void WriteTDTFile(Dictionary<string, HistogramList> histograms, bool bPrefixFilter)
			{
				try
				{
					WriteHeader();
					WriteHistogram(histograms, bPrefixFilter);
				}
				catch (Exception)
				{
					if (sw != null)
						sw.Close();
					// On any write error the partly written file is closed and removed, so no
					// incomplete file remains.
					CommonHelper.SafeDeleteFile(TDTFileFullName, null);
				}
				finally
				{
					if (sw != null)
						sw.Close();
				}
			}

			private void WriteHeader()
			{
				sw.WriteLine("[VersionDate]");
                sw.WriteLine(VersionDate);

				sw.WriteLine("[HeaderV5]SerialNum, Model,Component,IntervalStart,IntervalEnd");
				// The Component column is written with the metric prefix in front of it.
				sw.WriteLine("{0},{1},{2},{3},{4}", headerData.SerialNum,
					headerData.Model, headerData.MetricPrefix + headerData.Component,
					headerData.IntervalStart.ToString(dateTimeFormat), headerData.IntervalEnd.ToString(dateTimeFormat));

				sw.WriteLine("[HeaderV5]IntervalUtcStart,IntervalUtcEnd,intervalLocalStart,intervalLocalEnd");
				sw.WriteLine("{0},{1},{2},{3}",
					headerData.IntervalStartUTC.ToString(dateTimeFormat), headerData.IntervalEndUTC.ToString(dateTimeFormat),
					headerData.IntervalStart.ToString(dateTimeFormat), headerData.IntervalEnd.ToString(dateTimeFormat));
			}

			private void WriteHistogram(Dictionary<string, HistogramList> histograms, bool bPrefixFilter)
			{
				foreach (KeyValuePair<string, HistogramList> item in histograms)
				{
					// With the filter on, only dictionary keys that begin with the metric prefix
					// are written.
					if (bPrefixFilter && !item.Key.StartsWith(headerData.MetricPrefix))
					{
						continue;
					}
					HistogramList histos = item.Value;

					if (histos.HistoList.Count > 0)
					{
						// The column header row is built from the first day's histogram; every
						// histogram of a definition shares the same bins.
						Histogram current = (Histogram)histos.HistoList[0];
						sw.Write("[{0}] StartTime, EndTime, nrSamples, Average,", item.Key);
						foreach (string header in current.HistogramHeaders)
						{
							sw.Write("{0}, ", header);
						}
						sw.WriteLine();
						foreach (object histo in histos.HistoList)
						{
							Histogram temp = (Histogram)histo;
							// One row per day: times, sample count, average, then every bin value
							// to three decimals.
							sw.Write("{0},{1},{2},{3:F3},", temp.StartTime.ToString(dateTimeFormat), temp.EndTime.ToString(dateTimeFormat),
								temp.nrSamples, temp.Average);
							for (int i = 0; i < temp.BinNums; ++i)
							{
								sw.Write("{0:F3}, ", temp.HistogramValues[i]);
							}
							sw.WriteLine();
						}
					}

				}
			}
		}
	}
}
