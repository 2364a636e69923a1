/*
 * Installs into the current user's profile through InstallCore, then runs the uninstaller through
 * its dialogs with a timer that clicks buttons by their caption. The tests then check what was
 * removed and what was kept. The last test reads the confirm form's private check boxes to see how
 * its two delete options depend on each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class UninstallTests
{
    /// <summary>
    /// Lays down the files, every shortcut kind and the uninstall registry entry. It also adds a
    /// user data folder so the tests can see whether it survives. The progress callback is ignored.
    /// </summary>
    static void Install()
    {
        InstallCore.ExtractPayload(Installed.Target, (t, p) => { });
        InstallCore.CreateShortcuts(Installed.Target, true, true, true);
        InstallCore.WriteUninstallInfo(Installed.Target);
        Directory.CreateDirectory(Installed.UserData);
    }

    /// <summary>Runs the uninstall as /uninstall does, pressing the named buttons of each dialog in turn.</summary>
    static void RunAnswering(params string[] buttons)
    {
        // Answers are used in queue order, one per dialog as each appears.
        var answers = new Queue<string>(buttons);
        using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
        {
            // This timer fires only while messages are pumped, which happens inside the dialogs
            // that Uninstaller.Run shows.
            timer.Tick += (s, e) =>
            {
                if (answers.Count == 0) return;
                Button b = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<Button>())
                    .FirstOrDefault(c => c.Text == answers.Peek());
                // If the wanted button is not on screen yet, the answer stays queued for the next
                // tick 200 ms later.
                if (b == null) return;
                answers.Dequeue();
                b.PerformClick();
            };
            timer.Start();
            Uninstaller.Run(false);
        }
        // An empty queue proves that every expected dialog appeared.
        Assert.Empty(answers);
    }

    [Fact]
    public void UninstallRemovesAppAndKeepsUserData()
    {
        Install();
        // Confirms with 卸载 on the first dialog, then closes the follow-up message with OK.
        RunAnswering("卸载", "OK");

        Assert.False(File.Exists(Installed.DesktopLnk));
        Assert.False(File.Exists(Installed.StartupLnk));
        Assert.False(Directory.Exists(Installed.MenuDir));
        Assert.Null(Registry.CurrentUser.OpenSubKey(Program.UninstallKey));
        Assert.Null(Registry.CurrentUser.OpenSubKey(Program.AppKey));
        Assert.True(Directory.Exists(Installed.UserData));
        // The folder goes two seconds later, through PowerShell.
        for (int i = 0; i < 100 && Directory.Exists(Installed.Target); i++) Thread.Sleep(200);
        // Polls 100 times at 200 ms, so the folder has about 20 seconds to disappear.
        Assert.False(Directory.Exists(Installed.Target));
    }

    [Fact]
    public void CancelLeavesEverything()
    {
        Install();
        // Only the confirm dialog's 取消 is pressed, so no second dialog is expected.
        RunAnswering("取消");

        Assert.True(File.Exists(Path.Combine(Installed.Target, "Everyday.exe")));
        Assert.True(File.Exists(Installed.DesktopLnk));
        Assert.True(Directory.Exists(Installed.MenuDir));
        Assert.NotNull(Registry.CurrentUser.OpenSubKey(Program.UninstallKey));
    }

    [Fact]
    public void LegacyDataCountsOnlyWithUserData()
    {
        using (var form = new UninstallConfirmForm())
        {
            // Reads the private check boxes by field name; renaming those fields breaks this test.
            var chkDelete = (CheckBox)typeof(UninstallConfirmForm).GetField("chkDelete", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            var chkLegacy = (CheckBox)typeof(UninstallConfirmForm).GetField("chkDeleteLegacy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            // The legacy box starts ticked, yet DeleteLegacyData stays false until the user-data
            // box is also ticked. The property needs both boxes.
            Assert.True(chkLegacy.Checked);
            Assert.False(form.DeleteLegacyData);

            chkDelete.Checked = true;
            Assert.True(form.DeleteUserData);
            Assert.True(form.DeleteLegacyData);

            chkLegacy.Checked = false;
            Assert.False(form.DeleteLegacyData);
        }
    }
}
