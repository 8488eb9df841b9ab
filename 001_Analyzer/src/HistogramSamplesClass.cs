using System;
using System.Collections.Generic;
using System.Linq;

namespace Analyzer
{
    class HistogramSamplesClass
    {
        /// <summary>
        /// This class histograms the samples in a group.  It takes as an argument an 
        /// AttributeList and a histogram object.  On return from the constructor, the
        /// histogram object contains histograms for each of the attributes in AttribList.
        /// </summary>
        internal HistogramSamplesClass(List<genericSample> ThisSetOfSamples, List<dtAttrib> HistoAttribs,
            dtHistograms AttributeHistograms)
        {
            // Every sample must widen Bottom and Top before any is bucketed, since AddSample maps
            // against the final range.
            foreach (genericSample s in ThisSetOfSamples)
            {
                AttributeHistograms.FindMinMaxSample(s);
            }

            AttributeHistograms.FindBucketSize();

            foreach (genericSample s in ThisSetOfSamples)
            {
                AttributeHistograms.AddSample(s);
            }

            AttributeHistograms.AssertConsistent(ThisSetOfSamples.Count);
        }
        
    }
}
