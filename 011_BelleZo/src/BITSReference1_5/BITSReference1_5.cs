using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace BITSReference1_5
{
    public enum BG_JOB_STATE
    {
        BG_JOB_STATE_QUEUED,
        BG_JOB_STATE_CONNECTING,
        BG_JOB_STATE_TRANSFERRING,
        BG_JOB_STATE_SUSPENDED,
        BG_JOB_STATE_ERROR,
        BG_JOB_STATE_TRANSIENT_ERROR,
        BG_JOB_STATE_TRANSFERRED,
        BG_JOB_STATE_ACKNOWLEDGED,
        BG_JOB_STATE_CANCELLED,
    };
    public enum BG_JOB_PRIORITY
    {
        BG_JOB_PRIORITY_FOREGROUND,
        BG_JOB_PRIORITY_HIGH,
        BG_JOB_PRIORITY_NORMAL,
        BG_JOB_PRIORITY_LOW
    }
    public enum BG_ERROR_CONTEXT
    {
        BG_ERROR_CONTEXT_NONE,
        BG_ERROR_CONTEXT_UNKNOWN,
        BG_ERROR_CONTEXT_GENERAL_QUEUE_MANAGER,
        BG_ERROR_CONTEXT_QUEUE_MANAGER_NOTIFICATION,
        BG_ERROR_CONTEXT_LOCAL_FILE,
        BG_ERROR_CONTEXT_REMOTE_FILE,
        BG_ERROR_CONTEXT_GENERAL_TRANSPORT,
        BG_ERROR_CONTEXT_REMOTE_APPLICATION,
    }
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct _BG_JOB_PROGRESS
    {
        public ulong BytesTotal;
        public ulong BytesTransferred;
        public uint FilesTotal;
        public uint FilesTransferred;
    }
    public struct BG_FILE_PROGRESS
    {
        ulong BytesTotal;
        ulong BytesTransferred;
        int Completed;
    }

    /* BG Copy Error(s) Interface */
    [ComImport]
    [Guid("19C613A0-FCB8-4F28-81AE-897C3D078F81")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBackgroundCopyError
    {
        void GetError(ref BG_ERROR_CONTEXT pContext, ref int pCode);
        void GetFile(out IBackgroundCopyFile pVal);
        void GetErrorDescription(
            [In, MarshalAs(UnmanagedType.U4)] uint LanguageId,
            [Out] out System.IntPtr pErrorDescription);
        void GetErrorContextDescription(
            [In, MarshalAs(UnmanagedType.U4)] uint LanguageId,
            [Out] out System.IntPtr pContextDescription);
        void GetProtocol([MarshalAs(UnmanagedType.BStr)] out string pProtocol);
    };

    /* BG Copy File(s) Interface */
    [ComImport]
    [Guid("01B7BD23-FB88-4A77-8490-5891D3E4653A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBackgroundCopyFile
    {
        void GetRemoteName([MarshalAs(UnmanagedType.BStr)] out string pVal);
        void GetLocalName([MarshalAs(UnmanagedType.BStr)] out string pVal);
        void GetProgress(out BG_FILE_PROGRESS pVal);
    };

    /* BG Copy Job(s) Interface */
    [ComImport]
    [Guid("37668D37-507E-4160-9316-26306D150B12")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBackgroundCopyJob
    {
        // Every method of the native interface up to the last one used, in its order: COM calls them by slot
        void AddFileSet([In] uint cFileCount, [In] IntPtr pFileSet);
        void AddFile([In, MarshalAs(UnmanagedType.LPWStr)] string RemoteUrl, [In, MarshalAs(UnmanagedType.LPWStr)] string LocalName);
        void EnumFiles([Out, MarshalAs(UnmanagedType.IUnknown)] out object pEnum);
        void Suspend();
        void Resume();
        void Cancel();
        void Complete();
        void GetId(out Guid pVal);
        void GetType(out int pVal);
        void GetProgress(out _BG_JOB_PROGRESS pVal);
        void GetTimes(out IntPtr pVal);
        void GetState(out BG_JOB_STATE pVal);
        void GetError([Out, MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyError ppError);
        void GetOwner(out IntPtr pVal);
        void SetDisplayName([In, MarshalAs(UnmanagedType.LPWStr)] string Val);
        void GetDisplayName(out IntPtr pVal);
        void SetDescription([In, MarshalAs(UnmanagedType.LPWStr)] string Val);
        void GetDescription(out IntPtr pVal);
        void SetPriority([In] BG_JOB_PRIORITY Val);
        void GetPriority(out BG_JOB_PRIORITY pVal);
        void SetNotifyFlags([In] uint Val);
        void GetNotifyFlags(out uint pVal);
        void SetNotifyInterface([In, MarshalAs(UnmanagedType.IUnknown)] object Val);
        void GetNotifyInterface([Out, MarshalAs(UnmanagedType.IUnknown)] out object pVal);
        void SetMinimumRetryDelay([In] uint Seconds);
        void GetMinimumRetryDelay(out uint Seconds);
        void SetNoProgressTimeout([In] uint Seconds);
    };

}
