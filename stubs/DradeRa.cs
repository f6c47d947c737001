// Stand-in for the game inside the package: a tiny program with one window titled with the
// game's name, so that OYNA can be seen starting it. Built and packed by stubs/start.
using System.Drawing;
using System.Windows.Forms;

static class DradeRa
{
    static void Main()
    {
        var f = new Form { Text = "DradeRa", ClientSize = new Size(360, 120) };
        f.Controls.Add(new Label { Text = "DradeRa (stand-in game)", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        Application.Run(f);
    }
}
