/*
 * Holds static buffers for one row of hot-process data. Each per-field array has one slot per hot
 * process, and hot_process_index picks the slot being filled. All this state is shared by every
 * caller in the process, so filling the slots for one sample overwrites whatever a previous sample
 * left there.
 */
namespace Analyzer
{
    /// <summary>
    /// The six hot processes of the current .da5 sample, one column each, until the row is written.
    /// </summary>
    internal static class dptf_hotprocess_globals
    {
        /// <summary>
        /// Sets the length of every array below, so slot indexes run from 0 to 5.
        /// </summary>
        internal const int nHotProcesses = 6;
        /// <summary>
        /// Position of the process being filled; a value of 6 or more throws
        /// IndexOutOfRangeException on any of these arrays.
        /// </summary>
        internal static int hot_process_index = 0;
        /// <summary>
        /// Every field is kept as a string, so numbers are stored in text form, and a slot that is
        /// never filled stays null.
        /// </summary>
        internal static string[] process_blob_type_flag = new string[nHotProcesses];
        internal static string[] process_name = new string[nHotProcesses];
        internal static string[] process_pid = new string[nHotProcesses];
        internal static string[] process_io_read_stats = new string[nHotProcesses];
        internal static string[] process_io_write_stats = new string[nHotProcesses];
        internal static string[] process_io_other_stats = new string[nHotProcesses];
        internal static string[] process_proc_kernel_stats = new string[nHotProcesses];
        internal static string[] process_proc_user_stats = new string[nHotProcesses];
        internal static string[] process_proc_page_fault_stats = new string[nHotProcesses];
        internal static string[] process_proc_hard_pf_stats = new string[nHotProcesses];
        internal static string[] process_disk_io_read_stats = new string[nHotProcesses];
        internal static string[] process_disk_io_write_stats = new string[nHotProcesses];
        internal static string[] process_tcpip_send_stats = new string[nHotProcesses];
        internal static string[] process_tcpip_receive_stats = new string[nHotProcesses];
        internal static string[] process_udpip_send_stats = new string[nHotProcesses];
        internal static string[] process_udpip_receive_stats = new string[nHotProcesses];
        internal static string[] process_proc_work_set_size_stats = new string[nHotProcesses];
        internal static string[] process_proc_peak_work_set_size_stats = new string[nHotProcesses];
    }
}
