/*
 * Exercises connecting and its failures. Connect returns 1 or 0, and GetLastError then gives the
 * cause: 1 when nothing listens, 2 when authentication fails, 3 after Cancel. One context is
 * reused after a failed Connect, and an authenticate callback sees the offered security types and
 * picks one. A forced VeNCrypt subtype must reach a TLS-only server, and a connection through a
 * mock UltraVNC repeater must first send the target and a pre-connection PDU.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Daldevel.Vnc.Native;
using Xunit;

namespace Daldevel.Vnc.Native.Tests;

public class SessionTests : IClassFixture<XvncServer>
{
    private readonly XvncServer server;

    public SessionTests(XvncServer server) => this.server = server;

    [Fact]
    public void ConnectsWithThePasswordRunsTheLoopAndDisconnects()
    {
        // FreePort has already closed its listener, so nothing accepts on this port.
        var unreachable = NativeVnc.CreateContext("127.0.0.1", XvncServer.FreePort(), "", "");
        Assert.Equal(0, NativeVnc.Connect(unreachable));
        Assert.Equal(1, NativeVnc.GetLastError(unreachable));

        // The same context connects later, so the spaces and tab around the host do not stop it.
        var context = NativeVnc.CreateContext(" 127.0.0.1\t", server.Port, "", "wrong");
        NativeVnc.SetAuthenticationType(context, NativeVnc.AuthType.VNC);
        Assert.Equal(0, NativeVnc.Connect(context));
        Assert.Equal(2, NativeVnc.GetLastError(context));

        // The context keeps its settings after the failed Connect; only the password changes.
        NativeVnc.SetPassword(context, XvncServer.Password);
        var updates = 0;
        NativeVnc.RegionUpdatedCallback onRegion = (_, _, _, _, _) => updates++;
        NativeVnc.SetOnRegionUpdated(context, onRegion);
        Assert.Equal(1, NativeVnc.Connect(context));
        Assert.Equal((uint)XvncServer.Width, NativeVnc.GetServerWidth(context));
        Assert.Equal((uint)XvncServer.Height, NativeVnc.GetServerHeight(context));
        NativeVnc.WaitForSingleObject(context);
        Assert.True(Session.RunUntil(context, () => updates > 0));
        Assert.Equal(1, NativeVnc.Disconnect(context));
        // Disconnect resets the reported server size to 0.
        Assert.Equal(0u, NativeVnc.GetServerWidth(context));
        GC.KeepAlive(onRegion);

        // A VeNCrypt subtype, forced, goes through VeNCrypt (19) on a server offering it.
        using var tlsServer = new XvncServer("TLSVnc");
        var tls = NativeVnc.CreateContext("127.0.0.1", tlsServer.Port, "", XvncServer.Password);
        NativeVnc.SetAuthenticationType(tls, NativeVnc.AuthType.VEncryptTLSVNC);
        Assert.Equal(1, NativeVnc.Connect(tls));
        NativeVnc.Disconnect(tls);
    }

    [Fact]
    public void AuthenticateCallbackSeesTheOfferedTypesAndChoosesOne()
    {
        var context = NativeVnc.CreateContext("127.0.0.1", server.Port, "", "");
        byte[] offered = null;
        var choice = NativeVnc.AuthType.Invalid;
        NativeVnc.VncAuthenticateCallback onAuthenticate = c =>
        {
            offered = NativeVnc.GetSecurityTypes(c);
            // The closure reads choice at call time, so changing it below changes the answer for
            // the next Connect; Invalid makes the first one fail with 2.
            return (uint)choice;
        };
        NativeVnc.SetOnAuthenticate(context, onAuthenticate);
        Assert.Equal(0, NativeVnc.Connect(context));
        Assert.Equal(2, NativeVnc.GetLastError(context));

        choice = NativeVnc.AuthType.None;
        offered = null;
        Assert.Equal(1, NativeVnc.Connect(context));
        // The types arrive in the order the fixture's VncAuth,None gives.
        Assert.Equal(new byte[] { (byte)NativeVnc.AuthType.VNC, (byte)NativeVnc.AuthType.None }, offered);
        NativeVnc.Disconnect(context);
        GC.KeepAlive(onAuthenticate);
    }

    [Fact]
    public async Task CancelEndsAConnectToASilentServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var context = NativeVnc.CreateContext("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "", "");
        var connect = Task.Run(() => NativeVnc.Connect(context));
        // The server accepts but never sends its version, so Connect blocks until Cancel is called
        // from this thread.
        using var silent = await listener.AcceptTcpClientAsync();
        NativeVnc.Cancel(context);
        // The ten-second limit turns a hang into a failure instead of a stuck test run.
        Assert.Equal(0, await connect.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(3, NativeVnc.GetLastError(context));
        listener.Stop();
    }

    [Fact]
    public async Task ConnectsThroughARepeaterAfterThePreConnectionPdu()
    {
        const string blob = "vm-7é";
        // The text is UTF-16 with the terminator: five characters plus the zero give 12 bytes, so
        // cbSize is 18 + 12 = 30, while cchPCB counts the 5 characters without the terminator.
        var text = Encoding.Unicode.GetBytes(blob + "\0");
        var header = new NativeVnc.RDP_PRECONNECTION_PDU_V2_HEADER
        {
            cbSize = (uint)(18 + text.Length),
            Version = NativeVnc.RDP_PRECONNECTION_PDU_V2,
            cchPCB = (ushort)blob.Length,
        };
        var pdu = new byte[header.cbSize];
        // The header fills the first 18 bytes, and the text follows at offset 18.
        MemoryMarshal.Write(pdu, in header);
        text.CopyTo(pdu, 18);

        var repeater = new TcpListener(IPAddress.Loopback, 0);
        repeater.Start();
        // One connection for the probe of the server's kind, one for the session.
        var relays = Task.Run(async () => new[] { await Relay(repeater, pdu), await Relay(repeater, pdu) });
        var context = NativeVnc.CreateContext("127.0.0.1", server.Port, "", "");
        NativeVnc.SetAuthenticationType(context, NativeVnc.AuthType.None);
        // The repeater is reached as the proxy, and the server address from CreateContext becomes
        // the target it is asked for.
        NativeVnc.SetProxyHostname(context, "127.0.0.1:" + ((IPEndPoint)repeater.LocalEndpoint).Port);
        NativeVnc.SetPreConnectionBlob(context, blob);

        Assert.Equal(1, NativeVnc.Connect(context));
        // Both connections must have carried the right target and PDU.
        Assert.Equal(new[] { true, true }, await relays.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal((uint)XvncServer.Width, NativeVnc.GetServerWidth(context));
        NativeVnc.Disconnect(context);
        repeater.Stop();
    }

    /// <summary>
    /// Plays an UltraVNC repeater: checks the target and the PDU that the viewer sends, then relays
    /// the rest to Xvnc.
    /// </summary>
    private async Task<bool> Relay(TcpListener repeater, byte[] pdu)
    {
        var viewer = (await repeater.AcceptTcpClientAsync()).GetStream();
        // A repeater greets with version 000.000; the viewer then sends a 250-byte target field
        // padded with zeros.
        await viewer.WriteAsync(Encoding.ASCII.GetBytes("RFB 000.000\n"));
        var target = new byte[250];
        await viewer.ReadExactlyAsync(target);
        var received = new byte[pdu.Length];
        await viewer.ReadExactlyAsync(received);
        var upstream = new TcpClient();
        await upstream.ConnectAsync(IPAddress.Loopback, server.Port);
        // The two copies run in the background, one in each direction, for as long as the session
        // lasts; they are not awaited.
        _ = viewer.CopyToAsync(upstream.GetStream());
        _ = upstream.GetStream().CopyToAsync(viewer);
        // The target must be the host and port given to CreateContext, once its zero padding is
        // trimmed.
        return Encoding.ASCII.GetString(target).TrimEnd('\0') == "127.0.0.1:" + server.Port && received.SequenceEqual(pdu);
    }
}
