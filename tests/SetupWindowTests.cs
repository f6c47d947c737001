using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs Main in this process as the program starts, on a thread of its own (Mono keeps a named
// mutex that Main leaves owned for the life of its thread), under a 100 ms timer: `step` gets the
// setup window until it returns true, then the window is closed. Message boxes are recorded and
// answered in turn with `answers` (OK when they run out).
static class Gui
{
    static readonly FieldInfo BoxText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

    public static List<string> Run(string[] args, Func<Form, bool> step, params DialogResult[] answers)
    {
        var boxes = new List<string>();
        Exception error = null;
        var ui = new Thread(() => { try { RunHere(args, step, answers, boxes); } catch (Exception e) { error = e; } });
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        ui.Join();
        if (error != null) throw error;
        return boxes;
    }

    static void RunHere(string[] args, Func<Form, bool> step, DialogResult[] answers, List<string> boxes)
    {
        bool busy = false;
        var clock = Stopwatch.StartNew();
        var t = new System.Windows.Forms.Timer { Interval = 100 };
        var answer = new System.Windows.Forms.Timer { Interval = 100 }; // also ticks while a step waits on a box
        answer.Tick += delegate
        {
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault();
            if (clock.Elapsed.TotalSeconds > 60) { answer.Stop(); Application.ExitThread(); }
            else if (top != null && top.GetType().DeclaringType == typeof(MessageBox) && top.DialogResult == DialogResult.None)
            {
                boxes.Add((string)BoxText.GetValue(top));
                top.DialogResult = boxes.Count <= answers.Length ? answers[boxes.Count - 1] : DialogResult.OK;
            }
        };
        t.Tick += delegate
        {
            if (busy || Application.OpenForms.Count == 0) return;
            Form f = Application.OpenForms[0];
            busy = true;
            if (step(f)) { t.Stop(); f.Close(); }
            busy = false;
        };
        answer.Start();
        t.Start();
        typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        t.Dispose();
        answer.Dispose();
    }

    // The controls of the window that Main opens, or null when it opens none.
    public static List<Control> Open(params string[] args)
    {
        List<Control> seen = null;
        Run(args, f => { seen = All(f).ToList(); return true; });
        return seen;
    }

    public static IEnumerable<Control> All(Control c)
    {
        foreach (Control k in c.Controls)
        {
            yield return k;
            foreach (var d in All(k)) yield return d;
        }
    }

    public static GameButton Button(Form f, string text) { return All(f).OfType<GameButton>().FirstOrDefault(b => b.Text == text && b.Visible); }

    public static void Click(Control c) { typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty }); }
}

public class SetupWindowTests
{
    [Fact]
    public void MainOpensTheInstallPage()
    {
        var seen = Gui.Open();

        Assert.Contains(seen, c => c is Label && c.Text == "DradeRa'a hoş geldin, kaptan!");
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "DradeRa");
        Assert.Contains(seen, c => c is TextBox && c.Text == folder);
        Assert.Contains(seen, c => c is GameButton && c.Text == "KUR" && c.Visible);
        Assert.Contains(seen, c => c is GameButton && c.Text == "Gözat...");
        Assert.Contains(seen, c => c is GoldBar && !c.Visible);
    }

    [Fact]
    public void ChecksBeforeInstallingWarnAndKeepThePage()
    {
        string[] bad = { "/a", "/proc/albelor" };
        int i = 0;
        bool stays = true;
        var boxes = Gui.Run(new string[0], f =>
        {
            Gui.All(f).OfType<TextBox>().Single().Text = bad[i];
            Gui.Click(Gui.Button(f, "KUR"));
            stays &= Gui.Button(f, "KUR").Enabled && !Gui.All(f).OfType<GoldBar>().Single().Visible;
            return ++i == bad.Length;
        });

        Assert.Equal(new[] { "Lütfen bir alt klasör seç (örneğin C:\\Oyunlar\\DradeRa).", "Bu klasöre yazılamıyor. Başka bir klasör seç." }, boxes);
        Assert.True(stays);
    }

    [Fact]
    public void FailurePageOffersRetryAndClosingAnInstallAsksFirst()
    {
        var hang = new TcpListener(IPAddress.Loopback, 0); // takes connections, never answers
        hang.Start();
        string[] dir = { "/dir:" + Path.Combine(Path.GetTempPath(), "albelor-test-" + Guid.NewGuid().ToString("N")) };
        try
        {
            Environment.SetEnvironmentVariable("ALBELOR_UPDATE_BASE", "http://127.0.0.1:" + Installer.FreePort() + "/");
            string title = null;
            bool clicked = false;
            Gui.Run(dir, f =>
            {
                if (!clicked) { Gui.Click(Gui.Button(f, "KUR")); clicked = true; }
                if (Gui.Button(f, "TEKRAR DENE") == null) return false;
                title = Gui.All(f).OfType<Label>().First().Text;
                return true;
            });
            Assert.Equal("Kurulum tamamlanamadı", title);

            Environment.SetEnvironmentVariable("ALBELOR_UPDATE_BASE", "http://127.0.0.1:" + ((IPEndPoint)hang.LocalEndpoint).Port + "/");
            int n = 0;
            bool stayed = false;
            var boxes = Gui.Run(dir, f =>
            {
                if (n++ == 0) Gui.Click(Gui.Button(f, "KUR"));
                else { f.Close(); stayed |= n == 2 && f.Visible; }
                return false;
            }, DialogResult.No, DialogResult.Yes);
            Assert.True(stayed);
            Assert.Equal(new[] { "Kurulum yarıda kesilsin mi?", "Kurulum yarıda kesilsin mi?" }, boxes);
        }
        finally
        {
            Environment.SetEnvironmentVariable("ALBELOR_UPDATE_BASE", null);
            hang.Stop();
            if (Directory.Exists(dir[0].Substring(5))) Directory.Delete(dir[0].Substring(5), true);
        }
    }

    [Fact]
    public void SecondCopyOfTheSameModeExitsAtOnce()
    {
        var running = new Mutex(true, "AlbeLor_i");
        try
        {
            Assert.Null(Gui.Open());
            Assert.Contains(Gui.Open("/uninstall"), c => c is GameButton && c.Text == "KALDIR");
        }
        finally { running.ReleaseMutex(); running.Dispose(); } // Mono keeps an owned one alive

    }
}
