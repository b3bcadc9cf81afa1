using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Daldevel.Vnc.Native.Tests;

/// <summary>
/// TigerVNC's Xvnc on 127.0.0.1 and a free port, offering VncAuth and None unless told other
/// security types, with the classic cursor (-retro; its default one is blank), taking the key codes
/// of QEMU key events as they come (-RawKeyboard; else it maps their keysyms), and the X tools on
/// its display. Stopped on Dispose.
/// </summary>
public sealed class XvncServer : IDisposable
{
    public const string Password = "secret";
    public const int Width = 320;
    public const int Height = 200;

    private readonly string passwordFile = Path.GetTempFileName();
    private readonly Process process;

    public XvncServer()
        : this("VncAuth,None")
    {
    }

    internal XvncServer(string securityTypes)
    {
        using (var vncpasswd = Process.Start(new ProcessStartInfo("vncpasswd", "-f") { RedirectStandardInput = true, RedirectStandardOutput = true }))
        {
            vncpasswd.StandardInput.WriteLine(Password);
            vncpasswd.StandardInput.Close();
            using var file = File.Create(passwordFile);
            vncpasswd.StandardOutput.BaseStream.CopyTo(file);
        }
        Port = FreePort();
        process = Process.Start(new ProcessStartInfo("Xvnc", $"-retro -RawKeyboard -displayfd 1 -rfbport {Port} -localhost -geometry {Width}x{Height} -depth 24 -SecurityTypes {securityTypes} -PasswordFile {passwordFile}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        process.BeginErrorReadLine();
        // Xvnc writes its display number once it is ready for clients.
        Display = ":" + (process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("Xvnc did not start"));
    }

    public int Port { get; }

    public string Display { get; }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Runs an X tool on the server's display and returns what it printed; with input, feeds it
    /// that instead (xclip -i stays in the background to serve the selection).
    /// </summary>
    public string Run(string tool, string arguments, string input = null)
    {
        var info = new ProcessStartInfo(tool, arguments) { RedirectStandardInput = input != null, RedirectStandardOutput = input == null };
        info.Environment["DISPLAY"] = Display;
        using var running = Process.Start(info);
        if (input != null)
        {
            running.StandardInput.Write(input);
            running.StandardInput.Close();
        }
        var output = input == null ? running.StandardOutput.ReadToEnd() : "";
        running.WaitForExit();
        return output;
    }

    /// <summary>
    /// The state of every key of Xvnc's keyboard, as xinput prints it: key[38]=down and so on.
    /// </summary>
    public string KeyState() => Run("xinput", "query-state \"TigerVNC keyboard\"");

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
        process.Dispose();
        File.Delete(passwordFile);
    }
}
