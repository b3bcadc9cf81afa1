/*
 * Checks the key-code tables without a server: evdev, XKB and Apple codes map to Windows virtual
 * keys, virtual keys map to scan codes, and scan codes map to the QEMU form.
 */
using Daldevel.Vnc.Native;
using Xunit;

namespace Daldevel.Vnc.Native.Tests;

public class KeyCodeTests
{
    private const uint VK_A = 0x41;
    private const uint KBDEXT = 0x100;
    private const uint VK_RCONTROL = 0xA3;

    [Fact]
    public void PlainAndExtendedKeysChainToQemuNumbers()
    {
        Assert.Equal(VK_A, NativeVnc.GetVkFromEvdevKeycode(30));
        Assert.Equal(VK_A, NativeVnc.GetVkFromXkbKeycode(38));
        Assert.Equal(VK_A, NativeVnc.GetVkFromAppleKeycode(0));
        Assert.Equal(0x1Eu, NativeVnc.GetScanCodeFromVk(VK_A));
        Assert.Equal(0x1Eu, NativeVnc.QemuEncodeScanCode(NativeVnc.GetScanCodeFromVk(VK_A)));

        // An extended key comes back with the KBDEXT flag, which the scan code keeps.
        var rightControl = NativeVnc.GetVkFromEvdevKeycode(97);
        Assert.Equal(VK_RCONTROL | KBDEXT, rightControl);
        // XKB codes are evdev codes plus 8: 97 + 8 = 105, just as 30 + 8 = 38 above.
        Assert.Equal(rightControl, NativeVnc.GetVkFromXkbKeycode(105));
        Assert.Equal(0x11Du, NativeVnc.GetScanCodeFromVk(rightControl));
        // The QEMU form moves the extended flag into the high bit, so 0x11D becomes 0x1D | 0x80 =
        // 0x9D, while 0x1E above passes unchanged.
        Assert.Equal(0x9Du, NativeVnc.QemuEncodeScanCode(NativeVnc.GetScanCodeFromVk(rightControl)));
    }
}
