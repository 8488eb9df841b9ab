/*
 * Collects matching Windows event records for each configured event entry between the last
 * analysis time and the current start time, then extracts configured fields from each record's
 * XML. Analysis is built lazily once: Analize loops over entries, Collect(EventInfo) queries every
 * source log, and Collect(outputs, record) turns one record into an EventData. A failing entry is
 * logged and left out of the report. A failing record is logged and skipped unless the next record
 * from the same source also fails.
 */
namespace Intel.DCA.EventLogCollection.Events
{
    using Intel.SUR.Common;
    using Intel.SUR.Common.EventLogCollection;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.Eventing.Reader;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;

    public class Analyzer
    {
        private readonly IEnumerable<EventInfo> m_EventLogCollection;
        private readonly IEventProvider m_EventProvider;
        private readonly DateTime m_LastAnalysisTime;
        private readonly string m_DCAGuid;
        private readonly SvcLogger m_Log;

        private AnalysisReport m_Analysis;
        private DateTime m_CurrentAnalysisTime;

        public AnalysisReport Analysis
        {
            get
            {
                // Computed on first read only; later reads return the same report even if the logs
                // have changed since.
                return m_Analysis ?? (m_Analysis = Analize());
            }
        }

        public Analyzer(IEnumerable<EventInfo> eventLogCollection, AnalyzerTask.AnalyzerTaskExecutionOptions options)
            : this(eventLogCollection, options, null)
        { }

        public Analyzer(IEnumerable<EventInfo> eventLogCollection, AnalyzerTask.AnalyzerTaskExecutionOptions options, IEventProvider eventProvider)
        {
            m_EventLogCollection = eventLogCollection;
            m_Log = options.Logger;
            m_LastAnalysisTime = options.LastAnalysisTime;
            m_CurrentAnalysisTime = options.StartTime;
            // A null provider selects EventProvider, which reads live logs by channel name.
            m_EventProvider = eventProvider ?? new EventProvider();
            m_DCAGuid = options.SystemGuid;
        }

        private AnalysisReport Analize()
        {
            var localStartTime = DateTime.Now;

            var result = new AnalysisReport
            { 
                Name = ConfigurationProvider.EventLogCollectionTaskName,
                Guid = m_DCAGuid
            };

            if (m_EventLogCollection != null)
            {
                foreach (var config in m_EventLogCollection)
                {
                    // Any exception from one entry, including an empty source list, is logged and
                    // that entry is omitted; the other entries still run.
                    try
                    {
                        result.Data.Add(Collect(config));
                    }
                    catch (Exception ex)
                    {
                        m_Log.Log(SvcLogger.LogLevel.Error, string.Format("Unable to analyze logs of type '{0}': {1}", config.Name, ex.Message));
                    }
                }
            }

            result.Duration = (long)(DateTime.Now - localStartTime).TotalMilliseconds;
            return result;
        }

        private EventReport Collect(EventInfo eventInfo)
        {
            var localStartTime = DateTime.Now;

            // Wraps the configured XPath in a time filter on System/TimeCreated, with both bounds
            // inclusive and in UTC round-trip format. For a query *[System[Level=2]], the result
            // reads ((*[System[Level=2]])) and (*[System[TimeCreated[@SystemTime >= '…'] and
            // TimeCreated[@SystemTime <= '…']]]).
            const string localTimeFormat = "(({0})) and (*[System[TimeCreated[@SystemTime >= '{1}'] and TimeCreated[@SystemTime <= '{2}']]])";
            string query = eventInfo.Query.QueryString;
            string include;
            EventReport result;

            include = string.Format(localTimeFormat, query, m_LastAnalysisTime.ToUniversalTime().ToString("o"), m_CurrentAnalysisTime.ToUniversalTime().ToString("o"));
            result = new EventReport
            {
                Name = eventInfo.Name,
            };

            if (eventInfo.Query.Sources.Count == 0)
            {
                throw new InvalidOperationException("No sources provided for event " + eventInfo.Name);
            }

            foreach (var source in eventInfo.Query.Sources)
            {
                // The counter resets for each source. A single failing record is logged and
                // skipped. A second failure in a row rethrows, which drops the whole entry,
                // including records already gathered from earlier sources.
                var consecutiveErrors = 0;
                foreach (var record in m_EventProvider.GetEventReader(source, include))
                {
                    try
                    {
                        result.Data.Add(Collect(eventInfo.Output, record));
                        consecutiveErrors = 0;
                    }
                    catch (Exception ex)
                    {
                        m_Log.Log(SvcLogger.LogLevel.Error, string.Format("Unable to analyze log at {2} of type '{0}' from '{3}': {1}", eventInfo.Name, ex.Message, record.TimeCreated, source));
                        consecutiveErrors++;
                        if(consecutiveErrors > 1)
                        {
                            throw;
                        }
                    }
                }
            }

            result.Duration = (long)(DateTime.Now - localStartTime).TotalMilliseconds;
            return result;
        }

        /// <summary>
        /// Builds the header from record properties and stores a missing TimeCreated as
        /// DateTime.MinValue. It then evaluates each output's XPath against the record XML and
        /// stores the parsed first match under the output key. A repeated key makes Body.Add throw
        /// ArgumentException, which reaches the per-record handler unchanged, as other non-format,
        /// non-XPath errors do.
        /// </summary>
        private EventData Collect(IEnumerable<EventOutput> eventOutputs, EventRecord record)
        {
            var result = new EventData
            {
                Header = new EventDataHeader
                {
                    Provider = record.ProviderName,
                    EventId = record.Id,
                    Channel = record.LogName,
                    TimeCreated = record.TimeCreated.GetValueOrDefault(DateTime.MinValue)
                }
            };

            string xml = record.ToXml();
            // Removing the default namespace lets unprefixed XPath match; for example, <Event
            // xmlns='...'> becomes <Event >. The pattern runs to the next '>', so any later
            // attributes on that element are removed as well.
            using (var stringReader = new StringReader(Regex.Replace(xml, "xmlns=[^>]+", "")))
            {
                using (var xmlReader = new XmlTextReader(stringReader))
                {
                    // With no resolver, external DTDs or entities referenced by the XML are not
                    // fetched during loading.
                    xmlReader.XmlResolver = null;
                    XDocument xelement = XDocument.Load(xmlReader);
                    foreach (var output in eventOutputs)
                    {
                        string data = "placeholder";
                        try
                        {
                            // dynamic lets .Value work for whichever node kind the XPath returns,
                            // such as elements or attributes.
                            var elements = ((IEnumerable)xelement.XPathEvaluate(output.XPath)).Cast<dynamic>().ToList();
                            if (elements.Count == 0)
                            {
                                throw new IOException(string.Format("Unable to get key {0} using query '{1}': no key found", output.Key, output.XPath));
                            }
                            if (elements.Count > 1)
                            {
                                m_Log.Log(SvcLogger.LogLevel.Warning, string.Format("More than one field found for key {0} using query {1}, using the 1st field only", output.Key, output.XPath));
                            }

                            // Entity escapes in the text, such as &amp;, are decoded before
                            // matching or parsing.
                            data = WebUtility.HtmlDecode(elements[0].Value);

                            // A pattern takes precedence over SubString, and only the whole match
                            // is kept, not a capture group.
                            if (!string.IsNullOrWhiteSpace(output.Pattern))
                            {
                                var match = Regex.Match(data, output.Pattern);
                                if (!match.Success)
                                {
                                    throw new IOException(string.Format("Failed to match patten '{0}' for key {1} of value '{2}'", output.Pattern, output.Key, data));
                                }
                                data = match.Value;
                            }
                            else if (output.SubString != null)
                            {
                                var subString = output.SubString;
                                // A single index means from that index to the end: for "ABCDEF"
                                // and [2], the pair becomes [2,4], giving "CDEF".
                                if(subString.Count() == 1 && data != null)
                                {
                                    var firstVal = subString[0];
                                    subString = new int[] { firstVal, data.Length - firstVal };
                                }
                                // Out-of-range indexes store the marker text instead of throwing.
                                // For a non-String DataType, that marker then fails to parse and
                                // surfaces as a FormatException.
                                if(IsValidSubStringParams(subString, data))
                                    data = data.Substring(subString[0], subString[1]);
                                else
                                    data = "Invalid SubString Param";
                            }
                            result.Body.Add(output.Key, output.DataType.Parse(data));
                        }
                        catch (FormatException ex)
                        {
                            // Rethrown with the key, the type and the value that failed, so the
                            // per-record log shows what was being parsed.
                            throw new FormatException(string.Format("Failed to parse key {0} of type {1} using value '{2}': {3}", output.Key, output.DataType, data, ex.Message));
                        }
                        catch (XPathException ex)
                        {
                            // A malformed XPath is reported as an IOException that names the key
                            // and the query.
                            throw new IOException(string.Format("Bad query '{1}' used to find key {0}: {2}", output.Key, output.XPath, ex.Message));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Accepts only a [start, length] pair where both values are non-negative and start+length
        /// stays within the string. For a string of length 6, [2,4] passes and [3,4] fails because
        /// 7 &gt; 6. The final check catches int overflow, where a huge length wraps the sum
        /// negative and would otherwise pass the upper bound.
        /// </summary>
        private bool IsValidSubStringParams(int[] subString, string value)
        {
            if (subString == null || value == null) return false;

            return subString.Length == 2 //Ensure subString has 2 elements
                && subString[0] >= 0 && subString[0] <= value.Length //Ensure 1st int is within range
                && subString[1] >= 0 && subString[0]+subString[1] <= value.Length //Ensure end is within range
                && subString[0]+subString[1]>= 0; //Ensure end is not negative
        }
    }
}
