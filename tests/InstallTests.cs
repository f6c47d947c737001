using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

public class InstallTests : IDisposable
{
    readonly Installer it = new Installer();

    public void Dispose() { it.Dispose(); }

    [Fact]
    public void SilentInstallUnpacksCopiesAndRegisters()
    {
        it.Package("DradeRa/DradeRa.exe", "game", "DradeRa/data/info.txt", "data");
        string dir = Path.Combine(it.Root, "Game");

        Assert.Equal(0, it.Run(Installer.Built, "/auto", "/dir:\"" + dir + "\""));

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
        string big = string.Concat(Enumerable.Range(0, 40000).Select(i => (i * 7919 % 100003).ToString("x")));
        byte[] zip = it.Package("DradeRa/DradeRa.exe", "game", "DradeRa/big.txt", big);
        string part = Path.Combine(it.Tmp, "AlbeLor");
        Directory.CreateDirectory(part);
        File.WriteAllBytes(Path.Combine(part, "DradeRa_Windows.zip"), zip.Take(zip.Length / 2).ToArray());
        string dir = Path.Combine(it.Root, "Game");

        Assert.Equal(0, it.Run(Installer.Built, "/auto", "/dir:\"" + dir + "\""));
        Assert.Equal(big, File.ReadAllText(Path.Combine(dir, "big.txt")));
    }

    [Fact]
    public void PackageWithoutTheGameFailsWithTheReason()
    {
        it.Package("DradeRa/readme.txt", "no game");

        Assert.Equal(1, it.Run(Installer.Built, "/auto", "/dir:\"" + Path.Combine(it.Root, "Game") + "\""));
        Assert.Contains("DradeRa.exe bulunamadı", File.ReadAllText(Path.Combine(it.Tmp, "AlbeLor_error.txt")));
    }

    [Fact]
    public void ExtractKeepsARootPackageAndSkipsEntriesThatClimbOut()
    {
        it.Package("DradeRa.exe", "game", "sub/a.txt", "a", "../escaped.txt", "x");
        string dir = Path.Combine(it.Root, "Game");

        Assert.Equal(0, it.Run(Installer.Built, "/auto", "/dir:\"" + dir + "\""));
        Assert.Equal("a", File.ReadAllText(Path.Combine(dir, "sub", "a.txt")));
        Assert.False(File.Exists(Path.Combine(it.Root, "escaped.txt")));
    }
}
