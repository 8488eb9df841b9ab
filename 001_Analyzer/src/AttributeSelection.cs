using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Analyzer
{
    /// <summary>
    /// This class performs a brute force search trying each of the 
    /// decision attibutes (Aggress, IoInten, SysInte) and dividing each of the 
    /// attributes into 20 buckets.  Evaluates the partitioning finding the
    /// smallest range of buckets holding more than dtFractionInMinCluster of the samples.
    /// 
    /// On return from the constructor MaxInfoGain contains the InfoGain of the max
    /// InfoGain attribute. If the information gain value is too low, we don't do any 
    /// more dividing of the tree. 
    /// 
    /// BestAttrib holds the decison attribute: Aggress, IoInten, or SysInte
    /// BestLoCutPoint and BestHiCutPoint hold the bounds of the cluster on that attribute
    /// </summary>
    class AttributeSelection
    {
        /// <summary>
        /// Static and shared by every selection; each constructor call also copies it into
        /// dtDtreeStatistics.dtFractionInMinCluster.
        /// </summary>
        internal static double dtFractionInMinCluster = 0.3333;

        /// <summary>
        /// Callers must pass at least two samples and one RootAttribRanges entry per attribute in
        /// AttribList. The histograms returned are the ones built here for SetOfSamples.
        /// </summary>
        internal AttributeSelection(List<genericSample> SetOfSamples,
                                    List<dtAttrib> AttribList,
                                    List<double> RootAttribRanges,
                                    out double MaxInfoGain,
                                    out dtAttrib BestAttrib,
                                    out double BestLoCutPoint,
                                    out double BestHiCutPoint,
                                    out double BestBottom,
                                    out double BestTop,
                                    out dtHistograms AttribHistograms)
        {
            double[] AttribGain = new double[AttribList.Count];
            double[] MinCuts = new double[AttribList.Count];
            double[] MaxCuts = new double[AttribList.Count];
            double[] Bottom = new double[AttribList.Count];
            double[] Top = new double[AttribList.Count];
            double[] MaxBuckRange = new double[AttribList.Count];

            dtDtreeStatistics.dtFractionInMinCluster = dtFractionInMinCluster;

            AttribHistograms = new dtHistograms(AttribList);
            HistogramSamplesClass HistogramSamples = new HistogramSamplesClass(SetOfSamples, AttribList, AttribHistograms);

            for (int iAttrib = 0; iAttrib < AttribList.Count; iAttrib++)
            {
                dtHistograms.dthisto Histo = AttribHistograms.GetHistogram(iAttrib);

                // Set a minimum critical mass of the population that we  
                // will allow to branch right or left.  That is, given
                // the number of samples to be divided, and the fraction we
                // will allow in the minimum cluster, what is the smallest number
                // of samples we will allow in the cluster.  If this value is 1,
                // then we will use buckets that contain more than 1 sample as 
                // our middle 33% bucket.  If the value is 2, we will look for
                // buckets with > 2 samples.
                int CriticalCluster = (int)Math.Max(dtFractionInMinCluster * SetOfSamples.Count, 1);

                // Starting with the bucket containing sample distribution[0],
                // take one bucket at a time, until we have more than CriticalCluster values
                int CurrentDecisionBucket = -1;                       // none in Decision Part
                int CurrentClusteredValues = 0;
                // This ends only because the buckets sum to SetOfSamples.Count, which exceeds
                // CriticalCluster whenever there are two or more samples.
                while (CurrentClusteredValues <= CriticalCluster)
                {
                    CurrentDecisionBucket++;
                    CurrentClusteredValues += Histo.Buckets[CurrentDecisionBucket];
                }

                /// Now slide this range of buckets up until the last bucket, keeping more
                /// than CriticalCluster values inside the range.  We want the smallest such
                /// range, and among equally small ranges the one with the population below
                /// it closest to the median.
                int MinDecisionBucket = 0; 
                int SmallestDeltaPopulationBuckets
                                   = CurrentDecisionBucket - MinDecisionBucket + 1;   // in Decision Part
                int SmallestDeltaPopulation
                                   = 0;
                int SmallestDeltaPopulationMinBucket
                                   = MinDecisionBucket;
                int SmallestDeltaPopulationMaxBucket
                                   = CurrentDecisionBucket;
                int SmallestDeltaPopulationValues
                                   = CurrentClusteredValues;
                int SmallestDeltaPopulationBelow
                                   = SmallestDeltaPopulation;
                double DeltaMedianPopulation = SetOfSamples.Count / 2.0;
                while (CurrentDecisionBucket < Histo.Buckets.Length -1) 
                {   // skip the decision bucket, step to the next
                    CurrentDecisionBucket++;
                    CurrentClusteredValues += Histo.Buckets[CurrentDecisionBucket];

                    // Drops buckets from the low end while the window would still hold more than
                    // CriticalCluster samples. SmallestDeltaPopulation accumulates what falls
                    // below the window.
                    while ((CurrentClusteredValues - Histo.Buckets[MinDecisionBucket]) > CriticalCluster)
                    {
                        CurrentClusteredValues -= Histo.Buckets[MinDecisionBucket];
                        SmallestDeltaPopulation += Histo.Buckets[MinDecisionBucket];
                        MinDecisionBucket++;
                    }

                    // A window wins if it spans fewer buckets. It also wins if it spans the same
                    // number and leaves the population below it closer to half the samples.
                    if ((CurrentDecisionBucket - MinDecisionBucket + 1) <= SmallestDeltaPopulationBuckets
                        && (((CurrentDecisionBucket - MinDecisionBucket + 1) < SmallestDeltaPopulationBuckets )
                          || (Math.Abs(SmallestDeltaPopulation - DeltaMedianPopulation) <
                                Math.Abs(SmallestDeltaPopulationBelow - DeltaMedianPopulation))))
                    {
                        SmallestDeltaPopulationBuckets = CurrentDecisionBucket - MinDecisionBucket + 1;
                        SmallestDeltaPopulationMinBucket = MinDecisionBucket;
                        SmallestDeltaPopulationMaxBucket = CurrentDecisionBucket;
                        SmallestDeltaPopulationValues = CurrentClusteredValues;
                        SmallestDeltaPopulationBelow = SmallestDeltaPopulation;
                    }
                }

                /// If the range I arrived at is not over the left and right boundaries, set the CutPoint
                /// at the bucket edge.  Otherwise, set the CutPoint at that boundary.
                double loCutOff;
                // The edge buckets take the histogram's exact Bottom and Top, so the extreme
                // samples are never cut off by rounding in the BucketSize arithmetic.
                if (SmallestDeltaPopulationMinBucket == dtHistograms.minbucket)
                    loCutOff = Histo.Bottom;
                else
                    loCutOff = (SmallestDeltaPopulationMinBucket * Histo.BucketSize) + Histo.Bottom;
                MinCuts[iAttrib] = loCutOff;

                double hiCutOff;
                if (SmallestDeltaPopulationMaxBucket == dtHistograms.maxbucket)
                    hiCutOff = Histo.Top;
                else
                    hiCutOff = (SmallestDeltaPopulationMaxBucket + 1) * Histo.BucketSize + Histo.Bottom;
                MaxCuts[iAttrib] = hiCutOff;

                // Also store the top and bottom bounds for our Histograms on each attribute
                Bottom[iAttrib] = Histo.Bottom;
                Top[iAttrib] = Histo.Top;

                // The widest of the three spans below, inside and above the cluster, in attribute
                // units.
                MaxBuckRange[iAttrib] =
                       Math.Max(Top[iAttrib] - MaxCuts[iAttrib],
                       Math.Max(MaxCuts[iAttrib] - MinCuts[iAttrib],
                                MinCuts[iAttrib] - Bottom[iAttrib]));

                // Best cluster U, D weighted
                double Distribute = 0.5;
                double Range = 0.5;
                // Half rewards a narrow cluster and half a wide span relative to the root range.
                // For example, 2 buckets and a span of 60 over a root range of 100 give 0.25 + 0.3
                // = 0.55. A constant attribute gives 0 / 0, a NaN that never passes the comparison
                // below.
                AttribGain[iAttrib] = (Distribute * (1.0 / Math.Max((double)SmallestDeltaPopulationBuckets, 1.0)))
                                        + (Range * (MaxBuckRange[iAttrib] / RootAttribRanges[iAttrib]));
            }
                
                /// Now that we have cutpoints for each attribute, return the attribute that produced
                /// the maximum gain.
                MaxInfoGain = 0;
                BestAttrib = dtAttrib.dtLeafNode;
                BestLoCutPoint = -1;
                BestHiCutPoint = -1;
                BestBottom = -1;
                BestTop = -1;
                for (int iAttrib = 0; iAttrib < AttribList.Count; iAttrib++)
                {
                    if (AttribGain[iAttrib] > MaxInfoGain)
                    {
                        MaxInfoGain = AttribGain[iAttrib];
                        BestAttrib = AttribList[iAttrib];
                        BestLoCutPoint = MinCuts[iAttrib];
                        BestHiCutPoint = MaxCuts[iAttrib];
                        BestBottom = Bottom[iAttrib];
                        BestTop = Top[iAttrib];
                    }
                }
            }
    }
}
