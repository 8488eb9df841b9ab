/*
 * Queries the graphics driver for resizable BAR state through the native wrapper and unpacks the
 * result into out parameters.
 */
namespace DSAArcDetect64.Models
{
    public class IntelGraphicsDriver
    {
        protected DSACoreInterop.IntelGraphicsDriver GraphicsDriverNative { get; set; }

        public IntelGraphicsDriver()
        {
            GraphicsDriverNative = new DSACoreInterop.IntelGraphicsDriver();
        }

        /// <summary>
        /// Returns the query's Success flag. The out values are copied whether or not it succeeded,
        /// so callers read errorCode on failure and the two flags on success.
        /// </summary>
        public bool CheckResizableBarStatus(out bool isSupported, out bool isEnabled, out int errorCode)
        {
            var reBarDetails = GraphicsDriverNative.CheckResizableBarStatus();
            isSupported = reBarDetails.IsResizableBarSupported;
            isEnabled = reBarDetails.IsResizableBarEnabled;
            errorCode = reBarDetails.ErrorCode;

            return reBarDetails.Success;
        }
    }
}
