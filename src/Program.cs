/*
 * Entry point and shared helpers for an installer that also uninstalls. Main tries to enable TLS
 * 1.2, reads the command-line switches, takes a named mutex so only one copy per mode runs, and
 * then runs SetupForm. The static helpers give the update URL, load images embedded in the
 * assembly, and read the install folder from the per-user uninstall registry key.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

static class Program
{
    public const string AppName = "DradeRa";
    public const string ExeName = "DradeRa.exe";
    public const string SetupName = "AlbeLor.exe";
    public const string UninstKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\DradeRa";
    public const string ProtoKey = @"Software\Classes\dradera";
    public static string UpdateBase
    {
        get
        {
            string url = Environment.GetEnvironmentVariable("ALBELOR_UPDATE_BASE") ?? "https://downloads.example";
            return url.TrimEnd('/') + "/";
        }
    }

    [STAThread]
    static void Main(string[] args)
    {
        // ServicePointManager.SecurityProtocol / SecurityProtocolType Tls12 exigem .NET 4.5+;
        // Windows 7 com .NET 2.0/3.5 só tem Ssl3/Tls 1.0. try/catch evita falha no WebRequest.
        try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; } catch { }
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        bool uninst = false, auto = false; string targetDir = null;
        // Unknown switches are ignored, and a repeated switch keeps its last value. The quotes
        // around /dir: are stripped, so /dir:"C:\Apps" gives C:\Apps.
        foreach (var a in args)
        {
            if (a.Equals("/uninstall", StringComparison.OrdinalIgnoreCase) || a.Equals("-uninstall", StringComparison.OrdinalIgnoreCase)) uninst = true;
            else if (a.Equals("/auto", StringComparison.OrdinalIgnoreCase)) auto = true;
            else if (a.StartsWith("/dir:", StringComparison.OrdinalIgnoreCase)) targetDir = a.Substring(5).Trim('"');
        }
        bool own;
        // The mutex name depends on the mode. A second copy in the same mode exits silently, while
        // an install and an uninstall can still run side by side.
        using (var mutex = new Mutex(true, "AlbeLor_" + (uninst ? "u" : "i"), out own))
        {
            if (!own) return;
            Application.Run(new SetupForm(uninst, auto, targetDir));
        }
    }

    // extrai imagens dos resources embutidos
    public static Image Res(string name)
    {
        try
        {
            // Resources are looked up with the "AlbeLor." prefix. A missing resource or unreadable
            // image returns null, so callers must handle null.
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("AlbeLor." + name);
            return s == null ? null : Image.FromStream(s);
        }
        catch { return null; }
    }

    public static string InstalledDir()
    {
        try
        {
            using (var k = Registry.CurrentUser.OpenSubKey(UninstKey))
            {
                string d = k == null ? null : k.GetValue("InstallLocation") as string;
                // Returns the folder only if the registry value is set and the exe is actually
                // there. Otherwise it returns null, including when the registry read throws.
                if (!string.IsNullOrEmpty(d) && File.Exists(Path.Combine(d, ExeName))) return d;
            }
        }
        catch { }
        return null;
    }
}
