/*
 * Checks how the library classifies servers. Against Xvnc, a session that opts in must detect QEMU
 * extended key events, and keys sent by scan code must press the key that the code names. KindOf
 * instead serves canned handshake bytes from a local listener, so the Apple Remote Desktop and
 * Ultra flags can be read after a Connect that cannot finish.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Daldevel.Vnc.Native;
using Xunit;

namespace Daldevel.Vnc.Native.Tests;

public class KindTests : IClassFixture<XvncServer>
{
    private const uint XK_b = 0x62;

    private readonly XvncServer server;

    public KindTests(XvncServer server) => this.server = server;

    [Fact]
    public void QemuExtendedKeyEventsCarryTheScanCode()
    {
        // The option is set before Connect, inside Session's setup.
        var context = Session.Connect(server, c => NativeVnc.SetEnableQemuExtendedKeyEvent(c, true));
        Assert.True(Session.RunUntil(context, () => NativeVnc.IsQemu(context) && NativeVnc.IsQemuExtendedKeyEventSupported(context)));
        var a = NativeVnc.QemuEncodeScanCode(NativeVnc.GetScanCodeFromVk(NativeVnc.GetVkFromEvdevKeycode(30)));
        var rightControl = NativeVnc.QemuEncodeScanCode(NativeVnc.GetScanCodeFromVk(NativeVnc.GetVkFromEvdevKeycode(97)));

        // The server takes the key from the code, not from the keysym (b).
        Assert.Equal(1, NativeVnc.SendQemuExtendedKeyEvent(context, 1, XK_b, a));
        // With keysym 0, the key is carried only by the QEMU code, here right control.
        NativeVnc.SendKeyboardInput(context, rightControl, 0, true);
        // Keys 38 (a) and 105 (right control) must be down, and 56, the key of keysym b, must not.
        Assert.True(Session.RunUntil(context, () => server.KeyState() is var keys && keys.Contains("key[38]=down") && keys.Contains("key[105]=down") && !keys.Contains("key[56]=down")));
        NativeVnc.SendQemuExtendedKeyEvent(context, 0, XK_b, a);
        NativeVnc.SendKeyboardInput(context, rightControl, 0, false);
        // Any remaining "=down" would mean a key stayed pressed on the shared fixture.
        Assert.True(Session.RunUntil(context, () => !server.KeyState().Contains("=down")));
        NativeVnc.Disconnect(context);
    }

    [Fact]
    public void KindFollowsTheServersVersionAndTypes()
    {
        // Version 3.889 with a list of one type, ARD, reads as Apple; version 3.6 with the type
        // given as four bytes reads as Ultra.
        Assert.Equal((true, false), KindOf("RFB 003.889\n", new byte[] { 1, (byte)NativeVnc.AuthType.ARD }));
        Assert.Equal((false, true), KindOf("RFB 003.006\n", new byte[] { 0, 0, 0, (byte)NativeVnc.AuthType.None }));

        var context = Session.Connect(server);
        Assert.Equal((false, false), (NativeVnc.IsAppleRemoteDesktop(context), NativeVnc.IsUltra(context)));
        NativeVnc.Disconnect(context);
    }

    /// <summary>
    /// IsAppleRemoteDesktop and IsUltra after a Connect to a listener that sends this version and,
    /// after the viewer's version, these security bytes, then closes.
    /// </summary>
    private static (bool, bool) KindOf(string version, byte[] security)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Accepts in a loop so every connection the viewer opens gets the same replies; each one
        // is closed at the end of its iteration.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var viewer = await listener.AcceptTcpClientAsync();
                var stream = viewer.GetStream();
                await stream.WriteAsync(Encoding.ASCII.GetBytes(version));
                // Reads the viewer's 12-byte version line before sending the security bytes.
                await stream.ReadExactlyAsync(new byte[12]);
                await stream.WriteAsync(security);
            }
        });
        var context = NativeVnc.CreateContext("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "", "");
        // Connect's result is ignored; the kind flags are read from what arrived before the close.
        NativeVnc.Connect(context);
        // Stopping the listener makes the pending accept fail, which ends the loop.
        listener.Stop();
        return (NativeVnc.IsAppleRemoteDesktop(context), NativeVnc.IsUltra(context));
    }
}
