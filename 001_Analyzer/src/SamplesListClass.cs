using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Splits and joins the sample lists of decision tree nodes.
    /// </summary>
    class SamplesListClass
    {
        /// <summary>
        /// Puts each sample in Left (decision value below LoCutOff), Right (above HiCutOff) or Middle.
        /// </summary>
        internal void PartitionSamples(List<genericSample> SetOfSamples, List<dtAttrib> AttribList, dtAttrib Decision,
                                       double LoCutOff, double HiCutOff,
                                       List<genericSample> Left, List<genericSample> Middle, List<genericSample> Right)
        {
            int iAttrib = AttribList.IndexOf(Decision);
            foreach (genericSample Sample in SetOfSamples)
            {
                double Metric = Sample.Value[iAttrib];
                if (Metric < LoCutOff)
                    Left.Add(Sample);
                else if (Metric > HiCutOff)
                    Right.Add(Sample);
                else
                    Middle.Add(Sample);
            }
        }

        internal void AppendSamples(List<genericSample> First, List<genericSample> Second, List<genericSample> Result)
        {
            Result.AddRange(First);
            Result.AddRange(Second);
        }
    }
}
