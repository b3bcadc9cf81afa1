/*
 * Shared constants, cdecl callback delegates and interop structs for the NativeVnc partial class,
 * including LibName, which every Ffi import resolves against.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Vnc.Native;

public static partial class NativeVnc
{
    /// <summary>
    /// Every DllImport in Ffi uses this name, so changing it redirects all of them at once.
    /// </summary>
    public const string LibName = "DaldevelVnc.dylib";

    /// <summary>
    /// Each attribute is a single bit, so they combine with OR: READONLY | HIDDEN gives 0x3.
    /// </summary>
    internal const uint FILE_ATTRIBUTE_READONLY = 0x00000001;
    internal const uint FILE_ATTRIBUTE_HIDDEN = 0x00000002;
    internal const uint FILE_ATTRIBUTE_SYSTEM = 0x00000004;
    internal const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
    internal const uint FILE_ATTRIBUTE_ARCHIVE = 0x00000020;
    internal const uint FILE_ATTRIBUTE_DEVICE = 0x00000040;
    internal const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
    internal const uint FILE_ATTRIBUTE_TEMPORARY = 0x00000100;
    internal const uint FILE_ATTRIBUTE_SPARSE_FILE = 0x00000200;
    internal const uint FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400;
    internal const uint FILE_ATTRIBUTE_COMPRESSED = 0x00000800;
    internal const uint FILE_ATTRIBUTE_OFFLINE = 0x00001000;
    internal const uint FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x00002000;
    internal const uint FILE_ATTRIBUTE_ENCRYPTED = 0x00004000;

    internal const int ULTRA_TEXT_MAX_SIZE = 4096;
    internal const int ULTRA_TEXT_CHAT_OPEN = -1;
    internal const int ULTRA_TEXT_CHAT_CLOSE = -2;
    internal const int ULTRA_TEXT_CHAT_FINISH = -3;

    internal const int ULTRA_FT_BLOCK_SIZE = 8192;

    internal const string ULTRA_FT_ZIP_DIRECTORY_PREFIX = "!UVNCDIR-";
    internal const string ULTRA_FT_PARTIAL_FILE_PREFIX = "!UVNCPFT-";
    internal const string ULTRA_FT_DIRECTORY_PREFIX = "[ ";
    internal const string ULTRA_FT_DIRECTORY_SUFFIX = " ]";

    internal const string Tag = "Daldevel.Rdp";

    public const uint RDP_PRECONNECTION_PDU_V2 = 0x02;

    internal const uint PixelFormatXrgb32 = 0x20010888;
    internal const uint PixelFormatXbgr32 = 0x20020888;

    /// <summary>
    /// These delegates become cdecl function pointers when registered, so each instance must stay
    /// referenced while native code can still call it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint VncAuthenticateCallback(IntPtr context);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RegionUpdatedCallback(IntPtr context, int x, int y, int width, int height);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ServerClipboardCallback(IntPtr context, IntPtr ptr, int length);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int VerifyCertificateCallback(IntPtr context, IntPtr data, int size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int VerifyCertificateCallbackEx(IntPtr context, IntPtr data, int size, IntPtr hostname, ushort port, uint flags);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int VerifyRsaKeyCallback(IntPtr context, IntPtr rsaPublic, int size, IntPtr hexFingerprint);

    /// <summary>
    /// Pack = 1 removes padding: four uints plus one ushort make 18 bytes, where default packing
    /// would round the size up to 20.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RDP_PRECONNECTION_PDU_V2_HEADER
    {
        public uint cbSize; // Size (in bytes) of the entire PDU, including this field.
        public uint Flags; // PDU flags (none currently defined).
        public uint Version; // PDU Version.
        public uint Id; // Identifier.
        public ushort cchPCB; // Size (in characters; not including the null terminator) of the PreConnectionBlob field.
    }

    /// <summary>
    /// A sequential class: on a 64-bit process clientId is followed by 4 padding bytes, so each
    /// entry takes 24 bytes (4 + 4 + 8 + 8).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class drac_connected_client
    {
        internal uint clientId;
        /// <summary>
        /// userName and ipAddress are raw pointers, so their text has to be marshalled from them
        /// explicitly.
        /// </summary>
        internal IntPtr userName;
        internal IntPtr ipAddress;
    }
}
