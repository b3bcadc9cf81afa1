using System;

namespace Daldevel.Vnc.Native.Tests;

/// <summary>
/// Runs a context's event loop as a viewer does, until a condition holds or ten seconds pass.
/// </summary>
public static class Session
{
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
