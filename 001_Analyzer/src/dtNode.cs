using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// A decision tree node: the samples it holds with their histograms and, unless it is a leaf,
    /// the attribute and cut points that split it into LeftDT and RightDT.
    /// </summary>
    class dtNode
    {
        internal string NodeName;
        internal dtAttrib DecisionAttribute = dtAttrib.dtLeafNode;
        internal string DecisionCriteria = "";
        internal double DecisionValue;
        internal double LowerBound;
        internal double UpperBound;
        internal int NumberOfElements;
        internal dtHistograms Histograms;
        internal List<genericSample> SetOfSamples;
        internal dtNode LeftDT;
        internal dtNode RightDT;

        /// <summary>
        /// A node of a tree being generated, holding SetOfSamples and their histograms.
        /// </summary>
        internal dtNode(string Name, List<genericSample> Samples, List<dtAttrib> AttribList)
        {
            NodeName = Name;
            SetOfSamples = Samples;
            NumberOfElements = Samples.Count;
            Histograms = new dtHistograms(AttribList);
            new HistogramSamplesClass(Samples, AttribList, Histograms);
            dtDtreeStatistics.DtStatNumNodes++;
        }

        /// <summary>
        /// An empty node, filled in when a tree is read back.
        /// </summary>
        internal dtNode(string Name, List<dtAttrib> AttribList)
        {
            NodeName = Name;
            SetOfSamples = new List<genericSample>();
            Histograms = new dtHistograms(AttribList);
        }
    }
}
