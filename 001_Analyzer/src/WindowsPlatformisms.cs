namespace DtShim
{
    /// <summary>
    /// The Windows WLAN API reports the center frequency in kHz and the link quality in percent.
    /// </summary>
    public class WindowsPlatformisms : Platformisms
    {
        internal override int Channel(int frequency)
        {
            return base.Channel(frequency / 1000);
        }
    }
}
