/*
 * Drives WizardForm page by page. It reads the form's private controls by field name, clicks its
 * buttons, and pumps messages until the expected page panel becomes visible, then checks the
 * files, shortcuts and registry values the run left behind. Each flow test resets the profile
 * first. The upgrade and repair tests fake an older install by extracting the payload and
 * overwriting DisplayVersion with 1.1.0.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class WizardTests
{
    static T Get<T>(WizardForm form, string field)
    {
        // A wrong field name makes GetField return null, so GetValue throws. A wrong T makes the
        // cast throw.
        return (T)typeof(WizardForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    /// <summary>Clicks a wizard button, then pumps messages until the named page shows.</summary>
    static void Click(WizardForm form, string button, string page)
    {
        Get<Button>(form, button).PerformClick();
        Panel p = Get<Panel>(form, page);
        // The page may only appear after work that completes through the message loop, so DoEvents
        // runs each round. The wait is up to 3000 rounds of 20 ms, about a minute.
        for (int i = 0; i < 3000 && !p.Visible; i++)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Assert.True(p.Visible, page + " did not show");
    }

    static string Key(string key, string name)
    {
        // Returns null when the key is missing or the value is not a string.
        using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
            return k == null ? null : k.GetValue(name) as string;
    }

    static string Scratch()
    {
        // A new GUID per call keeps the scratch paths of separate tests and runs apart.
        return Path.Combine(Path.GetTempPath(), "everyday-wizard-" + Guid.NewGuid().ToString("n"));
    }

    static void RegisterOlderInstall()
    {
        // The real uninstall info is written first, then its version is lowered to 1.1.0 so the
        // wizard sees an install older than the 1.2.0 package.
        InstallCore.ExtractPayload(Installed.Target, (t, p) => { });
        InstallCore.WriteUninstallInfo(Installed.Target);
        using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Program.UninstallKey))
            k.SetValue("DisplayVersion", "1.1.0");
    }

    [Fact]
    public void FreshInstallIntoTypedFolder()
    {
        Installed.Reset();
        string dir = Scratch();
        using (var form = new WizardForm())
        {
            form.Show();
            // With nothing installed, the wizard opens on the welcome page.
            Assert.True(Get<Panel>(form, "pageWelcome").Visible);
            Click(form, "btnNext", "pagePath");
            Get<TextBox>(form, "txtPath").Text = dir;
            Click(form, "btnNext", "pageOptions");
            Get<CheckBox>(form, "chkDesktop").Checked = true;
            Get<CheckBox>(form, "chkAuto").Checked = true;
            Get<CheckBox>(form, "chkLaunch").Checked = false;
            Click(form, "btnNext", "pageDone");
        }

        Assert.True(File.Exists(Path.Combine(dir, "Everyday.exe")));
        Assert.True(File.Exists(Path.Combine(dir, "Everyday-Setup.exe")));
        Assert.Equal(dir, Key(Program.UninstallKey, "InstallLocation"));
        // Both registry keys must record the typed folder, not the default one.
        Assert.Equal(dir, Key(Program.AppKey, "InstallLocation"));
        Assert.True(File.Exists(Installed.DesktopLnk));
        Assert.True(File.Exists(Installed.StartupLnk));
    }

    [Fact]
    public void UpgradeFromOlderVersion()
    {
        Installed.Reset();
        RegisterOlderInstall();
        using (var form = new WizardForm())
        {
            form.Show();
            Panel upgrade = Get<Panel>(form, "pageUpgrade");
            // With an older version registered, the wizard opens on the upgrade page instead of
            // the welcome page.
            Assert.True(upgrade.Visible);
            Assert.Contains(upgrade.Controls.OfType<Label>(), l => l.Text == "本机已安装 v1.1.0，安装包为 v1.2.0。");
            Assert.Equal("升级到 v1.2.0（保留课表与设置）", Get<RadioButton>(form, "rbUpgrade").Text);
            Click(form, "btnNext", "pagePath");
            Click(form, "btnNext", "pageOptions");
            Click(form, "btnNext", "pageDone");
        }
        Assert.Equal("1.2.0", Key(Program.UninstallKey, "DisplayVersion"));
    }

    [Fact]
    public void RepairRewritesLinksOnly()
    {
        Installed.Reset();
        RegisterOlderInstall();
        InstallCore.CreateShortcuts(Installed.Target, false, false, true);
        using (var form = new WizardForm())
        {
            form.Show();
            Get<RadioButton>(form, "rbRepair").Checked = true;
            // Choosing repair goes from the upgrade page straight to pageDone, skipping the path
            // and options pages.
            Click(form, "btnNext", "pageDone");
        }
        // After repair the desktop and menu links exist while the startup link does not, and the
        // registered version is raised to the package's 1.2.0.
        Assert.True(File.Exists(Installed.DesktopLnk));
        Assert.True(File.Exists(Path.Combine(Installed.MenuDir, "朝夕.lnk")));
        Assert.False(File.Exists(Installed.StartupLnk));
        Assert.Equal("1.2.0", Key(Program.UninstallKey, "DisplayVersion"));
    }

    [Fact]
    public void FailedInstallShowsErrorAndRetryGoesBackToPath()
    {
        Installed.Reset();
        string file = Scratch();
        // A plain file sits where a parent folder is needed, so the install folder inside it
        // cannot be created and the install fails.
        File.WriteAllText(file, "");
        using (var form = new WizardForm())
        {
            form.Show();
            Click(form, "btnNext", "pagePath");
            Get<TextBox>(form, "txtPath").Text = Path.Combine(file, "Everyday");
            Click(form, "btnNext", "pageOptions");
            Click(form, "btnNext", "pageFail");
            Assert.NotEqual("", Get<string>(form, "lastError"));
            // The failure label's text must begin with the recorded error.
            Assert.StartsWith(Get<string>(form, "lastError"), Get<Label>(form, "failReason").Text);
            // Next on the fail page goes back to the path page so another folder can be tried.
            Click(form, "btnNext", "pagePath");
        }
    }

    [Fact]
    public void PathBoxAndDefaultBoxKeepInStep()
    {
        using (var form = new WizardForm())
        {
            TextBox path = Get<TextBox>(form, "txtPath");
            CheckBox useDefault = Get<CheckBox>(form, "chkDefault");
            useDefault.Checked = true;
            path.Text = Scratch();
            // Editing the path unticks the default box, and ticking it again puts
            // DefaultInstallDir back into the text box.
            Assert.False(useDefault.Checked);
            useDefault.Checked = true;
            Assert.Equal(Program.DefaultInstallDir(), path.Text);
        }
    }
}
