/*
 * Declares the authentication-type enum used by SetAuthenticationType, the cdecl delegate
 * signatures for Ultra file transfer and text chat, and two structs laid out for native interop.
 * UltraClientContext holds one pointer-sized slot per callback, followed by buffer and version
 * fields. SYSTEMTIME travels by value inside the file-header delegate.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Vnc.Native;

public static partial class NativeVnc
{
    /// <summary>
    /// UInt32-backed to match the uint the native setter reads. Values are sent as-is, so
    /// renumbering any member changes what native code sees. Members fall into three numeric bands:
    /// up to 36, 113 to 115, and 256 and above.
    /// </summary>
    public enum AuthType : UInt32
    {
        Invalid = 0,
        None = 1,
        VNC = 2,
        RA2 = 5,
        RA2NE = 6,
        Tight = 16,
        Ultra = 17,
        TLS = 18,
        VEncrypt = 19,
        SASL = 20,
        MD5 = 21,
        XVP = 22,
        ARD = 30,
        AskToObserve = 31,
        AskToControl = 32,
        RSATunnel = 33,
        Preauthorized = 34,
        Kerberos = 35,
        SRP = 36,

        MSLogon = 113,
        DSMPluginOld = 114,
        DSMPlugin = 115,

        VEncryptPlain = 256,
        VEncryptTLSNone = 257,
        VEncryptTLSVNC = 258,
        VEncryptTLSPlain = 259,
        VEncryptX509None = 260,
        VEncryptX509VNC = 261,
        VEncryptX509Plain = 262,
        VEncryptEnt = 265,
        VEncryptTLSEnt = 266,
        VEncryptX509Ent = 267,
    }

    /// <summary>
    /// Every delegate below is cdecl, takes the context as vnc, and returns an int to native code.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferAbort(IntPtr vnc);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferAcceptFile(IntPtr vnc, IntPtr path, UInt32 lSize);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferChecksum(IntPtr vnc, IntPtr checksum, UInt32 size, UInt32 length);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferCommand(IntPtr vnc, IntPtr oldPath, IntPtr newPath, int responseType, [MarshalAs(UnmanagedType.U1)] bool success);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferContentsResponse(IntPtr vnc, IntPtr buffer, UInt32 length, int responseType);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferCreateDirectory(IntPtr vnc, IntPtr path);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferDeletePath(IntPtr vnc, IntPtr path);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferEof(IntPtr vnc);

    /// <summary>
    /// compressed is a one-byte bool, and length gives the byte count at data.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferFileChunk(IntPtr vnc, IntPtr data, UInt32 length, [MarshalAs(UnmanagedType.U1)] bool compressed);

    /// <summary>
    /// SYSTEMTIME is passed by value, so native code supplies a 16-byte copy of its eight ushort
    /// fields.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferFileHeader(IntPtr vnc, IntPtr path, UInt64 size, SYSTEMTIME modifiedTime);

    /// <summary>
    /// The Win32 SYSTEMTIME: eight 16-bit fields in this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SYSTEMTIME
    {
        /// <summary>
        /// The declaration order and the ushort widths set the 16-byte layout. Moving a field
        /// changes what every later field reads.
        /// </summary>
        internal ushort wYear;
        internal ushort wMonth;
        internal ushort wDayOfWeek;
        internal ushort wDay;
        internal ushort wHour;
        internal ushort wMinute;
        internal ushort wSecond;
        internal ushort wMilliseconds;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferPermission(IntPtr vnc, [MarshalAs(UnmanagedType.U1)] bool success);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferProtocolVersion(IntPtr vnc, int protocolVersion);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferRejectFile(IntPtr vnc, IntPtr path);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferRenamePath(IntPtr vnc, IntPtr currentPath, IntPtr newPath);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferRequestDirectoryContents(IntPtr vnc, IntPtr path);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferRequestDrives(IntPtr vnc);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferRequestFile(IntPtr vnc, IntPtr source, [MarshalAs(UnmanagedType.U1)] bool compressed);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferSetBuffer(IntPtr vnc, IntPtr buffer, UInt32 size);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferStartSession(IntPtr vnc);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraFileTransferStopSession(IntPtr vnc);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraTextChatCommand(IntPtr vnc, int command);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int UltraTextChatMessage(IntPtr vnc, IntPtr message);

    /// <summary>
    /// A C# struct is sequential by default even without StructLayout, so these fields sit in
    /// declaration order. Inserting or moving one shifts every later offset.
    /// </summary>
    internal struct UltraClientContext
    {
        /// <summary>
        /// The IntPtr slots are raw pointers rather than delegates, so copying the struct involves
        /// no delegate marshalling.
        /// </summary>
        internal IntPtr ClientTextChatCommand;
        internal IntPtr ServerTextChatCommand;
        internal IntPtr ClientTextChatMessage;
        internal IntPtr ServerTextChatMessage;

        internal IntPtr ServerProtocolVersion;
        internal IntPtr ServerContentsResponse;
        internal IntPtr ServerFileHeader;
        internal IntPtr ServerChecksum;
        internal IntPtr ServerAcceptFile;
        internal IntPtr ServerRejectFile;
        internal IntPtr ServerFileChunk;
        internal IntPtr ServerCommand;
        internal IntPtr ServerEof;
        internal IntPtr ServerAbort;
        internal IntPtr ServerPermission;
        internal IntPtr ClientPermission;
        internal IntPtr ClientStartSession;
        internal IntPtr ClientStopSession;
        internal IntPtr ClientRequestDrives;
        internal IntPtr ClientRequestDirectoryContents;
        internal IntPtr ClientFileHeader;
        internal IntPtr ClientFileChunk;
        internal IntPtr ClientEof;
        internal IntPtr ClientAbort;
        internal IntPtr ClientRequestFile;
        internal IntPtr ClientAcceptFile;
        internal IntPtr ClientRejectFile;
        internal IntPtr ClientChecksum;
        internal IntPtr ClientCreateDirectory;
        internal IntPtr ClientDeletePath;
        internal IntPtr ClientRenamePath;
        internal IntPtr ClientSetBuffer;

        internal IntPtr fileBuffer;

        /// <summary>
        /// On a 64-bit process, the 32 callback slots plus fileBuffer take 33 × 8 = 264 bytes. That
        /// puts fileBufferSize at offset 264, serverProtocolVersion at 268, and makes the struct
        /// 272 bytes.
        /// </summary>
        internal UInt32 fileBufferSize;

        internal int serverProtocolVersion;
    }
}
