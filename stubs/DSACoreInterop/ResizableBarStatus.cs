namespace DSACoreInterop
{
    /// <summary>
    /// What the Intel graphics driver reports on Resizable BAR: whether the query succeeded (else its error code),
    /// whether the device supports Resizable BAR and whether it is enabled.
    /// </summary>
    public class ResizableBarStatus
    {
        public bool Success { get; set; }
        public int ErrorCode { get; set; }
        public bool IsResizableBarSupported { get; set; }
        public bool IsResizableBarEnabled { get; set; }
    }
}
