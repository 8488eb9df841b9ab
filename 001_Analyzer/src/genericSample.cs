namespace Analyzer
{
    /// <summary>
    /// One sample reduced to the values of the decision tree's attributes, in the order of its attribute list.
    /// </summary>
    class genericSample
    {
        internal double[] Value;

        internal genericSample(int nAttribs)
        {
            Value = new double[nAttribs];
        }
    }
}
