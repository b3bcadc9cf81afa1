using System;
using Xunit;

namespace Daldevel.Vnc.Native.Tests;

/// <summary>
/// Opens and runs a session as a viewer does.
/// </summary>
public static class Session
{
    /// <summary>
    /// Connects to the server with security None, after the given settings.
    /// </summary>
    public static IntPtr Connect(XvncServer server, Action<IntPtr> setUp = null)
    {
        var context = NativeVnc.CreateContext("127.0.0.1", server.Port, "", "");
        NativeVnc.SetAuthenticationType(context, NativeVnc.AuthType.None);
        setUp?.Invoke(context);
        Assert.Equal(1, NativeVnc.Connect(context));
        return context;
    }

    /// <summary>
    /// Runs the event loop until the condition holds or ten seconds pass.
    /// </summary>
    public static bool RunUntil(IntPtr context, Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition() && DateTime.UtcNow < deadline)
        {
            if (NativeVnc.WaitForSingleObject(context, 100) == 0 && NativeVnc.CheckEventHandles(context) == 0)
            {
                return false;
            }
        }
        return condition();
    }
}
