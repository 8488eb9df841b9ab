/*
 * Stores a square grid of cell values and folds it along its anti-diagonals into a vector,
 * optionally weighting each cell by its distance from a point that moves along the main diagonal.
 */
using System;

namespace Analyzer
{
  class dtHistoSquare // diagbuckets rows, nbuckets columns (1 : 20)
  {
    internal int nbuckets;
    internal double[,] Square;

    internal const double NoAttenuate = 0d;
    internal const double YesAttenuate = 1d;

    internal dtHistoSquare()
    {
      nbuckets = dtHistoCube.nbuckets;
      Square = new double[nbuckets, nbuckets];
    }
    internal dtHistoSquare(int __nbuckets)
    { // Initialize for two-dimensional anti-diagonal histo.
      nbuckets = __nbuckets;
      Square = new double[nbuckets, nbuckets];
    }

    internal static int diagbuckets() // 39 for 20
    {
      return 2 * dtHistoCube.nbuckets - 1;
    }

    /// <summary>
    /// Entry OnDiag sums the cells whose row and column add up to OnDiag, so entry 2 takes [0,2],
    /// [1,1] and [2,0]; the weighting point starts at (0.5, 0.5) and moves half a cell per entry.
    /// </summary>
    internal dtHistoVect ProjectIJ(double Attenuate)
    {
      dtHistoVect ProjectedDiagIJ = new dtHistoVect(diagbuckets());
      double CenterI = 0, CenterJ = 0;
      double Dist;
      int Total = 0;
      for (int OnDiag = 0; OnDiag < ProjectedDiagIJ.nbuckets; OnDiag++)
      {
        ProjectedDiagIJ.Vector[OnDiag] = 0;
        CenterI = CenterI + 0.5;
        CenterJ = CenterJ + 0.5;
        for (int j = 0; j < OnDiag + 1; j++)
        {
          int k = OnDiag - j;
          // Later j values are only larger, so the loop stops; k shrinks as j grows, so an
          // oversized k only skips this cell.
          if (j >= nbuckets) break;
          if (k >= nbuckets) continue;
          Dist = Math.Sqrt(Math.Pow((double)j - CenterI, 2) + Math.Pow((double)k - CenterJ, 2));
          if (Attenuate != NoAttenuate) ProjectedDiagIJ.Vector[OnDiag] += Attenuate / (1 + Dist) * Square[j, k];
          else ProjectedDiagIJ.Vector[OnDiag] += Square[j, k];
          Total++;
        }
      }
      return ProjectedDiagIJ;
    }

  }
}
