using System.IO;
using System.Diagnostics;

static class SilentInstall
{
    public static void Run(bool launchAfter)
    {
        string target = Program.DefaultInstallDir();
        string existing = Program.FindExistingInstall();
        if (!string.IsNullOrEmpty(existing))
        {
            string cur = Program.GetInstalledVersion(existing);
            // Installs only when the packaged version is newer than the installed one; equal or
            // older versions just launch what is there.
            if (Program.ComparePackageToInstalled(cur) <= 0)
            {
                // Launches the existing install, wherever it was found.
                if (launchAfter) TryLaunch(existing);
                return;
            }
        }

        InstallCore.ExtractPayload(target, (t, p) => { });
        // Uninstall info first, as the wizard does, so the uninstall link finds the setup's copy
        // in the install folder.
        InstallCore.WriteUninstallInfo(target);
        InstallCore.CreateShortcuts(target, false, true, false);
        if (launchAfter) TryLaunch(target);
    }

    static void TryLaunch(string target)
    {
        try
        {
            string exe = Path.Combine(target, "Everyday.exe");
            // A missing executable or a failed start is ignored so silent mode never shows an
            // error.
            if (!File.Exists(exe)) return;
            Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = target, UseShellExecute = true });
        }
        catch { }
    }
}
