/*
 * Checks input and clipboard against the shared Xvnc fixture by asking X tools on its display:
 * xinput for held keys, xdotool for the pointer and xclip for the selection. Key and pointer input
 * from a normal session must take effect. Input from an observe-mode session must not, which is
 * proven by waiting for an update requested after that input. Clipboard text is checked in both
 * directions, through both server clipboard callbacks.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Daldevel.Vnc.Native;
using Xunit;

namespace Daldevel.Vnc.Native.Tests;

public class InputTests : IClassFixture<XvncServer>
{
    private const uint XK_a = 0x61;
    private const uint XK_b = 0x62;

    private readonly XvncServer server;

    public InputTests(XvncServer server) => this.server = server;

    [Fact]
    public void KeyAndPointerReachTheServerButNotInObserveMode()
    {
        var context = Session.Connect(server);
        NativeVnc.SendMouseInput(context, 0, 100, 50);
        NativeVnc.SendKeyboardInput(context, 0, XK_a, true);
        // Key 38 is the X keycode that KeyCodeTests maps to VK_A, the key for keysym a.
        Assert.True(Session.RunUntil(context, () => KeyDown(38) && PointerAt(100, 50)));
        // The key is released because the fixture, and its keyboard state, is shared by every test
        // of the class.
        NativeVnc.SendKeyboardInput(context, 0, XK_a, false);
        NativeVnc.Disconnect(context);

        var regions = 0;
        NativeVnc.RegionUpdatedCallback onRegion = (_, _, _, _, _) => regions++;
        var observer = Session.Connect(server, c =>
        {
            NativeVnc.SetConnectionMode(c, NativeVnc.VncConnectionMode.Observe);
            NativeVnc.SetOnRegionUpdated(c, onRegion);
        });
        Assert.True(Session.RunUntil(observer, () => regions > 0));
        NativeVnc.SendMouseInput(observer, 0, 10, 10);
        NativeVnc.SendKeyboardInput(observer, 0, XK_b, true);
        // The server answers this request after whatever was sent before it.
        regions = 0;
        NativeVnc.RequestFramebufferUpdate(observer, false);
        Assert.True(Session.RunUntil(observer, () => regions > 0));
        // 56 is the key that keysym b would press.
        Assert.False(KeyDown(56));
        Assert.False(PointerAt(10, 10));
        NativeVnc.Disconnect(observer);
        GC.KeepAlive(onRegion);
    }

    [Fact]
    public void ClipboardGoesBothWays()
    {
        string received = null, cutText = null;
        NativeVnc.ServerClipboardCallback onClipboard = (_, text, length) => received = Latin1(text, length);
        NativeVnc.ServerClipboardCallback onCutText = (_, text, length) => cutText = Latin1(text, length);
        var context = Session.Connect(server, c =>
        {
            NativeVnc.SetOnServerClipboard(c, onClipboard);
            NativeVnc.SetOnServerCutText(c, onCutText);
        });
        NativeVnc.SendClipboard(context, "café au lait");
        Assert.True(Session.RunUntil(context, () => server.Run("xclip", "-o -selection clipboard") == "café au lait"));

        server.Run("xclip", "-i -selection clipboard", "from the server");
        Assert.True(Session.RunUntil(context, () => received == "from the server" && cutText == received));
        received = cutText = null;
        NativeVnc.RequestServerClipboard(context);
        // This is asserted without pumping the loop, so both callbacks have run before
        // RequestServerClipboard returns.
        Assert.Equal(("from the server", "from the server"), (received, cutText));
        NativeVnc.Disconnect(context);
        GC.KeepAlive(onClipboard);
        GC.KeepAlive(onCutText);
    }

    /// <summary>
    /// Copies exactly length bytes, relying on no terminator, and maps each byte to one character.
    /// </summary>
    private static string Latin1(IntPtr text, int length)
    {
        var bytes = new byte[length];
        Marshal.Copy(text, bytes, 0, length);
        return Encoding.Latin1.GetString(bytes);
    }

    private bool KeyDown(int keycode) => server.KeyState().Contains($"key[{keycode}]=down");

    /// <summary>
    /// The trailing space keeps x:100 y:50 from matching a pointer at x:100 y:500.
    /// </summary>
    private bool PointerAt(int x, int y) => server.Run("xdotool", "getmouselocation").StartsWith($"x:{x} y:{y} ");
}
