using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Test helpers: busybox httpd on loopback as the download server, packages made on the fly, and
// AlbeLor.exe started under Mono as a user starts it.
public sealed class Installer : IDisposable
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "albelor-test-" + Guid.NewGuid().ToString("N"));
    public string Www { get { return Path.Combine(Root, "www"); } }
    public string Tmp { get { return Path.Combine(Root, "tmp"); } }
    public string Game { get { return Path.Combine(Root, "Game"); } }
    public string Base; // the download address the installer is pointed at: busybox httpd unless a test serves it
    readonly Process httpd;

    public Installer()
    {
        Directory.CreateDirectory(Www);
        Directory.CreateDirectory(Tmp);
        int port = FreePort();
        Base = "http://127.0.0.1:" + port + "/";
        httpd = Process.Start(new ProcessStartInfo("busybox", "httpd -f -p 127.0.0.1:" + port + " -h \"" + Www + "\"") { UseShellExecute = false });
        for (int i = 0; i < 50; i++)
        {
            try { using (new TcpClient("127.0.0.1", port)) return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        throw new Exception("busybox httpd did not start");
    }

    // Writes the package with the given entries (name, text) and version.txt naming it.
    public byte[] Package(params string[] entries)
    {
        string zip = Path.Combine(Www, "DradeRa_Windows.zip");
        using (var z = ZipFile.Open(zip, ZipArchiveMode.Create))
            for (int i = 0; i < entries.Length; i += 2)
                using (var w = new StreamWriter(z.CreateEntry(entries[i]).Open())) w.Write(entries[i + 1]);
        File.WriteAllText(Path.Combine(Www, "version.txt"), "101\nDradeRa_Windows.zip\n");
        return File.ReadAllBytes(zip);
    }

    // Runs the given copy of AlbeLor.exe with stubs/ on PATH and returns its exit code.
    public int Run(string exe, params string[] args)
    {
        var si = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args)) { UseShellExecute = false };
        si.EnvironmentVariables["ALBELOR_UPDATE_BASE"] = Base;
        si.EnvironmentVariables["TMPDIR"] = Tmp;
        si.EnvironmentVariables["PATH"] = Stubs + ":" + si.EnvironmentVariables["PATH"];
        using (var p = Process.Start(si))
        {
            if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(exe + " did not exit"); }
            return p.ExitCode;
        }
    }

    // A silent install into Game, as `/auto /dir:"…"` starts it.
    public int Install() { return Run(Built, "/auto", "/dir:\"" + Game + "\""); }

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public static string Built { get { return new Uri(typeof(Program).Assembly.CodeBase).LocalPath; } }
    static string Stubs { get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Built), "../../../../stubs")); } }

    public void Dispose()
    {
        try { httpd.Kill(); } catch { }
        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Program.UninstKey, false);
        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Program.ProtoKey, false);
        try { Directory.Delete(Root, true); } catch { }
    }
}
