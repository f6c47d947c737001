/*
 * Runs a borderless WinForms wizard that either installs or removes the game for the current user,
 * picking its page in the constructor from the uninstall flag. Pressing the main button checks the
 * folder on the UI thread. StartWork then runs DoInstall or DoUninstall on a background thread,
 * which touches controls only through UI and SetStatus, because those post work back to the form
 * with BeginInvoke. Installing fetches a version file, downloads and extracts the package, copies
 * this setup program beside the game, writes per-user registry keys and makes shortcuts. The
 * shared cancelled flag lets a closing form stop the worker between chunks and entries, and done
 * turns the main button into a finish button.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

class SetupForm : Form
{
    /// <summary>
    /// Fixed at construction; it picks the page, the caption painted in OnPaint and which job
    /// OkClicked hands to StartWork.
    /// </summary>
    readonly bool uninstall;
    /// <summary>
    /// Set on the UI thread in OnFormClosing and polled by the worker in DoInstall, Download and
    /// Extract; volatile so the worker sees the change without a lock.
    /// </summary>
    volatile bool cancelled;
    /// <summary>
    /// Kept so OnFormClosing can ask whether a job is still running.
    /// </summary>
    Thread worker;
    /// <summary>
    /// Set only after a successful install; OkClicked launches the game from here in its finish
    /// role.
    /// </summary>
    string installedTo;
    /// <summary>
    /// Once true, OkClicked closes instead of starting work, and OnFormClosing stops asking for
    /// confirmation.
    /// </summary>
    bool done;
    /// <summary>
    /// Cursor position inside the form at the moment of the press; the borderless form is moved by
    /// its offset from this point.
    /// </summary>
    Point dragFrom;
    bool dragging;
    /// <summary>
    /// Silent mode: the form clicks its own main button when shown and reports through
    /// Environment.ExitCode instead of leaving the window open.
    /// </summary>
    readonly bool auto;
    readonly string autoDir;

    /// <summary>
    /// Either image may be null, and OnPaint checks each before drawing it.
    /// </summary>
    readonly Image bg = Program.Res("bg.jpg"), logo = Program.Res("logo.png");

    // ---------- Arayüz ----------
    readonly Panel card = new Panel();          // yarı saydam kart
    readonly Label title = new Label(), info = new Label(), status = new Label();
    readonly TextBox dirBox = new TextBox();
    readonly GameButton browse = new GameButton("Gözat...", GameButton.Style.Wood);
    readonly CheckBox cbDesktop = new CheckBox(), cbStart = new CheckBox(), cbRun = new CheckBox();
    readonly GameButton ok = new GameButton("KUR", GameButton.Style.Red);
    readonly GameButton cancel = new GameButton("İptal", GameButton.Style.Wood);
    readonly GoldBar bar = new GoldBar();

    static readonly Color Gold = Color.FromArgb(241, 207, 122);
    static readonly Color Cream = Color.FromArgb(240, 228, 206);
    static readonly Color Muted = Color.FromArgb(190, 175, 155);

    /// <summary>
    /// Builds every control at a fixed pixel position on an 820×500 client area, wires the
    /// handlers, then fills the texts from the install or uninstall page.
    /// </summary>
    public SetupForm(bool uninstall, bool auto = false, string autoDir = null)
    {
        this.uninstall = uninstall;
        this.auto = auto;
        this.autoDir = autoDir;
        Text = uninstall ? "DradeRa Kaldır" : "DradeRa Kurulumu";
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(820, 500);
        DoubleBuffered = true;
        BackColor = Color.Black;
        Font = new Font("Segoe UI", 10f);
        // If the icon can't be extracted, the form keeps its default icon.
        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

        // Kapat düğmesi
        var x = new GameButton("✕", GameButton.Style.Red) { Bounds = new Rectangle(ClientSize.Width - 44, 10, 32, 30) };
        // This close button sits 44 px from the right edge, at x = 776, because the form has no
        // title bar of its own.
        x.Click += delegate { Close(); };
        Controls.Add(x);

        // Yarı saydam kart (arka plan resmi kartın altından görünür)
        card.Bounds = new Rectangle(70, 220, 680, 258);
        // The card itself is transparent; PaintCard draws its translucent rounded fill, so the
        // background image painted in OnPaint shows through.
        card.BackColor = Color.Transparent;
        card.Paint += PaintCard;
        Controls.Add(card);

        // Bounds of the card's children are relative to the card, not to the form.
        title.Bounds = new Rectangle(24, 14, 632, 30);
        title.Font = new Font("Georgia", 15f, FontStyle.Bold);
        title.ForeColor = Gold;
        title.BackColor = Color.Transparent;
        card.Controls.Add(title);
        info.Bounds = new Rectangle(24, 48, 632, 40);
        info.ForeColor = Cream;
        info.BackColor = Color.Transparent;
        card.Controls.Add(info);
        // The folder row at y 96 shares its place with the progress bar at y 100, which StartWork
        // shows only after it has hidden this box.
        dirBox.Bounds = new Rectangle(24, 96, 520, 28);
        dirBox.BackColor = Color.FromArgb(18, 13, 10);
        dirBox.ForeColor = Color.White;
        dirBox.BorderStyle = BorderStyle.FixedSingle;
        dirBox.Font = new Font("Segoe UI", 10.5f);
        card.Controls.Add(dirBox);
        browse.Bounds = new Rectangle(552, 94, 104, 31);
        browse.Click += delegate { Browse(); };
        card.Controls.Add(browse);

        // Seçenekler
        int ptop = 136;
        // Each checkbox takes the label at its own index in an array of the same order, and they
        // stack 24 px apart at y 136, 160 and 184.
        foreach (var c in new[] { cbDesktop, cbStart, cbRun })
        {
            c.Text = new[] { "Masaüstüne kısayol oluştur", "Başlat menüsüne ekle", "Kurulum bitince oyunu başlat" }[Array.IndexOf(new[] { cbDesktop, cbStart, cbRun }, c)];
            // All three start checked; silent mode clears them in the Shown handler before it
            // starts.
            c.Checked = true;
            c.ForeColor = Cream;
            c.BackColor = Color.Transparent;
            c.Bounds = new Rectangle(24, ptop, 300, 22);
            ptop += 24;
            card.Controls.Add(c);
        }

        // İlerleme + durum
        bar.Bounds = new Rectangle(24, 100, 632, 26);
        // Hidden until StartWork; the status label below overlaps the checkbox rows, which are
        // hidden by then.
        bar.Visible = false;
        card.Controls.Add(bar);
        status.Bounds = new Rectangle(24, 132, 632, 44);
        status.ForeColor = Muted;
        status.BackColor = Color.Transparent;
        card.Controls.Add(status);

        // Alt düğmeler
        ok.Bounds = new Rectangle(476, 206, 180, 40);
        ok.Click += delegate { OkClicked(); };
        card.Controls.Add(ok);
        cancel.Bounds = new Rectangle(360, 210, 106, 34);
        // Closing goes through OnFormClosing, which asks for confirmation while a job is running.
        cancel.Click += delegate { Close(); };
        card.Controls.Add(cancel);

        // Pencereyi başlık olmadan sürüklemek için
        MouseDown += delegate(object s, MouseEventArgs e)
        {
            // Only the left button starts a drag, and only presses on the form's own surface reach
            // this handler, not presses on child controls.
            if (e.Button == MouseButtons.Left) { dragging = true; dragFrom = e.Location; }
        };
        MouseMove += delegate(object s, MouseEventArgs e)
        {
            // e.X and e.Y are client coordinates, so the form moves by the cursor's shift from
            // dragFrom. For example, a press at (100,20) followed by a move to (110,25) moves the
            // form by (10,5).
            if (dragging) Location = new Point(Location.X + e.X - dragFrom.X, Location.Y + e.Y - dragFrom.Y);
        };
        MouseUp += delegate { dragging = false; };

        // Fills the texts and defaults first; a silent-mode autoDir then overwrites the folder
        // box.
        if (uninstall) SetupUninstallPage(); else SetupInstallPage();

        // Sessiz kurulum: arayüz göstermeden kurar
        if (!string.IsNullOrEmpty(autoDir) && !uninstall) dirBox.Text = autoDir;
        // Silent mode runs the same checks as a real click. A failed check still shows a warning
        // message box.
        Shown += delegate
        {
            if (!auto) return;
            cbDesktop.Checked = cbStart.Checked = cbRun.Checked = false;
            OkClicked();
        };
    }

    // ---------- Sayfalar ----------
    void Finished() { if (auto) { Environment.ExitCode = 0; BeginInvoke((Action)Close); } }

    /// <summary>
    /// A non-null InstalledDir counts as an existing install. That changes the texts, prefills its
    /// folder and relabels the button for reinstall. Otherwise the default is
    /// LocalApplicationData\Programs\&lt;AppName&gt;.
    /// </summary>
    void SetupInstallPage()
    {
        string existing = Program.InstalledDir();
        title.Text = existing != null ? "DradeRa zaten kurulu" : "DradeRa'a hoş geldin, kaptan!";
        info.Text = existing != null
            ? "Oyunu aynı klasöre yeniden kurabilir (onarım) ya da başka bir klasör seçebilirsin. Hesabın ve ayarların silinmez."
            : "Oyunun kurulacağı klasörü seç. Oyun yaklaşık 600 MB yer kaplar; kurulum sırasında yaklaşık 250 MB indirilir.";
        dirBox.Text = existing ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", Program.AppName);
        ok.Text = existing != null ? "YENİDEN KUR" : "KUR";
    }

    /// <summary>
    /// Falls back to the folder of the running executable. The path is read-only here, and the
    /// browse button and options are hidden.
    /// </summary>
    void SetupUninstallPage()
    {
        string dir = Program.InstalledDir() ?? Path.GetDirectoryName(Application.ExecutablePath);
        title.Text = "DradeRa'ı kaldır";
        info.Text = "Oyun dosyaları, kısayollar ve kayıtlar bu bilgisayardan silinecek. Oyun hesabın sunucuda kalır; tekrar kurup aynı hesapla girebilirsin.";
        dirBox.Text = dir;
        dirBox.ReadOnly = true;
        browse.Visible = false;
        cbDesktop.Visible = cbStart.Visible = cbRun.Visible = false;
        ok.Text = "KALDIR";
    }

    // ---------- Çizim ----------
    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
        if (bg != null)
        {
            // Cover scaling: the larger ratio fills both sides and the overflow is centred
            // off-screen. A 1920×1080 image gives ratios 0.427 and 0.463, so it is drawn 889×500
            // at x = −34.5.
            float sc = Math.Max((float)ClientSize.Width / bg.Width, (float)ClientSize.Height / bg.Height);
            float w = bg.Width * sc, h = bg.Height * sc;
            g.DrawImage(bg, (ClientSize.Width - w) / 2f, (ClientSize.Height - h) / 2f, w, h);
        }
        // A dark overlay with alpha 70 over the whole picture, then a 60 px top band fading from
        // alpha 170 to clear, so the caption at (12,12) stays readable.
        using (var dim = new SolidBrush(Color.FromArgb(70, 0, 0, 0))) g.FillRectangle(dim, ClientRectangle);
        using (var hero = new LinearGradientBrush(new Rectangle(0, 0, ClientSize.Width, 60), Color.FromArgb(170, 0, 0, 0), Color.FromArgb(0, 0, 0, 0), 90f))
            g.FillRectangle(hero, 0, 0, ClientSize.Width, 60);
        if (logo != null)
        {
            // The height is fixed at 196 px and the width keeps the aspect ratio with integer
            // maths; for example, a 600×300 logo is drawn 392 px wide.
            int h = 196, w = logo.Width * h / logo.Height;
            g.DrawImage(logo, (ClientSize.Width - w) / 2, 14, w, h);
        }
        // Inset by one pixel and drawn 3 px short so the 2 px pen stays fully inside the client
        // area.
        using (var border = new Pen(Color.FromArgb(160, 138, 100, 36), 2))
            g.DrawRectangle(border, 1, 1, ClientSize.Width - 3, ClientSize.Height - 3);
        using (var f = new Font("Segoe UI", 9f))
        using (var b = new SolidBrush(Color.FromArgb(220, 230, 215, 190)))
            g.DrawString(uninstall ? "DradeRa Kaldır" : "DradeRa Kurulumu", f, b, 12, 12);
    }

    /// <summary>
    /// Paints the card's rounded (radius 12) gradient panel and border, plus a rule at y 46 between
    /// the title and the info text.
    /// </summary>
    void PaintCard(object sender, PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // One pixel smaller than the card so the right and bottom edges of the border aren't
        // clipped.
        var r = new Rectangle(0, 0, card.Width - 1, card.Height - 1);
        using (var path = GameButton.Round(r, 12))
        {
            using (var fill = new LinearGradientBrush(r, Color.FromArgb(225, 24, 16, 12), Color.FromArgb(235, 12, 8, 6), 90f))
                g.FillPath(fill, path);
            using (var border = new Pen(Color.FromArgb(200, 168, 120, 46), 1.5f))
                g.DrawPath(border, path);
        }
        using (var line = new Pen(Color.FromArgb(120, 217, 164, 65), 1f))
            g.DrawLine(line, 24, 46, card.Width - 24, 46);
    }

    // ---------- Etkileşim ----------
    void Browse()
    {
        using (var d = new FolderBrowserDialog())
        {
            d.Description = "DradeRa'ın kurulacağı klasörü seç (içine \"DradeRa\" klasörü açılır)";
            d.ShowNewFolderButton = true;
            // Opens at the current folder, or at its parent if it doesn't exist yet; text that
            // isn't a valid path is ignored.
            try { d.SelectedPath = Directory.Exists(dirBox.Text) ? dirBox.Text : Path.GetDirectoryName(dirBox.Text); } catch { }
            if (d.ShowDialog(this) != DialogResult.OK) return;
            string p = d.SelectedPath;
            // Appends AppName unless the chosen folder already has that name, so picking C:\Games
            // yields C:\Games\<AppName>. TrimEnd keeps a trailing backslash from giving an empty
            // file name.
            if (!Path.GetFileName(p.TrimEnd('\\')).Equals(Program.AppName, StringComparison.OrdinalIgnoreCase)) p = Path.Combine(p, Program.AppName);
            dirBox.Text = p;
        }
    }

    /// <summary>
    /// Either finishes (after a completed job) or checks the folder and starts the job; each failed
    /// check shows a warning and returns without starting anything.
    /// </summary>
    void OkClicked()
    {
        if (done) // kurulum bitti: OYNA / BİTİR
        {
            // The game starts only after an install that succeeded with the run box still checked.
            if (!uninstall && cbRun.Checked && installedTo != null)
                Launch(Path.Combine(installedTo, Program.ExeName));
            Close();
            return;
        }
        // Uninstall uses InstalledDir inside DoUninstall, so the folder box isn't checked.
        if (uninstall) { StartWork(DoUninstall); return; }
        string dir;
        // GetFullPath throws on text that can't be a path, which shows the message.
        try { dir = Path.GetFullPath(dirBox.Text.Trim()); }
        catch { Msg("Geçerli bir klasör yolu yaz."); return; }
        // Rejects drive roots such as "C:\" (3 characters), since the folder is later removed as a
        // whole on uninstall.
        if (dir.Length < 4) { Msg("Lütfen bir alt klasör seç (örneğin C:\\Oyunlar\\DradeRa)."); return; }
        // Kaldırma kurulum klasörünü bütünüyle siler: başka dosyalar tutan bir klasöre, Gözat gibi, "DradeRa" alt klasörü açılır
        if (Directory.Exists(dir) && Directory.GetFileSystemEntries(dir).Length > 0 && !File.Exists(Path.Combine(dir, Program.ExeName))
            && !Path.GetFileName(dir.TrimEnd(Path.DirectorySeparatorChar)).Equals(Program.AppName, StringComparison.OrdinalIgnoreCase)) dir = Path.Combine(dir, Program.AppName);
        // An empty result is skipped because every path starts with an empty string and would
        // match.
        string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        string pfx = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        if ((pf.Length > 0 && dir.StartsWith(pf, StringComparison.OrdinalIgnoreCase)) ||
            (pfx.Length > 0 && dir.StartsWith(pfx, StringComparison.OrdinalIgnoreCase)))
        { Msg("\"Program Files\" klasörüne yönetici izni olmadan yazılamaz ve oyun orada kendini güncelleyemez. Lütfen başka bir klasör seç (önerilen klasör uygundur)."); return; }
        // Creates the folder and writes then deletes a probe file, so missing write access shows
        // up before anything is downloaded.
        try
        {
            Directory.CreateDirectory(dir);
            string test = Path.Combine(dir, ".yazma_testi");
            File.WriteAllText(test, "ok");
            File.Delete(test);
        }
        catch { Msg("Bu klasöre yazılamıyor. Başka bir klasör seç."); return; }
        // At least 1200 MB must be free; if free space can't be read, the check is skipped.
        try
        {
            long free = new DriveInfo(Path.GetPathRoot(dir)).AvailableFreeSpace;
            if (free < 1200L * 1024 * 1024)
            { Msg("Diskte yeterli yer yok (en az 1,2 GB boş alan gerekir, şu an " + (free / 1048576) + " MB var)."); return; }
        }
        catch { }
        // MainModule can throw for processes it can't open, and those are skipped; the return
        // inside try leaves OkClicked when a match is found.
        foreach (var p in Process.GetProcessesByName(Program.AppName))
        {
            try { if (p.MainModule.FileName.StartsWith(dir, StringComparison.OrdinalIgnoreCase)) { Msg("Oyun şu an açık. Önce oyunu kapat, sonra tekrar dene."); return; } }
            catch { }
        }
        // dir is captured after any AppName subfolder was added above.
        StartWork(() => DoInstall(dir));
    }

    void Msg(string t) { MessageBox.Show(this, t, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }

    /// <summary>
    /// Switches the card to progress mode and runs the job on a new thread. The cancel button stays
    /// active so the user can close, which OnFormClosing turns into a cancel.
    /// </summary>
    void StartWork(Action job)
    {
        dirBox.Visible = browse.Visible = cbDesktop.Visible = cbStart.Visible = false;
        cbRun.Visible = false;
        bar.Visible = true;
        bar.Value = 0;
        ok.Enabled = false;
        cancel.Text = "İptal";
        worker = new Thread(delegate()
        {
            // With cancelled set, any exception just closes the form; otherwise its message goes
            // to Fail. Both are posted through UI because this runs off the UI thread.
            try { job(); }
            catch (Exception) when (cancelled) { UI(() => Close()); }
            catch (Exception ex) { UI(() => Fail(ex.Message)); }
        });
        // A background thread doesn't keep the process alive after the form closes.
        worker.IsBackground = true;
        worker.Start();
    }

    /// <summary>
    /// Posts without waiting. Once the form is disposed, or BeginInvoke throws because the handle
    /// is gone, the update is dropped.
    /// </summary>
    void UI(Action a) { try { if (!IsDisposed) BeginInvoke(a); } catch { } }

    /// <summary>
    /// A null progress leaves the bar as it is; callers pass fractions from 0 to 1.
    /// </summary>
    void SetStatus(string t, float? progress = null)
    {
        UI(delegate { status.Text = t; if (progress != null) bar.Value = progress.Value; });
    }

    /// <summary>
    /// Runs on the UI thread. In silent mode it sets exit code 1, writes the message to a temp file
    /// and closes. Otherwise it turns the main button into a retry, which goes through all of
    /// OkClicked's checks again because done is still false.
    /// </summary>
    void Fail(string message)
    {
        if (auto)
        {
            Environment.ExitCode = 1;
            try { File.WriteAllText(Path.Combine(Path.GetTempPath(), "AlbeLor_error.txt"), message); } catch { }
            BeginInvoke((Action)Close);
            return;
        }
        title.Text = "Kurulum tamamlanamadı";
        status.ForeColor = Color.FromArgb(255, 160, 140);
        status.Text = message + "\nİnternet bağlantını kontrol edip tekrar dene. Sorun sürerse publisher.example'dan Destek'e yaz.";
        ok.Text = "TEKRAR DENE";
        ok.Enabled = true;
        dirBox.Visible = browse.Visible = !uninstall;
        bar.Visible = false;
    }

    /// <summary>
    /// Asks only while an interactive job is running. Choosing No cancels the close; Yes sets
    /// cancelled so the worker stops at its next check.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        if (worker != null && worker.IsAlive && !done && !auto)
        {
            if (MessageBox.Show(this, "Kurulum yarıda kesilsin mi?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            { e.Cancel = true; return; }
            cancelled = true;
        }
        base.OnFormClosing(e);
    }

    // ---------- KURULUM ----------
    void DoInstall(string dir)
    {
        // Runs on the worker thread; control access goes through UI and SetStatus, apart from the
        // blocking Invoke below.
        UI(delegate { title.Text = "DradeRa kuruluyor..."; });
        SetStatus("Güncel sürüm bilgisi alınıyor...", 0);
        // Sürüm + paket adı
        string ver = "", pkg = "DradeRa_Windows.zip";
        using (var web = new WebClient())
        {
            web.Encoding = Encoding.UTF8;
            // The tick count makes each request URL distinct. Line one is the version; an optional
            // line two names the package, accepted only if it ends in .zip and contains none of /
            // \ ? # :, so "Pack.zip" passes and "a/b.zip" is ignored.
            var vinfo = web.DownloadString(Program.UpdateBase + "version.txt?t=" + DateTime.UtcNow.Ticks).Replace("\r", "").Split('\n');
            ver = vinfo[0].Trim();
            if (vinfo.Length > 1)
            {
                string p = vinfo[1].Trim();
                if (p.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) && p.IndexOfAny(new[] { '/', '\\', '?', '#', ':' }) < 0)
                    pkg = p;
            }
        }
        // A fixed temp path lets a later run resume from a partial file left by an interrupted
        // download.
        string tmp = Path.Combine(Path.GetTempPath(), "AlbeLor");
        Directory.CreateDirectory(tmp);
        string zip = Path.Combine(tmp, pkg);
        Download(Program.UpdateBase + pkg, zip);
        // A cancelled download returns normally, so the flag has to be checked again here.
        if (cancelled) return;

        SetStatus("Dosyalar kuruluyor...", 0);
        Extract(zip, dir);
        if (cancelled) return;

        string exe = Path.Combine(dir, Program.ExeName);
        // This exception reaches Fail through StartWork's handler.
        if (!File.Exists(exe)) throw new Exception("Paket beklenen dosyaları içermiyor (DradeRa.exe bulunamadı).");

        SetStatus("Kısayollar ve kayıtlar oluşturuluyor...", 1);
        // The copy of this program gives the uninstall entry and the uninstall shortcut something
        // to run; a failed copy doesn't stop the install.
        try { File.Copy(Application.ExecutablePath, Path.Combine(dir, Program.SetupName), true); } catch { }
        Register(dir, exe, ver);
        bool desk = false, start = false;
        // The checkboxes belong to the UI thread, so their values are read with a blocking Invoke.
        Invoke((Action)(delegate { desk = cbDesktop.Checked; start = cbStart.Checked; }));
        if (desk)
            Shortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "DradeRa.lnk"), exe, dir, "DradeRa'ı başlat");
        if (start)
        {
            string sm = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), Program.AppName);
            Directory.CreateDirectory(sm);
            Shortcut(Path.Combine(sm, "DradeRa.lnk"), exe, dir, "DradeRa'ı başlat");
            // This shortcut runs the copied setup program with /uninstall.
            Shortcut(Path.Combine(sm, "DradeRa'ı Kaldır.lnk"), Path.Combine(dir, Program.SetupName), dir, "DradeRa'ı kaldır", "/uninstall");
        }
        // The package is deleted only on success; after a failure it stays for resuming.
        try { File.Delete(zip); } catch { }

        // Both are set before the final delegate runs, so a click on the finish button sees them.
        installedTo = dir;
        done = true;
        UI(delegate
        {
            title.Text = "Kurulum tamamlandı!";
            status.ForeColor = Color.FromArgb(170, 240, 170);
            status.Text = "DradeRa " + dir + " klasörüne kuruldu. Web sitesinde kayıt olduğun kullanıcı adı ve şifreyle giriş yapabilirsin. Güncellemeler oyunun giriş ekranından otomatik yapılır.";
            bar.Value = 1f;
            // The button reads OYNA or BİTİR depending on the run box, and the handler added below
            // keeps it in step.
            ok.Text = cbRun.Checked ? "OYNA" : "BİTİR";
            ok.Enabled = true;
            cancel.Visible = false;
            cbRun.Visible = true;
            cbRun.Location = new Point(24, 180);
            cbRun.CheckedChanged += delegate { ok.Text = cbRun.Checked ? "OYNA" : "BİTİR"; };
            Finished();
        });
    }

    // İndirme (Range ile kaldığı yerden sürdürür)
    void Download(string url, string path)
    {
        // -1 means the full size is not known yet.
        long total = -1;
        int attempts = 0;
        var clock = Stopwatch.StartNew();
        // Bytes already on disk when the call began; the speed counts only new bytes, so a resumed
        // file doesn't inflate it.
        long startBytes = File.Exists(path) ? new FileInfo(path).Length : 0;
        // One request per pass. The loop ends when the known size is reached, after a full read
        // with no length header, or on cancel; it throws after 8 failures in a row.
        while (true)
        {
            if (cancelled) return;
            long have = File.Exists(path) ? new FileInfo(path).Length : 0;
            if (total > 0 && have >= total) break;
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.UserAgent = "AlbeLor/1.0";
                req.Timeout = 30000;
                req.ReadWriteTimeout = 30000;
                // Asks only for the bytes after those already saved.
                if (have > 0) req.AddRange(have);
                using (var resp = (HttpWebResponse)req.GetResponse())
                {
                    // If the server answers 200 instead of 206, the range was ignored. have is
                    // reset and FileMode.Create truncates the file, so the download starts over.
                    bool resuming = (resp.StatusCode == HttpStatusCode.PartialContent);
                    if (!resuming && have > 0) have = 0; // sunucu aralığı yok saydı, baştan başla
                    long len = resp.ContentLength;
                    // On a 206, ContentLength is the remaining part, so 100 MB on disk plus 150 MB
                    // remaining gives a total of 250 MB.
                    if (len > 0) total = have + len;
                    using (var ns = resp.GetResponseStream())
                    using (var fs = new FileStream(path, resuming ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        byte[] buf = new byte[65536];
                        long lastUi = 0;
                        int n;
                        while ((n = ns.Read(buf, 0, buf.Length)) > 0)
                        {
                            if (cancelled) return;
                            fs.Write(buf, 0, n);
                            have += n;
                            // Any received data resets the counter, so the limit of 8 counts only
                            // failures with no progress.
                            attempts = 0;
                            // The status is updated at most every 200 ms.
                            if (clock.ElapsedMilliseconds - lastUi > 200)
                            {
                                lastUi = clock.ElapsedMilliseconds;
                                // A floor of 0.5 s keeps the first samples from showing an extreme
                                // speed.
                                double sec = Math.Max(0.5, clock.Elapsed.TotalSeconds);
                                double speed = (have - startBytes) / sec;
                                // Remaining time is (total − have) / speed; for example, 150 MB
                                // left at 5 MB/s gives 30 s.
                                string eta = (total > 0 && speed > 1) ? " • kalan ~" + Fmt(TimeSpan.FromSeconds((total - have) / speed)) : "";
                                SetStatus(string.Format("İndiriliyor: {0:0.0} MB / {1} MB  ({2:0.0} MB/sn){3}",
                                    have / 1048576.0, total > 0 ? (total / 1048576.0).ToString("0.0") : "?", speed / 1048576.0, eta),
                                    total > 0 ? (float)have / total : 0);
                            }
                        }
                    }
                }
                // Without a known length, one complete read is taken as the end. With a length,
                // the loop returns to the size check and reconnects if the stream ended short.
                if (total <= 0) break;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse &&
                ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                // A 416 answer means the saved bytes can't be continued, so the partial file is
                // discarded and the next pass starts from zero.
                try { File.Delete(path); } catch { }
                total = -1;
            }
            catch (Exception) when (!cancelled)
            {
                // Exceptions raised after cancellation skip this filter and reach StartWork, which
                // closes the form.
                if (++attempts >= 8) throw new Exception("İndirme sırasında bağlantı koptu.");
                SetStatus("Bağlantı koptu, kaldığı yerden devam ediliyor...");
                // After a 2 s pause, the next pass resumes from the current file length.
                Thread.Sleep(2000);
            }
        }
    }

    /// <summary>
    /// Formats a duration such as 150 s as "2 dk 30 sn"; under a minute, only seconds are shown.
    /// </summary>
    static string Fmt(TimeSpan t) { return t.TotalMinutes >= 1 ? ((int)t.TotalMinutes) + " dk " + t.Seconds + " sn" : t.Seconds + " sn"; }

    /// <summary>
    /// Extracts the package into dir, flattening a single top folder that contains the game
    /// executable, and reports progress per entry.
    /// </summary>
    void Extract(string zip, string dir)
    {
        // Ending the root with a separator keeps the prefix check from matching a sibling folder
        // such as C:\Games\X2 when the root is C:\Games\X.
        string root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        using (var z = ZipFile.OpenRead(zip))
        {
            // Paketin içinde ayrı bir üst klasör var mı?
            string strip = "";
            // direct means the executable sits at the archive root, so nothing is stripped.
            bool direct = false;
            foreach (var e in z.Entries)
                if (e.FullName.Replace('\\', '/').Equals(Program.ExeName, StringComparison.OrdinalIgnoreCase)) direct = true;
            if (!direct)
                foreach (var e in z.Entries)
                {
                    string n = e.FullName.Replace('\\', '/');
                    // Otherwise it looks for the executable exactly one folder deep, so
                    // "Top/Game.exe" splits into two parts and strip becomes "Top/".
                    if (n.EndsWith("/" + Program.ExeName, StringComparison.OrdinalIgnoreCase) && n.Split('/').Length == 2)
                    { strip = n.Substring(0, n.Length - Program.ExeName.Length); break; }
                }
            // This local done shadows the field; the count includes entries that are skipped
            // later.
            int total = z.Entries.Count, done = 0;
            foreach (var e in z.Entries)
            {
                if (cancelled) return;
                done++;
                string name = e.FullName.Replace('\\', '/');
                if (strip.Length > 0)
                {
                    if (!name.StartsWith(strip, StringComparison.OrdinalIgnoreCase)) continue;
                    name = name.Substring(strip.Length);
                }
                // The top folder's own entry becomes empty after stripping and is skipped.
                if (name.Length == 0) continue;
                string target = Path.GetFullPath(Path.Combine(dir, name.Replace('/', Path.DirectorySeparatorChar)));
                // Entries whose resolved path falls outside the root, such as "../x", are skipped.
                if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase)) continue;
                // Zip directory entries end with '/' and have no content to write.
                if (name.EndsWith("/")) { Directory.CreateDirectory(target); continue; }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // IOException is caught on attempts 0 to 2 with a 500 ms wait; a fourth failure
                // passes the filter and reaches Fail.
                for (int attempt = 0; ; attempt++)
                {
                    try { e.ExtractToFile(target, true); break; }
                    catch (IOException) when (attempt < 3) { Thread.Sleep(500); } // dosya o an kilitli
                }
                // The status is updated every 10 entries and once for the last one.
                if (done % 10 == 0 || done == total)
                    SetStatus(string.Format("Dosyalar kuruluyor... ({0}/{1})", done, total), (float)done / total);
            }
        }
    }

    // Kaldırma kaydı + dradera:// adresi
    static void Register(string dir, string exe, string ver)
    {
        // Size in KB, summed with whole-KB division per file; if enumeration throws partway, the
        // partial sum is kept.
        long kb = 0;
        try { foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories)) kb += new FileInfo(f).Length / 1024; } catch { }
        // Per-user uninstall entry, so no administrator rights are needed; DoUninstall deletes the
        // same key.
        using (var k = Registry.CurrentUser.CreateSubKey(Program.UninstKey))
        {
            k.SetValue("DisplayName", "DradeRa");
            k.SetValue("DisplayIcon", exe);
            k.SetValue("Publisher", "DradeRa");
            k.SetValue("URLInfoAbout", "https://publisher.example");
            k.SetValue("HelpLink", "https://publisher.example/#destek");
            k.SetValue("InstallLocation", dir);
            int v;
            // A purely integer version is shown divided by 100 with two decimals ("123" becomes
            // "1.23"); any other text is stored as is.
            k.SetValue("DisplayVersion", ver.Length > 0 && int.TryParse(ver, out v) ? (v / 100.0).ToString("0.00", CultureInfo.InvariantCulture) : ver);
            k.SetValue("UninstallString", "\"" + Path.Combine(dir, Program.SetupName) + "\" /uninstall");
            k.SetValue("NoModify", 1, RegistryValueKind.DWord);
            k.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            // Clamped so the KB count fits a DWORD written as an int.
            k.SetValue("EstimatedSize", (int)Math.Min(int.MaxValue, kb), RegistryValueKind.DWord);
            k.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
        }
        using (var k = Registry.CurrentUser.CreateSubKey(Program.ProtoKey))
        {
            // The empty "URL Protocol" value marks the key as a URL scheme handler; DefaultIcon
            // and shell\open\command point at the game executable.
            k.SetValue("", "URL:DradeRa");
            k.SetValue("URL Protocol", "");
            using (var icon = k.CreateSubKey("DefaultIcon")) icon.SetValue("", "\"" + exe + "\",0");
            using (var cmd = k.CreateSubKey(@"shell\open\command")) cmd.SetValue("", "\"" + exe + "\"");
        }
    }

    // Windows Script Host üzerinden gerçek Windows kısayolu (.lnk) oluşturur
    static void Shortcut(string lnk, string target, string workDir, string desc, string args = "")
    {
        // Creates WScript.Shell by ProgID and sets the shortcut's properties through late-bound
        // reflection calls, so no interop types are referenced.
        try
        {
            var t = Type.GetTypeFromProgID("WScript.Shell");
            object shell = Activator.CreateInstance(t);
            object sc = t.InvokeMember("CreateShortcut", System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { lnk });
            var st = sc.GetType();
            st.InvokeMember("TargetPath", System.Reflection.BindingFlags.SetProperty, null, sc, new object[] { target });
            st.InvokeMember("WorkingDirectory", System.Reflection.BindingFlags.SetProperty, null, sc, new object[] { workDir });
            st.InvokeMember("Description", System.Reflection.BindingFlags.SetProperty, null, sc, new object[] { desc });
            st.InvokeMember("IconLocation", System.Reflection.BindingFlags.SetProperty, null, sc, new object[] { target + ",0" });
            // Arguments are set only when given, as for the uninstall shortcut.
            if (args.Length > 0) st.InvokeMember("Arguments", System.Reflection.BindingFlags.SetProperty, null, sc, new object[] { args });
            st.InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, sc, null);
        }
        catch { /* kısayol olmadan da kurulum başarılı sayılır */ }
    }

    static void Launch(string exe)
    {
        // Shell execute with the game folder as the working directory; a failed start is ignored.
        try { Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = Path.GetDirectoryName(exe), UseShellExecute = true }); }
        catch { }
    }

    // ---------- KALDIRMA ----------
    void DoUninstall()
    {
        // Resolves the folder the same way as the uninstall page does.
        string dir = Program.InstalledDir() ?? Path.GetDirectoryName(Application.ExecutablePath);
        UI(delegate { title.Text = "DradeRa kaldırılıyor..."; });
        foreach (var p in Process.GetProcessesByName(Program.AppName))
        {
            // Only Win32Exception from MainModule is swallowed; the thrown Exception goes on to
            // StartWork and Fail.
            try { if (p.MainModule.FileName.StartsWith(dir, StringComparison.OrdinalIgnoreCase)) throw new Exception("Oyun şu an açık. Önce oyunu kapat."); }
            catch (System.ComponentModel.Win32Exception) { }
        }
        // Stops unless the game or the setup copy is present, so an unrelated folder isn't
        // emptied.
        if (!File.Exists(Path.Combine(dir, Program.ExeName)) && !File.Exists(Path.Combine(dir, Program.SetupName)))
            throw new Exception("Kurulu DradeRa bulunamadı.");

        // The running setup file can't delete itself, so it is skipped here and removed later by
        // cmd.
        string self = Path.GetFullPath(Application.ExecutablePath);
        var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
        int n = 0;
        foreach (var f in files)
        {
            n++;
            if (!string.Equals(Path.GetFullPath(f), self, StringComparison.OrdinalIgnoreCase))
            {
                // Clearing attributes lets read-only files be deleted; files that still can't be
                // deleted are skipped.
                try { File.SetAttributes(f, FileAttributes.Normal); File.Delete(f); } catch { }
                if (n % 20 == 0) SetStatus("Dosyalar siliniyor... (" + n + "/" + files.Length + ")", (float)n / files.Length);
            }
        }
        // Shortcuts and registry keys are removed without errors when they are already gone.
        try { File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "DradeRa.lnk")); } catch { }
        try { Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), Program.AppName), true); } catch { }
        try { Registry.CurrentUser.DeleteSubKeyTree(Program.UninstKey, false); } catch { }
        try { Registry.CurrentUser.DeleteSubKeyTree(Program.ProtoKey, false); } catch { }
        // Kendimiz (bu kurucu) + boş klasör: biz çıkınca CMD çalışanı silsin
        try
        {
            // ping with three echoes waits about two seconds, giving this process time to exit
            // before cmd deletes the setup file and removes the folder tree.
            Process.Start(new ProcessStartInfo("cmd.exe", "/c ping 127.0.0.1 -n 3 > nul & del /f /q \"" + self + "\" & rmdir /s /q \"" + dir + "\"")
            {
                CreateNoWindow = true, UseShellExecute = false, WindowStyle = ProcessWindowStyle.Hidden
            });
        }
        catch { }
        // Marks the job finished so the close button and OnFormClosing don't ask again.
        done = true;
        UI(delegate
        {
            title.Text = "DradeRa kaldırıldı";
            status.ForeColor = Color.FromArgb(170, 240, 170);
            status.Text = "Oyun bu bilgisayardan kaldırıldı. Tekrar görüşmek üzere, kaptan!";
            bar.Value = 1f;
            ok.Text = "KAPAT";
            ok.Enabled = true;
            cancel.Visible = false;
            Finished();
        });
    }
}
