/*
 * Uninstalls the app for the current user. It reads the install folder from the per-user uninstall
 * registry key, falling back to the default folder. Unless silent, it gets choices from
 * UninstallConfirmForm and shows a second warning when data deletion is picked. It then stops the
 * running app and deletes shortcuts, optional roaming data folders, the install folder and
 * registry keys, in that order. Silent mode shows no dialogs and keeps all user data. The install
 * folder is removed by a delayed, hidden PowerShell process rather than in this process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

static class Uninstaller
{
    public static void Run(bool silent)
    {
        string installDir = null;
        try
        {
            // The uninstall entry's InstallLocation can point somewhere other than the default
            // folder. A missing key or a non-string value leaves installDir null.
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Everyday"))
                installDir = key == null ? null : key.GetValue("InstallLocation") as string;
        }
        catch { }
        // A null, empty or whitespace location falls back to the default folder, so there is
        // always a path to try.
        if (string.IsNullOrWhiteSpace(installDir)) installDir = Program.DefaultInstallDir();

        bool deleteData = false;
        bool deleteLegacy = false;
        // Both flags stay false in silent mode, so a silent uninstall never deletes user data.
        if (!silent)
        {
            using (var dlg = new UninstallConfirmForm())
            {
                // Cancelling or closing the dialog returns before anything is stopped or deleted.
                if (dlg.ShowDialog() != DialogResult.OK) return;
                deleteData = dlg.DeleteUserData;
                deleteLegacy = dlg.DeleteLegacyData;
            }
            // Data deletion needs a second confirmation. Its warning text depends on whether the
            // legacy folders will also go.
            if (deleteData)
            {
                string extra = deleteLegacy
                    ? "将永久删除本机朝夕数据，并一并删除旧版「课桌 CLASS DESK」备份目录，且不可恢复。\n\n确定继续？"
                    : "将永久删除本机课表、调课、待办等用户数据，且不可恢复。\n\n（未勾选删除旧课桌数据；重装后仍可能提示导入旧版。）\n\n确定继续？";
                var second = MessageBox.Show(extra, "确认删除用户数据", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (second != DialogResult.OK) return;
            }
        }

        // If the app can't be stopped, the uninstall stops here and nothing has been deleted yet.
        // Only interactive mode tells the user why.
        try { InstallCore.StopRunningApp(); }
        catch (Exception ex)
        {
            if (!silent) MessageBox.Show(ex.Message + "\n\n请先退出朝夕（含托盘）后再卸载。", "朝夕 EVERYDAY", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // shortcuts
        ShortcutUtil.TryDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "朝夕.lnk"));
        ShortcutUtil.TryDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "朝夕.lnk"));
        try
        {
            var menu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", "朝夕");
            if (Directory.Exists(menu)) Directory.Delete(menu, true);
        }
        catch { }

        if (deleteData) DeleteUserDataDirs(deleteLegacy);

        // Every removal step below swallows its own errors, so one failure doesn't block the next
        // step or the final message.
        try
        {
            if (Directory.Exists(installDir))
                ScheduleDeleteDirectoryHidden(installDir);
        }
        catch { }

        // Passing false means a missing key is not an error, so a repeated uninstall doesn't
        // throw.
        try { Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Everyday", false); } catch { }
        try { Registry.CurrentUser.DeleteSubKeyTree(@"Software\GalveLia\Everyday", false); } catch { }

        if (!silent)
        {
            string tail;
            if (!deleteData) tail = "已卸载 朝夕 EVERYDAY。课表等用户数据已保留，重装后可继续使用。";
            else if (deleteLegacy) tail = "已卸载 朝夕 EVERYDAY，并删除了朝夕数据与旧版课桌备份。";
            else tail = "已卸载 朝夕 EVERYDAY，并删除了本机朝夕用户数据。";
            MessageBox.Show(tail, "朝夕 EVERYDAY", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    /// <summary>
    /// Deletes the folder from a separate process after a two-second sleep, without waiting for it.
    /// This lets the removal run once this process, which may be running from inside that folder,
    /// has exited.
    /// </summary>
    static void ScheduleDeleteDirectoryHidden(string target)
    {
        // Trailing slashes are trimmed, and a blank path returns at once rather than building a
        // command with an empty path.
        string dir = (target ?? "").Trim().TrimEnd('\\', '/');
        if (dir.Length == 0) return;
        // PowerShell treats the curly single quotes as quote marks too, so each is doubled like
        // the plain one. For example, C:\Apps\O'Neil\ becomes C:\Apps\O''Neil inside '…'.
        string quoted = dir.Replace("'", "''")
            .Replace("\u2018", "\u2018\u2018")
            .Replace("\u2019", "\u2019\u2019")
            .Replace("\u201A", "\u201A\u201A")
            .Replace("\u201B", "\u201B\u201B");
        var psi = new ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = "-NoProfile -NonInteractive -WindowStyle Hidden -Command \"Start-Sleep -Seconds 2; Remove-Item -LiteralPath '" + quoted + "' -Recurse -Force -ErrorAction SilentlyContinue\"",
            CreateNoWindow = true,
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden
        };
        Process.Start(psi);
    }

    /// <summary>
    /// Deletes the app's roaming data folders under several name spellings, and the legacy folders
    /// only when asked. Each folder is tried on its own, so a locked one doesn't stop the rest.
    /// </summary>
    static void DeleteUserDataDirs(bool alsoLegacy)
    {
        string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string[] dirs = new[]
        {
            Path.Combine(roaming, "朝夕 EVERYDAY"),
            Path.Combine(roaming, "everyday"),
            Path.Combine(roaming, "Everyday"),
        };
        foreach (string d in dirs)
        {
            try { if (Directory.Exists(d)) Directory.Delete(d, true); } catch { }
        }
        if (alsoLegacy)
        {
            string[] legacyDirs = new[]
            {
                Path.Combine(roaming, "课桌 CLASS DESK"),
                Path.Combine(roaming, "teacher-desk"),
                Path.Combine(roaming, "teacher-desktop-schedule"),
            };
            foreach (string d in legacyDirs)
            {
                try { if (Directory.Exists(d)) Directory.Delete(d, true); } catch { }
            }
        }
        // This registry key is removed even when alsoLegacy is false.
        try { Registry.CurrentUser.DeleteSubKeyTree(@"Software\TeacherDesk", false); } catch { }
    }
}

/// <summary>
/// Confirmation dialog whose two properties tell Run what to delete once the dialog returns OK.
/// </summary>
sealed class UninstallConfirmForm : Form
{
    readonly CheckBox chkDelete;
    readonly CheckBox chkDeleteLegacy;

    public bool DeleteUserData { get { return chkDelete != null && chkDelete.Checked; } }
    /// <summary>
    /// The legacy choice only counts when data deletion is also checked. Unchecking the first box
    /// leaves the second box checked but disabled, so this guard is what turns it off.
    /// </summary>
    public bool DeleteLegacyData { get { return DeleteUserData && chkDeleteLegacy != null && chkDeleteLegacy.Checked; } }

    public UninstallConfirmForm()
    {
        Text = "卸载 朝夕 EVERYDAY";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new System.Drawing.Size(420, 248);
        Font = new System.Drawing.Font("Microsoft YaHei UI", 9f);
        BackColor = System.Drawing.Color.White;

        var titleLabel = new Label { Text = "确定卸载 朝夕 EVERYDAY？", Left = 20, Top = 18, Width = 380, Height = 28, Font = new System.Drawing.Font("Microsoft YaHei UI", 11f, System.Drawing.FontStyle.Bold) };
        var sub = new Label { Text = "程序文件将被删除。课表等个人数据默认保留在本机，重装后可继续使用。", Left = 20, Top = 52, Width = 380, Height = 40, ForeColor = System.Drawing.Color.FromArgb(58, 58, 58) };
        chkDelete = new CheckBox { Text = "同时删除本机课表与设置等用户数据", Left = 20, Top = 98, Width = 380, Height = 24, Checked = false };
        // Starts checked but disabled. It only becomes usable after the first box is checked.
        chkDeleteLegacy = new CheckBox { Text = "一并删除旧版「课桌 CLASS DESK」数据", Left = 40, Top = 124, Width = 360, Height = 24, Checked = true, Enabled = false };
        var hint = new Label
        {
            Text = "勾选后不可恢复。不勾第二项时，重装仍可能提示导入旧课桌。",
            Left = 40,
            Top = 150,
            Width = 360,
            Height = 28,
            ForeColor = System.Drawing.Color.FromArgb(122, 122, 122),
            Font = new System.Drawing.Font("Microsoft YaHei UI", 8f)
        };
        // Checking the first box enables the legacy option and re-checks it each time.
        chkDelete.CheckedChanged += (s, e) =>
        {
            chkDeleteLegacy.Enabled = chkDelete.Checked;
            if (chkDelete.Checked) chkDeleteLegacy.Checked = true;
        };
        var cancel = new Button { Text = "取消", Width = 88, Height = 30, Left = 210, Top = 202, DialogResult = DialogResult.Cancel, FlatStyle = FlatStyle.Flat };
        var ok = new Button { Text = "卸载", Width = 88, Height = 30, Left = 310, Top = 202, DialogResult = DialogResult.OK, FlatStyle = FlatStyle.Flat, BackColor = System.Drawing.Color.FromArgb(10, 10, 10), ForeColor = System.Drawing.Color.White };
        cancel.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(10, 10, 10);
        ok.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(10, 10, 10);
        // Enter chooses uninstall and Esc cancels, through the buttons' DialogResult values.
        AcceptButton = ok;
        CancelButton = cancel;

        Controls.Add(titleLabel);
        Controls.Add(sub);
        Controls.Add(chkDelete);
        Controls.Add(chkDeleteLegacy);
        Controls.Add(hint);
        Controls.Add(cancel);
        Controls.Add(ok);
    }
}
