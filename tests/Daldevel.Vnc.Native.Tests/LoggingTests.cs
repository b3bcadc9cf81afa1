/*
 * Sends one info and one debug message through the library's log with file output at info level,
 * then reads the file to check that only the first was written.
 */
using System.IO;
using Daldevel.Vnc.Native;
using Xunit;

namespace Daldevel.Vnc.Native.Tests;

public class LoggingTests
{
    [Fact]
    public void FileAtInfoHoldsInfoAndNotDebug()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            Assert.True(NativeVnc.SetLogOutputFile(NativeVnc.WLOG_INFO, folder, "vnc.log"));
            NativeVnc.WLog_INFO("Daldevel.Tests", "an info message");
            NativeVnc.WLog_DBG("Daldevel.Tests", "a debug message");

            var text = File.ReadAllText(Path.Combine(folder, "vnc.log"));
            Assert.Contains("[Daldevel.Tests] - an info message", text);
            Assert.DoesNotContain("a debug message", text);
        }
        finally
        {
            // Runs even when an assertion fails.
            Directory.Delete(folder, true);
        }
    }
}
