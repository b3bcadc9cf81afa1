/*
 * Qemu extension wrappers: capability queries, enable switches, audio commands and callback
 * registration. Each forwards to Ffi, and the only conversion is casting the sample format to
 * byte.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Vnc.Native;

public static partial class NativeVnc
{
    /// <summary>
    /// Byte-backed, so the cast in SendQemuAudioSetFormat never truncates. These numbers are what
    /// the native side receives, so they must not change.
    /// </summary>
    public enum QemuAudioSampleFormat : byte
    {
        U8 = 0,
        S8 = 1,
        U16 = 2,
        S16 = 3,
        U32 = 4,
        S32 = 5,
    }

    /// <summary>
    /// The flag bits combine: a state byte of 6 reads as NumLock | CapsLock, and 0 means no lock is
    /// on.
    /// </summary>
    [Flags]
    public enum QemuLedState : byte
    {
        ScrollLock = 1,
        NumLock = 2,
        CapsLock = 4,
    }

    public static bool IsQemu(IntPtr context) => Ffi.IsQemu(context);

    public static IntPtr GetQemuClientContext(IntPtr context) => Ffi.GetQemuClientContext(context);

    public static bool IsQemuExtendedKeyEventSupported(IntPtr context) => Ffi.IsQemuExtendedKeyEventSupported(context);

    public static bool IsQemuAudioSupported(IntPtr context) => Ffi.IsQemuAudioSupported(context);

    public static bool IsQemuLedStateSupported(IntPtr context) => Ffi.IsQemuLedStateSupported(context);

    public static bool IsQemuPointerMotionChangeSupported(IntPtr context) => Ffi.IsQemuPointerMotionChangeSupported(context);

    public static bool IsQemuPointerMotionAbsolute(IntPtr context) => Ffi.IsQemuPointerMotionAbsolute(context);

    public static void SetEnableQemuExtendedKeyEvent(IntPtr context, bool enable) =>
        Ffi.SetEnableQemuExtendedKeyEvent(context, enable);

    public static void SetEnableQemuAudio(IntPtr context, bool enable) =>
        Ffi.SetEnableQemuAudio(context, enable);

    public static void SetEnableQemuLedState(IntPtr context, bool enable) =>
        Ffi.SetEnableQemuLedState(context, enable);

    public static void SetEnableQemuPointerMotionChange(IntPtr context, bool enable) =>
        Ffi.SetEnableQemuPointerMotionChange(context, enable);

    /// if this function is ever used, `SetEnableQemuExtendedKeyEvent()` should be called with 1
    public static int SendQemuExtendedKeyEvent(IntPtr context, UInt16 downFlag, UInt32 keysym, UInt32 keycode) =>
        Ffi.SendQemuExtendedKeyEvent(context, downFlag, keysym, keycode);

    /// <summary>
    /// Returns the native int status unchanged, and nothing here inspects it.
    /// </summary>
    public static int SendQemuAudioEnable(IntPtr context) => Ffi.SendQemuAudioEnable(context);

    public static int SendQemuAudioDisable(IntPtr context) => Ffi.SendQemuAudioDisable(context);

    /// <summary>
    /// sampleFormat is cast to byte for the native call. nchannels and frequency pass through as
    /// given.
    /// </summary>
    public static int SendQemuAudioSetFormat(
        IntPtr context,
        QemuAudioSampleFormat sampleFormat,
        byte nchannels,
        UInt32 frequency
    ) => Ffi.SendQemuAudioSetFormat(context, (byte)sampleFormat, nchannels, frequency);

    /// <summary>
    /// Native code keeps only a function pointer to fn, so the caller must keep the delegate
    /// referenced for as long as it stays registered.
    /// </summary>
    public static void SetOnQemuAudioBegin(IntPtr context, QemuOnAudioBeginCallback fn) =>
        Ffi.SetOnQemuAudioBegin(context, fn);

    public static void SetOnQemuAudioEnd(IntPtr context, QemuOnAudioEndCallback fn) =>
        Ffi.SetOnQemuAudioEnd(context, fn);

    public static void SetOnQemuAudioData(IntPtr context, QemuOnAudioDataCallback fn) =>
        Ffi.SetOnQemuAudioData(context, fn);

    public static void SetOnQemuLedState(IntPtr context, QemuOnLedStateCallback fn) =>
        Ffi.SetOnQemuLedState(context, fn);

    public static void SetOnQemuPointerMotionMode(IntPtr context, QemuOnPointerMotionModeCallback fn) =>
        Ffi.SetOnQemuPointerMotionMode(context, fn);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int QemuOnAudioBeginCallback(IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int QemuOnAudioEndCallback(IntPtr context);

    /// <summary>
    /// data points at length bytes of native memory, and the int the callback returns goes back to
    /// native code.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int QemuOnAudioDataCallback(IntPtr context, IntPtr data, UInt32 length);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int QemuOnLedStateCallback(IntPtr context, byte state);

    /// <summary>
    /// absolute arrives as a one-byte bool.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int QemuOnPointerMotionModeCallback(IntPtr context,
        [MarshalAs(UnmanagedType.U1)] bool absolute
    );
}
