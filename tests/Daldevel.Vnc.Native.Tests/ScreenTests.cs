/*
 * Checks what Xvnc sends for the screen. Pixels painted with xsetroot must land in the display
 * buffer in the chosen format. A desktop resize asked of the server must come back through both
 * display-change callbacks and the reported server size. A cursor image must be reported once the
 * pointer moves. Every session is opened through Session.Connect, with its callbacks set before
 * Connect.
 */
using System;
using System.Runtime.InteropServices;
using Daldevel.Vnc.Native;
using Xunit;

namespace Daldevel.Vnc.Native.Tests;

public class ScreenTests : IClassFixture<XvncServer>
{
    private readonly XvncServer server;

    public ScreenTests(XvncServer server) => this.server = server;

    [Fact]
    public void PaintedScreenLandsInTheBuffer()
    {
        server.Run("xsetroot", "-solid #102030");
        // The root colour #102030 lies in XRGB32 memory as blue, green, red: 0x30, 0x20, 0x10.
        Assert.Equal(new byte[] { 0x30, 0x20, 0x10 }, CornerPixels(false));
        // At Depth24 with inverted colour, each pixel takes three bytes in red, green, blue order,
        // so six bytes hold the first two pixels.
        Assert.Equal(new byte[] { 0x10, 0x20, 0x30, 0x10, 0x20, 0x30 }, CornerPixels(true));
    }

    [Fact]
    public void DesktopSizeChangeIsReported()
    {
        int[] changed = null, changedEx = null;
        // status starts at 1 so that the later check for 0 proves the extended callback set it.
        uint reason = 0, status = 1;
        NativeVnc.DisplayChangeCallback onChange = (_, rect) => changed = ReadRect(rect);
        NativeVnc.DisplayChangeExCallback onChangeEx = (_, rect, r, s) => (changedEx, reason, status) = (ReadRect(rect), r, s);
        var context = Session.Connect(server, c =>
        {
            NativeVnc.SetEnableExtendedDesktopSizing(c, true);
            NativeVnc.SetOnVncDisplayChange(c, onChange);
            NativeVnc.SetOnVncDisplayChangeEx(c, onChangeEx);
        });
        Assert.True(Session.RunUntil(context, () => NativeVnc.IsRemoteSizingSupported(context)));
        NativeVnc.SetDesktopSize(context, 400, 300);
        Assert.True(Session.RunUntil(context, () => changed != null && changedEx != null));
        Assert.Equal(new[] { 0, 0, 400, 300 }, changed);
        Assert.Equal(changed, changedEx);
        // In the ExtendedDesktopSize message, reason 1 means this client asked for the change and
        // status 0 means it succeeded.
        Assert.Equal((1u, 0u), (reason, status));
        Assert.Equal((400u, 300u), (NativeVnc.GetServerWidth(context), NativeVnc.GetServerHeight(context)));
        NativeVnc.Disconnect(context);
        GC.KeepAlive(onChange);
        GC.KeepAlive(onChangeEx);
    }

    [Fact]
    public void CursorImageArrives()
    {
        var (image, width, height) = (IntPtr.Zero, 0, 0);
        NativeVnc.CursorChangedCallback onCursor = (_, buffer, mask, x, y, w, h) => (image, width, height) = (buffer, w, h);
        var context = Session.Connect(server, c => NativeVnc.SetOnCursorChanged(c, onCursor));
        // Xvnc sends the cursor once this viewer has moved the pointer.
        NativeVnc.SendMouseInput(context, 0, 33, 44);
        // Only the pointer and size are kept; the image bytes are not read.
        Assert.True(Session.RunUntil(context, () => image != IntPtr.Zero));
        Assert.True(width > 0 && height > 0);
        NativeVnc.Disconnect(context);
        GC.KeepAlive(onCursor);
    }

    private static int[] ReadRect(IntPtr rect)
    {
        var values = new int[4];
        Marshal.Copy(rect, values, 0, 4);
        return values;
    }

    /// <summary>
    /// The first three bytes of the buffer as XRGB32, or the first two pixels inverted at colour
    /// level 3, once the whole screen has arrived.
    /// </summary>
    private byte[] CornerPixels(bool invertedAt24)
    {
        var regions = 0;
        NativeVnc.RegionUpdatedCallback onRegion = (_, _, _, _, _) => regions++;
        var context = Session.Connect(server, c =>
        {
            NativeVnc.SetPreferredEncoding(c, NativeVnc.VncEncoding.ZRLE);
            NativeVnc.SetQualityMode(c, 9);
            NativeVnc.SetInvertColor(c, invertedAt24);
            NativeVnc.SetColorLevel(c, invertedAt24 ? NativeVnc.VncColorLevel.Depth24 : NativeVnc.VncColorLevel.Depth32);
            NativeVnc.SetOnRegionUpdated(c, onRegion);
        });
        // Sized at four bytes a pixel, which is enough for both the 32-bit and the 24-bit layout.
        var size = (int)(NativeVnc.GetServerWidth(context) * NativeVnc.GetServerHeight(context) * 4);
        var buffer = Marshal.AllocHGlobal(size);
        try
        {
            // AllocHGlobal memory is not zeroed, so clearing it makes the nonzero check below mean
            // that pixels arrived.
            Marshal.Copy(new byte[size], 0, buffer, size);
            Assert.Equal(1, NativeVnc.SetDisplayBuffer(context, buffer));
            // Byte 2 is red (0x10) in XRGB32 and blue (0x30) in the inverted 24-bit layout, so it
            // is nonzero in both once the painted screen has arrived.
            Assert.True(Session.RunUntil(context, () => regions > 0 && Marshal.ReadByte(buffer, 2) != 0));
            var pixels = new byte[invertedAt24 ? 6 : 3];
            Marshal.Copy(buffer, pixels, 0, pixels.Length);
            return pixels;
        }
        finally
        {
            // Disconnect comes before the free because the session writes into the buffer.
            NativeVnc.Disconnect(context);
            Marshal.FreeHGlobal(buffer);
            GC.KeepAlive(onRegion);
        }
    }
}
