namespace BelleZo.Models
{
    /// <summary>
    /// The installation status
    /// </summary>
    public enum InstallationStatus
    {
        /// <summary>
        /// The installation succeeded
        /// </summary>
        Success = 0,

        /// <summary>
        /// The installation failed
        /// </summary>
        Failed = 1,

        /// <summary>
        /// The installation is waiting for a reboot to take effect
        /// </summary>
        AwaitingReboot = 2,

        /// <summary>
        /// The installation was canceled
        /// </summary>
        Canceled =3,

        /// <summary>
        /// The installation was unstarted
        /// </summary>
        Unstarted = 4,

        /// <summary>
        /// the installation is in progress
        /// </summary>
        Installing = 5,

        /// <summary>
        /// DSA rebooting to complete
        /// </summary>
        ImmediateReboot = 6,

        /// <summary>
        /// Just getting started
        /// </summary>
        CheckingYourSystem = 7
    }
}
