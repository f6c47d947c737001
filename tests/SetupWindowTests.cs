using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SetupWindowTests
{
    static IEnumerable<Control> All(Control c)
    {
        foreach (Control k in c.Controls)
        {
            yield return k;
            foreach (var d in All(k)) yield return d;
        }
    }

    [Fact]
    public void MainOpensTheInstallPage()
    {
        List<Control> seen = null;
        EventHandler idle = null;
        idle = delegate
        {
            Application.Idle -= idle;
            Form f = Application.OpenForms[0];
            seen = All(f).ToList();
            f.Close();
        };
        Application.Idle += idle;
        typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });

        Assert.Contains(seen, c => c is Label && c.Text == "DradeRa'a hoş geldin, kaptan!");
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "DradeRa");
        Assert.Contains(seen, c => c is TextBox && c.Text == folder);
        Assert.Contains(seen, c => c is GameButton && c.Text == "KUR" && c.Visible);
        Assert.Contains(seen, c => c is GameButton && c.Text == "Gözat...");
        Assert.Contains(seen, c => c is GoldBar && !c.Visible);
    }
}
