/// <summary>
/// Runs a multi-page installer dialog. A dark rail on the left lists the steps, and a white content
/// panel stacks seven same-size page panels; ShowPage makes only the current one visible. The
/// constructor builds this frame and calls Program.FindExistingInstall to choose between the
/// welcome page and the upgrade-choice page. It then calls BuildPages and ShowPage(0). The Back and
/// Next buttons go to GoBack and GoNext, which move the integer page: 0 welcome or upgrade, 1 path,
/// 2 options, 3 progress, 4 done, 5 failure. Showing page 3 starts BeginInstall on a thread-pool
/// thread, which posts progress and its final page change back through BeginInvoke.
/// </summary>
internal sealed class WizardForm : System.Windows.Forms.Form
{
    private static readonly System.Drawing.Color Ink = System.Drawing.Color.FromArgb(10, 10, 10);
    private static readonly System.Drawing.Color Rail = System.Drawing.Color.FromArgb(18, 21, 26);
    private static readonly System.Drawing.Color Accent = System.Drawing.Color.FromArgb(26, 107, 90);
    private static readonly System.Drawing.Color Muted = System.Drawing.Color.FromArgb(122, 122, 122);

    private readonly System.Windows.Forms.Panel rail;
    private readonly System.Windows.Forms.Panel content;
    private readonly System.Windows.Forms.Button btnBack;
    private readonly System.Windows.Forms.Button btnNext;
    private readonly System.Windows.Forms.Label[] stepLabels;
    /// <summary>
    /// One entry per step label in the rail; the constructor builds one label for each name.
    /// </summary>
    private readonly string[] stepNames = new string[] { "欢迎", "位置", "选项", "安装", "完成" };
    private System.Windows.Forms.Panel pageWelcome;
    private System.Windows.Forms.Panel pageUpgrade;
    private System.Windows.Forms.Panel pagePath;
    private System.Windows.Forms.Panel pageOptions;
    private System.Windows.Forms.Panel pageProgress;
    private System.Windows.Forms.Panel pageDone;
    private System.Windows.Forms.Panel pageFail;
    private System.Windows.Forms.RadioButton rbUpgrade;
    private System.Windows.Forms.RadioButton rbRepair;
    private System.Windows.Forms.TextBox txtPath;
    private System.Windows.Forms.CheckBox chkDefault;
    private System.Windows.Forms.CheckBox chkDesktop;
    private System.Windows.Forms.CheckBox chkStart;
    private System.Windows.Forms.CheckBox chkAuto;
    private System.Windows.Forms.CheckBox chkLaunch;
    private System.Windows.Forms.Label lblProg;
    private System.Windows.Forms.Label lblSpace;
    private System.Windows.Forms.ProgressBar bar;
    private System.Windows.Forms.Label failReason;
    /// <summary>
    /// Index of the page ShowPage last displayed, from 0 to 5. GoNext and GoBack branch on it.
    /// </summary>
    private int page;
    /// <summary>
    /// Set once in the constructor when an existing install path was found. It decides which panel
    /// page 0 shows and whether the repair-only radio button can take effect.
    /// </summary>
    private bool isUpgrade;
    /// <summary>
    /// Recomputed each time Next is pressed on page 0. It is true only for an upgrade with the
    /// repair radio button selected.
    /// </summary>
    private bool repairOnly;
    /// <summary>
    /// Directory that the install or repair acts on. It is set from the path box on page 1 and
    /// again in BeginInstall, or from the found install on the repair path. Page 4 uses it to find
    /// the executable to launch.
    /// </summary>
    private string installTarget;
    /// <summary>
    /// Message of the last caught exception. ShowPage(5) puts it in front of the retry advice, so
    /// it starts as an empty string rather than null.
    /// </summary>
    private string lastError = "";

    public WizardForm()
    {
        this.Text = "朝夕 EVERYDAY 安装";
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.ClientSize = new System.Drawing.Size(720, 480);
        this.BackColor = System.Drawing.Color.White;
        this.Font = new System.Drawing.Font("Microsoft YaHei UI", 10f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        // The icon comes from the embedded resource named app.ico. A missing resource leaves the
        // default icon, and any load error is swallowed so the window still opens.
        try
        {
            using (var s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("app.ico"))
            {
                if (s != null) Icon = new System.Drawing.Icon(s);
            }
        }
        catch { }

        // Looked up once and passed to BuildPages. A null or empty result counts as a fresh
        // install, so page 0 shows the welcome panel instead of the upgrade choice.
        string existing = Program.FindExistingInstall();
        isUpgrade = !string.IsNullOrEmpty(existing);

        // The rail fills the left 200 px at full height. The content panel and button bar start at
        // x = 200, so 200 + 520 gives the 720 px client width.
        rail = new System.Windows.Forms.Panel
        {
            Left = 0, Top = 0, Width = 200, Height = 480, BackColor = Rail
        };
        this.Controls.Add(rail);

        var brand = new System.Windows.Forms.Label
        {
            Text = "朝夕", ForeColor = System.Drawing.Color.FromArgb(244, 242, 236),
            Font = new System.Drawing.Font("Microsoft YaHei UI", 18f, System.Drawing.FontStyle.Bold),
            Left = 20, Top = 24, Width = 160, Height = 44,
            BackColor = System.Drawing.Color.Transparent,
            TextAlign = System.Drawing.ContentAlignment.MiddleLeft
        };
        rail.Controls.Add(brand);

        // One label per step name, stacked 34 px apart from y = 100. The fifth label (i = 4) sits
        // at 100 + 4 * 34 = 236. ShowPage restyles these by index.
        stepLabels = new System.Windows.Forms.Label[stepNames.Length];
        for (int i = 0; i < stepNames.Length; i++)
        {
            stepLabels[i] = new System.Windows.Forms.Label
            {
                Text = "  " + (i + 1) + "  " + stepNames[i],
                ForeColor = System.Drawing.Color.FromArgb(120, 120, 120),
                Left = 16, Top = 100 + i * 34, Width = 168, Height = 28,
                Font = new System.Drawing.Font("Microsoft YaHei UI", 10f),
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            };
            rail.Controls.Add(stepLabels[i]);
        }

        var versionFooter = new System.Windows.Forms.Label
        {
            Text = "v" + Program.Version + " · Windows", ForeColor = System.Drawing.Color.FromArgb(130, 130, 130),
            Left = 20, Top = 424, Width = 168, Height = 20,
            Font = new System.Drawing.Font("Microsoft YaHei UI", 9f)
        };
        var makerFooter = new System.Windows.Forms.Label
        {
            Text = "造物星辰出品", ForeColor = System.Drawing.Color.FromArgb(150, 150, 150),
            Left = 20, Top = 446, Width = 168, Height = 22,
            Font = new System.Drawing.Font("Microsoft YaHei UI", 9f)
        };
        rail.Controls.Add(versionFooter);
        rail.Controls.Add(makerFooter);

        // 416 px high, so it leaves the bottom 64 px (416 + 64 = 480) for the button bar below it.
        content = new System.Windows.Forms.Panel
        {
            Left = 200, Top = 0, Width = 520, Height = 416,
            BackColor = System.Drawing.Color.White
        };
        this.Controls.Add(content);

        var btnBar = new System.Windows.Forms.Panel
        {
            Left = 200, Top = 416, Width = 520, Height = 64,
            BackColor = System.Drawing.Color.FromArgb(250, 250, 248)
        };
        // Draws a faint line along the top edge of the bar, using near-black at alpha 30 out of
        // 255, to separate it from the page content.
        btnBar.Paint += (s, e) =>
        {
            using (var p = new System.Drawing.Pen(System.Drawing.Color.FromArgb(30, 10, 10, 10)))
                e.Graphics.DrawLine(p, 0, 0, btnBar.Width, 0);
        };
        this.Controls.Add(btnBar);

        btnBack = new System.Windows.Forms.Button
        {
            Text = "上一步", Width = 96, Height = 34, Left = 24, Top = 15,
            FlatStyle = System.Windows.Forms.FlatStyle.Flat,
            BackColor = System.Drawing.Color.White, ForeColor = Ink
        };
        btnBack.FlatAppearance.BorderColor = Ink;
        btnBack.Click += (_, __) => GoBack();

        btnNext = new System.Windows.Forms.Button
        {
            Text = "下一步", Width = 108, Height = 34, Left = 388, Top = 15,
            FlatStyle = System.Windows.Forms.FlatStyle.Flat,
            BackColor = Ink, ForeColor = System.Drawing.Color.White
        };
        btnNext.FlatAppearance.BorderColor = Ink;
        btnNext.Click += (_, __) => GoNext();

        btnBar.Controls.Add(btnBack);
        btnBar.Controls.Add(btnNext);

        // Must run after the buttons and step labels exist, because ShowPage(0) sets every page,
        // every rail label and both buttons.
        BuildPages(existing);
        ShowPage(0);
    }

    /// <summary>
    /// Creates every page panel hidden, through MkPage, and adds them all to the content panel at
    /// the same origin, so only the Visible flags set by ShowPage decide what is seen. The existing
    /// path feeds the upgrade page text and the initial install path.
    /// </summary>
    private void BuildPages(string existing)
    {
        pageWelcome = MkPage();
        AddTitle(pageWelcome, "欢迎安装");
        AddBody(pageWelcome, "· 14 天全功能试用\n· 数据仅保存在本机，不上传\n· 需要 Windows 10 或 11");

        pageUpgrade = MkPage();
        AddTitle(pageUpgrade, "检测到已安装");
        // When no version can be read, the literal fallback text is shown in place of a version
        // number.
        string ver = Program.GetInstalledVersion(existing) ?? "未知";
        // The branches below treat a positive cmp as the package being newer, a negative one as
        // the installed copy being newer, and zero as equal. With no existing install, cmp is
        // forced to 1; the upgrade page is then never shown, because isUpgrade is false.
        int cmp = string.IsNullOrEmpty(existing) ? 1 : Program.ComparePackageToInstalled(ver);
        string detail;
        string upgradeLabel;
        if (cmp > 0)
        {
            detail = "本机已安装 v" + ver + "，安装包为 v" + Program.Version + "。";
            upgradeLabel = "升级到 v" + Program.Version + "（保留课表与设置）";
        }
        else if (cmp < 0)
        {
            detail = "本机已安装更新的 v" + ver + "，安装包为 v" + Program.Version + "。";
            upgradeLabel = "仍安装此包 v" + Program.Version + "（覆盖程序，保留课表）";
        }
        else
        {
            detail = "本机已安装 v" + ver + "（与安装包相同）。";
            upgradeLabel = "重新安装（覆盖程序，保留课表与设置）";
        }

        var detailLabel = new System.Windows.Forms.Label
        {
            Text = detail,
            Left = 28, Top = 88, Width = 464, Height = 44,
            ForeColor = System.Drawing.Color.FromArgb(58, 58, 58),
            Font = new System.Drawing.Font("Microsoft YaHei UI", 10f)
        };
        pageUpgrade.Controls.Add(detailLabel);
        // Checked by default, so pressing Next without a choice upgrades. Both radio buttons share
        // the page panel, so WinForms keeps them mutually exclusive.
        rbUpgrade = new System.Windows.Forms.RadioButton
        {
            Text = upgradeLabel,
            Left = 28, Top = 140, Width = 464, Height = 32, Checked = true,
            Font = new System.Drawing.Font("Microsoft YaHei UI", 10f, System.Drawing.FontStyle.Bold)
        };
        rbRepair = new System.Windows.Forms.RadioButton
        {
            Text = "仅修复桌面 / 开始菜单快捷方式", Left = 28, Top = 188, Width = 464, Height = 32
        };
        var hint = new System.Windows.Forms.Label
        {
            Text = "彻底重装请先到系统「应用和功能」卸载。",
            Left = 28, Top = 240, Width = 464, Height = 40, ForeColor = Muted
        };
        pageUpgrade.Controls.Add(rbUpgrade);
        pageUpgrade.Controls.Add(rbRepair);
        pageUpgrade.Controls.Add(hint);

        pagePath = MkPage();
        AddTitle(pagePath, "选择安装位置");
        var installToLabel = new System.Windows.Forms.Label
        {
            Text = "安装到", Left = 28, Top = 88, Width = 100, Height = 22, ForeColor = Muted
        };
        // Starts with the found install location, so an upgrade goes to the same place by default.
        // Otherwise it starts with the default directory.
        txtPath = new System.Windows.Forms.TextBox
        {
            Left = 28, Top = 114, Width = 372, Height = 30,
            Text = existing ?? Program.DefaultInstallDir(),
            ReadOnly = false,
            BackColor = System.Drawing.Color.White,
            Font = new System.Drawing.Font("Microsoft YaHei UI", 9.5f)
        };
        var btnBrowse = new System.Windows.Forms.Button
        {
            Text = "浏览", Left = 408, Top = 112, Width = 84, Height = 34,
            FlatStyle = System.Windows.Forms.FlatStyle.Flat,
            Enabled = true
        };
        btnBrowse.FlatAppearance.BorderColor = Ink;
        // Clears the default-location tick before opening the dialog; unchecking does nothing in
        // the CheckedChanged handler. The dialog starts at the current text if that directory
        // exists, or else at the default directory if that exists. Errors from these checks are
        // swallowed. Only an OK result with a non-blank path replaces the text.
        btnBrowse.Click += (_, __) =>
        {
            // 从「此电脑」作为根，可展开选任意盘符下的目录（非只能选桌面）
            if (chkDefault.Checked)
                chkDefault.Checked = false;
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.Description = "选择安装目录（可展开「此电脑」下的磁盘）";
                dlg.ShowNewFolderButton = true;
                dlg.RootFolder = System.Environment.SpecialFolder.MyComputer;
                try
                {
                    string cur = (txtPath.Text ?? "").Trim();
                    if (!System.IO.Directory.Exists(cur))
                        cur = Program.DefaultInstallDir();
                    if (System.IO.Directory.Exists(cur))
                        dlg.SelectedPath = cur;
                }
                catch { }
                if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK
                    && !string.IsNullOrWhiteSpace(dlg.SelectedPath))
                {
                    txtPath.Text = dlg.SelectedPath;
                }
            }
        };
        // Created after the browse handler, which refers to it. This works because that lambda
        // runs only when the button is clicked.
        chkDefault = new System.Windows.Forms.CheckBox
        {
            Text = "使用默认位置（推荐）", Left = 28, Top = 164, Width = 464, Height = 28, Checked = true
        };
        // Captured by the two handlers below so they do not re-trigger each other. Writing the
        // default path from CheckedChanged fires TextChanged, and clearing the tick from
        // TextChanged fires CheckedChanged.
        bool syncingDefault = false;
        // Only ticking has an effect: it writes the default directory into the path box. Unticking
        // leaves whatever path is there.
        chkDefault.CheckedChanged += (_, __) =>
        {
            if (syncingDefault) return;
            if (chkDefault.Checked)
            {
                syncingDefault = true;
                try
                {
                    txtPath.Text = Program.DefaultInstallDir();
                }
                finally
                {
                    syncingDefault = false;
                }
            }
        };
        // While the box is ticked, any path that differs from the default directory clears the
        // tick. The comparison is on trimmed text and ignores case, so a change only in letter
        // case keeps the tick, while a different folder clears it.
        txtPath.TextChanged += (_, __) =>
        {
            if (syncingDefault || chkDefault == null || !chkDefault.Checked)
                return;
            string cur = (txtPath.Text ?? "").Trim();
            string d = Program.DefaultInstallDir();
            if (!string.Equals(cur, d, System.StringComparison.OrdinalIgnoreCase))
            {
                syncingDefault = true;
                try
                {
                    chkDefault.Checked = false;
                }
                finally
                {
                    syncingDefault = false;
                }
            }
        };
        lblSpace = new System.Windows.Forms.Label
        {
            Text = "所需空间：约 180 MB", Left = 28, Top = 202, Width = 464, Height = 22, ForeColor = Muted
        };
        pagePath.Controls.Add(installToLabel);
        pagePath.Controls.Add(txtPath);
        pagePath.Controls.Add(btnBrowse);
        pagePath.Controls.Add(chkDefault);
        pagePath.Controls.Add(lblSpace);

        pageOptions = MkPage();
        AddTitle(pageOptions, "安装选项");
        var shortcutHdr = new System.Windows.Forms.Label
        {
            Text = "快捷方式", Left = 28, Top = 88, Width = 200, Height = 22, ForeColor = Muted,
            Font = new System.Drawing.Font("Microsoft YaHei UI", 9f, System.Drawing.FontStyle.Bold)
        };
        // Defaults are desktop on, Start menu off, startup on and launch on. BeginInstall reads
        // the first three, and GoNext on page 4 reads chkLaunch.
        chkDesktop = new System.Windows.Forms.CheckBox
        {
            Text = "创建桌面快捷方式", Left = 28, Top = 118, Width = 464, Height = 28, Checked = true
        };
        chkStart = new System.Windows.Forms.CheckBox
        {
            Text = "固定到开始菜单", Left = 28, Top = 152, Width = 464, Height = 28, Checked = false
        };
        chkAuto = new System.Windows.Forms.CheckBox
        {
            Text = "开机时启动朝夕（可在应用内再改）", Left = 28, Top = 186, Width = 464, Height = 28, Checked = true
        };
        var afterInstallHdr = new System.Windows.Forms.Label
        {
            Text = "完成后", Left = 28, Top = 220, Width = 200, Height = 22, ForeColor = Muted,
            Font = new System.Drawing.Font("Microsoft YaHei UI", 9f, System.Drawing.FontStyle.Bold)
        };
        chkLaunch = new System.Windows.Forms.CheckBox
        {
            Text = "安装结束后打开朝夕", Left = 28, Top = 246, Width = 464, Height = 28, Checked = true
        };
        var note = new System.Windows.Forms.Label
        {
            Text = "若 360 / 电脑管家提示拦截，请选允许。这是在添加图标或开机启动，不是病毒。杀毒较严可不勾桌面图标，装完从开始菜单打开。",
            Left = 28, Top = 282, Width = 464, Height = 72, ForeColor = Muted,
            Font = new System.Drawing.Font("Microsoft YaHei UI", 8.5f)
        };
        pageOptions.Controls.Add(shortcutHdr);
        pageOptions.Controls.Add(chkDesktop);
        pageOptions.Controls.Add(chkStart);
        pageOptions.Controls.Add(chkAuto);
        pageOptions.Controls.Add(afterInstallHdr);
        pageOptions.Controls.Add(chkLaunch);
        pageOptions.Controls.Add(note);

        pageProgress = MkPage();
        AddTitle(pageProgress, "正在安装…");
        // Maximum 100 matches the 0 to 100 clamp and the fixed values that BeginInstall writes.
        bar = new System.Windows.Forms.ProgressBar
        {
            Left = 28, Top = 120, Width = 464, Height = 18,
            Style = System.Windows.Forms.ProgressBarStyle.Continuous,
            Maximum = 100
        };
        lblProg = new System.Windows.Forms.Label
        {
            Text = "准备文件…", Left = 28, Top = 150, Width = 464, Height = 28, ForeColor = Muted
        };
        pageProgress.Controls.Add(bar);
        pageProgress.Controls.Add(lblProg);

        pageDone = MkPage();
        AddTitle(pageDone, "安装完成");
        var done = new System.Windows.Forms.Label
        {
            Text = "已就绪 · v" + Program.Version + "\n\n接下来：\n· 可从开始菜单打开朝夕\n· 若 360 / 电脑管家提示拦截，请选允许（添加图标或开机启动，不是病毒）\n· 首次打开将进入操作引导",
            Left = 28, Top = 88, Width = 464, Height = 200,
            ForeColor = System.Drawing.Color.FromArgb(58, 58, 58),
            Font = new System.Drawing.Font("Microsoft YaHei UI", 10f)
        };
        pageDone.Controls.Add(done);

        pageFail = MkPage();
        AddTitle(pageFail, "未能完成安装");
        // Left empty here. ShowPage(5) fills it from lastError each time the failure page is
        // shown.
        failReason = new System.Windows.Forms.Label
        {
            Text = "",
            Left = 28, Top = 88, Width = 464, Height = 160,
            ForeColor = System.Drawing.Color.FromArgb(58, 58, 58),
            Font = new System.Drawing.Font("Microsoft YaHei UI", 10f)
        };
        pageFail.Controls.Add(failReason);

        // All pages overlap in the same place. Add order only sets z-order, which does not matter
        // because ShowPage hides all of them before showing one.
        content.Controls.Add(pageWelcome);
        content.Controls.Add(pageUpgrade);
        content.Controls.Add(pagePath);
        content.Controls.Add(pageOptions);
        content.Controls.Add(pageProgress);
        content.Controls.Add(pageDone);
        content.Controls.Add(pageFail);
    }

    /// <summary>
    /// Each page is exactly the size of the content panel and starts hidden, so adding it has no
    /// visible effect until ShowPage picks it.
    /// </summary>
    private System.Windows.Forms.Panel MkPage()
    {
        return new System.Windows.Forms.Panel
        {
            Left = 0, Top = 0, Width = 520, Height = 416,
            Visible = false, BackColor = System.Drawing.Color.White
        };
    }

    /// <summary>
    /// The title occupies y = 28 to 76, which is why body controls on every page begin at y = 88.
    /// </summary>
    private void AddTitle(System.Windows.Forms.Panel p, string t)
    {
        p.Controls.Add(new System.Windows.Forms.Label
        {
            Text = t, Left = 28, Top = 28, Width = 464, Height = 48,
            Font = new System.Drawing.Font("Microsoft YaHei UI", 16f, System.Drawing.FontStyle.Bold),
            ForeColor = Ink, TextAlign = System.Drawing.ContentAlignment.MiddleLeft
        });
    }

    /// <summary>
    /// The 240 px height gives room for a few lines of text split with the newline character.
    /// </summary>
    private void AddBody(System.Windows.Forms.Panel p, string t)
    {
        p.Controls.Add(new System.Windows.Forms.Label
        {
            Text = t, Left = 28, Top = 88, Width = 464, Height = 240,
            ForeColor = System.Drawing.Color.FromArgb(58, 58, 58),
            Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5f)
        });
    }

    /// <summary>
    /// Hides every page, restyles the rail, and resets both buttons to enabled and visible with the
    /// default Back text. It then applies the settings for the requested page, so each case states
    /// only what differs. Showing page 3 also starts the install.
    /// </summary>
    private void ShowPage(int p)
    {
        page = p;
        pageWelcome.Visible = false;
        pageUpgrade.Visible = false;
        pagePath.Visible = false;
        pageOptions.Visible = false;
        pageProgress.Visible = false;
        pageDone.Visible = false;
        pageFail.Visible = false;

        int step = p;
        // The failure page has no rail label of its own, so it highlights index 3, the install
        // step. With p = 5, labels 0 to 2 look done, label 3 is white and bold, and label 4 looks
        // pending.
        if (p == 5) step = 3;
        // The current step is white and bold, earlier steps are light grey, and later steps are
        // darker grey. A new Font is assigned on every call.
        for (int i = 0; i < stepLabels.Length; i++)
        {
            if (i == step)
            {
                stepLabels[i].ForeColor = System.Drawing.Color.White;
                stepLabels[i].Font = new System.Drawing.Font("Microsoft YaHei UI", 10f, System.Drawing.FontStyle.Bold);
            }
            else if (i < step)
            {
                stepLabels[i].ForeColor = System.Drawing.Color.FromArgb(180, 180, 180);
                stepLabels[i].Font = new System.Drawing.Font("Microsoft YaHei UI", 10f);
            }
            else
            {
                stepLabels[i].ForeColor = System.Drawing.Color.FromArgb(100, 100, 100);
                stepLabels[i].Font = new System.Drawing.Font("Microsoft YaHei UI", 10f);
            }
        }

        btnBack.Enabled = true;
        btnBack.Visible = true;
        btnBack.Text = "上一步";
        btnNext.Enabled = true;
        btnNext.Visible = true;

        switch (p)
        {
            case 0:
                // Page 0 is either the welcome panel or the upgrade choice, and Back is disabled
                // because there is nothing before it.
                pageWelcome.Visible = !isUpgrade;
                pageUpgrade.Visible = isUpgrade;
                btnBack.Enabled = false;
                btnNext.Text = "下一步";
                break;
            case 1:
                pagePath.Visible = true;
                btnNext.Text = "下一步";
                break;
            case 2:
                pageOptions.Visible = true;
                btnNext.Text = "安装";
                break;
            // Back is hidden and Next disabled until BeginInstall's posted callback moves on to
            // page 4 or 5.
            case 3:
                pageProgress.Visible = true;
                btnBack.Visible = false;
                btnNext.Enabled = false;
                btnNext.Text = "请稍候";
                BeginInstall();
                break;
            case 4:
                pageDone.Visible = true;
                btnBack.Visible = false;
                btnNext.Text = "完成";
                break;
            // Back becomes Close, which GoBack handles by closing the form. Next becomes Retry,
            // which GoNext sends back to the path page.
            case 5:
                pageFail.Visible = true;
                failReason.Text = lastError + "\n\n可手输或浏览更换安装目录后重试；请先完全退出朝夕（含托盘）。若仍提示访问被拒绝，可暂时关闭杀软实时防护。";
                btnBack.Text = "关闭";
                btnNext.Text = "重试";
                break;
        }
    }

    /// <summary>
    /// On the failure page this closes the form. On page 0 it does nothing. Anywhere else it steps
    /// back one page. Pages 3 and 4 hide the Back button, so it is not clicked there.
    /// </summary>
    private void GoBack()
    {
        if (page == 5)
        {
            Close();
            return;
        }
        if (page <= 0) return;
        ShowPage(page - 1);
    }

    /// <summary>
    /// Dispatches on the current page. Page 3 has no branch because its Next button is disabled
    /// while installing.
    /// </summary>
    private void GoNext()
    {
        if (page == 0)
        {
            // The null check covers the case where the radio button does not exist. The repair
            // choice counts only when an existing install was detected.
            repairOnly = isUpgrade && rbRepair != null && rbRepair.Checked;
            if (repairOnly)
            {
                // Asks for the install location again instead of using the path box, and falls
                // back to the default directory if nothing is found.
                string dir = Program.FindExistingInstall() ?? Program.DefaultInstallDir();
                try
                {
                    InstallCore.RepairShortcutsOnly(dir);
                    installTarget = dir;
                    // The options page is skipped on this path, so launch is forced on and Finish
                    // on page 4 opens the app from the repaired directory.
                    chkLaunch.Checked = true;
                    ShowPage(4);
                }
                catch (System.Exception ex)
                {
                    lastError = ex.Message;
                    ShowPage(5);
                }
                return;
            }
            ShowPage(1);
            return;
        }
        if (page == 1)
        {
            // Trimmed text is stored as the target. Only a blank entry is refused; the directory
            // itself is not checked here.
            installTarget = (txtPath.Text ?? "").Trim();
            if (string.IsNullOrWhiteSpace(installTarget))
            {
                System.Windows.Forms.MessageBox.Show(this, "请选择安装目录。", this.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }
            ShowPage(2);
            return;
        }
        if (page == 2)
        {
            ShowPage(3);
            return;
        }
        if (page == 4)
        {
            if (chkLaunch.Checked)
            {
                // The executable is expected directly inside the target folder. A null target
                // falls back to the default directory.
                string exe = System.IO.Path.Combine(installTarget ?? Program.DefaultInstallDir(), "Everyday.exe");
                string workDir = System.IO.Path.GetDirectoryName(exe);
                // Posted to run after the click handler returns. The form hides first, tries to
                // start the app, shows any start error in a message box, and then always closes.
                this.BeginInvoke((System.Action)(() =>
                {
                    this.Hide();
                    try
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(exe)
                        {
                            WorkingDirectory = workDir,
                            UseShellExecute = true
                        });
                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("无法启动：" + ex.Message, this.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    }
                    this.Close();
                }));
            }
            else
            {
                Close();
            }
            return;
        }
        if (page == 5)
        {
            ShowPage(1);
            return;
        }
    }

    /// <summary>
    /// Reads the path box again, with blank falling back to the default directory, and runs the
    /// work on a pool thread. The three steps run in order: payload, uninstall info, then
    /// shortcuts. Each UI update is posted with BeginInvoke. An exception in any step skips the
    /// remaining steps and shows page 5 with its message.
    /// </summary>
    private void BeginInstall()
    {
        installTarget = (txtPath.Text ?? "").Trim();
        if (string.IsNullOrWhiteSpace(installTarget))
            installTarget = Program.DefaultInstallDir();
        System.Threading.ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                InstallCore.ExtractPayload(installTarget, (msg, pct) =>
                {
                    this.BeginInvoke((System.Action)(() =>
                    {
                        lblProg.Text = msg;
                        // ProgressBar.Value throws outside its 0 to 100 range, so the reported
                        // percentage is clamped. For example, 120 becomes 100 and -5 becomes 0.
                        bar.Value = System.Math.Max(0, System.Math.Min(100, pct));
                    }));
                });
                // After extraction, the bar jumps to fixed values: 78 here and 92 before
                // shortcuts.
                this.BeginInvoke((System.Action)(() => { lblProg.Text = "正在写入卸载信息…"; bar.Value = 78; }));
                InstallCore.WriteUninstallInfo(installTarget);
                this.BeginInvoke((System.Action)(() => { lblProg.Text = "正在创建快捷方式…"; bar.Value = 92; }));
                // The three option checkboxes are read at this point, after the earlier steps have
                // finished.
                InstallCore.CreateShortcuts(installTarget, chkDesktop.Checked, chkStart.Checked, chkAuto.Checked);
                // The last post fills the bar and calls ShowPage(4) on the UI thread, which gives
                // the Next button back as Finish.
                this.BeginInvoke((System.Action)(() =>
                {
                    bar.Value = 100;
                    lblProg.Text = "即将完成…";
                    ShowPage(4);
                }));
            }
            catch (System.Exception ex)
            {
                // lastError is set on the UI thread just before ShowPage(5) reads it into the
                // failure text.
                this.BeginInvoke((System.Action)(() =>
                {
                    lastError = ex.Message;
                    ShowPage(5);
                }));
            }
        });
    }
}
