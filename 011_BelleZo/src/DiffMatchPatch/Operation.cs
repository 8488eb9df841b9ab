namespace DiffMatchPatch
{
    /// <summary>
    /// Operations that can be performed on differences to take one string into another.
    /// </summary>
    public enum Operation
    {
        /// <summary>
        /// Indicates a text deletion operation.
        /// </summary>
        DELETE,
        /// <summary>
        /// Indicates a text insertion operation.
        /// </summary>
        INSERT,
        /// <summary>
        /// Indicates text that has been neither inserted nor deleted (but may 
        /// be surrounded by insertions/deletions).
        /// </summary>
        EQUAL,
    }
}
