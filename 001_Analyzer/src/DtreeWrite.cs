/*
 * Writes a list of decision trees into one indented XML report, and can also write a
 * comma-separated text file of samples and node ranges. The constructor opens the XML writer, plus
 * the text writer only if DtreeWriteStream is true when the constructor body runs. WriteDtree then
 * writes, for each tree, its header attributes, process description, system info and statistics.
 * It then walks the nodes depth first, left child before right, and ends by closing the writers,
 * so one instance produces one report.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Analyzer
{
    class DtreeWrite
    {
        /// <summary>
        /// Shared by every Write method, which append to it in call order; the XML nesting comes
        /// out right only because each WriteStartElement has a matching WriteEndElement inside the
        /// same method.
        /// </summary>
        internal XmlWriter DtreeXmlWriter;

        // Alternative high bandwidth format intended for speed of generation
        internal StreamWriter DtreeStmWriter;
        /// <summary>
        /// The field initializer runs before the constructor body, so with false here the
        /// constructor creates no text file and the stream methods are skipped in WriteDtree and
        /// WriteDtreeNode.
        /// </summary>
        internal bool DtreeWriteStream = false;

        internal DtreeWrite(string XmlFilename)
        {
            XmlWriterSettings XmlSettings = new XmlWriterSettings();
            XmlSettings.Indent = true;
            XmlSettings.IndentChars = "    ";

            DtreeXmlWriter = XmlWriter.Create(XmlFilename, XmlSettings);

            if (DtreeWriteStream)
            {
                // Replace changes every "xml" in the path, not only the extension: "xmlout/dt.xml"
                // becomes "txtout/dt.txt".
                string StreamFilename = XmlFilename.Replace("xml", "txt");
                DtreeStmWriter = File.CreateText(StreamFilename);
            }
        }

        internal void WriteDtree(List<dtDtree> DtreeList, Interval.dtSysInfo MySysInfo, Interval.dtConfigInfo DtConfig)
        {
            // The root element gets the namespace "dt" and is closed only after all trees, so
            // every dttree element nests inside it.
            DtreeXmlWriter.WriteStartElement("dtTreeReport", "dt");

            foreach (dtDtree Dtree in DtreeList)
            {
                DtreeXmlWriter.WriteStartElement("dttree");
                // A process index of -1 marks the system-wide tree; any other index is written as
                // a process tree.
                if (Dtree.DtProcIdx == -1) DtreeXmlWriter.WriteAttributeString("type", "system"); else DtreeXmlWriter.WriteAttributeString("type", "process");
                DtreeXmlWriter.WriteAttributeString("processIndex", Dtree.DtProcIdx.ToString());
                DtreeXmlWriter.WriteAttributeString("processType", Dtree.DtProcType.ToString());
                DtreeXmlWriter.WriteAttributeString("mainModuleName", Dtree.DtMainModuleName);
                DtreeXmlWriter.WriteAttributeString("iconId", Dtree.DtIconId);
                // The backslashes make the slashes and colons literal, so the current culture's
                // date and time separators do not replace them.
                DtreeXmlWriter.WriteAttributeString("intervalStart", Dtree.DtIntervalStart.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                DtreeXmlWriter.WriteAttributeString("intervalEnd", Dtree.DtIntervalEnd.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                // Reads the first three entries of DtreeAttribs, so each tree must carry at least
                // three attributes.
                DtreeXmlWriter.WriteAttributeString("attribs", Dtree.DtreeAttribs[0].ToString() + " " +
                                                              Dtree.DtreeAttribs[1].ToString() + " " +
                                                              Dtree.DtreeAttribs[2].ToString());
                DtreeXmlWriter.WriteStartElement("processDescription");
                DtreeXmlWriter.WriteValue(Dtree.DtProcessDescription);
                DtreeXmlWriter.WriteEndElement();
                DtreeXmlWriter.WriteStartElement("systemInfo");
                DtreeXmlWriter.WriteAttributeString("model", MySysInfo.Model);
                DtreeXmlWriter.WriteAttributeString("serialNum", MySysInfo.SerialNum);
                DtreeXmlWriter.WriteAttributeString("stag", MySysInfo.Stag);
                DtreeXmlWriter.WriteAttributeString("cpu", MySysInfo.Cpu);
                DtreeXmlWriter.WriteAttributeString("maxClockSpeed", MySysInfo.MaxClockSpeed);
                DtreeXmlWriter.WriteAttributeString("versionDate", DtConfig.VersionDate.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss"));
                DtreeXmlWriter.WriteEndElement();

                // Inside each dttree the order is processDescription, systemInfo, statistics, then
                // the root dtnode with all its descendants.
                WriteStatistics(Dtree.DtreeStatistics);

                if (DtreeWriteStream)
                    WriteSamplesDtreeStream(Dtree);

                WriteDtreeNode(Dtree.DtreeRoot);

                DtreeXmlWriter.WriteEndElement();
                // Flushing after each tree pushes every finished tree to the file before the next
                // one is written.
                DtreeXmlWriter.Flush();
            }

            DtreeXmlWriter.WriteEndElement();
            DtreeXmlWriter.Flush();
            // Once closed, the writer cannot be used again, so calling WriteDtree a second time on
            // the same instance fails.
            DtreeXmlWriter.Close();

            if (DtreeWriteStream)
                DtreeStmWriter.Close();
        }

        /// <summary>
        /// Writes the node in pre-order. The children are written before this node's end element,
        /// so the XML nesting mirrors the tree. Leaf nodes simply have no child dtnode elements
        /// when their LeftDT and RightDT are null.
        /// </summary>
        private void WriteDtreeNode(dtNode DtWriteNode)
        {
            DtreeXmlWriter.WriteStartElement("dtnode");

            DtreeXmlWriter.WriteAttributeString("name", DtWriteNode.NodeName);
            DtreeXmlWriter.WriteAttributeString("attrib", DtWriteNode.DecisionAttribute.ToString());
            DtreeXmlWriter.WriteAttributeString("relation", DtWriteNode.DecisionCriteria);
            DtreeXmlWriter.WriteAttributeString("value", DtWriteNode.DecisionValue.ToString());
            DtreeXmlWriter.WriteAttributeString("lowerBound", DtWriteNode.LowerBound.ToString());
            DtreeXmlWriter.WriteAttributeString("upperBound", DtWriteNode.UpperBound.ToString());
            DtreeXmlWriter.WriteAttributeString("samples", DtWriteNode.NumberOfElements.ToString());

            // Writes a header for histograms 0, 1 and 2 only, which assumes at least three
            // attributes per node.
            WriteHistoHeader(DtWriteNode, 0);
            WriteHistoHeader(DtWriteNode, 1);
            WriteHistoHeader(DtWriteNode, 2);

            // Written before the recursion, so the text lines come out in the same pre-order as
            // the XML dtnode elements.
            if (DtreeWriteStream)
                WriteNodeDtreeStream(DtWriteNode);

            if (DtWriteNode.LeftDT != null)
                WriteDtreeNode(DtWriteNode.LeftDT);
            if (DtWriteNode.RightDT != null)
                WriteDtreeNode(DtWriteNode.RightDT);

            DtreeXmlWriter.WriteEndElement();
            DtreeXmlWriter.Flush();
        }

        /// <summary>
        /// Writes one statistics element with two children: settings holds the thresholds, counters
        /// holds the split outcomes. Numbers are formatted with the current culture.
        /// </summary>
        private void WriteStatistics(dtDtreeStatistics DtreeStatistics)
        {
            DtreeXmlWriter.WriteStartElement("statistics");

            DtreeXmlWriter.WriteAttributeString("DtProcIdx", DtreeStatistics.LogDtProcIdx.ToString());

            DtreeXmlWriter.WriteStartElement("settings");
            DtreeXmlWriter.WriteAttributeString("LogdtInfoGainCutOff", DtreeStatistics.LogdtInfoGainCutOff.ToString());
            DtreeXmlWriter.WriteAttributeString("LogdtNodeCriticalMass", DtreeStatistics.LogdtNodeCriticalMass.ToString());
            DtreeXmlWriter.WriteAttributeString("LogdtMinSplitOff", DtreeStatistics.LogdtMinSplitOff.ToString());
            DtreeXmlWriter.WriteAttributeString("LogdtFractionInMinCluster", DtreeStatistics.LogdtFractionInMinCluster.ToString());
            DtreeXmlWriter.WriteEndElement();

            DtreeXmlWriter.WriteStartElement("counters");
            DtreeXmlWriter.WriteAttributeString("LogDtStatNumNodes", DtreeStatistics.LogDtStatNumNodes.ToString());
            DtreeXmlWriter.WriteAttributeString("LogDtStatNotCriticalMass", DtreeStatistics.LogDtStatNotCriticalMass.ToString());
            DtreeXmlWriter.WriteAttributeString("LogDtStatNotEnoughInfoGain", DtreeStatistics.LogDtStatNotEnoughInfoGain.ToString());
            DtreeXmlWriter.WriteAttributeString("LogDtStatNotEnoughSplitOff", DtreeStatistics.LogDtStatNotEnoughSplitOff.ToString());
            DtreeXmlWriter.WriteAttributeString("LogDtStatNum3WaySplits", DtreeStatistics.LogDtStatNum3WaySplits.ToString());
            DtreeXmlWriter.WriteEndElement();

            DtreeXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// A histogram that never saw a sample keeps Bottom at BucketMax, so both bounds are
        /// written as 0. Because dthisto is a struct, GetHistogram returns a copy, and zeroing it
        /// here leaves the node's stored histogram unchanged.
        /// </summary>
        private void WriteHistoHeader(dtNode DtWriteNode, int iHisto)
        {
            dtHistograms.dthisto Histo = DtWriteNode.Histograms.GetHistogram(iHisto);

            if (Histo.Bottom == dtHistograms.BucketMax)
            {
                Histo.Bottom = 0.0;
                Histo.Top = 0.0;
            }

            DtreeXmlWriter.WriteStartElement("histo");
            DtreeXmlWriter.WriteAttributeString("attrib", DtWriteNode.Histograms.AttribList[iHisto].ToString());
            // "e2" gives scientific notation with two decimals, for example 1234.5 becomes
            // "1.23e+003".
            DtreeXmlWriter.WriteAttributeString("bottom", Histo.Bottom.ToString("e2"));
            DtreeXmlWriter.WriteAttributeString("top", Histo.Top.ToString("e2"));
            DtreeXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the twenty bucket counts zero-padded to three digits, with a "+" between bucket 9
        /// and bucket 10. A count of 7 becomes "007 ".
        /// </summary>
        private void WriteHistoBuckets(dtNode DtWriteNode, int iHisto)
        {
            dtHistograms.dthisto Histo = DtWriteNode.Histograms.GetHistogram(iHisto);
            DtreeXmlWriter.WriteStartElement("buckets");
            for (int i = 0; i < 10; i++)
                DtreeXmlWriter.WriteValue(Histo.Buckets[i].ToString("d3") + " ");
            DtreeXmlWriter.WriteValue("+");
            for (int i = 10; i < 20; i++)
                DtreeXmlWriter.WriteValue(Histo.Buckets[i].ToString("d3") + " ");
            DtreeXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Leaf nodes get no line. Each decision node gets one line holding bottom and top for
        /// histograms 0, 1 and 2, then its sample count, giving seven comma-separated fields.
        /// </summary>
        private void WriteNodeDtreeStream(dtNode DtWriteNode)
        {
            if (DtWriteNode.DecisionAttribute == dtAttrib.dtLeafNode)
                return;
            dtHistograms.dthisto Histo = DtWriteNode.Histograms.GetHistogram(0);
            DtreeStmWriter.Write(Histo.Bottom.ToString("e3") + "," + Histo.Top.ToString("e3") + ",");
            Histo = DtWriteNode.Histograms.GetHistogram(1);
            DtreeStmWriter.Write(Histo.Bottom.ToString("e3") + "," + Histo.Top.ToString("e3") + ",");
            Histo = DtWriteNode.Histograms.GetHistogram(2);
            DtreeStmWriter.Write(Histo.Bottom.ToString("e3") + "," + Histo.Top.ToString("e3") + ",");
            DtreeStmWriter.WriteLine(DtWriteNode.NumberOfElements.ToString());
            DtreeStmWriter.Flush();
        }
        /// <summary>
        /// Writes a header line with the module name and process index, then the attribute names,
        /// then one line per root sample, then a trailer line of the attribute names followed by
        /// NumSamples. The node lines that WriteDtreeNode adds follow that trailer.
        /// </summary>
        private void WriteSamplesDtreeStream(dtDtree Dtree)
        {
            DtreeStmWriter.WriteLine(Dtree.DtMainModuleName + " " + Dtree.DtProcIdx.ToString());
            DtreeStmWriter.WriteLine(Dtree.DtreeAttribs[0].ToString() + "," +
                                     Dtree.DtreeAttribs[1].ToString() + "," +
                                     Dtree.DtreeAttribs[2].ToString() );
            foreach (genericSample Sample in Dtree.DtreeRoot.SetOfSamples)
            {
                // Every value but the last is followed by a comma; the last one ends the line.
                for (int i = 0; i < Sample.Value.Length; i++)
                    if (i < Sample.Value.Length - 1)
                        DtreeStmWriter.Write(Sample.Value[i].ToString("e3") + ",");
                    else
                        DtreeStmWriter.WriteLine(Sample.Value[i].ToString("e3"));
            }
            DtreeStmWriter.WriteLine(Dtree.DtreeAttribs[0].ToString() + "," +
                                     Dtree.DtreeAttribs[1].ToString() + "," +
                                     Dtree.DtreeAttribs[2].ToString() + "," + "NumSamples");
        }
    }
}
