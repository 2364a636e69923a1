/*
 * Runs a per-user installer. Main reads its switches, then takes a global mutex so only one setup
 * runs at a time, and finally uninstalls, installs silently or shows the wizard.
 * InstallCore.ExtractPayload stops the running app and unpacks the embedded payload.zip into a
 * stage folder. It then empties the install folder, keeping only the running setup file, moves the
 * staged entries in and checks the exe's version. CreateShortcuts and WriteUninstallInfo then
 * record the install under HKEY_CURRENT_USER. FindExistingInstall and GetInstalledVersion read
 * that record back, and NormalizeVer and ComparePackageToInstalled compare versions with it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

/// <summary>朝夕 EVERYDAY Windows 安装器入口、向导与安装逻辑。</summary>
internal static class Program
{
    public const string ProductName = "朝夕 EVERYDAY";
    /// <summary>
    /// The installer writes this value as DisplayVersion, and ExtractPayload requires the installed
    /// exe to report it after NormalizeVer.
    /// </summary>
    public const string Version = "1.2.0";
    public const string ShortcutName = "朝夕";
    /// <summary>
    /// Both keys are opened under HKEY_CURRENT_USER, so every install record here belongs to the
    /// current user only.
    /// </summary>
    public const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Everyday";
    public const string AppKey = @"Software\GalveLia\Everyday";

    [STAThread]
    static void Main(string[] args)
    {
        // DPI awareness is requested only when the OS major version is 6 or higher, and any
        // failure of the call is ignored.
        try { if (Environment.OSVersion.Version.Major >= 6) Native.SetProcessDPIAware(); } catch { }

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        // The first pass only records flags, so /LAUNCH counts wherever it appears relative to /S.
        bool silent = false;
        bool autoLaunch = false;
        foreach (string a in args)
        {
            if (string.Equals(a, "/S", StringComparison.OrdinalIgnoreCase)
                || string.Equals(a, "/silent", StringComparison.OrdinalIgnoreCase)) silent = true;
            if (string.Equals(a, "/LAUNCH", StringComparison.OrdinalIgnoreCase)
                || string.Equals(a, "/relaunch", StringComparison.OrdinalIgnoreCase)) autoLaunch = true;
        }

        // A second setup exits with code 0, and in silent mode it leaves without a message box.
        if (!SetupSingleInstance.TryAcquire())
        {
            SetupSingleInstance.NotifyAlreadyRunning(silent);
            Environment.Exit(0);
            return;
        }

        try
        {
            // In the second pass the first matching switch wins: "/uninstall /S" uninstalls, while
            // "/S /uninstall" installs silently.
            foreach (string a in args)
            {
                if (string.Equals(a, "/uninstall", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(a, "--uninstall", StringComparison.OrdinalIgnoreCase))
                {
                    Uninstaller.Run(false);
                    return;
                }
                if (string.Equals(a, "/S", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(a, "/silent", StringComparison.OrdinalIgnoreCase))
                {
                    SilentInstall.Run(autoLaunch);
                    return;
                }
            }

            // Without either switch, the interactive wizard runs on this STA thread.
            Application.Run(new WizardForm());
        }
        catch (Exception ex)
        {
            // An uncaught error shows a message box even during a silent install, then exits with
            // code 1.
            MessageBox.Show(ex.Message, "朝夕 EVERYDAY 安装失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Environment.Exit(1);
        }
        finally
        {
            SetupSingleInstance.Release();
        }
    }

    /// <summary>
    /// The per-user default is %LOCALAPPDATA%\Programs\Everyday.
    /// </summary>
    public static string DefaultInstallDir()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Programs", "Everyday");
    }

    /// <summary>
    /// Returns a folder only if it still holds Everyday.exe. It tries the InstallLocation in the
    /// uninstall key first, then the default folder, and returns null when neither has the exe.
    /// Registry errors are swallowed so that the default folder is still tried.
    /// </summary>
    public static string FindExistingInstall()
    {
        try
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UninstallKey))
            {
                string loc = key == null ? null : key.GetValue("InstallLocation") as string;
                if (!string.IsNullOrWhiteSpace(loc) && File.Exists(Path.Combine(loc, "Everyday.exe")))
                    return loc;
            }
        }
        catch { }
        string def = DefaultInstallDir();
        if (File.Exists(Path.Combine(def, "Everyday.exe"))) return def;
        return null;
    }

    /// <summary>安装目录内版本（优先注册表 DisplayVersion，其次 exe 版本资源）。</summary>
    public static string GetInstalledVersion(string installDir)
    {
        // The registry value wins even if the exe on disk reports something else. installDir is
        // consulted only when DisplayVersion is missing or blank.
        try
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UninstallKey))
            {
                string v = key == null ? null : key.GetValue("DisplayVersion") as string;
                if (!string.IsNullOrWhiteSpace(v)) return NormalizeVer(v);
            }
        }
        catch { }
        try
        {
            if (!string.IsNullOrWhiteSpace(installDir))
            {
                string exe = Path.Combine(installDir, "Everyday.exe");
                if (File.Exists(exe))
                {
                    // ProductVersion is preferred and FileVersion is the fallback, and both are
                    // normalized to three parts.
                    FileVersionInfo vi = FileVersionInfo.GetVersionInfo(exe);
                    if (!string.IsNullOrWhiteSpace(vi.ProductVersion))
                        return NormalizeVer(vi.ProductVersion);
                    if (!string.IsNullOrWhiteSpace(vi.FileVersion))
                        return NormalizeVer(vi.FileVersion);
                }
            }
        }
        catch { }
        // Null means no version could be found from either source.
        return null;
    }

    public static string NormalizeVer(string v)
    {
        if (string.IsNullOrWhiteSpace(v)) return "0.0.0";
        v = v.Trim();
        if (v.StartsWith("v", StringComparison.OrdinalIgnoreCase)) v = v.Substring(1);
        string[] parts = v.Split(new char[] { '.', '-', '+', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 3) return parts[0] + "." + parts[1] + "." + parts[2];
        if (parts.Length == 2) return parts[0] + "." + parts[1] + ".0";
        if (parts.Length == 1) return parts[0] + ".0.0";
        return "0.0.0";
    }

    /// <summary>1.2.0 vs 已装版本：>0 表示当前包更新。</summary>
    public static int ComparePackageToInstalled(string installed)
    {
        // Example: installed "1.1.5" gives 1.2.0 versus 1.1.5, which is positive. A null installed
        // value counts as 0.0.0, so the package is newer.
        try
        {
            Version pkg = new Version(NormalizeVer(Program.Version));
            Version ins = new Version(NormalizeVer(installed ?? "0.0.0"));
            return pkg.CompareTo(ins);
        }
        catch
        {
            // Version throws on non-numeric parts, such as "abc" normalized to abc.0.0. In that
            // case the normalized strings are compared character by character, ignoring case.
            return string.Compare(NormalizeVer(Program.Version), NormalizeVer(installed), StringComparison.OrdinalIgnoreCase);
        }
    }
}

internal static class InstallCore
{
    /// <summary>
    /// SHCNE_ASSOCCHANGED with SHCNF_IDLIST is passed to SHChangeNotify after shortcuts change.
    /// </summary>
    private const uint ShcneAssocChanged = 0x08000000;
    private const uint ShcnfIdList = 0;

    /// <summary>结束命令行含 Everyday.exe 的残留 find.exe 进程。</summary>
    public static void KillStaleFindWindows()
    {
        try
        {
            // PowerShell lists processes through Win32_Process and force-stops every find.exe
            // whose command line contains Everyday.exe. The script sits inside double quotes on
            // the command line, so it uses only single quotes.
            string script = "Get-CimInstance Win32_Process | Where-Object { $_.Name -eq 'find.exe' -and $_.CommandLine -like '*Everyday.exe*' } | ForEach-Object { Stop-Process -Id $_.ProcessId -Force -ErrorAction SilentlyContinue }";
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "powershell.exe";
            psi.Arguments = "-NoProfile -NonInteractive -WindowStyle Hidden -Command \"" + script + "\"";
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            Process p = Process.Start(psi);
            // Waits at most 5 seconds for PowerShell, and any failure to start it is ignored.
            try { if (p != null) p.WaitForExit(5000); } finally { if (p != null) p.Dispose(); }
        }
        catch { }
    }

    /// <summary>
    /// Runs up to four rounds. Each round asks every Everyday process to close its main window,
    /// waits 700 ms, then kills survivors, waiting up to 4 s for each, and pauses 500 ms. It
    /// returns as soon as a round finds no process.
    /// </summary>
    public static void StopRunningApp()
    {
        for (int round = 0; round < 4; round++)
        {
            Process[] apps;
            try { apps = Process.GetProcessesByName("Everyday"); }
            catch { return; }
            if (apps == null || apps.Length == 0) return;

            foreach (Process p in apps)
            {
                try
                {
                    if (p.HasExited) continue;
                    // CloseMainWindow only requests a close, so a process without a main window is
                    // left for the kill step below.
                    p.CloseMainWindow();
                }
                catch { }
                finally { p.Dispose(); }
            }
            Thread.Sleep(700);
            apps = Process.GetProcessesByName("Everyday");
            foreach (Process p in apps)
            {
                try
                {
                    if (!p.HasExited) { p.Kill(); p.WaitForExit(4000); }
                }
                catch { }
                try { p.Dispose(); } catch { }
            }
            Thread.Sleep(500);
        }
        try
        {
            Process[] left = Process.GetProcessesByName("Everyday");
            foreach (Process p in left) p.Dispose();
            // If processes remain after all rounds, this error is thrown, while any other failure
            // of the final check is swallowed.
            if (left.Length > 0)
                throw new Exception("朝夕仍在运行，请先完全退出（含托盘图标）后再安装。");
        }
        catch (Exception ex)
        {
            // Only the still-running error is rethrown, recognized by its message text, so this
            // text must match the message thrown above.
            if (ex.Message.IndexOf("仍在运行", StringComparison.Ordinal) >= 0) throw;
        }
    }

    /// <summary>
    /// Deletes a file or a whole folder tree, and a missing entry counts as success. Pauses between
    /// tries grow: 350, 500, 650 ms and so on. With 8 tries that is seven pauses, about 5.6 s in
    /// total, and Everyday processes are killed between tries. The last failure is rethrown.
    /// </summary>
    private static void DeleteEntryWithRetry(string entry, int retries = 8)
    {
        for (int i = 0; i < retries; i++)
        {
            try
            {
                if (Directory.Exists(entry))
                    Directory.Delete(entry, true);
                else if (File.Exists(entry))
                    File.Delete(entry);
                return;
            }
            catch
            {
                if (i == retries - 1) throw;
                Thread.Sleep(350 + i * 150);
                try
                {
                    foreach (Process p in Process.GetProcessesByName("Everyday"))
                    {
                        try { if (!p.HasExited) p.Kill(); } catch { } finally { p.Dispose(); }
                    }
                }
                catch { }
            }
        }
    }

    /// <summary>清空安装目录下全部条目（缓存/旧版文件，保留目录本身）。</summary>
    private static void ClearDirectoryContents(string target)
    {
        // A missing target is simply created, and there is nothing to clear.
        if (!Directory.Exists(target))
        {
            Directory.CreateDirectory(target);
            return;
        }
        // A setup started from its own copy in the install folder keeps that running file, which
        // Windows cannot delete.
        string self = Path.GetFullPath(Assembly.GetExecutingAssembly().Location);
        // A deletion failure here propagates and stops the install.
        foreach (string entry in Directory.GetFileSystemEntries(target))
        {
            if (!string.Equals(Path.GetFullPath(entry), self, StringComparison.OrdinalIgnoreCase))
                DeleteEntryWithRetry(entry, 8);
        }
    }

    /// <summary>
    /// Returns true only when both full paths have the same non-empty root, ignoring case, as C:\a
    /// and c:\b do. Invalid paths give false. RelocateEntry uses it to choose between move and
    /// copy.
    /// </summary>
    private static bool SameVolumeRoot(string a, string b)
    {
        try
        {
            string ra = Path.GetPathRoot(Path.GetFullPath(a));
            string rb = Path.GetPathRoot(Path.GetFullPath(b));
            return !string.IsNullOrEmpty(ra) && string.Equals(ra, rb, StringComparison.OrdinalIgnoreCase);
        }
        catch { return false; }
    }

    /// <summary>
    /// Copies every file with overwrite and recurses into subfolders, and the source is left in
    /// place.
    /// </summary>
    private static void CopyDirectoryRecursive(string src, string dest)
    {
        Directory.CreateDirectory(dest);
        foreach (string f in Directory.GetFiles(src))
            File.Copy(f, Path.Combine(dest, Path.GetFileName(f)), true);
        foreach (string d in Directory.GetDirectories(src))
            CopyDirectoryRecursive(d, Path.Combine(dest, Path.GetFileName(d)));
    }

    /// <summary>
    /// Clears the read-only flag on every file and subfolder under root so that later moves and
    /// deletes are not refused. Failures on single items, and during enumeration, are ignored.
    /// </summary>
    private static void ClearReadonlyRecursive(string root)
    {
        if (!Directory.Exists(root)) return;
        try
        {
            foreach (string f in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                try
                {
                    FileAttributes attrs = File.GetAttributes(f);
                    if ((attrs & FileAttributes.ReadOnly) != 0)
                        File.SetAttributes(f, attrs & ~FileAttributes.ReadOnly);
                }
                catch { }
            }
            foreach (string d in Directory.GetDirectories(root, "*", SearchOption.AllDirectories))
            {
                try
                {
                    FileAttributes attrs = File.GetAttributes(d);
                    if ((attrs & FileAttributes.ReadOnly) != 0)
                        File.SetAttributes(d, attrs & ~FileAttributes.ReadOnly);
                }
                catch { }
            }
        }
        catch { }
    }

    /// <summary>
    /// Picks a fresh, writable stage folder, preferring the target's volume so entries can be moved
    /// instead of copied. For target D:\apps\Everyday with temp on C:, the candidates are
    /// D:\apps\.Everyday-Stage-&lt;guid&gt;, then D:\Everyday-Stage-&lt;guid&gt;, then
    /// %TEMP%\Everyday-Stage-&lt;guid&gt;. The first candidate that passes a write-and-delete probe
    /// is returned. Failed candidates are removed, and if none passes, the last error is included
    /// in the thrown message.
    /// </summary>
    private static string CreateStageDir(string target)
    {
        string name = Guid.NewGuid().ToString("n");
        List<string> candidates = new List<string>();
        try
        {
            string full = Path.GetFullPath(target);
            string parent = Path.GetDirectoryName(full);
            if (!string.IsNullOrEmpty(parent))
                candidates.Add(Path.Combine(parent, ".Everyday-Stage-" + name));
            string drive = Path.GetPathRoot(full);
            string tempRoot = Path.GetTempPath();
            if (!string.IsNullOrEmpty(drive) && !SameVolumeRoot(tempRoot, full))
                candidates.Add(Path.Combine(drive, "Everyday-Stage-" + name));
            candidates.Add(Path.Combine(tempRoot, "Everyday-Stage-" + name));
        }
        catch
        {
            candidates.Add(Path.Combine(Path.GetTempPath(), "Everyday-Stage-" + name));
        }

        Exception last = null;
        foreach (string dir in candidates)
        {
            try
            {
                // An existing folder is skipped, not reused, so a stage never mixes with
                // leftovers.
                if (Directory.Exists(dir)) continue;
                Directory.CreateDirectory(dir);
                string probe = Path.Combine(dir, ".write-ok");
                File.WriteAllText(probe, "ok");
                File.Delete(probe);
                return dir;
            }
            catch (Exception ex)
            {
                last = ex;
                try { if (Directory.Exists(dir)) Directory.Delete(dir, true); } catch { }
            }
        }
        throw new Exception("无法创建安装暂存目录。" + (last != null ? last.Message : ""));
    }

    /// <summary>
    /// Turns access-denied errors, detected by type or by Chinese or English message text, into one
    /// message with advice appended, keeping the original as the inner exception. Other errors come
    /// back unchanged, so callers can throw whatever this returns.
    /// </summary>
    private static Exception WrapAccessDenied(Exception ex)
    {
        string msg = ex.Message ?? "";
        // An error that already carries the guidance below is passed on as it is.
        if (msg.IndexOf("请先完全退出朝夕（含托盘），再重试", StringComparison.Ordinal) >= 0) return ex;
        if (ex is UnauthorizedAccessException
            || msg.IndexOf("访问被拒绝", StringComparison.OrdinalIgnoreCase) >= 0
            || msg.IndexOf("Access to the path", StringComparison.OrdinalIgnoreCase) >= 0
            || msg.IndexOf("denied", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return new Exception(msg
                + "\n\n请先完全退出朝夕（含托盘），再重试；若仍失败，可暂时关闭杀软实时防护，或换到其它磁盘目录安装（路径框可直接手输，如 D:\\software\\zhaoxi）。", ex);
        }
        return ex;
    }

    /// <summary>
    /// Places src at dest. Anything already at dest is deleted first. A rename is tried when both
    /// paths share a volume, and copy plus source delete is used if the rename fails or the volumes
    /// differ. Any error leaves through WrapAccessDenied.
    /// </summary>
    private static void RelocateEntry(string src, string dest)
    {
        if (Directory.Exists(dest))
            DeleteEntryWithRetry(dest, 8);
        else if (File.Exists(dest))
            DeleteEntryWithRetry(dest, 8);

        try
        {
            if (Directory.Exists(src))
            {
                if (SameVolumeRoot(src, dest))
                {
                    try { Directory.Move(src, dest); return; }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                }
                CopyDirectoryRecursive(src, dest);
                DeleteEntryWithRetry(src, 8);
                return;
            }

            if (SameVolumeRoot(src, dest))
            {
                try { File.Move(src, dest); return; }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            File.Copy(src, dest, true);
            DeleteEntryWithRetry(src, 8);
        }
        catch (Exception ex)
        {
            throw WrapAccessDenied(ex);
        }
    }

    /// <summary>部分 zip 会多包一层目录，displayName\Everyday.exe。</summary>
    private static void FlattenIfNested(string target)
    {
        // Only flattens when the target has exactly one subfolder and that subfolder holds
        // Everyday.exe. Loose files beside it do not block this.
        string[] dirs = Directory.GetDirectories(target);
        if (dirs.Length == 1 && File.Exists(Path.Combine(dirs[0], "Everyday.exe")))
        {
            string nested = dirs[0];
            foreach (string entry in Directory.GetFileSystemEntries(nested))
            {
                string name = Path.GetFileName(entry);
                string dest = Path.Combine(target, name);
                RelocateEntry(entry, dest);
            }
            // A nested folder that cannot be removed is ignored.
            try { Directory.Delete(nested, true); } catch { }
        }
    }

    /// <summary>
    /// Installs the embedded payload into target and reports step text and percent (5, 12, 30, 55,
    /// 72) through progress. The old install is emptied only after the payload has unpacked and
    /// Everyday.exe was found in the stage. Errors are rethrown through WrapAccessDenied, and the
    /// finally block removes the temporary zip and stage folder whether or not the install
    /// succeeded.
    /// </summary>
    public static void ExtractPayload(string target, Action<string, int> progress)
    {
        progress("正在结束旧版本…", 5);
        KillStaleFindWindows();
        StopRunningApp();
        progress("正在解压文件…", 12);

        if (!Directory.Exists(target))
            Directory.CreateDirectory(target);

        Assembly asm = Assembly.GetExecutingAssembly();
        string tempZip = null;
        string stageDir = null;
        try
        {
            stageDir = CreateStageDir(target);
            tempZip = Path.Combine(stageDir, "_payload.zip");
            // The payload must be embedded under exactly the manifest resource name payload.zip.
            using (Stream resource = asm.GetManifestResourceStream("payload.zip"))
            {
                if (resource == null)
                    throw new Exception("缺少安装包资源 payload.zip");
                using (FileStream fs = File.Create(tempZip))
                    resource.CopyTo(fs);
            }

            progress("正在准备新版本文件…", 30);
            // The zip unpacks into the stage folder beside _payload.zip. The zip is then deleted
            // and tempZip set to null, so the finally block does not try again.
            try { ZipFile.ExtractToDirectory(tempZip, stageDir); }
            catch (Exception ex) { throw WrapAccessDenied(ex); }
            try { File.Delete(tempZip); } catch { }
            tempZip = null;

            // Flags are cleared both before and after flattening, so entries that FlattenIfNested
            // moved or copied are also writable.
            ClearReadonlyRecursive(stageDir);
            FlattenIfNested(stageDir);
            ClearReadonlyRecursive(stageDir);

            string stageExe = Path.Combine(stageDir, "Everyday.exe");
            if (!File.Exists(stageExe))
                throw new Exception("安装包损坏：未找到 Everyday.exe");

            progress("正在替换程序文件…", 55);
            // The app is stopped a second time just before the old files are deleted.
            StopRunningApp();
            // From here on the old files are gone, so a failure later leaves the target without a
            // complete install.
            ClearDirectoryContents(target);

            foreach (string entry in Directory.GetFileSystemEntries(stageDir))
            {
                string name = Path.GetFileName(entry);
                // Dot-prefixed entries stay in the stage folder and are removed with it in the
                // finally block.
                if (name != null && name.StartsWith(".", StringComparison.Ordinal))
                    continue;
                string dest = Path.Combine(target, name);
                RelocateEntry(entry, dest);
            }

            progress("正在整理文件…", 72);
            // Removes subfolders that start with the prefix below and do not contain Everyday.exe.
            // Failures to delete them are ignored.
            foreach (string d in Directory.GetDirectories(target))
            {
                string dname = Path.GetFileName(d);
                if (dname != null && dname.StartsWith("朝夕EVERYDAY-", StringComparison.OrdinalIgnoreCase)
                    && !File.Exists(Path.Combine(d, "Everyday.exe")))
                {
                    try { Directory.Delete(d, true); } catch { }
                }
            }

            string finalExe = Path.Combine(target, "Everyday.exe");
            if (!File.Exists(finalExe))
                throw new Exception("安装后未找到 Everyday.exe");

            try
            {
                FileVersionInfo vi = FileVersionInfo.GetVersionInfo(finalExe);
                string pv = !string.IsNullOrWhiteSpace(vi.ProductVersion) ? vi.ProductVersion : vi.FileVersion;
                if (!string.IsNullOrWhiteSpace(pv))
                {
                    string got = Program.NormalizeVer(pv);
                    string want = Program.NormalizeVer(Program.Version);
                    if (!string.Equals(got, want, StringComparison.OrdinalIgnoreCase))
                        throw new Exception("文件替换未完成（仍为 v" + got + "，期望 v" + want + "）。请退出朝夕后重试，或重启电脑后再安装。");
                }
            }
            catch (Exception vex)
            {
                if (vex.Message.IndexOf("文件替换未完成", StringComparison.Ordinal) >= 0) throw;
            }
        }
        catch (Exception ex)
        {
            throw WrapAccessDenied(ex);
        }
        finally
        {
            try { if (tempZip != null && File.Exists(tempZip)) File.Delete(tempZip); } catch { }
            try
            {
                if (stageDir != null && Directory.Exists(stageDir))
                    Directory.Delete(stageDir, true);
            }
            catch { }
        }
    }

    /// <summary>
    /// Creates shortcuts to target\Everyday.exe in each chosen place, after deleting shortcuts and
    /// the Start Menu folder left under the older name listed below. The Start Menu folder also
    /// gets an uninstall shortcut that passes /uninstall, and a failure to create it is ignored.
    /// The shell is notified at the end so icons refresh.
    /// </summary>
    public static void CreateShortcuts(string target, bool desktop, bool startMenu, bool autoStart)
    {
        string exe = Path.Combine(target, "Everyday.exe");
        if (!File.Exists(exe))
            throw new Exception("无法创建快捷方式：未找到 Everyday.exe");

        string desktopLnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "朝夕.lnk");
        string smDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
            "Programs", "朝夕");
        string startupLnk = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Startup),
            "朝夕.lnk");

        string[] oldNames = new[] { "朝夕 EVERYDAY" };
        string desktopRoot = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        string startupRoot = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
        string programsRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs");
        foreach (string name in oldNames)
        {
            ShortcutUtil.TryDelete(Path.Combine(desktopRoot, name + ".lnk"));
            ShortcutUtil.TryDelete(Path.Combine(startupRoot, name + ".lnk"));
            ShortcutUtil.TryDelete(Path.Combine(programsRoot, name, name + ".lnk"));
            try
            {
                string oldDir = Path.Combine(programsRoot, name);
                if (Directory.Exists(oldDir)) Directory.Delete(oldDir, true);
            }
            catch { }
        }

        if (desktop)
        {
            ShortcutUtil.TryDelete(desktopLnk);
            ShortcutUtil.Create(desktopLnk, exe, target, "朝夕");
        }

        if (startMenu)
        {
            Directory.CreateDirectory(smDir);
            ShortcutUtil.Create(Path.Combine(smDir, "朝夕.lnk"), exe, target, "朝夕");
            // The copied setup exists only after WriteUninstallInfo has run. Until then the
            // uninstall shortcut points at the running setup file.
            string setupExe = Path.Combine(target, "Everyday-Setup.exe");
            if (!File.Exists(setupExe))
                setupExe = Assembly.GetExecutingAssembly().Location;
            string uninstallLnk = Path.Combine(smDir, "卸载 朝夕.lnk");
            try
            {
                ShortcutUtil.Create(uninstallLnk, setupExe, target, "卸载 朝夕 EVERYDAY", "/uninstall");
            }
            catch { }
        }

        if (autoStart)
        {
            ShortcutUtil.TryDelete(startupLnk);
            ShortcutUtil.Create(startupLnk, exe, target, "朝夕");
        }
        else
        {
            // With autoStart off, any existing Startup shortcut is removed.
            ShortcutUtil.TryDelete(startupLnk);
        }

        Native.SHChangeNotify(ShcneAssocChanged, ShcnfIdList, IntPtr.Zero, IntPtr.Zero);
    }

    /// <summary>
    /// Copies this setup into target as Everyday-Setup.exe, unless it already runs from there, and
    /// registers that copy as the uninstaller. If the copy fails, the registry points at the
    /// running setup file instead. A second key keeps location and version for the app.
    /// </summary>
    public static void WriteUninstallInfo(string target)
    {
        string exe = Path.Combine(target, "Everyday.exe");
        string setupSrc = Assembly.GetExecutingAssembly().Location;
        string setupDest = Path.Combine(target, "Everyday-Setup.exe");
        try
        {
            if (!string.Equals(Path.GetFullPath(setupSrc), Path.GetFullPath(setupDest), StringComparison.OrdinalIgnoreCase))
                File.Copy(setupSrc, setupDest, true);
        }
        catch { setupDest = setupSrc; }

        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Program.UninstallKey))
        {
            key.SetValue("DisplayName", Program.ProductName);
            key.SetValue("DisplayVersion", Program.Version);
            key.SetValue("Publisher", "evvazo");
            key.SetValue("InstallLocation", target);
            key.SetValue("DisplayIcon", exe);
            // The setup path is quoted so that paths with spaces still parse, and both uninstall
            // strings pass /uninstall.
            key.SetValue("UninstallString", "\"" + setupDest + "\" /uninstall");
            key.SetValue("QuietUninstallString", "\"" + setupDest + "\" /uninstall");
            key.SetValue("NoModify", 1, RegistryValueKind.DWord);
            key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            try
            {
                long bytes = 0L;
                foreach (string f in Directory.GetFiles(target, "*", SearchOption.AllDirectories))
                    bytes += new FileInfo(f).Length;
                // The size is given in KB over all files, with a minimum of 1. For example,
                // 25,000,000 bytes gives 24414. Any failure just omits the value.
                key.SetValue("EstimatedSize", (int)Math.Max(1L, bytes / 1024L), RegistryValueKind.DWord);
            }
            catch { }
        }

        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Program.AppKey))
        {
            key.SetValue("InstallLocation", target);
            key.SetValue("Version", Program.Version);
        }
    }

    /// <summary>仅刷新快捷方式与卸载信息（用于「修复」快捷方式，不删除文件）。</summary>
    public static void RepairShortcutsOnly(string target)
    {
        // Passing false for autoStart also removes any existing Startup shortcut.
        CreateShortcuts(target, true, true, false);
        WriteUninstallInfo(target);
    }
}

/// <summary>
/// Platform calls: SHChangeNotify for the shell refresh after shortcuts change, and
/// SetProcessDPIAware for Main.
/// </summary>
internal static class Native
{
    [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern void SHChangeNotify(uint wEventId, uint uFlags, System.IntPtr dwItem1, System.IntPtr dwItem2);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    public static extern bool SetProcessDPIAware();
}
