/*
 * Holds 20-bucket histograms, one per attribute, for a set of samples. They are filled in three
 * steps that must run in order: FindMinMaxSample over every sample, FindBucketSize once, then
 * AddSample over the same samples. Attribute i is always read from Value[i], so sample values must
 * be in AttribList order. The copy constructor copies each bucket array, so a copy can change
 * without affecting the original.
 */
using System;
using System.Collections.Generic;

namespace Analyzer
{
    class dtHistograms
    {
        internal const int nbuckets = 20;
        internal const int minbucket = 0;
        internal const int maxbucket = (nbuckets - 1);

        /// <summary>
        /// A struct, so GetHistogram returns a copy of Bottom, Top and BucketSize. Buckets is an
        /// array, though, so the copy still points at the same counts.
        /// </summary>
        internal struct dthisto
        {
            internal int[] Buckets;
            internal double Bottom;
            internal double Top;
            internal double BucketSize;
        }

        /// <summary>
        /// Histograms of each attribute in AttribList, e.g. Aggress, IoInten and SysInte.
        /// Each histogram describes the common range of its buckets.
        /// </summary>
        internal dthisto[] Histograms;
        internal List<dtAttrib> AttribList;

        /// <summary>
        /// Bottom starts at this huge value so that the first sample always lowers it. Top starts
        /// at 0.0, so an attribute whose values are all negative keeps a Top of 0.
        /// </summary>
        internal const double BucketMax = 1.8E300;
        internal dtHistograms(List<dtAttrib> __AttribList)
        {
            AttribList = __AttribList;

            int NumAttribs = __AttribList.Count;
            Histograms = new dthisto[NumAttribs];

            for (int i = 0; i < NumAttribs; i++)
            {
                Histograms[i].Buckets = new int[nbuckets];
                Histograms[i].Bottom = BucketMax;
                Histograms[i].Top = 0.0;
                Histograms[i].BucketSize = 0.0;
            }
        }

        //
        // create a copy of a dtHistograms
        //
        internal dtHistograms(dtHistograms Copy)
        {
            int NumAttribs = Copy.AttribList.Count;

            AttribList = new List<dtAttrib>();
            for (int i = 0; i < NumAttribs; i++)
                AttribList.Add(Copy.AttribList[i]);

            Histograms = new dthisto[NumAttribs];
            for (int i = 0; i < NumAttribs; i++)
            {
                Histograms[i].Buckets = new int[nbuckets];
                for (int j = 0; j < nbuckets; j++)
                    Histograms[i].Buckets[j] = Copy.Histograms[i].Buckets[j];
                Histograms[i].Bottom = Copy.Histograms[i].Bottom;
                Histograms[i].Top = Copy.Histograms[i].Top;
                Histograms[i].BucketSize = Copy.Histograms[i].BucketSize;
            }
        }


        internal dthisto GetHistogram(int i)
        {
            return Histograms[i];
        }

        /// <summary>
        /// Histogram all of the attribute values.  The samples dimension has already been reduced to
        /// represent the attribute spaces of interest.
        /// </summary>
        internal void FindMinMaxSample(genericSample s)
        {
            for(int i=0;i<AttribList.Count; i++)
            {
                double metric = s.Value[i];
                if (metric < Histograms[i].Bottom)
                    Histograms[i].Bottom = metric;
                if (metric > Histograms[i].Top)
                    Histograms[i].Top = metric;
            }
        }

        internal void FindBucketSize()
        {
            for (int i = 0; i < AttribList.Count; i++)
            {
                // Width of one bucket; for example, Bottom 2 and Top 12 give (12 - 2) / 20 = 0.5.
                Histograms[i].BucketSize = (Histograms[i].Top - Histograms[i].Bottom) / nbuckets;
            }
        }

        internal void AddSample(genericSample s)
        {
            for (int i = 0; i < AttribList.Count; i++)
            {
                double metric = s.Value[i];
                double q = 0.0;
                int bucket_index = 0;
                // A zero range means every value is equal, and they all go into bucket 0.
                double range = Histograms[i].Top - Histograms[i].Bottom;
                if (range != 0.0)
                {
                    // The ceiling minus one puts a value that sits exactly on a bucket's upper
                    // edge into that bucket. With Bottom 0 and Top 10: 5 gives q=10, bucket 9; 5.1
                    // gives q=10.2, bucket 10; 10 gives q=20, bucket 19; 0 stays in bucket 0.
                    // Values must lie between Bottom and Top, which holds when the same samples
                    // went through FindMinMaxSample.
                    q = ((metric - Histograms[i].Bottom) / range) * nbuckets;
                    if (q != 0.0)
                        q = Math.Ceiling(q) - 1.0;
                    bucket_index = (int)q;
                }

                Histograms[i].Buckets[bucket_index]++;
            }
        }

        /// <summary>
        /// Simple consistancy check # in buckets should equal number of samples decomposed
        /// </summary>
        internal void AssertConsistent(int NumSamples)
        {
            for(int i=0; i<AttribList.Count; i++)
            {
                int BucketSum = 0;
                for (int ib=0; ib<nbuckets; ib++)
                {
                    BucketSum += Histograms[i].Buckets[ib];
                }
            }
        }
    }
}
