/*
 * Declares the managed shapes of Background Intelligent Transfer Service COM types: job priority,
 * state and type enums, a GUID layout and the error interface. TypeIdentifier marks each type as
 * equivalent to the embedded interop type with the same scope GUID and name. Missing-XML-doc
 * warnings are switched off for these declarations.
 */
#pragma warning disable 1591

namespace BITSReference1_5
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeIdentifier("EA9319EA-C628-480F-8331-768FAC397E4E", "BITSReference1_5.BG_JOB_PRIORITY")]
    public enum BG_JOB_PRIORITY
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, and BITS receives those
        /// numbers unchanged, so reordering or inserting members changes their meaning.
        /// </summary>
        BG_JOB_PRIORITY_FOREGROUND,
        BG_JOB_PRIORITY_HIGH,
        BG_JOB_PRIORITY_NORMAL,
        BG_JOB_PRIORITY_LOW
    }

    [TypeIdentifier("EA9319EA-C628-480F-8331-768FAC397E4E", "BITSReference1_5.BG_JOB_STATE")]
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
        BG_JOB_STATE_CANCELLED
    }

    [TypeIdentifier("EA9319EA-C628-480F-8331-768FAC397E4E", "BITSReference1_5.BG_JOB_TYPE")]
    public enum BG_JOB_TYPE
    {
        BG_JOB_TYPE_DOWNLOAD,
        BG_JOB_TYPE_UPLOAD,
        BG_JOB_TYPE_UPLOAD_REPLY
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("EA9319EA-C628-480F-8331-768FAC397E4E", "BITSReference1_5.GUID")]
    public struct GUID
    {
        public uint Data1;
        public ushort Data2;
        public ushort Data3;
        /// <summary>
        /// The marshaler copies exactly 8 bytes inline, so this needs an 8-element array when
        /// passed.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Data4;
    }

    [ComImport]
    [Guid("19C613A0-FCB8-4F28-81AE-897C3D078F81")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IBackgroundCopyError
    {
        /// <summary>
        /// With ComImport, declaration order fixes the vtable slot, and the runtime routes the call
        /// through COM.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetErrorDescription([In] uint LanguageId, [MarshalAs(UnmanagedType.LPWStr)] out string pErrorDescription);
    }
}
