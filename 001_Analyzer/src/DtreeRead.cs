/*
 * Loads decision trees back from an XML report into dtDtree objects. The constructor opens the
 * file with one forward-only XmlReader that every method shares, so each reader call depends on
 * where the previous call left the cursor. ReadDtree walks each dttree element in turn. For each
 * one it reads the tree's attributes, its process description, the systemInfo element and the
 * statistics settings and counters, then passes the first dtnode to ReadDtreeNode. ReadDtreeNode
 * recurses into child nodes and calls ReadHistoHeader for the three histogram headers of each
 * node. An XmlException empties the result list, deletes the file and logs a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using static Analyzer.Interval;

namespace Analyzer
{
    class DtreeRead
    {
        /// <summary>
        /// This one cursor moves only forward. ReadDtree, ReadDtreeNode and ReadHistoHeader each
        /// pick up at the element where the previous call stopped, so reordering their reads
        /// changes which element each value comes from.
        /// </summary>
        XmlReader DtreeXmlReader;
        string FileName;
        /// <summary>
        /// Holds the attribute order of the tree currently being read. ReadDtree sets it before any
        /// node is read, and ReadDtreeNode uses it to build each node's histograms and child nodes.
        /// </summary>
        List<dtAttrib> AttribList;

        /// <summary>
        /// The file is opened here rather than in ReadDtree, so a missing or unreadable path fails
        /// when the object is constructed.
        /// </summary>
        internal DtreeRead(string __FileName)
        {
            FileName = __FileName;
            DtreeXmlReader = XmlReader.Create(FileName);
        }

        /// <summary>
        /// Appends every tree found to the caller's list. When NeedDtreeTime is false, every
        /// interval and version time stored in the file is replaced by the current time instead of
        /// being parsed. The caller's DtreeStatistics object is overwritten for each tree, so after
        /// the loop it holds the values of the last tree read.
        /// </summary>
        internal void ReadDtree(List<dtDtree> DtreeList, out dtSysInfo DtreeSysInfo, out DateTime VersionDate, bool NeedDtreeTime, dtDtreeStatistics DtreeStatistics)
        {
            // Initiate the out, ref and local variables to be filled by the routine.

            DtreeSysInfo.Model = "unkModel";
            // These placeholder values stay in place when the file has no systemInfo element, or
            // when reading fails before that element is reached.
            DtreeSysInfo.ModelVendor = "unkModelVendor";
            DtreeSysInfo.ModelName = "unkModelName";
            DtreeSysInfo.ModelVersion = "unkModelVersion";
            DtreeSysInfo.SerialNum = "unkSerialNum";
            DtreeSysInfo.SurSerialNum = "unkSerialNum";
            DtreeSysInfo.Stag = "unkStag";
            DtreeSysInfo.Cpu = "unkCpu";
            DtreeSysInfo.MaxClockSpeed = "unkClock";
            DtreeSysInfo.systemFirstBootDate = DateTime.MinValue;
            VersionDate = DateTime.Now;

            // Read Decision Tree file to determine the current one.

            try
            {
                // MoveToContent moves past the XML declaration and any leading whitespace to the
                // root element, so that the descendant search starts inside the document.
                DtreeXmlReader.MoveToContent();

                // Read data in an xml file.

                DtreeXmlReader.ReadToDescendant("dttree");

                // Read data for every  process decision tree.

                do
                {
                    // Read attributes of a process decision tree tag .

                    int ProcIndex = -1;
                    // When the attribute is missing, the index stays -1, the same index the report
                    // builder gives the whole-system tree.
                    if (DtreeXmlReader.MoveToAttribute("processIndex"))
                        ProcIndex = DtreeXmlReader.ReadContentAsInt();

                    processType PrType = processType.processUnknown;
                    if (DtreeXmlReader.MoveToAttribute("processType"))
                    {
                        string sPt = (string)DtreeXmlReader.ReadContentAs(typeof(string), null);
                        // The stored text must match a processType member name exactly. Enum.Parse
                        // throws ArgumentException for any other name, and that is not an
                        // XmlException.
                        PrType = (processType)Enum.Parse(typeof(processType), sPt);
                    }

                    string ModName = "unknownModuleName";
                    if (DtreeXmlReader.MoveToAttribute("mainModuleName"))
                        ModName = DtreeXmlReader.ReadContentAsString();

                    // ReadStringAttribute returns "unknownString" when the tree has no iconId
                    // attribute.
                    string IconId = ReadStringAttribute("iconId");

                    DateTime IntervalStart = DateTime.Now;
                    if (DtreeXmlReader.MoveToAttribute("intervalStart"))
                    {
                        string sIntervalStart = DtreeXmlReader.ReadContentAsString();
                        System.Globalization.CultureInfo MyCulture = System.Globalization.CultureInfo.InvariantCulture;
                        // The pattern escapes the slashes and colons so they match literally under
                        // the invariant culture. The text must be two-digit month, day, four-digit
                        // year, then 24-hour time with seconds, or ParseExact throws
                        // FormatException.
                        if (NeedDtreeTime)
                            IntervalStart = DateTime.ParseExact(sIntervalStart, "MM\\/dd\\/yyyy HH\\:mm\\:ss", MyCulture);
                        else
                            IntervalStart = System.DateTime.Now;
                    }

                    DateTime IntervalEnd = DateTime.Now;
                    if (DtreeXmlReader.MoveToAttribute("intervalEnd"))
                    {
                        string sIntervalEnd = DtreeXmlReader.ReadContentAsString();
                        System.Globalization.CultureInfo MyCulture = System.Globalization.CultureInfo.InvariantCulture;
                        if (NeedDtreeTime)
                            IntervalEnd = DateTime.ParseExact(sIntervalEnd, "MM\\/dd\\/yyyy HH\\:mm\\:ss", MyCulture);
                        else
                            IntervalEnd = System.DateTime.Now;
                    }

                    List<dtAttrib> DtAttribs = new List<dtAttrib>();
                    if (DtreeXmlReader.MoveToAttribute("attribs"))
                    {
                        // Reading the content as string[] splits the attribute on whitespace. For
                        // example, "dtCtrIOAllRate dtCtrProcTimeRate dtCtrProcPFRate" yields three
                        // attributes in that order, and that order becomes AttribList.
                        string[] sAttribs = (string[])DtreeXmlReader.ReadContentAs(typeof(string[]), null);
                        foreach (string s in sAttribs)
                        {
                            dtAttrib TheAttrib = (dtAttrib)(Enum.Parse(typeof(dtAttrib), s));
                            DtAttribs.Add(TheAttrib);
                        }
                    }

                    // List all attributes in the class so that when dtnodes are read the correct order is retained.
                    AttribList = DtAttribs;

                    string ProcDesc = "unknownDescription";
                    // ReadToFollowing searches forward from the cursor, so processDescription must
                    // come after the dttree start tag and before systemInfo.
                    if (DtreeXmlReader.ReadToFollowing("processDescription"))
                        ProcDesc = DtreeXmlReader.ReadElementContentAsString();

                    // Create the root node for dtree.

                    dtNode RootNode = new dtNode("T", DtAttribs);

                    // Create a new current Dtree, read the next element and fill in the object.
                    dtDtree CurrDt = new dtDtree(ProcIndex, PrType, ModName, IconId, ProcDesc, IntervalStart, IntervalEnd, DtAttribs, RootNode);

                    // Read the system info element and fill in the corresponding fields.

                    DtreeXmlReader.ReadToFollowing("systemInfo");
                    // systemInfo is read again for each tree, so when the file holds several
                    // trees, the output structure ends up with the last tree's values.
                    DtreeSysInfo.Model = ReadStringAttribute("model");
                    DtreeSysInfo.SerialNum = ReadStringAttribute("serialNum");
                    DtreeSysInfo.Stag = ReadStringAttribute("stag");
                    DtreeSysInfo.Cpu = ReadStringAttribute("cpu");
                    DtreeSysInfo.MaxClockSpeed = ReadStringAttribute("maxClockSpeed");

                    string SerOfDate = ReadStringAttribute("versionDate");
                    // "unknownString" is the value ReadStringAttribute returns for a missing
                    // attribute, so this test tells a missing versionDate apart from one that is
                    // present.
                    if (SerOfDate != "unknownString")
                    {
                        System.Globalization.CultureInfo MyCulture = System.Globalization.CultureInfo.InvariantCulture;
                        if (NeedDtreeTime)
                            VersionDate = DateTime.ParseExact(SerOfDate, "MM\\/dd\\/yyyy HH\\:mm\\:ss", MyCulture);
                        else
                            VersionDate = System.DateTime.Now;
                    }
                    else
                        VersionDate = System.DateTime.Now;

                    // Read the statistics element and fill in the corresponding fields.

                    DtreeXmlReader.ReadToFollowing("statistics");
                    // The settings element is found by searching forward from statistics. Each
                    // missing attribute there reads as -1.0.
                    DtreeXmlReader.ReadToFollowing("settings");
                    CurrDt.DtreeStatistics = new dtDtreeStatistics();
                    CurrDt.DtreeStatistics.LogdtInfoGainCutOff = ReadDoubleAttribute("LogdtInfoGainCutOff");
                    CurrDt.DtreeStatistics.LogdtNodeCriticalMass = ReadDoubleAttribute("LogdtNodeCriticalMass");
                    CurrDt.DtreeStatistics.LogdtMinSplitOff = ReadDoubleAttribute("LogdtMinSplitOff");
                    CurrDt.DtreeStatistics.LogdtFractionInMinCluster = ReadDoubleAttribute("LogdtFractionInMinCluster");
                    DtreeXmlReader.ReadToFollowing("counters");
                    // The counters are read as doubles and truncated to int, so a missing counter
                    // becomes -1.
                    CurrDt.DtreeStatistics.LogDtStatNumNodes = (int)ReadDoubleAttribute("LogDtStatNumNodes");
                    CurrDt.DtreeStatistics.LogDtStatNotCriticalMass = (int)ReadDoubleAttribute("LogDtStatNotCriticalMass");
                    CurrDt.DtreeStatistics.LogDtStatNotEnoughInfoGain = (int)ReadDoubleAttribute("LogDtStatNotEnoughInfoGain");
                    CurrDt.DtreeStatistics.LogDtStatNotEnoughSplitOff = (int)ReadDoubleAttribute("LogDtStatNotEnoughSplitOff");
                    CurrDt.DtreeStatistics.LogDtStatNum3WaySplits = (int)ReadDoubleAttribute("LogDtStatNum3WaySplits");

                    // Copy just read dtree stats into the Dtree Statistics object
                    DtreeStatistics.LogdtInfoGainCutOff = CurrDt.DtreeStatistics.LogdtInfoGainCutOff;
                    // Every tree overwrites these fields, so earlier trees' statistics do not
                    // survive in the caller's object.
                    DtreeStatistics.LogdtNodeCriticalMass = CurrDt.DtreeStatistics.LogdtNodeCriticalMass;
                    DtreeStatistics.LogdtMinSplitOff = CurrDt.DtreeStatistics.LogdtMinSplitOff;
                    DtreeStatistics.LogdtFractionInMinCluster = CurrDt.DtreeStatistics.LogdtFractionInMinCluster;
                    DtreeStatistics.LogDtStatNumNodes = CurrDt.DtreeStatistics.LogDtStatNumNodes;
                    DtreeStatistics.LogDtStatNotCriticalMass = CurrDt.DtreeStatistics.LogDtStatNotCriticalMass;
                    DtreeStatistics.LogDtStatNotEnoughInfoGain = CurrDt.DtreeStatistics.LogDtStatNotEnoughInfoGain;
                    DtreeStatistics.LogDtStatNotEnoughSplitOff = CurrDt.DtreeStatistics.LogDtStatNotEnoughSplitOff;
                    DtreeStatistics.LogDtStatNum3WaySplits = CurrDt.DtreeStatistics.LogDtStatNum3WaySplits;
                    
                    // Read the dtree nodes recursively.

                    if (DtreeXmlReader.ReadToFollowing("dtnode"))
                        this.ReadDtreeNode(RootNode);

                    // Save the newly read dtree in the dtree list and loop.

                    CurrDt.DtreeRoot = RootNode;
                    // The tree is added only after its whole node hierarchy has been read. If an
                    // exception occurs partway through, this tree is never added, and the catch
                    // block empties the list anyway.
                    DtreeList.Add(CurrDt);

                } while (DtreeXmlReader.ReadToFollowing("dttree"));
            }
            catch (XmlException e)
            {
                // If the .dtree file is corrupt, delete it and proceed with an empty collection.

                DtreeList.Clear();
                // The reader is closed before the delete because it still holds the file open.
                DtreeXmlReader.Close();
                FileInfo DtreeFileInfo = new FileInfo(FileName);
                DtreeFileInfo.Delete();
                // The log message names the deleted file, followed by the parser's error text on
                // an indented line.
                globalData.addmsg("Warning: Exception reading " + FileName + "(subsequently, it is deleted):");
                globalData.addmsg("   " + e.Message);
            }

            DtreeXmlReader.Close();
        }

        /// <summary>
        /// Unlike the exact invariant-culture format used in ReadDtree, DateTime.Parse here follows
        /// the current culture. A missing attribute yields the current time.
        /// </summary>
        private DateTime ReadDateTimeAttribute(string Attribute)
        {
            DateTime datetimeAttribute = DateTime.Now;
            if (DtreeXmlReader.MoveToAttribute(Attribute))
            {
                string dateString = DtreeXmlReader.ReadContentAsString();
                datetimeAttribute = DateTime.Parse(dateString);
            }
            return datetimeAttribute;
        }

        /// <summary>
        /// A missing attribute yields the sentinel "unknownString", which callers test by exact
        /// comparison.
        /// </summary>
        private string ReadStringAttribute(string Attribute)
        {
            string stringAttribute = "unknownString";
            if (DtreeXmlReader.MoveToAttribute(Attribute))
                stringAttribute = DtreeXmlReader.ReadContentAsString();
            return stringAttribute;
        }

        /// <summary>
        /// A missing attribute yields -1.0.
        /// </summary>
        private double ReadDoubleAttribute(string Attribute)
        {
            double doubleAttribute = -1.0D;
            if (DtreeXmlReader.MoveToAttribute(Attribute))
                doubleAttribute = DtreeXmlReader.ReadContentAsDouble();
            return doubleAttribute;
        }

        /// <summary>
        /// Expects the cursor on a dtnode start element. It reads the node's attributes, fills
        /// three histogram headers and skips the histogram data. It then recurses into a left child
        /// and, if one follows as a sibling, a right child, consuming each child's end tag so that
        /// the cursor ends past that child.
        /// </summary>
        private void ReadDtreeNode(dtNode DtReadNode)
        {
            // Read the node's name.

            string NodeName = "unknownNodeName";
            if (DtreeXmlReader.MoveToAttribute("name"))
                NodeName = DtreeXmlReader.ReadContentAsString();
            // The name read here replaces the placeholder name the node was created with, such as
            // "T" for the root or the ".?" names given to children.
            DtReadNode.NodeName = NodeName;
            
            // Read the decision attribute.

            dtAttrib DecisionAttrib = dtAttrib.dtLeafNode;
            // A node with no attrib attribute keeps dtLeafNode, and the child-reading step later
            // returns early for such a node.
            if (DtreeXmlReader.MoveToAttribute("attrib"))
            {
                string sAttrib = DtreeXmlReader.ReadContentAsString();
                DecisionAttrib = (dtAttrib)(Enum.Parse(typeof(dtAttrib), sAttrib));
            }
            DtReadNode.DecisionAttribute = DecisionAttrib;
    
            // Read the decision criteria and the value that splits the element.

            string DecisionCriteria = "unknownRelation";
            if (DtreeXmlReader.MoveToAttribute("relation"))
                DecisionCriteria = DtreeXmlReader.ReadContentAsString();
            DtReadNode.DecisionCriteria = DecisionCriteria;
    
            // Double.MinValue stands for a missing value. The lower and upper bounds below use the
            // same default.
            double DecisionValue = Double.MinValue;
            if (DtreeXmlReader.MoveToAttribute("value"))
                DecisionValue = DtreeXmlReader.ReadContentAsDouble();
            DtReadNode.DecisionValue = DecisionValue;

            // Read the lower and upper bounds for the retrospective forecast

            double Lbound = Double.MinValue;
            if (DtreeXmlReader.MoveToAttribute("lowerBound"))
                Lbound = DtreeXmlReader.ReadContentAsDouble();
            DtReadNode.LowerBound = Lbound;
            
            double Ubound = Double.MinValue;
            if (DtreeXmlReader.MoveToAttribute("upperBound"))
                Ubound = DtreeXmlReader.ReadContentAsDouble();
            DtReadNode.UpperBound = Ubound;

            // Read the number of elements handled in that node.

            int NumElements = 0;
            if (DtreeXmlReader.MoveToAttribute("samples"))
                NumElements = DtreeXmlReader.ReadContentAsInt();
            // A node with no samples attribute records zero elements.
            DtReadNode.NumberOfElements = NumElements;

            // Create the dtree histograms for this node and fill the headers.

            dtHistograms Histos = new dtHistograms(AttribList);
            // The histograms follow the tree's AttribList, so their slots line up with the
            // attribute order read in ReadDtree.
            DtReadNode.Histograms = Histos;

            // The three calls fill slots 0, 1 and 2 in order. Each call moves forward to the next
            // histo element, so the node must have three histo elements before its children.
            this.ReadHistoHeader(DtReadNode, 0);
            this.ReadHistoHeader(DtReadNode, 1);
            this.ReadHistoHeader(DtReadNode, 2);

            // Read the elements in the histograms. Data not used in this program.

            DtreeXmlReader.Skip();

            // Read the child node(s) recursively.

            DtreeXmlReader.Read();
            string tagName = DtreeXmlReader.Name;
            
            // When debug histograms are saved, skip them
            if (DtreeXmlReader.Name == "buckets")
            {
                // When debug bucket data is present, three buckets elements are skipped in turn,
                // and Read then moves to the element after the last one, so the child check below
                // sees the next dtnode.
                DtreeXmlReader.Skip();
                DtreeXmlReader.ReadToFollowing("buckets");
                DtreeXmlReader.Skip();
                DtreeXmlReader.ReadToFollowing("buckets");
                DtreeXmlReader.Skip();
                DtreeXmlReader.Read();
            }

            // A leaf node has no LeftDT and RightDT
            if (DtReadNode.DecisionAttribute == dtAttrib.dtLeafNode)
                return;

            // The left child is read first. ReadEndElement then consumes its end tag, which must
            // be the current node; if it is not, the XmlException it throws reaches ReadDtree's
            // handler, which deletes the file.
            if (DtreeXmlReader.Name == "dtnode")
            {
                // Children get a placeholder name, which the recursive call replaces with the
                // stored name attribute.
                string ChildNodeName = DtReadNode.NodeName + ".?";
                dtNode LeftNode = new dtNode(ChildNodeName, AttribList);
                this.ReadDtreeNode(LeftNode);
                DtReadNode.LeftDT = LeftNode;
                
                DtreeXmlReader.ReadEndElement();
                // A right child is read only if another dtnode follows as a sibling. Otherwise the
                // node keeps just its left child.
                if (DtreeXmlReader.ReadToNextSibling("dtnode"))
                {
                    string RightNodeName = DtReadNode.NodeName + ".?";
                    dtNode RightNode = new dtNode(RightNodeName, AttribList);
                    this.ReadDtreeNode(RightNode);
                    DtReadNode.RightDT = RightNode;
                    
                    DtreeXmlReader.ReadEndElement();
                }
            }
        }

        /// <summary>
        /// Moves to the next histo element after the cursor and stores its attribute, bottom and
        /// top in slot iHisto of the node's histograms. A missing attrib leaves dtLeafNode in that
        /// slot.
        /// </summary>
        private void ReadHistoHeader(dtNode DtReadNode, int iHisto)
        {
            // Read the histogram top bottom attribute
            // Find the histo element if not already there and read its header.
            DtreeXmlReader.ReadToFollowing("histo");
            dtAttrib histoAttrib = dtAttrib.dtLeafNode;
            if (DtreeXmlReader.MoveToAttribute("attrib"))
            {
                string sAttrib = DtreeXmlReader.ReadContentAsString();
                histoAttrib = (dtAttrib)(Enum.Parse(typeof(dtAttrib), sAttrib));
            }
            DtReadNode.Histograms.AttribList[iHisto] = histoAttrib;

            // A missing bottom or top attribute leaves 1.8e+301 in the histogram.
            double histoBottom = 1.8e+301;
            if (DtreeXmlReader.MoveToAttribute("bottom"))
                histoBottom = DtreeXmlReader.ReadContentAsDouble();
            DtReadNode.Histograms.Histograms[iHisto].Bottom = histoBottom;
        
            double histoTop = 1.8e+301;
            if (DtreeXmlReader.MoveToAttribute("top"))
                histoTop = DtreeXmlReader.ReadContentAsDouble();
            DtReadNode.Histograms.Histograms[iHisto].Top = histoTop;
        }
    }
}
