using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

public class UninstallTests : IDisposable
{
    readonly Installer it = new Installer();

    public void Dispose() { it.Dispose(); }

    [Fact]
    public void InstalledCopyRemovesTheGameThenItselfAndTheFolder()
    {
        it.Package("DradeRa/DradeRa.exe", "game", "DradeRa/data/info.txt", "data");
        string dir = it.Game;
        Assert.Equal(0, it.Install());

        Assert.Equal(0, it.Run(Path.Combine(dir, "AlbeLor.exe"), "/uninstall", "/auto"));

        Assert.False(File.Exists(Path.Combine(dir, "DradeRa.exe")));
        Assert.False(File.Exists(Path.Combine(dir, "data", "info.txt")));
        Assert.Null(Registry.CurrentUser.OpenSubKey(Program.UninstKey));
        Assert.Null(Registry.CurrentUser.OpenSubKey(Program.ProtoKey));
        for (int i = 0; i < 50 && Directory.Exists(dir); i++) Thread.Sleep(200);
        Assert.False(Directory.Exists(dir));
    }
}
