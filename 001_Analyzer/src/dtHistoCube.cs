using System;
using System.Collections.Generic;

namespace Analyzer
{
  /// <summary>
  /// Three-axis histogram of nbuckets cells per axis. Cells are filled by spreading each leaf
  /// node's element count evenly over the cells that the leaf's bucket range covers.
  /// </summary>
  class dtHistoCube // centered on I x J x K Percent, Rate
  {
    internal const int nbuckets = 20; // Number of buckets to use in histograms
    internal const int minbucket = 0;
    /// <summary>
    /// Last cell index (19). ExpandVoxel uses it as an exclusive scan limit.
    /// </summary>
    internal const int maxbucket = nbuckets - 1;
    /// <summary>
    /// There is one more edge than there are cells: 20 cells need 21 bottoms, the last being the
    /// top edge of cell 19.
    /// </summary>
    internal const int bottomsbuckets = nbuckets + 1;

    internal double[, ,] Buckets;
    internal double[] Bottom;
    internal double[] Top; // = Bottom + (numbuckets * BucketSize)
    internal double[] BucketSize; // = (Top - Bottom) / 20
    /// <summary>
    /// Bottoms[d, b] is the lower edge of cell b on axis d, and Bottoms[d, b + 1] is its upper
    /// edge. Every bucket lookup compares against these rather than against Bottom or Top.
    /// </summary>
    internal double[,] Bottoms;

    internal int ProcDim = 0;   // The dtree_01 dimension being shown on this axis
    internal int AppCpuDim = 0;   // App cpu time represented

    internal int IDim = 0;   // The dtree_01 dimension being shown on this axis
    internal int DiskDim = 1;   // Disk bytes represented
    internal int AppIoDim = 1;   // App io bytes represented

    internal int JDim = 1;   // The dtree_01 dimension being shown on this axis
    internal int NetDim = 2;   // Net bytes represented
    internal int AppPfDim = 2;   // App pf represented

    internal int KDim = 2;   // The dtree_01 dimension being shown on this axis


    /// <summary>
    /// Indexed by the integer value of a decision attribute. It is sized by maxbucket (19), so only
    /// attribute values 0..18 fit. Unassigned entries stay 0, so a split on any unmapped attribute
    /// narrows cube axis 0.
    /// </summary>
    internal int[] DtAttribToHistoDim; // which dimension does a dtree attrib correspond to

    /// <summary>
    /// Cube axis to position in AttribList, and therefore to the index into DtreeVox.Dim and the
    /// root histograms.
    /// </summary>
    internal int[] HistoCubeToDtHistoDim;

    private List<dtAttrib> AttribList;

    internal struct dtbb // basic 3x2 structure to capture dimension boundaries in Buckets indexes
    {
      // beginning from 0 STARTS AT LOWER LEFT OF LOWER LEFT CELL
      //   So the upper right boundary of the upper right cell is 20 from that
      //      mapping.
      // Thus 2bb(0,20) would encompass all 20 x 20 x 20 cells
      //      2bb(17,19) would encompass the upper right hand cell and those adjacent 
      //      to it in the "positive" directions.
      //
      // As another way to look at it could have divided all histo buckets into (say)
      // 33 subintervals and segregated out the circumference and surface cells to
      // permit averaging of values along these circumferences etc.  Not necessary.

      internal struct bnd
      {
        internal int LoBnd;
        internal int HiBnd;
      }

      internal const int I = 0; // algorithmic index
      internal const int J = 1;
      internal const int K = 2;

      internal bnd[] Dim;

      /// <summary>
      /// Same bounds on all three axes. dtbb(0, nbuckets) covers every cell, 20 x 20 x 20 = 8000.
      /// </summary>
      internal dtbb(int __LoBnd, int __HiBnd)
      {
        Dim = new bnd[3];
        Dim[0].LoBnd = __LoBnd;
        Dim[0].HiBnd = __HiBnd;
        Dim[1].LoBnd = __LoBnd;
        Dim[1].HiBnd = __HiBnd;
        Dim[2].LoBnd = __LoBnd;
        Dim[2].HiBnd = __HiBnd;
      }

      /// <summary>
      /// Finds the cells holding the voxel's Bottom and Top on each axis, within [__LoBnd,
      /// __HiBnd). A value outside that range scans through to __HiBnd.
      /// </summary>
      internal dtbb(int __LoBnd, int __HiBnd, double[,] Bottoms, dtvox Voxel)
      {
        Dim = new bnd[3];

        for (int i = 0; i < 3; i++)
        {
          int bucket;
          double VoxBottom = Voxel.Dim[i].Bottom;
          for (bucket = __LoBnd; bucket < __HiBnd; bucket++)
          {
            if (Bottoms[i, bucket] <= VoxBottom && VoxBottom < Bottoms[i, bucket + 1]) break;
          }
          Dim[i].LoBnd = bucket;

          double VoxTop = Voxel.Dim[i].Top;
          // The Top search starts one past LoBnd, so HiBnd always ends at least one above LoBnd.
          for (bucket++; bucket < __HiBnd; bucket++)
          {
            if (Bottoms[i, bucket] <= VoxTop && VoxTop < Bottoms[i, bucket + 1]) break;
          }
          Dim[i].HiBnd = bucket;
        }
      }

      /// <summary>
      /// Bounds live in an array, so plain struct assignment would share it. This copy gives the
      /// new box its own array, so narrowing one axis leaves the original untouched.
      /// </summary>
      internal dtbb(dtbb OldBB)
      {
        Dim = new bnd[3];
        Dim[0].LoBnd = OldBB.Dim[0].LoBnd;
        Dim[0].HiBnd = OldBB.Dim[0].HiBnd;
        Dim[1].LoBnd = OldBB.Dim[1].LoBnd;
        Dim[1].HiBnd = OldBB.Dim[1].HiBnd;
        Dim[2].LoBnd = OldBB.Dim[2].LoBnd;
        Dim[2].HiBnd = OldBB.Dim[2].HiBnd;
      }

      internal void Viewer(int[,] V)
      {
        V[0, 0] = Dim[0].LoBnd;
        V[0, 1] = Dim[0].HiBnd;
        V[1, 0] = Dim[1].LoBnd;
        V[1, 1] = Dim[1].HiBnd;
        V[2, 0] = Dim[2].LoBnd;
        V[2, 1] = Dim[2].HiBnd;
      }
    }

    internal struct dtproj // basic 3x3 structure to capture directions of projection
    {
      internal const int I = 0; // algorithmic index
      internal const int J = 1;
      internal const int K = 2;


      internal const int YesProject = 1;
      internal const int NoProject = 0;

      internal const double YesAtten = 1d;
      internal const double NoAtten = 0d;

      internal int[] Dim;
      internal double[] Atten;

      internal dtproj(int dummy)
      {
        Dim = new int[3];
        Atten = new double[3];
        Dim[0] = 0;
        Dim[1] = 0;
        Dim[2] = 0;
        Atten[0] = 0;
        Atten[1] = 0;
        Atten[2] = 0;
      }
    }

    internal struct dtvox // 4-d description of a cell-count in 3 dimensions
    { // Think of an array lighting simulator's "Voxel" being an n-d box,
      // with a density inside (surface being a density boundary) and
      // energy going from source light as it goes through the voxels.
      internal struct span
      {
        internal double Bottom;
        internal double Top;
      }

      internal const int I = 0; // algorithmic index
      internal const int J = 1;
      internal const int K = 2;

      internal double Samples;
      /// <summary>
      /// An array field, so copying a dtvox by assignment shares Dim; only the copy constructor
      /// makes a separate one.
      /// </summary>
      internal span[] Dim;

      internal dtvox(double __Samples)
      {
        Dim = new span[3];
        Samples = __Samples;
        for (int i = 0; i < 3; i++)
        {
          Dim[i].Bottom = 0;
          Dim[i].Top = 0;
        }
      }

      internal dtvox(dtvox OldVox)
      {
        Dim = new span[3];
        Dim[0].Bottom = OldVox.Dim[0].Bottom;
        Dim[0].Top = OldVox.Dim[0].Top;
        Dim[1].Bottom = OldVox.Dim[1].Bottom;
        Dim[1].Top = OldVox.Dim[1].Top;
        Dim[2].Bottom = OldVox.Dim[2].Bottom;
        Dim[2].Top = OldVox.Dim[2].Top;
        Samples = OldVox.Samples;
      }

      internal dtvox(int __Samples, dtHistograms Histograms)
      {
        Dim = new span[3];
        Samples = __Samples;
        dtHistograms.dthisto Dim0 = Histograms.GetHistogram(0);
        Dim[0].Bottom = Dim0.Bottom;
        Dim[0].Top = Dim0.Top;
        dtHistograms.dthisto Dim1 = Histograms.GetHistogram(1);
        Dim[1].Bottom = Dim1.Bottom;
        Dim[1].Top = Dim1.Top;
        dtHistograms.dthisto Dim2 = Histograms.GetHistogram(2);
        Dim[2].Bottom = Dim2.Bottom;
        Dim[2].Top = Dim2.Top;
      }

      /// <summary>
      /// Only ever widens the spans: Bottom can only drop and Top can only rise.
      /// </summary>
      internal void MaxBound(dtHistograms Histograms)
      { // Check min-max Voxel dimension bounds against Histograms' and
        // update Voxel to be containing if necessary
        dtHistograms.dthisto HistoDim0 = Histograms.GetHistogram(0);
        Dim[0].Bottom = Math.Min(Dim[0].Bottom, HistoDim0.Bottom);
        Dim[0].Top = Math.Max(Dim[0].Top, HistoDim0.Top);

        dtHistograms.dthisto HistoDim1 = Histograms.GetHistogram(1);
        Dim[1].Bottom = Math.Min(Dim[1].Bottom, HistoDim1.Bottom);
        Dim[1].Top = Math.Max(Dim[1].Top, HistoDim1.Top);

        dtHistograms.dthisto HistoDim2 = Histograms.GetHistogram(2);
        Dim[2].Bottom = Math.Min(Dim[2].Bottom, HistoDim2.Bottom);
        Dim[2].Top = Math.Max(Dim[2].Top, HistoDim2.Top);
      }

      internal void Rescale(dtHistograms Histograms,
                            double Dim0Extend, double Dim1Extend, double Dim2Extend)
      { // Check min-max Voxel dimension bounds against Histograms' and
        // update Voxel to be containing if necessary
        dtHistograms.dthisto HistoDim0 = Histograms.GetHistogram(0);
        Dim[0].Bottom = Math.Min(Dim[0].Bottom, HistoDim0.Bottom);
        double NewMax_0 = Math.Max(Dim[0].Top, HistoDim0.Top);
        Dim0Extend = NewMax_0 / Dim[0].Top;
        Dim[0].Top = NewMax_0;

        dtHistograms.dthisto HistoDim1 = Histograms.GetHistogram(1);
        Dim[1].Bottom = Math.Min(Dim[1].Bottom, HistoDim1.Bottom);
        double NewMax_1 = Math.Max(Dim[1].Top, HistoDim1.Top);
        Dim1Extend = NewMax_1 / Dim[1].Top;
        Dim[1].Top = NewMax_1;
        
        dtHistograms.dthisto HistoDim2 = Histograms.GetHistogram(2);
        Dim[2].Bottom = Math.Min(Dim[2].Bottom, HistoDim2.Bottom);
        double NewMax_2 = Math.Max(Dim[2].Top, HistoDim2.Top);
        Dim2Extend = NewMax_2 / Dim[2].Top;
        Dim[2].Top = NewMax_2;
      }

      internal double[,] View32()
      {
        double[,] DimsAsCube = new double[3, 2];
        DimsAsCube[0, 0] = Dim[0].Bottom;
        DimsAsCube[0, 1] = Dim[0].Top;
        DimsAsCube[1, 0] = Dim[1].Bottom;
        DimsAsCube[1, 1] = Dim[1].Top;
        DimsAsCube[2, 0] = Dim[2].Bottom;
        DimsAsCube[2, 1] = Dim[2].Top;
        return DimsAsCube;
      }

      internal void Viewer(double[,] V)
      {
        V[0, 0] = Dim[0].Bottom;
        V[0, 1] = Dim[0].Top;
        V[1, 0] = Dim[1].Bottom;
        V[1, 1] = Dim[1].Top;
        V[2, 0] = Dim[2].Bottom;
        V[2, 1] = Dim[2].Top;
      }
    }

    /// <summary>
    /// Only Buckets and Bottoms are allocated. Bottom, Top and BucketSize stay null until
    /// ProjectTo2D assigns them.
    /// </summary>
    internal dtHistoCube(List<dtAttrib> __AttribList)
    {
      AttribList = __AttribList;

      Buckets = new double[nbuckets, nbuckets, nbuckets];                        // the actual histogram, 3 dims by nbuckets
      Bottoms = new double[3, bottomsbuckets];


      // Same size as in the other constructor, so attribute values must stay below 19.
      DtAttribToHistoDim = new int[maxbucket];
      HistoCubeToDtHistoDim = new int[3];
      // placeholder only
    }

    internal dtHistoCube(dtDtree Dtree, dtvox DtreeVox)
    { // Construct a HistoCube with bottoms and tops set by DtreeVox,
      // and fill its buckets with the NumberOfElements of the Dtree's leaf nodes
      dtNode RootNode = Dtree.DtreeRoot;
      AttribList = Dtree.DtreeAttribs;
      DtAttribToHistoDim = new int[maxbucket];
      HistoCubeToDtHistoDim = new int[3];

      // DtProcIdx of -1 selects the system-counter layout; any other value selects the per-process
      // layout.
      if (Dtree.DtProcIdx == -1)
      {
        // Attribute values 0, 1, 2 map to cube axes 2, 1, 0, in reverse order.
        DtAttribToHistoDim[2] = 0;
        DtAttribToHistoDim[1] = 1;
        DtAttribToHistoDim[0] = 2;
        ProcDim = 0;
        IDim = 0;
        DiskDim = 1;
        JDim = 1;
        NetDim = 2;
        KDim = 2;

        // Initialize for system dtree

        // index = HistoCubeToDtHistoDim[Dimension];
        for (int i = 0; i < 3; i++) HistoCubeToDtHistoDim[i] = -1; // For sanity checks
        // Each attribute must be among the first three entries of AttribList. If it is not, its
        // axis keeps -1, and DtreeVox.Dim[-1] below throws IndexOutOfRangeException.
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrPercentProcTime, ProcDim);
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrDiskBytesPerSec, DiskDim);
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrNetBytesPerSec, NetDim);
      }
      else
      {
        DtAttribToHistoDim[17] = 0;
        DtAttribToHistoDim[15] = 1;
        DtAttribToHistoDim[8] = 2;
        // Initialize for user-defined ordering for test

        AppCpuDim = 0;
        IDim = 0;
        AppIoDim = 1;
        JDim = 1;
        AppPfDim = 2;
        KDim = 2;

        // index = HistoCubeToDtHistoDim[Dimension];
        for (int i = 0; i < 3; i++) HistoCubeToDtHistoDim[i] = -1; // For sanity checks


        // Count and rate attributes share an axis. When both appear in the first three attributes,
        // the rate's position wins because it is set afterwards.
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrProcTime, AppCpuDim);
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrIOAll, AppIoDim);
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrProcPF, AppPfDim);
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrProcTimeRate, AppCpuDim);
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrIOAllRate, AppIoDim);
        CheckAndSetCubeToDtreeDims(dtAttrib.dtCtrProcPFRate, AppPfDim);
      }

      Buckets = new double[nbuckets, nbuckets, nbuckets];                        // the actual histogram, 3 dims by nbuckets
      Bottom = new double[3];                                            // axial offsets
      Top = new double[3];                 // axial offsets plus (Bottom + [numbuckets] * BucketSize)
      BucketSize = new double[3];
      Bottoms = new double[3, bottomsbuckets];

      for (int dim = 0; dim < 3; dim++)
      {
        Bottom[dim] = DtreeVox.Dim[HistoCubeToDtHistoDim[dim]].Bottom;
        Top[dim] = DtreeVox.Dim[HistoCubeToDtHistoDim[dim]].Top;
        double CubeBottom = Bottom[dim];
        // Example: Bottom 0 and Top 100 give BucketSize 5 and Bottoms 0, 5, 10, ..., 100.
        BucketSize[dim] = (Top[dim] - Bottom[dim]) / nbuckets;
        for (int bucket = 0; bucket < bottomsbuckets; bucket++)
        {
          // The edges are built by repeated addition, so the last edge can differ from Top by
          // rounding.
          Bottoms[dim, bucket] = CubeBottom;
          CubeBottom += BucketSize[dim];
        }
      }
      // Now initialize Tops
      dtvox NodeVox = new dtvox((double)RootNode.NumberOfElements);
      // The root box is taken from the root node's own histogram ranges, which can be narrower
      // than DtreeVox.
      for (int d = 0; d < 3; d++)
      {
        NodeVox.Dim[d].Bottom = RootNode.Histograms.Histograms[HistoCubeToDtHistoDim[d]].Bottom;
        NodeVox.Dim[d].Top = RootNode.Histograms.Histograms[HistoCubeToDtHistoDim[d]].Top;
      }

      // The way this was originally intended to work, monalyze should handle
      // setting HistoCube.Tops and .Bottoms according to boundaries encompassing
      // all dtree nodes plus epsilon to determine per-axis Bottoms and Tops.
      // After that, each child node would note which cells encompassed its
      // element count.
      // Then UI histogram would step through each cube, finding nodes encompassed
      // by each cell to sum element counts of such nodes as members of that cell.  since a node
      // may occupy multiple cells, a per-node "share" would adjust the value of the node's
      // total count of elements so that not every node has a 1 element count, but each
      // node has an aggregate element count.
      //
      // Instead, UI code is going to find the overall boundaries and then push leaf nodes,
      // (likely wrongly) assuming that a leaf node's "capacity" is fully occupied. (That "fully occupied" 
      // may yet prove to be correct.) Using this assumption, UI code is going to "smear" the
      // leaf node into cells "encompassed" by the Bottom-to-Top range of the leaf node.
      // Given its clearer conceptual base, the encompassment of dtree nodes may be tried again
      // as a directly computed quantity, determined by the overlay of histocube dimensions
      // onto the dtree.  Or not...

      dtbb RootBB = new dtbb(0, nbuckets, Bottoms, NodeVox);
      double[,] RootBBAsCube = new double[3, 2];
      DtreeVox.Viewer(RootBBAsCube);
      int[,] RBBView = new int[3, 2];
      RootBB.Viewer(RBBView);
      double[,] VoxView = new double[3, 2];
      NodeVox.Viewer(VoxView);
      // The result is the sum of the leaf element counts deposited, as returned by ExpandVoxel,
      // not a count of nodes.
      int Visited = BuildHistoCubeRecursively(RootNode, RootBB);
    }

    /// <summary>
    /// Only the first three entries of AttribList are searched, so the list needs at least three
    /// entries or the indexer throws. If nothing matches, the axis mapping is left unchanged.
    /// </summary>
    private void CheckAndSetCubeToDtreeDims(dtAttrib DtreeAttrib, int HistoCubeDim)
    {
      int i = 0;
      while (i < 3)
      {
        if (AttribList[i] == DtreeAttrib) break;
        i++;
      }
      if (i < 3) HistoCubeToDtHistoDim[HistoCubeDim] = i;
    }
    /// <summary>
    /// Descends with a box that narrows on the split axis at each internal node. At a leaf, the
    /// node's count is spread over the cells of that box.
    /// </summary>
    internal int BuildHistoCubeRecursively(dtNode TreeNode, dtbb TreeBB)
    { // Count nodes visited recursively
      int InternalDim,
          Bucket,
          UpperBucket;

      int[,] TreeBBView = new int[3, 2];
      TreeBB.Viewer(TreeBBView);
      if (TreeNode.DecisionAttribute == dtAttrib.dtLeafNode)  // frontier nodes only get captured in the intersection of their "internals" for the given decision criterion
      { // It behooves that to give perspective on this choice, we'll build this histocube on
        // precisely two passes: the first a determination of the spread of the values on
        // each axis (CPUTime, DiskBytes, NetBytes), and the second an inclusive filling
        // in "external" spaces (either accumulation or rejection) resulting from our traversal.
        // The travel direction is DOWN, and the vehicle is the dtBB structures passed as we descend the tree.
        // Upon arriving at the bottom, we'd have the result of
        //      numobjects[ CPU][ DISK][ NET] elements = tn.NumberOfElements
        // However, interpreting a "cell" of the histocube is a trifle more problematic, simply because
        // the result retains the distribution of element "fill" along the respective axes, but not
        // the positions of the elements along those "fill" ranges.
        // Further, it may be better to invert the buckets accumulation, accumulating in a 2-d slice
        // along a given dim of a dtree, then build a dtree from that.
        // Finally, a difference-histo should be composable of the union of the "missing" or different 
        // intervals' union, but not overall distribution.

        return ExpandNode(TreeNode, TreeBB); // Visit each terminal node exactly once
      }
      else
      {
        InternalDim = DtAttribToHistoDim[(int)(TreeNode.DecisionAttribute)]; // Which dim of histocube is represented by this dt attrib
        // Each scan starts where the previous one stopped, so Bucket <= InternalBucket <=
        // UpperBucket. A bound outside the box resolves to HiBnd.
        Bucket = ScanForBucket(TreeNode.LowerBound, TreeBB.Dim[InternalDim].LoBnd, TreeBB.Dim[InternalDim].HiBnd, InternalDim);
        int InternalBucket = ScanForBucket(TreeNode.DecisionValue, Bucket, TreeBB.Dim[InternalDim].HiBnd, InternalDim);
        UpperBucket = ScanForBucket(TreeNode.UpperBound, InternalBucket, TreeBB.Dim[InternalDim].HiBnd, InternalDim);


        // Left child gets cells [Bucket, InternalBucket) and right child [InternalBucket,
        // UpperBucket). The other two axes are inherited unchanged.
        dtbb LeftBB = new dtbb(TreeBB);
        LeftBB.Dim[InternalDim].LoBnd = Bucket;
        LeftBB.Dim[InternalDim].HiBnd = InternalBucket;

        int[,] LeftView = new int[3, 2];
        LeftBB.Viewer(LeftView);

        dtbb RightBB = new dtbb(TreeBB);
        RightBB.Dim[InternalDim].LoBnd = InternalBucket;
        RightBB.Dim[InternalDim].HiBnd = UpperBucket;

        int[,] RightView = new int[3, 2];
        RightBB.Viewer(RightView);

        int Visited = 0;
        // A missing child adds nothing to the returned total.
        if (TreeNode.LeftDT != null) Visited += BuildHistoCubeRecursively(TreeNode.LeftDT, LeftBB);
        if (TreeNode.RightDT != null) Visited += BuildHistoCubeRecursively(TreeNode.RightDT, RightBB);
        return Visited;
      }
    }
    /// <summary>
    /// Returns the first cell in [From, To) whose half-open range [Bottoms[b], Bottoms[b+1]) holds
    /// Value. Otherwise it returns To, including for NaN. To must not exceed nbuckets, or Bottoms[b
    /// + 1] runs past the last edge.
    /// </summary>
    private int ScanForBucket(double Value, int From, int To, int __Dim)
    {
      int bucket = From;
      for (; bucket < To; bucket++)
      {
        if (Bottoms[__Dim, bucket] <= Value && Value < Bottoms[__Dim, bucket + 1])
        {
          break;
        }
      }
      return bucket;
    }

    internal const double NoAttenuate = 0d;
    internal const double YesAttenuate = 1d;

    internal int ExpandVoxel(dtvox Voxel)
    { // Ballistically (?) allow Voxel to pseudo-spread in real numbers to in-between histo semi-indexes
      // bucketized intervals, then distribute those by normalized ratio as floating-point values
      // into the appropriate Buckets
      int[] LoBuckets = new int[3];
      int[] HiBuckets = new int[3];
      // Becomes the number of cells the voxel covers. It is at least 1 on every axis, so the
      // division below never divides by zero.
      double NormRatio = YesAttenuate;

      double[,] VoxView = new double[3, 2];
      Voxel.Viewer(VoxView);

      for (int dim = 0; dim < 3; dim++)
      {
        LoBuckets[dim] = ScanForBucket(Voxel.Dim[dim].Bottom, minbucket, maxbucket, dim);
        HiBuckets[dim] = ScanForBucket(Voxel.Dim[dim].Top, LoBuckets[dim], maxbucket, dim);
        // A voxel whose Bottom and Top fall in the same cell still gets that one cell instead of
        // an empty range.
        if (HiBuckets[dim] == LoBuckets[dim]) HiBuckets[dim]++;
        NormRatio *= (HiBuckets[dim] - LoBuckets[dim]);
      }
      // So, our scheme seems to be to take the voxel boundaries and coarse-grain them
      // into crude buckets for each dimension.  Then we "disperse" the dtree magnitude
      // count (NumberOfElements) into the crude IJK buckets that were selected into
      // that crude interval.
      double fanout = Voxel.Samples / NormRatio; // Can recompute this or cache it, but it seems cheap as is...
      // Cells run from Lo up to Hi exclusive. Example: cells 3..4 on every axis make 8 cells; with
      // Samples 16, each gets 2, and the sum over the cube grows by exactly Samples.
      for (int i = LoBuckets[0]; i < HiBuckets[0]; i++)
      {
        for (int j = LoBuckets[1]; j < HiBuckets[1]; j++)
        {
          for (int k = LoBuckets[2]; k < HiBuckets[2]; k++)
          {
            Buckets[i, j, k] += fanout;
          }
        }
      }
      // The rounded sample count is reported as deposited, whatever the cell count.
      return (int)Math.Round(Voxel.Samples);
    }

    /// <summary>
    /// Histo3D must be a different instance. This cube's arrays are replaced first, and every read
    /// below goes through Histo3D.
    /// </summary>
    internal void ProjectTo2D(dtHistoCube Histo3D)
    { // Buckets is overwritten with the 2D projected data;
      // the dimension bottoms of the projected dimension(s) aren't corrupted 
      // (though the "effective" buckets/cells' shape is projected). 
      int I2D = 0,
          J2D = 1,
          K2D = 2,
          Z2D = 1,
          X2D = 2;
      Buckets = new double[nbuckets, nbuckets, nbuckets];                        // the actual histogram, 3 dims by nbuckets
      Bottom = new double[3];                                            // axial offsets
      Top = new double[3];                 // axial offsets plus (Bottom + [numbuckets] * BucketSize)
      BucketSize = new double[3];
      Bottoms = new double[3, bottomsbuckets];

      // The "head" dimension information is unchanged
      Top[I2D] = Histo3D.Top[I2D];
      Bottom[I2D] = Histo3D.Bottom[I2D];
      BucketSize[I2D] = Histo3D.BucketSize[I2D];
      for (int b = 0; b < bottomsbuckets; b++) Bottoms[I2D, b] = Histo3D.Bottoms[I2D, b];

      // The "J" and "K" dimensions are synthetically smashed into a 2D underlay from the
      // free 3D space they usually represent. This assumes that "J" is the "programmatic
      // order", so that there would be 1<->n programmatic steps between successive
      // J values, thus accounting for the offset.  That 1:n depends on how J is represented
      // as a function of the basis function input to the dtree, the reason why moving a
      // dtree line in J may or may not be equal to moving the plane by the same interval.
      //
      // The "Y" is the "head" rows, and the "X" is the head columns.  Thus XYK represents
      // what could be a full 3D tree, with I as Jdt, J as Ydt, and K as Xdt.
      Top[Z2D] = Histo3D.Top[J2D] + 10.0 * Histo3D.Top[K2D];
      Bottom[Z2D] = 0;
      BucketSize[Z2D] = Top[Z2D] / nbuckets;
      double BucketBottom = 0.0;
      for (int b = 0; b < bottomsbuckets; b++)
      {
        Bottoms[Z2D, b] = BucketBottom;
        BucketBottom = BucketBottom + BucketSize[Z2D];
      }

      // Here we abuse the "non-existent" axis to give more dimensional display and (presumably) to
      // make it easier to diagnose difference histogram structure.
      Bottom[X2D] = 0;
      // Unit cells with edges 0, 1, ..., 20.
      BucketSize[X2D] = 1;
      for (int b = 0; b < bottomsbuckets; b++)
      {
        Bottoms[X2D, b] = b;
      }
      Top[X2D] = nbuckets;

      dtvox TinyVox = new dtvox(0);

      // Fields are overwritten for every non-empty cell, so reusing one voxel carries nothing
      // between cells.
      for (int j = 0; j < nbuckets; j++)
      {
        for (int k = 0; k < nbuckets; k++)
        {
          for (int i = 0; i < nbuckets; i++)
          {
            // Empty cells would only add zero.
            if (Histo3D.Buckets[i, j, k] == 0) continue;
            TinyVox.Samples = Histo3D.Buckets[i, j, k];
            TinyVox.Dim[0].Bottom = Histo3D.Bottoms[0, i];
            TinyVox.Dim[0].Top = Histo3D.Bottoms[0, i + 1];
            // Smash 3 dims into 2 for plotting.
            TinyVox.Dim[1].Bottom = Histo3D.Bottoms[1, j] + 10.0 * Histo3D.Bottoms[2, k];
            TinyVox.Dim[1].Top = Histo3D.Bottoms[1, j + 1] + 10.0 * Histo3D.Bottoms[2, k + 1];
            // Pin the degenerate dimension to the nominal range.
            TinyVox.Dim[2].Bottom = 0;
            // Range [0, 1) resolves to cell 0 alone, so all projected data lands in the Buckets[i,
            // j, 0] slice.
            TinyVox.Dim[2].Top = 1.0;

            double[,] TinyVoxView = TinyVox.View32();

            // Each source cell's count is spread evenly over the folded range it covers, so the
            // total count is preserved.
            int NumDeposits = ExpandVoxel(TinyVox);
          }
        }
      }
    }

    /// <summary>
    /// Edges are read from Bottoms at the box indexes, so the voxel sits on cell boundaries before
    /// ExpandVoxel maps it back to cells.
    /// </summary>
    internal int ExpandNode(dtNode LeafNode, dtbb LeafBB)
    {
      dtvox LeafVox = new dtvox((double)LeafNode.NumberOfElements);
      LeafVox.Dim[0].Bottom = Bottoms[0, LeafBB.Dim[0].LoBnd];
      LeafVox.Dim[0].Top = Bottoms[0, LeafBB.Dim[0].HiBnd];
      LeafVox.Dim[1].Bottom = Bottoms[1, LeafBB.Dim[1].LoBnd];
      LeafVox.Dim[1].Top = Bottoms[1, LeafBB.Dim[1].HiBnd];
      LeafVox.Dim[2].Bottom = Bottoms[2, LeafBB.Dim[2].LoBnd];
      LeafVox.Dim[2].Top = Bottoms[2, LeafBB.Dim[2].HiBnd];
      double[,] LeafVoxView = new double[3, 2];
      LeafVox.Viewer(LeafVoxView);

      return ExpandVoxel(LeafVox);
    }
    internal void Compare(dtHistoCube LeftCube, dtHistoCube RightCube)
    { // resultant Buckets = -1 - both cubes have a value in the cell
      //                     0 - neither cube has a value in the cell
      //                     1 - only one of the cubes has a value in the cell
      for (int i = 0; i < nbuckets; i++ ) 
        for (int j = 0; j < nbuckets; j++ ) 
          for (int k = 0; k < nbuckets; k++ )
          {
            if      (LeftCube.Buckets[i,j,k] != 0 && RightCube.Buckets[i,j,k] != 0) Buckets[i, j, k] = -1;
            else if (LeftCube.Buckets[i, j, k] == 0 && RightCube.Buckets[i, j, k] == 0) Buckets[i, j, k] = 0;
            else Buckets[i, j, k] = 1;
          }
    }

    /// <summary>
    /// Counts positive cells rather than adding their values. After Compare, this is the number of
    /// cells filled in only one cube.
    /// </summary>
    internal double SumPluses()
    {
      double Sum = 0;
      for (int i = 0; i < nbuckets; i++)
        for (int j = 0; j < nbuckets; j++)
          for (int k = 0; k < nbuckets; k++)
          {
            if (Buckets[i, j, k] > 0) Sum++;
          }

      return Sum;
    }

    /// <summary>
    /// Counts negative cells. After Compare, this is the number of cells filled in both cubes.
    /// </summary>
    internal double SumMinus()
    {
      double Sum = 0;
      for (int i = 0; i < nbuckets; i++)
        for (int j = 0; j < nbuckets; j++)
          for (int k = 0; k < nbuckets; k++)
          {
            if (Buckets[i, j, k] < 0) Sum++;
          }

      return Sum;
    }
    /// <summary>
    /// Only Attenuate exactly 1 weights; any other value gives a plain sum. The weight is 1 / (1 +
    /// distance from the j = k = 0 corner); for example, j = 3 and k = 4 give 1/6.
    /// </summary>
    internal dtHistoVect ProjectI(double Attenuate)
    {
      dtHistoVect ProjectedI = new dtHistoVect(nbuckets);

      for (int i = 0; i < nbuckets; i++)
      {
        ProjectedI.Vector[i] = 0;
        ProjectedI.Bottoms[i] = Bottoms[IDim, i];
        for (int j = 0; j < nbuckets; j++)
          for (int k = 0; k < nbuckets; k++)
            if (Attenuate == YesAttenuate) ProjectedI.Vector[i] += Attenuate / (1 + Math.Sqrt((double)(j * j + k * k))) * Buckets[i, j, k];
            else ProjectedI.Vector[i] += Buckets[i, j, k];
      }
      // The top edge is needed because Average reads Bottoms[i + 1] for every bucket.
      ProjectedI.Bottoms[nbuckets] = Bottoms[IDim, nbuckets];
      return ProjectedI;
    }

    internal dtHistoVect ProjectJ(double Attenuate)
    {
      dtHistoVect ProjectedJ = new dtHistoVect(nbuckets);

      for (int j = 0; j < nbuckets; j++)
      {
        ProjectedJ.Vector[j] = 0;
        ProjectedJ.Bottoms[j] = Bottoms[JDim, j];
        for (int i = 0; i < nbuckets; i++)
          for (int k = 0; k < nbuckets; k++)
            if (Attenuate == YesAttenuate) ProjectedJ.Vector[j] += Attenuate / (1 + Math.Sqrt((double)(i * i + k * k))) * Buckets[i, j, k];
            else ProjectedJ.Vector[j] += Buckets[i, j, k];
      }
      ProjectedJ.Bottoms[nbuckets] = Bottoms[JDim, nbuckets];
      return ProjectedJ;
    }

    internal dtHistoVect ProjectK(double Attenuate)
    {
      dtHistoVect ProjectedK = new dtHistoVect(nbuckets);

      for (int k = 0; k < nbuckets; k++)
      {
        ProjectedK.Vector[k] = 0;
        ProjectedK.Bottoms[k] = Bottoms[KDim, k];
        for (int i = 0; i < nbuckets; i++)
          for (int j = 0; j < nbuckets; j++)
            if (Attenuate == YesAttenuate) ProjectedK.Vector[k] += Attenuate / (1 + Math.Sqrt((double)(i * i + j * j))) * Buckets[i, j, k];
            else ProjectedK.Vector[k] += Buckets[i, j, k];
      }
      ProjectedK.Bottoms[nbuckets] = Bottoms[KDim, nbuckets];
      return ProjectedK;
    }

    /// <summary>
    /// Attenuation is 1 / (1 + i), for example 0.2 at i = 4, so low-I cells count most.
    /// </summary>
    internal dtHistoSquare ProjectJK(double Attenuate)
    {
      dtHistoSquare ProjectedJK = new dtHistoSquare(nbuckets);

      for (int j = 0; j < nbuckets; j++)
      {
        for (int k = 0; k < nbuckets; k++)
        {
          ProjectedJK.Square[j, k] = 0;
          for (int i = 0; i < nbuckets; i++)
            if (Attenuate == YesAttenuate) ProjectedJK.Square[j, k] += Attenuate / (1 + i) * Buckets[i, j, k];
            else ProjectedJK.Square[j, k] += Buckets[i, j, k];
        }
      }
      return ProjectedJK;
    }
    internal dtHistoSquare ProjectIJ(double Attenuate)
    {
      dtHistoSquare ProjectedIJ = new dtHistoSquare(nbuckets);

      for (int i = 0; i < nbuckets; i++)
      {
        for (int j = 0; j < nbuckets; j++)
        {
          ProjectedIJ.Square[i, j] = 0;
          for (int k = 0; k < nbuckets; k++)
            if (Attenuate == YesAttenuate) ProjectedIJ.Square[i, j] += Attenuate / (1 + k) * Buckets[i, j, k];
            else ProjectedIJ.Square[i, j] += Buckets[i, j, k];
        }
      }
      return ProjectedIJ;
    }
    /// <summary>
    /// Square[i, j] reads Buckets[i, k, j], so its second index runs along the K axis.
    /// </summary>
    internal dtHistoSquare ProjectIK(double Attenuate)
    {
      dtHistoSquare ProjectedIK = new dtHistoSquare(nbuckets);

      for (int i = 0; i < nbuckets; i++)
      {
        for (int j = 0; j < nbuckets; j++)
        {
          ProjectedIK.Square[i, j] = 0;
          for (int k = 0; k < nbuckets; k++)
            if (Attenuate == YesAttenuate) ProjectedIK.Square[i, j] += Attenuate / (1 + k) * Buckets[i, k, j];
            else ProjectedIK.Square[i, j] += Buckets[i, k, j];
        }
      }
      return ProjectedIK;
    }
    /// <summary>
    /// Reads only the k = 0 slice, which is where ProjectTo2D puts its data.
    /// </summary>
    internal dtHistoVect ProjectDiagIJ(double Attenuate)
    { // Diag parametric plot starts at intersection of I x J at 0,0 and ends at End,End,
      // where End is the bucket upper-right corner.
      dtHistoVect ProjectedDiagIJ = new dtHistoVect(dtHistoSquare.diagbuckets());
      double CenterI = 0, CenterJ = 0;
      double Dist;
      for (int OnDiag = 0; OnDiag < ProjectedDiagIJ.nbuckets; OnDiag++)
      {
        ProjectedDiagIJ.Vector[OnDiag] = 0;
        // The reference point moves half a cell per diagonal, reaching ((n+1)/2, (n+1)/2) on
        // diagonal n. For cell (0, 0), the distance is about 0.707 and the weight about 0.586.
        CenterI = CenterI + 0.5;
        CenterJ = CenterJ + 0.5;
        for (int j = 0; j < OnDiag + 1; j++)
        {
          int k = OnDiag - j;
          // On the long diagonals, pairs with an index past 19 fall outside the square and are
          // skipped.
          if (j >= nbuckets || k >= nbuckets) continue;
          Dist = Math.Sqrt(Math.Pow((double)j - CenterI, 2) + Math.Pow((double)k - CenterJ, 2));
          if (Attenuate == YesAttenuate) ProjectedDiagIJ.Vector[OnDiag] += Attenuate / (1 + Dist) * Buckets[j, k, 0];
          else ProjectedDiagIJ.Vector[OnDiag] += Buckets[j, k, 0];
        }
      }
      return ProjectedDiagIJ;
    }
    /// <summary>
    /// One bucket for each value of i + j + k from 0 to 57.
    /// </summary>
    internal static int diagbuckets() // Initially 58 for 20
    {
      return 3 * nbuckets - 2;
    }
    /// <summary>
    /// Sums each plane i + j + k = n, weighted by distance from a point that moves along the main
    /// diagonal.
    /// </summary>
    internal dtHistoVect ProjectAttenIJK(double Attenuate)
    {
      dtHistoVect ProjAttenIJK = new dtHistoVect(diagbuckets());

      double center_i = 0, center_j = 0, center_k = 0;
      double dist;	// Distance from intersecting plane to (i,j,k)
      int count = 0;
      for (int n = 0; n < ProjAttenIJK.Vector.Length; n++)
      {
        ProjAttenIJK.Vector[n] = 0;
        // After plane n the point is about ((n+1)/3, (n+1)/3, (n+1)/3).
        center_i = center_i + 0.333333;
        center_j = center_j + 0.333333;
        center_k = center_k + 0.333333;
        for (int n_i = 0; n_i <= n + 1; n_i++)
          for (int n_j = 0; n_j <= n - n_i; n_j++)
          {
            int n_k = n - n_i - n_j;
            // Planes past n = 19 include index triples beyond the cube; those are skipped.
            if (!(n_i < nbuckets && n_j < nbuckets && n_k < nbuckets))
              continue;
            dist = Math.Sqrt(Math.Pow((double)n_i - center_i, 2) + Math.Pow((double)n_j - center_j, 2) + Math.Pow((double)n_k - center_k, 2));
            // Unlike the other projections, any nonzero Attenuate weights here, scaled by its own
            // value.
            if (Attenuate != NoAttenuate)
              ProjAttenIJK.Vector[n] = ProjAttenIJK.Vector[n] + Attenuate / (1 + dist) * Buckets[n_i, n_j, n_k];
            else
              ProjAttenIJK.Vector[n] = ProjAttenIJK.Vector[n] + Buckets[n_i, n_j, n_k];
            count++;
          }
      }
      return ProjAttenIJK;
    }
  }
}
