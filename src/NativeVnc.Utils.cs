/*
 * Logging helpers that send a message, together with its call-site line, file and member, to the
 * native logger at a fixed level. Each WLog_ wrapper captures the call site through caller-info
 * attributes and passes it to PrintMessage. PrintMessage turns every string into a zero-terminated
 * UTF-8 byte array for Ffi.PrintMessage.
 */
using System.Runtime.CompilerServices;
using System.Text;

namespace Daldevel.Vnc.Native;

public static partial class NativeVnc
{
    /// <summary>
    /// Levels run in order from 0 (trace) to 6 (off). They are static readonly rather than const,
    /// so they cannot be used where a compile-time constant is required.
    /// </summary>
    public static readonly int WLOG_TRACE = 0;
    public static readonly int WLOG_DEBUG = 1;
    public static readonly int WLOG_INFO = 2;
    public static readonly int WLOG_WARN = 3;
    public static readonly int WLOG_ERROR = 4;
    public static readonly int WLOG_FATAL = 5;
    public static readonly int WLOG_OFF = 6;

    public static void WLog_VRB(string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "")
    {
        // Passing lineNumber, file and module explicitly keeps the caller's values. If
        // PrintMessage's own caller-info defaults filled them, they would record this wrapper
        // instead.
        PrintMessage(WLOG_TRACE, tag, message, lineNumber, file, module);
    }

    public static void WLog_DBG(string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "")
    {
        PrintMessage(WLOG_DEBUG, tag, message, lineNumber, file, module);
    }

    public static void WLog_INFO(string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "")
    {
        PrintMessage(WLOG_INFO, tag, message, lineNumber, file, module);
    }

    public static void WLog_WARN(string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "")
    {
        PrintMessage(WLOG_WARN, tag, message, lineNumber, file, module);
    }

    public static void WLog_ERR(string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "")
    {
        PrintMessage(WLOG_ERROR, tag, message, lineNumber, file, module);
    }

    public static void WLog_FATAL(string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "")
    {
        PrintMessage(WLOG_FATAL, tag, message, lineNumber, file, module);
    }

    private static void PrintMessage(int level, string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "")
    {
        // One extra byte stays zero as the terminator. The tag "Net" gives a 4-byte array, and an
        // empty string gives a 1-byte array holding only zero. A null string throws from
        // GetByteCount.
        var cTag = new byte[Encoding.UTF8.GetByteCount(tag) + 1];
        Encoding.UTF8.GetBytes(tag).CopyTo(cTag, 0);
        var cMessage = new byte[Encoding.UTF8.GetByteCount(message) + 1];
        Encoding.UTF8.GetBytes(message).CopyTo(cMessage, 0);
        var cFile = new byte[Encoding.UTF8.GetByteCount(file) + 1];
        Encoding.UTF8.GetBytes(file).CopyTo(cFile, 0);
        var cModule = new byte[Encoding.UTF8.GetByteCount(module) + 1];
        Encoding.UTF8.GetBytes(module).CopyTo(cModule, 0);

        // module goes into the native function slot. The argument order here follows the Ffi
        // signature, not the parameter order of this method.
        Ffi.PrintMessage(
            cTag,
            level,
            (uint)lineNumber,
            cFile,
            cModule,
            cMessage
        );
    }
}
