using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Data;

namespace Analyzer
{
    /// <summary>
    /// Generates a dtNode using the interval provided in filesamples.
    /// On construction RootDTNode is the root node of a 
    /// populated decision tree.
    /// 
    /// dtNode contains dtAttrib (Aggress, etc), double BottomCutPoint
    ///                          double TopCutPoint, and a left and right dtNode
    ///                if the node is a leaf it just contains a DecisionAttribute
    ///                of type LeafNode
    /// </summary>
    class GenerateDecisionTree
    {
        /// <summary>
        /// The smallest group of samples formed into a node and next delved.
        /// </summary>
        internal static int dtNodeCriticalMass = 1;
        /// <summary>
        /// Entropy score that a dtNode must have in order to further be partitioned.
        /// </summary>
        internal static double dtInfoGainCutOff = .1;
        /// <summary>
        /// A node is a leaf if, after partitioning, the smallest total of any two parts is at or
        /// below this.
        /// </summary>
        internal static int dtMinSplitOff = 1;

        /// <summary>
        /// Contains the interval to be decomposed.
        /// </summary>
        internal List<Interval.filesamples_t> filesamples;
        /// <summary>
        /// dtree per process index
        /// </summary>
        internal int DtProcIdx;
        /// <summary>
        /// Constraint placed on selection subspace attribute
        /// </summary>
        internal List<dtAttrib> AttribList;

        internal dtNode RootDTNode;
        internal int SamplesInDtree;
        /// <summary>
        /// A simple range: max - min of the sample values.
        /// </summary>
        internal List<double> RootAttribRanges;

        /// <summary>
        /// The constructor picks out all samples with processIndex=_DtProcIdx.
        /// 
        /// The constructor sets up thresholds in dtNodeCriticalMass and dtInfoGainCutOff.
        /// Those values feed the recursive depth first search that creates and populates
        /// the decision tree described above.
        /// </summary>
        internal GenerateDecisionTree(List<Interval.filesamples_t> __filesamples, 
                                      out DateTime StartInterval, 
                                      out DateTime EndInterval,
                                      int __DtProcIdx,
                                      List<dtAttrib> __AttribList)
        {
            filesamples = __filesamples;

            DtProcIdx = __DtProcIdx;
            
            AttribList = __AttribList;

            /// Analysis code assumes the name of the node with Root dtnode is T
            string NodeName = "T";

            /// Get the samples from filesamples for select process, only  DtProcIdx
            List<genericSample> GenericSamples = new List<genericSample>();
            MarkDTSamplesClass MarkedSamples = new MarkDTSamplesClass(DtProcIdx, AttribList, GenericSamples);
            MarkedSamples.isamples(filesamples);

            /// Right size the lists: find the index of an endtime that includes Start date
            int i = filesamples.Count - 1;
            int Samples = 0;
            // With no files, both ends stay at the current time, read by two separate calls.
            EndInterval = DateTime.Now;
            StartInterval = DateTime.Now;

            if (i >= 0)
            {
                EndInterval = filesamples[i].endtime;
                StartInterval = filesamples[i].endtime;
            
                while (i >= 0 && Samples < BuildDtreeReport.dtMaxDtSamples)
                {
                    if (filesamples[i].file_is_summary)
                    {
                        i--;
                        continue;
                    }

                    int sisize = filesamples[i].samples.Count;
                    if (Samples > 0 && (Samples + sisize) > BuildDtreeReport.dtMaxDtSamples)
                    {
                        break;
                    }

                    Samples += sisize;
                    // StartInterval ends as the start of the oldest file counted.
                    StartInterval = filesamples[i].endtime - filesamples[i].duration;
                    i--;
                }
            }

        /// Right size the generic samples clarify
            if (GenericSamples.Count > BuildDtreeReport.dtMaxDtSamples)
            {
                // Removes from the front, keeping the last Samples entries; 1500 samples with
                // Samples at 800 drop the first 700. Nothing is removed when Samples exceeds the
                // count.
                GenericSamples.RemoveRange(0, Math.Max(0, GenericSamples.Count - Samples));
            }

            SamplesInDtree = GenericSamples.Count;
            
        /// Set the thresholds used by the recursive call that creates the tree
            dtInfoGainCutOff = 0.3;
            // Five percent of the samples, at least 1; 800 samples give 40.
            dtNodeCriticalMass = Math.Max((int)((float)GenericSamples.Count / 20.0), 1);
            // Zeroed before the recursion, which increments the counters for this tree.
            dtDtreeStatistics.dtZeroDtreeStatistics(DtProcIdx);
            dtDtreeStatistics.dtInfoGainCutOff = dtInfoGainCutOff;
            dtDtreeStatistics.dtNodeCriticalMass = dtNodeCriticalMass;
            dtDtreeStatistics.dtMinSplitOff = dtMinSplitOff;

        /// Since we divide each attribute into 20 buckets, we need to know the range 
        /// of possible values of that attribute in the sample set
            RootAttribRanges = new List<double>();
            for (int iAttrib = 0; iAttrib < AttribList.Count; iAttrib++)
            {
                // Top starts at 0, matching dtHistograms, so with all-negative values the range
                // runs up to 0. With no samples the range is negative, but the root then becomes a
                // leaf before the range is used.
                double Bottom = double.MaxValue;
                double Top = 0.0;

                foreach (genericSample genericSample in GenericSamples)
                {
                    double Metric = genericSample.Value[iAttrib];

                    if (Metric < Bottom)
                        Bottom = Metric;
                    if (Metric > Top)
                        Top = Metric;
                }
                RootAttribRanges.Add(Top - Bottom);
            }

            // RootAttribRanges must be filled first, because AttributeSelection divides by it at
            // every level.
            RootDTNode = RecursivelyGenerateDtNodes(NodeName, GenericSamples);
        }

        /// <summary>
        /// This is a depth first search in the manner of the old QuickSort.  The basic flow is that first we determine if we
        /// should divide the node into a left and right node.  AttributeSelection finds, for each attribute, the smallest
        /// range of buckets holding a minimum cluster of the samples and scores it as an information gain.
        /// 
        /// If any of the tests fail, the node is determined to be a leaf.  The recursion unwinds at that point.
        /// 
        /// We have some histogramming support we use to visualize the samples once in a decision tree.  When we classify 
        /// new samples, only the DecisionAttribute, DecisionValue, LowerBound, UpperBound, LeftDT and RightDT are required.
        /// 
        /// When all tests pass, we partition the samples on a criteria that maximizes information gain.
        ///
        /// A discrepacy when recursing down is that the histogram boundary values for the node always reflect the root node.
        /// Node specific data is always ranged on splits and can be derived using the LowerBound and UpperBound data.
        /// </summary>
        /// <param name="NodeName">T Root and Tail Recursion hierarchical numbering, e.g T.L.L.R Root.LeftChild.LeftChild.RightChild and that Nodes ID</param>
        /// <param name="SetOfSamples">The samples configured into this node</param>
        private dtNode RecursivelyGenerateDtNodes(string NodeName, List<genericSample> SetOfSamples)
        {
            // construct a node capable of holding histograms out of a set of samples
            dtNode ThisNode = new dtNode(NodeName, SetOfSamples, AttribList);

            // Determine if we should divide the samples in this Node into a Left set and a Right Set
            if (SetOfSamples.Count <= dtNodeCriticalMass)
            {
                // This is a leaf, as we can't split it while Left and Right would both have enough samples. 
                dtDtreeStatistics.DtStatNotCriticalMass++;
                ThisNode.DecisionAttribute = dtAttrib.dtLeafNode;
                return ThisNode;
            }

            // Pick the attribute with the best InfoGain
            
            double maxinfogain = 0;
            dtAttrib decision = dtAttrib.dtLeafNode;  // Aggress, IoInten, SysInte
            double LoCutOff = -1;
            double HiCutOff = -1;
            double bottom = -1;
            double top = -1;
            dtHistograms AttributeHistograms;
            // Reaching here means more than dtNodeCriticalMass samples (at least two), as
            // AttributeSelection requires.
            AttributeSelection Attributes = new AttributeSelection(SetOfSamples, AttribList, RootAttribRanges,
                                out maxinfogain, out decision, out LoCutOff, 
                                out HiCutOff, out bottom, out top, out AttributeHistograms);
            // Copied so this node owns its bucket counts; the same AttributeHistograms is copied
            // again for the middle-right node.
            ThisNode.Histograms = new dtHistograms(AttributeHistograms);
            ThisNode.Histograms.AssertConsistent(SetOfSamples.Count);

            // If we don't have enough information gain then this is a leaf
            if (maxinfogain <= dtInfoGainCutOff)
            {
                dtDtreeStatistics.DtStatNotEnoughInfoGain++;
                ThisNode.DecisionAttribute = dtAttrib.dtLeafNode;
                return ThisNode;
            }

            // populate three lists, a list containing Samples from Left, a list for Samples from Middle
            // (between LoCutOff and HiCutOff of the DecisionAttribute) and a list for Samples from Right
            List<genericSample> ListForLeft = new List<genericSample>();
            List<genericSample> ListForMiddle = new List<genericSample>();
            List<genericSample> ListForRight = new List<genericSample>();
            SamplesListClass SamplingList = new SamplesListClass();
            SamplingList.PartitionSamples(SetOfSamples, AttribList, decision, 
                                   LoCutOff, HiCutOff,
                                   ListForLeft, ListForMiddle, ListForRight);
            // The smallest pairwise total equals the samples outside the largest part. Left 2,
            // middle 10 and right 0 give min(12, 10, 2) = 2, which is not a leaf with
            // dtMinSplitOff at 1.
            int Min3Way2WaySplitOff = Math.Min( Math.Min(ListForLeft.Count + ListForMiddle.Count,
                                              ListForMiddle.Count + ListForRight.Count),
                                                 ListForRight.Count + ListForLeft.Count);

            // If we don't partition enough attributes off in the good (not middle 1/3) direction, it's a leaf
            if (Min3Way2WaySplitOff <= dtMinSplitOff)
            {
                dtDtreeStatistics.DtStatNotEnoughSplitOff++;
                ThisNode.DecisionAttribute = dtAttrib.dtLeafNode;
                return ThisNode;
            }

            // Split two ways when one side is empty, otherwise three ways
            if (ListForLeft.Count == 0)
            {
                // Left is empty, so split at HiCutOff: the middle samples go left and the upper
                // samples go right.
                ThisNode.DecisionAttribute = decision;
                ThisNode.LowerBound = LoCutOff;
                ThisNode.DecisionValue = HiCutOff;
                ThisNode.UpperBound = top;
                ThisNode.DecisionCriteria = "Left " + decision.ToString() + " <= " + HiCutOff.ToString();
                ThisNode.LeftDT = RecursivelyGenerateDtNodes(NodeName + ".L", ListForMiddle);
                ThisNode.RightDT = RecursivelyGenerateDtNodes(NodeName + ".R", ListForRight);
                ThisNode.Histograms.AssertConsistent(SetOfSamples.Count);
            }
            else if (ListForRight.Count == 0)
            {
                // Right is empty, so split at LoCutOff: the lower samples go left and the middle
                // samples go right.
                ThisNode.DecisionAttribute = decision;
                ThisNode.DecisionValue = LoCutOff;
                ThisNode.LowerBound = bottom;
                ThisNode.UpperBound = HiCutOff;
                ThisNode.DecisionCriteria = "Left " + decision.ToString() + " < " + LoCutOff.ToString();
                ThisNode.LeftDT = RecursivelyGenerateDtNodes(NodeName + ".L", ListForLeft);
                ThisNode.RightDT = RecursivelyGenerateDtNodes(NodeName + ".R", ListForMiddle);
                ThisNode.Histograms.AssertConsistent(SetOfSamples.Count);
            }
            else 
            {
                // A three-way split is stored as two binary nodes. This node splits at LoCutOff,
                // and its right child splits at HiCutOff.
                dtDtreeStatistics.DtStatNum3WaySplits++;
                List<genericSample> ListForMiddleRight = new List<genericSample>();
                SamplingList.AppendSamples(ListForMiddle, ListForRight, ListForMiddleRight);

                string MiddleRightNodeName = NodeName + ".R";
                // Built here without its own attribute selection or leaf tests; only its children
                // are recursed.
                dtNode MiddleRightNode = new dtNode(MiddleRightNodeName, ListForMiddleRight, AttribList);
                MiddleRightNode.Histograms = new dtHistograms(AttributeHistograms);
                MiddleRightNode.DecisionAttribute = decision;
                MiddleRightNode.DecisionCriteria = "Left " + decision.ToString() + " <= " + HiCutOff.ToString();
                MiddleRightNode.LowerBound = LoCutOff;
                MiddleRightNode.DecisionValue = HiCutOff;
                MiddleRightNode.UpperBound = top;

                ThisNode.DecisionAttribute = decision;
                ThisNode.RightDT = MiddleRightNode;
                ThisNode.DecisionCriteria = "Left " + decision.ToString() + " < " + LoCutOff.ToString();
                ThisNode.LowerBound = bottom;
                ThisNode.DecisionValue = LoCutOff;
                ThisNode.UpperBound = HiCutOff;

                // Children are generated depth first: left, then middle, then right.
                ThisNode.LeftDT = RecursivelyGenerateDtNodes(NodeName + ".L", ListForLeft);
                MiddleRightNode.LeftDT = RecursivelyGenerateDtNodes(MiddleRightNodeName + ".L", ListForMiddle);
                MiddleRightNode.RightDT = RecursivelyGenerateDtNodes(MiddleRightNodeName + ".R", ListForRight);
                ThisNode.Histograms.AssertConsistent(SetOfSamples.Count);
            }

            return ThisNode;
        }
    }
}
