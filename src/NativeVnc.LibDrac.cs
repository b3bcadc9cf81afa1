/*
 * Drac-specific constants and wrappers. Each wrapper turns managed strings into native memory
 * first when needed, then returns the native int status unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Vnc.Native;

public static partial class NativeVnc
{
    /// <summary>
    /// Access modes are plain ints 0, 1 and 2, not an enum, so nothing here checks that a value is
    /// in range.
    /// </summary>
    internal const int DRAC_USER_ACCESS_MODE_FULL_ACCESS = 0;
    internal const int DRAC_USER_ACCESS_MODE_READ_ONLY_ACCESS = 1;
    internal const int DRAC_USER_ACCESS_MODE_DENY_ACCESS = 2;

    // Client messages
    internal const byte DELL_MSG_CLIENT_QUERY_HOST_LED_ID = 0xB2;
    internal const byte DELL_MSG_CLIENT_BOOT_OPERATION_ID = 0xF0;
    internal const byte DELL_MSG_CLIENT_POWER_OPERATION_ID = 0xF1;
    internal const byte DELL_MSG_CLIENT_CHAT_MESSAGE_ID = 0xF3;
    internal const byte DELL_MSG_CLIENT_SHARING_REQUEST_ID = 0xF4;
    internal const byte DELL_MSG_CLIENT_SHARING_APPROVAL_ID = 0xF5;
    internal const byte DELL_MSG_CLIENT_HEARTBEAT_ID = 0xF6;
    internal const byte DELL_MSG_CLIENT_UPDATE_STATS_ID = 0xF7;
    internal const byte DELL_MSG_CLIENT_USB_RESET_REQUEST_ID = 0xF8;
    internal const byte DELL_MSG_CLIENT_WINDOW_CLOSE_ID = 0xF9;
    internal const byte DELL_MSG_CLIENT_UPDATE_PIXEL_FORMAT_ID = 0xFA;
    internal const byte DELL_MSG_CLIENT_FLASH_BOOT_ID = 0xFB;
    internal const byte DELL_MSG_CLIENT_FOCUS_OUT_ID = 0xFC;

    /// <summary>
    /// A public alias whose value equals the update-statistics client id, 0xF7.
    /// </summary>
    public const byte DELL_MSG_ID = DELL_MSG_CLIENT_UPDATE_STATS_ID;

    public static int SendDracKey2(IntPtr context, string key2)
    {
        // cKey2 is disposed when the method ends, so its HGlobal memory lives only through the
        // native call.
        using var cKey2 = new CString(key2, CString.Allocator.HGlobal);
        return Ffi.SendDracKey2(context, cKey2);
    }

    public static int SendDracSharingRequest(IntPtr context)
    {
        return Ffi.SendDracSharingRequest(context);
    }

    public static int SendDracSharingApproval(IntPtr context, byte approvalType, uint clientId)
    {
        return Ffi.SendDracSharingApproval(context, approvalType, clientId);
    }

    public static int SendDracFocusOut(IntPtr context)
    {
        return Ffi.SendDracFocusOut(context);
    }

    public static int SendDracWindowClose(IntPtr context)
    {
        return Ffi.SendDracWindowClose(context);
    }

    public static int SendDracChat(IntPtr context, string message)
    {
        // At most 255 message bytes are copied, so the last byte always stays zero. For example,
        // "hi" is 4 UTF-16 bytes, which leaves bytes 4 through 255 zero, and the count passed
        // stays 255 whatever the message length.
        var buffer = new byte[256];
        Array.Copy(Encoding.Unicode.GetBytes(message), buffer, Math.Min(Encoding.Unicode.GetByteCount(message), buffer.Length - 1));
        var ptr = Marshal.AllocHGlobal(buffer.Length);
        Marshal.Copy(buffer, 0, ptr, buffer.Length);
        var ret = Ffi.SendDracChat(context, ptr, (ushort)(buffer.Length - 1));
        // The buffer is freed right after the call returns, so the native side must not hold on to
        // ptr.
        Marshal.FreeHGlobal(ptr);
        return ret;
    }

    public static int SendDracUpdateStatistics(IntPtr context, bool state)
    {
        return Ffi.SendDracUpdateStatistics(context, state);
    }

    /// <summary>
    /// This can be sent in response to FramebufferResolutionRequestCallback or at any time outside of FramebufferResolutionRequestCallback. Set 0 for both parameters in order to setting the server back to the original resolution.
    /// Use extended_desktop_size rfb Encoding to get what resolution was changed by the server.
    /// </summary>
    /// <param name="requestedWidth">Requested Width</param>
    /// <param name="requestedHeight">Requested Height</param>
    public static int SendVmrcResolutionRequest(IntPtr context, short requestedWidth, short requestedHeight)
    {
        // The short parameters limit each requested dimension to 32767.
        return Ffi.SendVmrcResolutionRequest(context, requestedWidth, requestedHeight);
    }

    public static bool UseVmwKeyEvent(IntPtr context)
    {
        return Ffi.UseVmwKeyEvent(context);
    }

    public static bool UseVmwRequestResolution(IntPtr context)
    {
        return Ffi.UseVmwRequestResolution(context);
    }
}
