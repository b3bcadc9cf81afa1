using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Vnc.Native;

/// <summary>
/// A copy of a string in unmanaged memory, encoded and ended by one zero byte, for the length of a
/// native call. A null string gives IntPtr.Zero. The memory is freed on Dispose.
/// </summary>
internal sealed class CString : IDisposable
{
    /// <summary>
    /// Where the copy is allocated. The cast from string uses CoTaskMem.
    /// </summary>
    public enum Allocator
    {
        CoTaskMem,
        HGlobal,
    }

    private readonly Allocator allocator;
    private IntPtr pointer;

    public CString(string text, Allocator allocator) : this(text, Encoding.UTF8, allocator)
    {
    }

    public CString(string text, Encoding encoding, Allocator allocator)
    {
        this.allocator = allocator;
        if (text == null)
        {
            return;
        }
        var bytes = encoding.GetBytes(text);
        Length = bytes.Length;
        pointer = allocator == Allocator.HGlobal ? Marshal.AllocHGlobal(Length + 1) : Marshal.AllocCoTaskMem(Length + 1);
        Marshal.Copy(bytes, 0, pointer, Length);
        Marshal.WriteByte(pointer, Length, 0);
    }

    /// <summary>
    /// The encoded byte count, without the terminator.
    /// </summary>
    public int Length { get; }

    public static explicit operator CString(string text) => new CString(text, Allocator.CoTaskMem);

    public static implicit operator IntPtr(CString text) => text.pointer;

    public void Dispose()
    {
        if (pointer == IntPtr.Zero)
        {
            return;
        }
        if (allocator == Allocator.HGlobal)
        {
            Marshal.FreeHGlobal(pointer);
        }
        else
        {
            Marshal.FreeCoTaskMem(pointer);
        }
        pointer = IntPtr.Zero;
    }
}
