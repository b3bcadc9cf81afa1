using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Vnc.Native;

public static partial class NativeVnc
{
    public const uint VMW_CURSOR_UPDATE_TYPE_CLASSIC = 0x0;
    public const uint VMW_CURSOR_UPDATE_TYPE_ALPHA = 0x1;

    /// <summary>
    /// The lock-key LED flags occupy bits 24 to 26 of the 32-bit state, so the low 24 bits carry no
    /// LED meaning here.
    /// </summary>
    private const uint VMW_LED_STATE_FLAG_SCROLL_LOCK = 1 << 24;
    private const uint VMW_LED_STATE_FLAG_NUM_LOCK = 1 << 25;
    private const uint VMW_LED_STATE_FLAG_CAPS_LOCK = 1 << 26;

    /// <summary>
    /// Flags enum built from the VMW LED bits. Values from SetOnVmrcServerLedState can be cast to
    /// it and tested with HasFlag.
    /// </summary>
    [Flags]
    public enum VmrcLockKeyState : uint
    {
        ScrollLock = VMW_LED_STATE_FLAG_SCROLL_LOCK,
        NumLock = VMW_LED_STATE_FLAG_NUM_LOCK,
        CapsLock = VMW_LED_STATE_FLAG_CAPS_LOCK,
    }

    /// <summary>
    /// The encoding asked for first. None leaves the native default list.
    /// </summary>
    public enum VncEncoding
    {
        None = 0,
        Raw,
        CopyRect,
        RRE,
        CoRRE,
        Hextile,
        Zlib,
        Tight,
        ZlibHex,
        Ultra,
        TRLE,
        ZRLE,
        ZYWRLE,
    }

    /// <summary>
    /// The size of a pixel in the display buffer: 4 bytes at the default level, 3 bytes at level 3.
    /// </summary>
    public enum VncColorLevel
    {
        Depth32 = 0,
        Depth24 = 3,
    }

    /// <summary>
    /// Control sends keys, pointer and clipboard; Observe only views.
    /// </summary>
    public enum VncConnectionMode
    {
        Control = 0,
        Observe = 1,
    }

    public static uint GetVkFromAppleKeycode(uint keycode) => Ffi.GetVkFromAppleKeycode(keycode);

    public static uint GetVkFromEvdevKeycode(uint keycode) => Ffi.GetVkFromEvdevKeycode(keycode);

    public static uint GetVkFromXkbKeycode(uint keycode) => Ffi.GetVkFromXkbKeycode(keycode);

    public static uint GetScanCodeFromVk(uint vk) => Ffi.GetScanCodeFromVk(vk);

    public static uint QemuEncodeScanCode(uint scancodeWithKbdext) => Ffi.QemuEncodeScanCode(scancodeWithKbdext);

    public static int Cancel(IntPtr context) => Ffi.Cancel(context);

    /// <summary>
    /// On Posix platforms this is used in combination with an event loop. You can add the file descriptors of the handles as well as all extra read objects to the objects the event loop hangs on.
    /// If the polled objects trigger, call this function.
    /// If it returns 0, something went wrong and you should disconnect.
    /// </summary>
    public static int CheckEventHandles(IntPtr context) => Ffi.CheckEventHandles(context);

    public static int Connect(IntPtr context) => Ffi.Connect(context);

    /// <summary>
    /// All settings function have to be called before connect.
    /// </summary>
    public static IntPtr CreateContext(string host, int port, string username, string password)
    {
        // Only the host is trimmed. Username and password are passed exactly as given, including
        // any surrounding whitespace.
        using var cHost = (CString)host.Trim();
        using var cUsername = (CString)username;
        using var cPassword = (CString)password;
        // The three native strings are disposed when this method returns, so the library has to
        // copy them during context creation.
        return Ffi.CreateContext(cHost, port, cUsername, cPassword);
    }

    public static int Disconnect(IntPtr context) => Ffi.Disconnect(context);

    public static int GetLastError(IntPtr context) => Ffi.GetLastError(context);

    /// <summary>
    /// Copies the native list of security types into managed memory. The returned pointer stays
    /// owned by the library and is not freed here.
    /// </summary>
    public static byte[] GetSecurityTypes(IntPtr context)
    {
        // The count is a single byte, so at most 255 types can be returned. If it stays 0, the
        // result is an empty array.
        byte length = 0;
        IntPtr ptr = Ffi.GetSecurityTypes(context, ref length);
        byte[] bytes = new byte[length];
        Marshal.Copy(ptr, bytes, 0, length);
        return bytes;
    }

    public static uint GetServerHeight(IntPtr context) => Ffi.GetServerHeight(context);

    public static uint GetServerWidth(IntPtr context) => Ffi.GetServerWidth(context);

    public static void SetInvertColor(IntPtr context, bool invert) => Ffi.SetInvertColor(context, invert);

    public static bool IsAppleRemoteDesktop(IntPtr context) => Ffi.IsAppleRemoteDesktop(context);

    public static bool IsUltra(IntPtr context) => Ffi.IsUltra(context);

    public static IntPtr GetUltraClientContext(IntPtr context) => Ffi.GetUltraClientContext(context);

    public static bool IsVmrc(IntPtr context) => Ffi.IsVmrc(context);

    public static IntPtr GetVmrcClientContext(IntPtr context) => Ffi.GetVmrcClientContext(context);

    /// <summary>
    /// Returns true if this library was compiled to support drac extensions and context is a RAC session.
    /// </summary>
    public static bool IsDrac(IntPtr context) => Ffi.IsDrac(context);

    public static void RequestFramebufferUpdate(IntPtr context, bool incremental) => Ffi.RequestFramebufferUpdate(context, incremental);

    public static void RequestServerClipboard(IntPtr context) => Ffi.RequestServerClipboard(context);

    /// <summary>
    /// Defaults to Latin-1, so characters outside that range do not survive the round trip. Use the
    /// overload that takes an Encoding for anything else.
    /// </summary>
    public static void SendClipboard(IntPtr context, string text) => SendClipboard(context, text, Encoding.Latin1);

    public static void SendClipboard(IntPtr context, string text, Encoding encoding)
    {
        // The length passed is the encoded byte count from CString, not the number of characters
        // in the string.
        using var cText = new CString(text, encoding, CString.Allocator.HGlobal);
        Ffi.SendClipboard(context, cText, cText.Length);
    }

    /// <summary>
    /// You might have to set length + 1 to get "dos newlines" working
    /// </summary>
    [Obsolete("Please use SendClipboard(IntPtr, string) instead")]
    public static void SendClipboard(IntPtr context, string text, int length)
    {
        using var cText = (CString)text;
        Ffi.SendClipboard(context, cText, length);
    }

    public static void SendKeyboardInput(IntPtr context, uint keycode, uint keysym, bool down) => Ffi.SendKeyboardInput(context, keycode, keysym, down);

    /// <summary>
    /// Coordinates are 16-bit, limited to 0 to 65535. The buttonMask holds one bit per button in a
    /// single byte.
    /// </summary>
    public static void SendMouseInput(IntPtr context, byte buttonMask, UInt16 x, UInt16 y) => Ffi.SendMouseInput(context, buttonMask, x, y);

    /// <summary>
    /// All parameters are forwarded unchanged. Only the deltas are signed; the fixed and point
    /// deltas and the phase values are unsigned 32-bit.
    /// </summary>
    public static void SendArdScrollWheelEvent(
        IntPtr context,
        int deltaX,
        int deltaY,
        int deltaZ,
        uint fixedDeltaX,
        uint fixedDeltaY,
        uint fixedDeltaZ,
        uint pointDeltaX,
        uint pointDeltaY,
        uint pointDeltaZ,
        uint scrollPhase,
        uint momentumPhase,
        uint scrollCount,
        uint flags,
        UInt16 x,
        UInt16 y
    ) => Ffi.SendArdScrollWheelEvent(context, deltaX, deltaY, deltaZ, fixedDeltaX, fixedDeltaY, fixedDeltaZ, pointDeltaX, pointDeltaY, pointDeltaZ, scrollPhase, momentumPhase, scrollCount, flags, x, y);

    public static void SendUltraSwitchDesktop(IntPtr context, UInt16 x, UInt16 y) => Ffi.SendUltraSwitchDesktop(context, x, y);

    public static int SetArdDisplay(IntPtr context, uint displayId) => Ffi.SetArdDisplay(context, displayId);

    public static void SetDesktopSize(IntPtr context, UInt16 width, UInt16 height) => Ffi.SetDesktopSize(context, width, height);

    public static void SetConnectionMode(IntPtr context, VncConnectionMode mode) => Ffi.SetConnectionMode(context, mode);

    /// <summary>
    /// Count of bytes allocated is always 4 * width * height for 32 bit and 3 * width * height for 24 bit
    /// </summary>
    public static int SetDisplayBuffer(IntPtr context, IntPtr buffer) => Ffi.SetDisplayBuffer(context, buffer);

    public static void SetDsmPlugin(IntPtr context, string path)
    {
        using var cPath = (CString)path;
        Ffi.SetDsmPlugin(context, cPath);
    }

    public static void SetEnableExtendedDesktopSizing(IntPtr context, bool enable) => Ffi.SetEnableExtendedDesktopSizing(context, enable);

    public static bool SetLogOutputFile(int wLogLevel, string path, string name)
    {
        using var cPath = (CString)path;
        using var cName = (CString)name;
        return Ffi.SetLogOutputFile(wLogLevel, cPath, cName);
    }

    /// <summary>
    /// This function is called on security type 0 to get the password
    /// </summary>
    public static void SetOnAuthenticate(IntPtr context, VncAuthenticateCallback fn) => Ffi.SetOnAuthenticate(context, fn);

    /// <summary>
    /// Required for ARD. For regular VNC, use RegionUpdatedCallback.
    /// </summary>
    public static void SetOnDisplayInfo(IntPtr context, DisplayInfo2Callback fn) => Ffi.SetOnDisplayInfo(context, fn);

    /// <summary>
    /// Cdecl must match the native callback signature. The caller has to keep the delegate instance
    /// alive for as long as the context can call it, or the garbage collector may collect it while
    /// native code still holds the pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint DisplayInfo2Callback(IntPtr context, IntPtr updateRectPtr, IntPtr displayInfo2);

    /// <summary>
    /// The library stores the delegate as a function pointer, so keep a managed reference to fn for
    /// the life of the context.
    /// </summary>
    public static void SetOnRegionUpdated(IntPtr context, RegionUpdatedCallback fn) => Ffi.SetOnRegionUpdated(context, fn);

    /// <summary>
    /// This function is called, if the server sends some text via clipboard copy events.
    /// </summary>
    public static void SetOnServerClipboard(IntPtr context, ServerClipboardCallback fn) => Ffi.SetOnServerClipboard(context, fn);

    /// <summary>
    /// This includes when the server is adjusting its resolution and the user or a specific TightVNC setting prompted libfreevnc to request extended_desktop_size. This callback can be created to have control over ExtendedDesktopSize size resolutions provided by the server.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DisplayChangeCallback(IntPtr context, IntPtr updateRectPtr);

    /// <summary>
    /// This includes when the server is adjusting its resolution and the user or a specific TightVNC setting prompted libfreevnc to request extended_desktop_size. This callback can be created to have control over ExtendedDesktopSize size resolutions provided by the server.
    /// </summary>
    public static void SetOnVncDisplayChange(IntPtr context, DisplayChangeCallback fn) => Ffi.SetOnVncDisplayChange(context, fn);

    /// <summary>
    /// This includes when the server is adjusting its resolution and the user or a specific TightVNC setting prompted libfreevnc to request extended_desktop_size. This callback can be created to have control over ExtendedDesktopSize size resolutions provided by the server.
    /// </summary>
    /// <param name="reason">Reason the resolution was adjusted or changed.</param>
    /// <param name="status">The Status code. Indicates the reason or context why the adjustment occurred.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DisplayChangeExCallback(IntPtr context, IntPtr updateRectPtr, uint reason, uint status);

    /// <summary>
    /// This includes when the server is adjusting its resolution and the user or a specific TightVNC setting prompted libfreevnc to request extended_desktop_size. This callback can be created to have control over ExtendedDesktopSize size resolutions provided by the server.
    /// </summary>
    public static void SetOnVncDisplayChangeEx(IntPtr context, DisplayChangeExCallback fn) => Ffi.SetOnVncDisplayChangeEx(context, fn);

    /// <summary>
    /// Same as SetOnServerClipboard
    /// </summary>
    public static void SetOnServerCutText(IntPtr context, ServerClipboardCallback fn) => Ffi.SetOnServerCutText(context, fn);

    /// <summary>
    /// This function gets called for some security types, if the server sends a certificate. You might have to store the given certificate for later use.
    /// </summary>
    public static void SetOnVerifyCertificate(IntPtr context, VerifyCertificateCallback fn) => Ffi.SetOnVerifyCertificate(context, fn);

    public static void SetOnVerifyCertificateEx(IntPtr context, VerifyCertificateCallbackEx fn) => Ffi.SetOnVerifyCertificateEx(context, fn);

    /// <summary>
    /// This function gets called for some security types, if the server sends an RSA public key. Usually clients trust publicly known RSA keys and fail always on unknown public keys.
    /// </summary>
    public static void SetOnVerifyRsaKey(IntPtr context, VerifyRsaKeyCallback fn) => Ffi.SetOnVerifyRsaKey(context, fn);

    /// <summary>
    /// You have to set a preferred encoding, libfreevnc defaults to VncEncoding.None
    /// </summary>
    public static void SetPreferredEncoding(IntPtr context, VncEncoding encoding) => Ffi.SetPreferredEncoding(context, encoding);

    /// <summary>
    /// You can set the color depth level of the connection. VncColorLevel = 3 (24 bit) is only supported by 'Tight' and with no other tunning.
    /// </summary>
    public static void SetColorLevel(IntPtr context, VncColorLevel colorLevel) => Ffi.SetColorLevel(context, colorLevel);

    /// <summary>
    /// There are some bugs with the VNC server which might crash the UI. If that happens then use this function to disable VMRC.
    /// I.e. DO NOT CALL THIS USING A CONTROL.INVOKE()
    /// </summary>
    public static void SetEnableVmrc(IntPtr context, bool enable) => Ffi.SetEnableVmrc(context, enable);

    /// <summary>
    /// The host is passed as given, unlike CreateContext, which trims it.
    /// </summary>
    public static void SetProxyHostname(IntPtr context, string host)
    {
        using var cHost = (CString)host;
        Ffi.SetProxyHostname(context, cHost);
    }

    /// <summary>
    /// This should be a value in the range from 1 ('high compression') to 9 ('high quality'). Leave at 0 to disable explicit usage of quality parameter.
    /// </summary>
    public static void SetQualityMode(IntPtr context, uint qualityMode) => Ffi.SetQualityMode(context, qualityMode);

    /// <summary>
    /// If a resolution quality mode is selected, then this one cannot be set.
    /// This should be a value in the range from 0 ('small subsampling') to 3 ('high subsampling').
    /// Leave at MAXUINT to disable explicit usage of subsampling parameter.
    /// </summary>
    public static void SetResolutionQualityMode(IntPtr context, uint resolutionQuality) => Ffi.SetResolutionQualityMode(context, resolutionQuality);

    public static void SetAuthenticationType(IntPtr context, AuthType securityType) => Ffi.SetAuthenticationType(context, securityType);

    public static void SetMvsDisableSimd(IntPtr context, bool disable) => Ffi.SetMvsDisableSimd(context, disable);

    /// <summary>
    /// Only applies to connections using TightVNC viewer support extensions. This function controls whether the client would like to enable showing other clients on the server.
    /// </summary>
    public static void SetSessionVisibility(IntPtr context, bool visibility, string message)
    {
        using var cMessage = (CString)message;
        Ffi.SetSessionVisibility(context, visibility, cMessage);
    }

    /// <summary>
    /// Only applies to connections using TightVNC viewer support extensions. This function sends a list of available servers to the client.
    /// </summary>
    /// <param name="type">has to be 0 for sending the list.</param>
    public static void SetSessionSelectRequestType(IntPtr context, uint type) => Ffi.SetSessionSelectRequestType(context, type);

    public static void SetUsername(IntPtr context, string username)
    {
        using var cUsername = (CString)username;
        Ffi.SetUsername(context, cUsername);
    }

    public static void SetPassword(IntPtr context, string password)
    {
        using var cPassword = (CString)password;
        Ffi.SetPassword(context, cPassword);
    }

    /// <summary>
    /// The overload without a timeout blocks until the library signals. The timed overload returns
    /// the native wait result as a uint.
    /// </summary>
    public static void WaitForSingleObject(IntPtr context) => Ffi.WaitForSingleObject(context);

    public static uint WaitForSingleObject(IntPtr context, uint timeout) => Ffi.WaitForSingleObjectEx(context, timeout);

    public static bool IsRemoteSizingSupported(IntPtr context) => Ffi.IsRemoteSizingSupported(context);

    public static void SetOnCursorChanged(IntPtr context, CursorChangedCallback fn) => Ffi.SetOnCursorChanged(context, fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CursorChangedCallback(IntPtr context, IntPtr buffer, IntPtr mask, int x, int y, int width, int height);

    public static void SetOnArdNewCursorImage(IntPtr context, ArdNewCursorCallback fn) => Ffi.SetOnArdNewCursorImage(context, fn);

    /// <summary>
    /// The size is passed separately from width and height, so the buffer length should be taken
    /// from size rather than computed.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ArdNewCursorCallback(
        IntPtr context,
        IntPtr buffer,
        IntPtr mask,
        uint size,
        ushort x,
        ushort y,
        ushort width,
        ushort height,
        uint cursorID
    );

    public static void SetOnArdSetCursorImage(IntPtr context, ArdSetCursorCallback fn) => Ffi.SetOnArdSetCursorImage(context, fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ArdSetCursorCallback(IntPtr context, uint id);

    public static void SetOnVmrcNewCursorImage(IntPtr context, VmrcNewCursorImageCallback fn) => Ffi.SetOnVmrcNewCursorImage(context, fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void VmrcNewCursorImageCallback(
        IntPtr context,
        byte cursorType,
        IntPtr buffer,
        IntPtr mask,
        ushort x,
        ushort y,
        ushort width,
        ushort height
    );

    public static void SetOnVmrcNewCursorState(IntPtr context, VmrcNewCursorStateCallback fn) => Ffi.SetOnVmrcNewCursorState(context, fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void VmrcNewCursorStateCallback(
        IntPtr context,
        UInt16 cursorState,
        UInt16 x,
        UInt16 y,
        UInt16 width,
        UInt16 height
    );

    public static void SetOnVmrcServerCaps(IntPtr context, VmrcServerCapsCallback fn) => Ffi.SetOnVmrcServerCaps(context, fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int VmrcServerCapsCallback(IntPtr context, uint serverCaps);

    public static void SetOnVmrcServerLedState(IntPtr context, VmrcServerLedStateCallback fn) => Ffi.SetOnVmrcServerLedState(context, fn);

    /// <summary>
    /// The ledFlags can be cast to VmrcLockKeyState. Only bits 24 to 26 map to lock keys.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int VmrcServerLedStateCallback(IntPtr context, uint ledFlags);

    // The name "drac Key2" sounds more like a modelname than what it actually means. This callback serves the purpose to request the "real"
    // client (e.g. the one that is able to show UI) - to enter New Key2 codes. Not. sure why they did it this way.
    public static void SetOnDracKey2Request(IntPtr context, DracKey2RequestCallback fn) => Ffi.SetOnDracKey2Request(context, fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DracKey2RequestCallback(IntPtr context);

    public static void SetOnDracOnSessionIsShared(IntPtr context, DracSessionIsSharedCallback fn) => Ffi.SetOnDracOnSessionIsShared(context, fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DracSessionIsSharedCallback(IntPtr context);

    public static void SetOnDracOnSharingRequest(IntPtr context, DracSharingRequestCallback fn) => Ffi.SetOnDracOnSharingRequest(context, fn);

    /// <summary>
    /// The userName is a native string pointer that is only valid during the callback. Copy it
    /// before returning.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DracSharingRequestCallback(IntPtr context, uint clientId, IntPtr userName);

    public static void SetOnDracOnSharingRequestApproved(IntPtr context, DracSharingRequestApprovedCallback fn) => Ffi.SetOnDracOnSharingRequestApproved(context, fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DracSharingRequestApprovedCallback(IntPtr context, byte approvedMode);

    public static void SetOnDracOnChatMessage(IntPtr context, DracChatMessageCallback fn) => Ffi.SetOnDracOnChatMessage(context, fn);

    /// <summary>
    /// The message arrives as a pointer plus a size in UIntPtr width. Copy both before returning,
    /// because the memory belongs to the library.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DracChatMessageCallback(IntPtr context, uint clientId, IntPtr userName, IntPtr wChatMsg, UIntPtr szChatMsg);

    public static void SetOnDracOnClientJoin(IntPtr context, DracClientJoinCallback fn) => Ffi.SetOnDracOnClientJoin(context, fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DracClientJoinCallback(IntPtr context, uint clientId, IntPtr userName, IntPtr ipAddress);

    public static void SetOnDracOnClientExit(IntPtr context, DracClientExitCallback fn) => Ffi.SetOnDracOnClientExit(context, fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DracClientExitCallback(IntPtr context, uint clientId);

    public static void SetOnDracOnClientList(IntPtr context, DracClientListCallback fn) => Ffi.SetOnDracOnClientList(context, fn);

    /// <summary>
    /// clients points to nClients consecutive entries laid out like drac_connected_client. If
    /// nClients is 0, nothing should be read.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DracClientListCallback(IntPtr context, IntPtr clients, uint nClients);

    public static void SetPreConnectionBlob(IntPtr context, string payload)
    {
        // The blob string is freed when this method returns, so the library must copy it.
        using var cPayload = (CString)payload;
        Ffi.SetPcb(context, cPayload);
    }

    internal static void ImageCopy(IntPtr pDst, uint dstFormat, int dstStep, int dstX, int dstY, int width, int height, IntPtr pSrc, uint srcFormat, int srcStep, int srcX, int srcY, IntPtr palette) =>
        Ffi.ImageCopy(pDst, dstFormat, dstStep, dstX, dstY, width, height, pSrc, srcFormat, srcStep, srcX, srcY, palette);

    /// <summary>
    /// Forwards raw server bytes of the given length to the native DRAC handler. The data pointer
    /// must remain valid for the whole call.
    /// </summary>
    internal static int DracMessageSink(IntPtr context, IntPtr data, uint length)
    {
        return Ffi.DracServerMessageSink(context, data, length);
    }
}
