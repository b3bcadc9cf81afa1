/*
 * Declares the raw native entry points of the VNC library inside a private nested class, so only
 * code in the NativeVnc partial class can call them. Every import uses cdecl and resolves against
 * LibName. Each int, uint or bool result is returned unchanged, and the wrappers in the other
 * partial files pass it on. Strings cross as IntPtr values that callers allocate before the call
 * and free after it, while byte[] arguments are marshalled as arrays for one call only. Callback
 * setters hand native code a function pointer built from a managed delegate, and that pointer
 * works only while the delegate is still referenced.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Vnc.Native;

public static partial class NativeVnc
{
    /// <summary>
    /// Each parameter width and order here must match the native signature exactly, because cdecl
    /// gives no check. A wrong type, such as int in place of ushort or a missing U1 on a bool,
    /// makes the native side read the wrong bits.
    /// </summary>
    private static class Ffi
    {
        /// <summary>
        /// key2 points at a native string. The managed SendDracKey2 frees that string as soon as
        /// this call returns, so the pointer is good only for the call itself.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_drac_key2", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendDracKey2(IntPtr context, IntPtr key2);

        /// <summary>
        /// Takes only the context and returns the native int status, which SendDracSharingRequest
        /// passes on unchanged.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_drac_sharing_request", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendDracSharingRequest(IntPtr context);

        /// <summary>
        /// approvalType crosses as a single byte and clientId as 32 bits, matching the managed
        /// SendDracSharingApproval wrapper one to one.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_drac_sharing_approval", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendDracSharingApproval(IntPtr context, byte approvalType, uint clientId);

        /// <summary>
        /// szChatMsg is a ushort byte count. The managed wrapper always passes a 256-byte
        /// zero-padded UTF-16 buffer with a count of 255.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_drac_chat", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendDracChat(IntPtr context, IntPtr wChatMsg, ushort szChatMsg);

        /// <summary>
        /// With MarshalAs U1 the bool crosses as one byte, not the four-byte BOOL that default bool
        /// marshalling produces. Every U1 bool in this class follows the same rule.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_drac_update_statistics", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendDracUpdateStatistics(IntPtr context, [MarshalAs(UnmanagedType.U1)] bool state);

        [DllImport(LibName, EntryPoint = "freevnc_send_drac_focus_out", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendDracFocusOut(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_send_drac_window_close", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendDracWindowClose(IntPtr context);

        /// <summary>
        /// Width and height are signed 16-bit values, so the largest size that can be requested is
        /// 32767 in each dimension.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_vmrc_resolution_request", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendVmrcResolutionRequest(IntPtr context, short requestedWidth, short requestedHeight);

        /// <summary>
        /// For a U1 return, only the low byte of the native result is read. Zero becomes false, and
        /// any other value becomes true.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_vmrc_use_vmw_key_event", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool UseVmwKeyEvent(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_vmrc_use_vmw_request_resolution", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool UseVmwRequestResolution(IntPtr context);

        /// <summary>
        /// IsQemu and the five Qemu capability queries after it each take only the context and
        /// return a one-byte bool.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_get_qemu", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsQemu(IntPtr context);

        /// <summary>
        /// Returns a separate native pointer derived from the context. The managed side treats it
        /// as opaque and never frees it here.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_get_qemu_client_context", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetQemuClientContext(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_get_qemu_extended_key_event_supported", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsQemuExtendedKeyEventSupported(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_get_qemu_audio_supported", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsQemuAudioSupported(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_get_qemu_led_state_supported", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsQemuLedStateSupported(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_get_qemu_pointer_motion_change_supported", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsQemuPointerMotionChangeSupported(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_get_qemu_pointer_motion_is_absolute", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsQemuPointerMotionAbsolute(IntPtr context);

        /// <summary>
        /// The four Qemu enable setters return void, so they report no status. The only feedback
        /// shown is the Is...Supported queries.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_enable_qemu_extended_key_event", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetEnableQemuExtendedKeyEvent(
            IntPtr context,
            [MarshalAs(UnmanagedType.U1)] bool enable
        );

        [DllImport(LibName, EntryPoint = "freevnc_set_enable_qemu_audio", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetEnableQemuAudio(
            IntPtr context,
            [MarshalAs(UnmanagedType.U1)] bool enable
        );

        [DllImport(LibName, EntryPoint = "freevnc_set_enable_qemu_led_state", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetEnableQemuLedState(
            IntPtr context,
            [MarshalAs(UnmanagedType.U1)] bool enable
        );

        [DllImport(LibName, EntryPoint = "freevnc_set_enable_qemu_pointer_motion_change", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetEnableQemuPointerMotionChange(
            IntPtr context,
            [MarshalAs(UnmanagedType.U1)] bool enable
        );

        /// if this function is ever used, `SetEnableQemuExtendedKeyEvent()` should be called with 1
        [DllImport(LibName, EntryPoint = "freevnc_send_qemu_extended_key_event", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendQemuExtendedKeyEvent(IntPtr context, UInt16 downFlag, UInt32 keysym, UInt32 keycode);

        /// <summary>
        /// Audio enable, disable and set-format each return the native int status, which the Qemu
        /// wrappers forward without checking it.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_qemu_audio_enable", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendQemuAudioEnable(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_send_qemu_audio_disable", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendQemuAudioDisable(IntPtr context);

        /// <summary>
        /// sampleFormat arrives as a raw byte, cast from QemuAudioSampleFormat by the wrapper, and
        /// frequency is an unsigned 32-bit value.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_qemu_audio_set_format", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendQemuAudioSetFormat(
            IntPtr context,
            byte sampleFormat,
            byte nchannels,
            UInt32 frequency
        );

        /// <summary>
        /// Each Qemu callback setter stores a function pointer built from the delegate. If the
        /// delegate is collected while still registered, a later native callback jumps into freed
        /// code.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_on_qemu_audio_begin", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnQemuAudioBegin(IntPtr context, QemuOnAudioBeginCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_qemu_audio_end", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnQemuAudioEnd(IntPtr context, QemuOnAudioEndCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_qemu_audio_data", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnQemuAudioData(IntPtr context, QemuOnAudioDataCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_qemu_led_state", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnQemuLedState(IntPtr context, QemuOnLedStateCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_qemu_pointer_motion_mode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnQemuPointerMotionMode(IntPtr context, QemuOnPointerMotionModeCallback fn);

        /// <summary>
        /// The keycode conversions take no context, so they can run before any connection exists.
        /// Each one is a pure uint-to-uint call.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_keyboard_vk_from_apple_keycode", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetVkFromAppleKeycode(uint keycode);

        [DllImport(LibName, EntryPoint = "freevnc_keyboard_vk_from_evdev_keycode", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetVkFromEvdevKeycode(uint keycode);

        [DllImport(LibName, EntryPoint = "freevnc_keyboard_vk_from_xkb_keycode", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetVkFromXkbKeycode(uint keycode);

        [DllImport(LibName, EntryPoint = "freevnc_keyboard_scancode_from_vk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetScanCodeFromVk(uint vk);

        /// <summary>
        /// Takes a scancode that already carries its extended-key part and returns the encoded uint
        /// for the Qemu key event.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_keyboard_qemu_encode", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint QemuEncodeScanCode(uint scancodeWithKbdext);

        /// <summary>
        /// Cancel, CheckEventHandles, Connect and Disconnect each return an int status, which the
        /// wrappers hand back unchanged.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_cancel_connection", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Cancel(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_check_event_handles", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CheckEventHandles(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_connect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Connect(IntPtr context);

        /// <summary>
        /// Returns the context handle that every other context call here takes as its first
        /// argument. host, username and password are native strings freed by the wrapper right
        /// after this returns.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_context_new", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateContext(IntPtr host, int port, IntPtr username, IntPtr password);

        [DllImport(LibName, EntryPoint = "freevnc_disconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Disconnect(IntPtr context);

        /// <summary>
        /// Returns the last error as an int for the given context. Its meaning is defined by the
        /// native library.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_get_last_error", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLastError(IntPtr context);

        /// <summary>
        /// The native side writes the entry count into pLength and returns a pointer to that many
        /// bytes. A byte count caps the list at 255 entries.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_get_security_types", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetSecurityTypes(IntPtr context, ref byte pLength);

        /// <summary>
        /// Server height and width come back as uint pixel counts.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_get_server_height", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetServerHeight(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_get_server_width", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetServerWidth(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_invert_color", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetInvertColor(IntPtr context, [MarshalAs(UnmanagedType.U1)] bool invert);

        /// <summary>
        /// path is a native string the wrapper frees once the call returns.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_dsm_plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDsmPlugin(IntPtr context, IntPtr path);

        /// <summary>
        /// The protocol-flavour queries IsAppleRemoteDesktop, IsUltra, IsVmrc and IsDrac each
        /// return a one-byte bool for the context.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_get_apple_remote_desktop", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsAppleRemoteDesktop(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_get_ultra", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsUltra(IntPtr context);

        /// <summary>
        /// Like the Qemu context getter, returns an opaque pointer derived from the main context,
        /// and nothing here frees it.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_get_ultra_client_context", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetUltraClientContext(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_get_vmrc", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsVmrc(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_get_vmrc_client_context", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetVmrcClientContext(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_get_drac", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsDrac(IntPtr context);

        /// <summary>
        /// incremental crosses as a one-byte bool and selects between an incremental update and a
        /// full framebuffer update.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_request_framebuffer_update", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RequestFramebufferUpdate(IntPtr context, [MarshalAs(UnmanagedType.U1)] bool incremental);

        [DllImport(LibName, EntryPoint = "freevnc_request_server_clipboard", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RequestServerClipboard(IntPtr context);

        /// <summary>
        /// length is passed separately from the pointer, so the native side does not depend on the
        /// text being zero-terminated. The managed wrapper passes the byte length of its CString.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_clipboard", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendClipboard(IntPtr context, IntPtr text, int length);

        [DllImport(LibName, EntryPoint = "freevnc_send_keyboard_event", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendKeyboardInput(IntPtr context, uint keycode, uint keysym, [MarshalAs(UnmanagedType.U1)] bool down);

        /// <summary>
        /// buttonMask packs the button states into one byte, and x and y are unsigned 16-bit, so
        /// coordinates range from 0 to 65535.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_mouse_input", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendMouseInput(IntPtr context, byte buttonMask, UInt16 x, UInt16 y);

        /// <summary>
        /// Sixteen positional arguments: three signed deltas, then unsigned fixed, point, phase,
        /// count and flag values, then the pointer position. Their order must stay exactly as the
        /// native function expects.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_ard_scroll_wheel_event", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendArdScrollWheelEvent(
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
        );

        [DllImport(LibName, EntryPoint = "freevnc_send_switch_desktop", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendUltraSwitchDesktop(IntPtr context, UInt16 x, UInt16 y);

        [DllImport(LibName, EntryPoint = "freevnc_set_ard_display", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetArdDisplay(IntPtr context, uint displayId);

        /// <summary>
        /// Width and height are ushort values, so a requested desktop size can go up to 65535.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_desktop_size", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDesktopSize(IntPtr context, ushort width, ushort height);

        /// <summary>
        /// The enum crosses as its underlying int, so the VncConnectionMode numbers are what the
        /// native side receives.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_connection_mode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetConnectionMode(IntPtr context, VncConnectionMode mode);

        [DllImport(LibName, EntryPoint = "freevnc_set_username", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetUsername(IntPtr context, IntPtr username);

        [DllImport(LibName, EntryPoint = "freevnc_set_password", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetPassword(IntPtr context, IntPtr password);

        /// <summary>
        /// buffer is caller-owned memory that the native side writes pixels into. The int result is
        /// the native status.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_display_buffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetDisplayBuffer(IntPtr context, IntPtr buffer);

        [DllImport(LibName, EntryPoint = "freevnc_set_enable_extended_desktop_sizing", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetEnableExtendedDesktopSizing(IntPtr context, [MarshalAs(UnmanagedType.U1)] bool enable);

        [DllImport(LibName, EntryPoint = "freevnc_set_mvs_disable_simd", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMvsDisableSimd(IntPtr context, [MarshalAs(UnmanagedType.U1)] bool disable);

        /// <summary>
        /// Each byte[] crosses as a pointer to its first element for the duration of the call. The
        /// native side reads these as C strings, so every array must end in a zero byte, which the
        /// Utils PrintMessage helper adds.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_print_message", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PrintMessage(
            [MarshalAs(UnmanagedType.LPArray)]
            byte[] tag,
            int level,
            uint line,
            [MarshalAs(UnmanagedType.LPArray)]
            byte[] file,
            [MarshalAs(UnmanagedType.LPArray)]
            byte[] function,
            [MarshalAs(UnmanagedType.LPArray)]
            byte[] message
        );

        /// <summary>
        /// Takes no context, so logging can be set up before any connection is created. wlogLevel
        /// uses the WLOG_ level numbers, and the bool result is read as one byte.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_log_output", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SetLogOutputFile(int wlogLevel, IntPtr path, IntPtr name);

        /// <summary>
        /// SetOnAuthenticate through SetOnVerifyRsaKey register one callback each on the context.
        /// SetOnServerCutText reuses the ServerClipboardCallback signature.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_on_authenticate", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnAuthenticate(IntPtr context, VncAuthenticateCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_display_info", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnDisplayInfo(IntPtr context, DisplayInfo2Callback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_region_updated", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnRegionUpdated(IntPtr context, RegionUpdatedCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_server_clipboard", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnServerClipboard(IntPtr context, ServerClipboardCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_display_change", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVncDisplayChange(IntPtr context, DisplayChangeCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_display_change_ex", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVncDisplayChangeEx(IntPtr context, DisplayChangeExCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_server_cut_text", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnServerCutText(IntPtr context, ServerClipboardCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_verify_certificate", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVerifyCertificate(IntPtr context, VerifyCertificateCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_verify_certificate_ex", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVerifyCertificateEx(IntPtr context, VerifyCertificateCallbackEx fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_verify_rsa_key", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVerifyRsaKey(IntPtr context, VerifyRsaKeyCallback fn);

        /// <summary>
        /// VncEncoding and VncColorLevel both cross as int. Color level sends 0 or 3, not a bit
        /// depth.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_preferred_encoding", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetPreferredEncoding(IntPtr context, VncEncoding encoding);

        [DllImport(LibName, EntryPoint = "freevnc_set_color_level", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetColorLevel(IntPtr context, VncColorLevel colorLevel);

        [DllImport(LibName, EntryPoint = "freevnc_set_enable_vmrc", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetEnableVmrc(IntPtr context, [MarshalAs(UnmanagedType.U1)] bool enable);

        /// <summary>
        /// host is a native string owned by the wrapper and freed after the call.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_proxy_hostname", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetProxyHostname(IntPtr context, IntPtr host);

        /// <summary>
        /// Quality and resolution quality are plain uints, and no range check happens on this side.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_quality_mode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetQualityMode(IntPtr context, uint qualityMode);

        [DllImport(LibName, EntryPoint = "freevnc_set_resolution_quality", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetResolutionQualityMode(IntPtr context, uint resolutionQuality);

        /// <summary>
        /// AuthType is UInt32-backed, so the enum crosses as a 32-bit unsigned value.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_security_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetAuthenticationType(IntPtr context, AuthType securityType);

        /// <summary>
        /// visibility is a one-byte bool, and message is a native string freed by the wrapper
        /// afterwards.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_session_visibility", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSessionVisibility(IntPtr context, [MarshalAs(UnmanagedType.U1)] bool visibility, IntPtr message);

        [DllImport(LibName, EntryPoint = "freevnc_set_session_select_request_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSessionSelectRequestType(IntPtr context, uint type);

        /// <summary>
        /// Blocks with no timeout. The Ex form takes a timeout and returns a uint result code.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_waitforsingleobject", CallingConvention = CallingConvention.Cdecl)]
        public static extern void WaitForSingleObject(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_waitforsingleobjectex", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint WaitForSingleObjectEx(IntPtr context, uint timeout);

        [DllImport(LibName, EntryPoint = "freevnc_is_remote_sizing_supported", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsRemoteSizingSupported(IntPtr context);

        /// <summary>
        /// Cursor callbacks, ARD and VMRC variants included, receive native buffer and mask
        /// pointers along with the cursor geometry.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_on_cursor_image_changed", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnCursorChanged(IntPtr context, CursorChangedCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_ard_new_cursor_image", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnArdNewCursorImage(IntPtr context, ArdNewCursorCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_ard_set_cursor_image", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnArdSetCursorImage(IntPtr context, ArdSetCursorCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_vmrc_new_cursor_image", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVmrcNewCursorImage(IntPtr context, VmrcNewCursorImageCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_vmrc_new_cursor_state", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVmrcNewCursorState(IntPtr context, VmrcNewCursorStateCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_vmrc_set_on_server_caps_callback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVmrcServerCaps(IntPtr context, VmrcServerCapsCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_set_on_vmrc_server_led_state", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVmrcServerLedState(IntPtr context, VmrcServerLedStateCallback fn);

        /// <summary>
        /// The Drac callback setters each register one delegate. Their user-name, chat and
        /// client-list arguments arrive as native pointers.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_drac_set_on_key2_request_callback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnDracKey2Request(IntPtr context, DracKey2RequestCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_drac_set_on_session_is_shared_callback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnDracOnSessionIsShared(IntPtr context, DracSessionIsSharedCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_drac_set_on_sharing_request_callback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnDracOnSharingRequest(IntPtr context, DracSharingRequestCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_drac_set_on_sharing_request_approved_callback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnDracOnSharingRequestApproved(IntPtr context, DracSharingRequestApprovedCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_drac_set_on_chat_message_callback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnDracOnChatMessage(IntPtr context, DracChatMessageCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_drac_set_on_client_join_callback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnDracOnClientJoin(IntPtr context, DracClientJoinCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_drac_set_on_client_exit_callback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnDracOnClientExit(IntPtr context, DracClientExitCallback fn);

        [DllImport(LibName, EntryPoint = "freevnc_drac_set_on_client_list_callback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnDracOnClientList(IntPtr context, DracClientListCallback fn);

        /// <summary>
        /// pcb points at a native string built from the managed payload and freed after this call.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_client_set_pcb", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetPcb(IntPtr context, IntPtr pcb);

        /// <summary>
        /// Copies a pixel rectangle between two native buffers with no context. Each step is that
        /// buffer's row stride, and x and y give the rectangle's origin in each buffer.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_image_copy", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ImageCopy(IntPtr pDstData, uint dstFormat, int dstStep, int dstX, int dstY, int width, int height, IntPtr pSrcData, uint srcFormat, int srcStep, int srcX, int srcY, IntPtr palette);

        /// <summary>
        /// Hands length bytes starting at pData to the native Drac message handler for the context
        /// given as vnc.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_client_drac_server_message_sink", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DracServerMessageSink(IntPtr vnc, IntPtr pData, uint length);
    }
}
