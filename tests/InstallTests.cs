using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class InstallTests : IDisposable
{
    readonly Installer it = new Installer();
    static readonly string Big = string.Concat(Enumerable.Range(0, 40000).Select(i => (i * 7919 % 100003).ToString("x")));

    public void Dispose() { it.Dispose(); }

    [Fact]
    public void SilentInstallUnpacksCopiesAndRegisters()
    {
        it.Package("DradeRa/DradeRa.exe", "game", "DradeRa/data/info.txt", "data");
        string dir = it.Game;

        Assert.Equal(0, it.Install());

        Assert.Equal("game", File.ReadAllText(Path.Combine(dir, "DradeRa.exe")));
        Assert.Equal("data", File.ReadAllText(Path.Combine(dir, "data", "info.txt")));
        Assert.False(Directory.Exists(Path.Combine(dir, "DradeRa")));
        Assert.True(File.Exists(Path.Combine(dir, "AlbeLor.exe")));
        using (var k = Registry.CurrentUser.OpenSubKey(Program.UninstKey))
        {
            Assert.Equal(dir, k.GetValue("InstallLocation"));
            Assert.Equal("1.01", k.GetValue("DisplayVersion"));
            Assert.Equal("\"" + Path.Combine(dir, "AlbeLor.exe") + "\" /uninstall", k.GetValue("UninstallString"));
        }
        using (var k = Registry.CurrentUser.OpenSubKey(Program.ProtoKey + @"\shell\open\command"))
            Assert.Equal("\"" + Path.Combine(dir, "DradeRa.exe") + "\"", k.GetValue(""));
    }

    [Fact]
    public void PartlyDownloadedPackageIsResumed()
    {
        byte[] zip = it.Package("DradeRa/DradeRa.exe", "game", "DradeRa/big.txt", Big);
        string part = Path.Combine(it.Tmp, "AlbeLor");
        Directory.CreateDirectory(part);
        File.WriteAllBytes(Path.Combine(part, "DradeRa_Windows.zip"), zip.Take(zip.Length / 2).ToArray());
        string dir = it.Game;

        Assert.Equal(0, it.Install());
        Assert.Equal(Big, File.ReadAllText(Path.Combine(dir, "big.txt")));
    }

    [Fact]
    public void DroppedDownloadIsRetriedAndRestartedWhenRangeIsIgnored()
    {
        byte[] zip = it.Package("DradeRa/DradeRa.exe", "game", "DradeRa/big.txt", Big);
        var http = new HttpListener();
        it.Base = "http://127.0.0.1:" + Installer.FreePort() + "/";
        http.Prefixes.Add(it.Base);
        http.Start();
        var ranges = new List<string>();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var c = http.GetContext();
                    byte[] body = c.Request.Url.AbsolutePath == "/version.txt" ? File.ReadAllBytes(Path.Combine(it.Www, "version.txt")) : zip;
                    c.Response.ContentLength64 = body.Length;
                    if (body == zip) ranges.Add(c.Request.Headers["Range"]);
                    bool drop = body == zip && ranges.Count == 1; // the first download stops half way
                    c.Response.OutputStream.Write(body, 0, drop ? body.Length / 2 : body.Length);
                    if (drop) c.Response.Abort();
                    else c.Response.Close(); // answers 200 with the whole package, whatever Range asks
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        string dir = it.Game;

        try { Assert.Equal(0, it.Install()); }
        finally { http.Close(); }
        Assert.Equal(Big, File.ReadAllText(Path.Combine(dir, "big.txt")));
        Assert.Null(ranges[0]);
        Assert.StartsWith("bytes=", ranges[1]);
    }

    [Fact]
    public void InstalledGameIsOfferedForRepair()
    {
        it.Package("DradeRa/DradeRa.exe", "game");
        string dir = it.Game;
        Assert.Equal(0, it.Install());

        var seen = Gui.Open();

        Assert.Contains(seen, c => c is Label && c.Text == "DradeRa zaten kurulu");
        Assert.Contains(seen, c => c is TextBox && c.Text == dir);
        Assert.Contains(seen, c => c is GameButton && c.Text == "YENİDEN KUR");
    }

    [Fact]
    public void PackageWithoutTheGameFailsWithTheReason()
    {
        it.Package("DradeRa/readme.txt", "no game");

        Assert.Equal(1, it.Install());
        Assert.Contains("DradeRa.exe bulunamadı", File.ReadAllText(Path.Combine(it.Tmp, "AlbeLor_error.txt")));
    }

    [Fact]
    public void ExtractKeepsARootPackageAndSkipsEntriesThatClimbOut()
    {
        it.Package("DradeRa.exe", "game", "sub/a.txt", "a", "../escaped.txt", "x");
        string dir = it.Game;

        Assert.Equal(0, it.Install());
        Assert.Equal("a", File.ReadAllText(Path.Combine(dir, "sub", "a.txt")));
        Assert.False(File.Exists(Path.Combine(it.Root, "escaped.txt")));
    }

    [Fact]
    public void InstalledCopyRemovesTheGameThenItselfAndTheFolder()
    {
        it.Package("DradeRa/DradeRa.exe", "game", "DradeRa/data/info.txt", "data");
        Directory.CreateDirectory(it.Game);
        File.WriteAllText(Path.Combine(it.Game, "notes.txt"), "mine"); // a folder in use gets a DradeRa folder of its own
        string dir = Path.Combine(it.Game, "DradeRa");
        Assert.Equal(0, it.Install());

        Assert.Equal(0, it.Run(Path.Combine(dir, "AlbeLor.exe"), "/uninstall", "/auto"));

        Assert.False(File.Exists(Path.Combine(dir, "DradeRa.exe")));
        Assert.False(File.Exists(Path.Combine(dir, "data", "info.txt")));
        Assert.Null(Registry.CurrentUser.OpenSubKey(Program.UninstKey));
        Assert.Null(Registry.CurrentUser.OpenSubKey(Program.ProtoKey));
        for (int i = 0; i < 50 && Directory.Exists(dir); i++) Thread.Sleep(200);
        Assert.False(Directory.Exists(dir));
        Assert.Equal("mine", File.ReadAllText(Path.Combine(it.Game, "notes.txt")));
    }
}
