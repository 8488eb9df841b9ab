/*
 * Holds a one-dimensional histogram as bucket values and their bucket edges, and reduces it to a
 * total, a weighted mean or its largest value. A nonzero attenuation weights bucket i by
 * ((i+1)/length) raised to the attenuation power.
 */
using System;

namespace Analyzer
{
  class dtHistoVect
  {
    internal int nbuckets;
    internal double[] Vector;
    internal double[] Bottoms;

    internal const double NoAttenuate = 0d;
    internal const double YesAttenuate = 1d;

    internal const double LinAttenuate = 1d;
    internal const double SqAttenuate = 2d;
    internal const double CubeAttenuate = 3d;
    
    internal dtHistoVect()
    {
      nbuckets = dtHistoCube.nbuckets;
      Vector = new double[nbuckets];
      Bottoms = new double[dtHistoCube.bottomsbuckets];
    }
    internal dtHistoVect(int __nbuckets)
    {
      nbuckets = __nbuckets;
      Vector = new double[nbuckets];
      Bottoms = new double[dtHistoCube.bottomsbuckets];
    }
    internal double Sum(double Attenuate)
    {
      double TheSum = 0;
      if (Attenuate == NoAttenuate)
      {
        for (int i = 0; i < Vector.Length; i++)
          TheSum += Vector[i];
      }
      else
      {
        // With 20 buckets and Attenuate 2, bucket 9 is weighted (10/20)^2 = 0.25.
        for (int i = 0, length = Vector.Length; i < length; i++)
          TheSum += (Math.Pow(1.0 + i, Attenuate) / Math.Pow(length, Attenuate)) * Vector[i];
      }
      return TheSum;
    }
    internal double Average(double Attenuate)	// updated for new (weird) histograms
    {
      int			i;
      double	Ave = 0,
            Sum = 0;
      int length = Vector.Length;
      for (i = 0; i < length; i++)
      {
        Sum += Vector[i];
        // Each count sits at its bucket's midpoint, read from Bottoms[i] and Bottoms[i+1]; the
        // result divides by the unweighted count, so an all-zero vector gives NaN.
        double InterBucketBottom = 0.5 * (Bottoms[i] + Bottoms[i + 1]);
        double Contrib = Vector[i] * InterBucketBottom;
        if (Attenuate == NoAttenuate)
          Ave += Contrib;
        else
          Ave += (Math.Pow(1.0 + i, Attenuate) / Math.Pow((double)length, Attenuate)) * Contrib;
      }
      return Ave / Sum;
    }
    internal double Mode()
    {
      // Max starts at 0, so an all-negative vector returns 0; the result is the largest value, not
      // its index.
      double Max = 0;
      int length = Vector.Length;

      for (int i = 0; i < length; i++ ) 
        Max = Math.Max(Max, Vector[i]);
      return Max;
    }
  }
}
