/*
 * Drives one viewer session from start to end against a live server. A context is configured, an
 * authentication callback picks the security type, Connect performs the handshake, and the event
 * loop is pumped until a region callback has marked every pixel of the server-sized buffer. The
 * buffer is then written out as a PPM, and clipboard, pointer and key input are sent on the same
 * context. The buffer and both delegates must outlive the session, so they are released only after
 * Disconnect.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Daldevel.Vnc.Native;

// Connects to a VNC server as a viewer does, saves its screen as a binary PPM, then sends a
// clipboard text, moves the pointer and types one key.
if (args.Length != 4)
{
    // Exit code 2 marks a usage error, 1 a failed connect or screen, and 0 success.
    Console.Error.WriteLine("usage: dotnet run --project example -- HOST PORT PASSWORD OUT.ppm");
    return 2;
}

const uint XK_a = 0x61;
var context = NativeVnc.CreateContext(args[0], int.Parse(args[1]), "", args[2]);
NativeVnc.SetPreferredEncoding(context, NativeVnc.VncEncoding.ZRLE);

var offered = Array.Empty<byte>();
var chosen = NativeVnc.AuthType.Invalid;
NativeVnc.VncAuthenticateCallback onAuthenticate = c =>
{
    offered = NativeVnc.GetSecurityTypes(c);
    Console.WriteLine("Security types offered: " + string.Join(", ", offered.Select(type => (NativeVnc.AuthType)type)));
    // Picks VNC password authentication when the server offers it and None otherwise; the returned
    // number is the type that will be used.
    chosen = offered.Contains((byte)NativeVnc.AuthType.VNC) ? NativeVnc.AuthType.VNC : NativeVnc.AuthType.None;
    return (uint)chosen;
};
NativeVnc.SetOnAuthenticate(context, onAuthenticate);
if (NativeVnc.Connect(context) == 0)
{
    Console.Error.WriteLine($"Connect failed: GetLastError {NativeVnc.GetLastError(context)}");
    return 1;
}

var width = (int)NativeVnc.GetServerWidth(context);
var height = (int)NativeVnc.GetServerHeight(context);
var buffer = Marshal.AllocHGlobal(width * height * 4);
// There is one flag per pixel, so overlapping or repeated rectangles lower missing only once; a
// 320x200 screen starts at 64000.
var arrived = new bool[width * height];
var missing = arrived.Length;
NativeVnc.RegionUpdatedCallback onRegion = (_, x, y, w, h) =>
{
    for (var row = y; row < y + h; row++)
    {
        for (var column = x; column < x + w; column++)
        {
            if (!arrived[row * width + column])
            {
                arrived[row * width + column] = true;
                missing--;
            }
        }
    }
};
NativeVnc.SetOnRegionUpdated(context, onRegion);
NativeVnc.SetDisplayBuffer(context, buffer);
while (missing > 0)
{
    // A nonzero wait result means ten seconds passed with no event, and a zero from
    // CheckEventHandles means the loop failed.
    if (NativeVnc.WaitForSingleObject(context, 10000) != 0 || NativeVnc.CheckEventHandles(context) == 0)
    {
        Console.Error.WriteLine($"The screen did not arrive: GetLastError {NativeVnc.GetLastError(context)}");
        return 1;
    }
}

// The buffer is XRGB32 (bytes B, G, R, X); a PPM wants R, G, B.
var pixels = new byte[width * height * 4];
Marshal.Copy(buffer, pixels, 0, pixels.Length);
using (var ppm = File.Create(args[3]))
{
    // The P6 header gives width, height and a maximum sample of 255, followed by three bytes a
    // pixel.
    ppm.Write(Encoding.ASCII.GetBytes($"P6\n{width} {height}\n255\n"));
    for (var i = 0; i < pixels.Length; i += 4)
    {
        ppm.Write(new[] { pixels[i + 2], pixels[i + 1], pixels[i] });
    }
}

NativeVnc.SendClipboard(context, "Hello from Daldevel.Vnc.Native");
NativeVnc.SendMouseInput(context, 0, (ushort)(width / 2), (ushort)(height / 2));
NativeVnc.SendKeyboardInput(context, 0, XK_a, true);
NativeVnc.SendKeyboardInput(context, 0, XK_a, false);

Console.WriteLine($"Server size: {width}x{height}");
Console.WriteLine($"Security type chosen: {chosen}");
Console.WriteLine($"Screen written to {args[3]}");
NativeVnc.Disconnect(context);
// Freed after Disconnect, once the session that writes into it has ended.
Marshal.FreeHGlobal(buffer);
// Keeps both delegates reachable until here, so they cannot be collected while the session can
// still call them.
GC.KeepAlive(onAuthenticate);
GC.KeepAlive(onRegion);
return 0;
