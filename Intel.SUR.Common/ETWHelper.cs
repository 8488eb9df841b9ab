using System;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Xml.Linq;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Helpers of the analyzer tasks that read ETW events (ETL files) with an EventLogReader.
    /// </summary>
    public class ETWHelper
    {
        private readonly SvcLogger _logger;

        public ETWHelper(SvcLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Builds the XPath event query that selects the provider's events with the given ids, created from
        /// startTime up to endTime (round-trip "o" strings, UTC); a time that is null leaves that side open.
        /// </summary>
        public bool CreateEventQuery(Guid providerId, int[] eventIds, string endTime, string startTime, out string query)
        {
            query = null;
            if (eventIds == null || eventIds.Length == 0)
            {
                _logger.Log(SvcLogger.LogLevel.Error, "ETWHelper: no event ids for the query of provider " + providerId);
                return false;
            }

            string condition = string.Format("Provider[@Guid='{0}'] and ({1})", providerId.ToString("B").ToUpperInvariant(),
                string.Join(" or ", eventIds.Select(id => "EventID=" + id)));
            if (startTime != null)
            {
                condition += " and TimeCreated[@SystemTime >= '" + startTime + "']";
            }
            if (endTime != null)
            {
                condition += " and TimeCreated[@SystemTime <= '" + endTime + "']";
            }
            query = "*[System[" + condition + "]]";
            return true;
        }

        /// <summary>
        /// The path from the root (e.g. "Event/UserData/Payload/EventPayload") of the first element of the event's
        /// XML with the given name; null when the event has none.
        /// </summary>
        public string GetXMLElementFullPath(EventRecord record, string elementName)
        {
            try
            {
                var element = XDocument.Parse(record.ToXml()).Descendants().FirstOrDefault(e => e.Name.LocalName == elementName);
                if (element == null)
                {
                    return null;
                }
                return string.Join("/", element.AncestorsAndSelf().Reverse().Select(e => e.Name.LocalName));
            }
            catch (Exception ex)
            {
                _logger.Log(SvcLogger.LogLevel.Error, "ETWHelper: failed to read the XML of an event: " + ex.Message);
                return null;
            }
        }
    }
}
